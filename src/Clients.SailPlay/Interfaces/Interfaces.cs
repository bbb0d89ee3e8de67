/*
 * Contracts for the SailPlay clients. ISenderClient posts one request and ILoginClient supplies
 * the token; the user, purchase and promocode clients build their calls on these two.
 */
using System.Collections.Generic;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using RestSharp;

namespace Clients.SailPlay.Interfaces
{
    public interface ISenderClient
    {
        /// <summary>
        /// In SenderClient, parameters with null values are skipped, and the rest are formatted as
        /// text and posted to the resource under the server's api/v2 path.
        /// </summary>
        RestResponse<T> Send<T>(string resource, Dictionary<string, object> parameters);
    }

    public interface ILoginClient
    {
        /// <summary>The token of the store department, or null when SailPlay refused the sign-in.</summary>
        string GetToken();
    }

    public interface IUserClient
    {
        RestResponse<UserData> GetUserInfo(KeyValuePair<UserIdParam, object> userId, int history);
        RestResponse<UserTags> GetUserTags(KeyValuePair<UserIdParam, object> userId);
        RestResponse<ActionsBalance> GetUserActionsBalance(KeyValuePair<UserIdParam, object> userId);
        RestResponse<UserAttributes> GetUserAttributes(string phone);
        RestResponse<MarketingActions> GetMarketingActions(string phone);
        /// <summary>
        /// Takes several ids at once; keys that share a parameter name overwrite each other.
        /// </summary>
        RestResponse<UserData> CreateUser(Dictionary<UserIdParam, object> userIds);
        RestResponse<UserData> MergeUsers(KeyValuePair<FromUserParam, object> fromUser, KeyValuePair<ToUserParam, object> toUser);
        RestResponse<UserData> UpdateUser(KeyValuePair<UserIdParam, object> userId, Dictionary<UpdateUserParam, object> fields);
    }

    public interface IPurchaseClient
    {
        RestResponse<CalcData> Calc(Dictionary<CalcParam, object> parameters);
        /// <summary>
        /// The user id is optional: a pair whose value is null adds no user to the purchase.
        /// </summary>
        RestResponse<PurchaseResponceContent> CreatePurchase(Dictionary<CreatePurchaseParam, object> parameters, KeyValuePair<UserIdParam, object> userId);
        RestResponse<DeletedPurchaseResponceContent> DeletePurchase(string orderNum);
    }

    public interface IPromocodeClient
    {
        RestResponse<PromocodesResponceContent> SearchPromocode(string promocode, KeyValuePair<UserIdParam, object> userId);
    }
}
