using Clients.SailPlay.Models;
using Plugin.App.Models.SailPlay;

namespace Plugin.App.Interfaces
{
    public interface ISailPlayUserService
    {
        /// <summary>
        /// Gives an empty array, not null, when the tag request fails; answers are cached for 15
        /// seconds.
        /// </summary>
        string[] GetTagsByPhone(string phone);

        /// <summary>
        /// Null when the request fails; a successful answer is cached for 15 seconds.
        /// </summary>
        UserData GetUserData(string card);

        UserData GetUserDataByPhone(string phone);

        UserPrivilegeItem[] GetUserPrivilegesByPhone(string phone);

        PointsHistoryRow[] GetPointsHistory(UserData user);

        OrderHistoryRow[] GetOrdersHistory(UserData user);

        MarketingAction[] GetPersonalActionsByPhone(string phone);

        string[] GetFavoriteProductsByPhone(string phone);

        string[] GetRecommendationProductsByPhone(string phone);

        string[] GetBonusProductsByPhone(string phone);

        /// <summary>Registers a guest by phone, with a card when one is given; null when SailPlay made no account.</summary>
        UserData CreateGuest(string phone, string card);

        /// <summary>Gives the guest with this phone a new card; null when it can't be done.</summary>
        UserData CreateNewCard(string phone, string newCard);
    }
}
