using Clients.SailPlay.Models;
using Plugin.App.Models.SailPlay;

namespace Plugin.App.Interfaces
{
    public interface ISailPlayUserService
    {
        string[] GetTagsByPhone(string phone);

        UserData GetUserData(string card);

        UserData GetUserDataByPhone(string phone);

        UserPrivilegeItem[] GetUserPrivilegesByPhone(string phone);

        PointsHistoryRow[] GetPointsHistory(UserData user);

        OrderHistoryRow[] GetOrdersHistory(UserData user);

        MarketingAction[] GetPersonalActionsByPhone(string phone);

        string[] GetFavoriteProductsByPhone(string phone);

        string[] GetRecommendationProductsByPhone(string phone);

        string[] GetBonusProductsByPhone(string phone);
    }
}
