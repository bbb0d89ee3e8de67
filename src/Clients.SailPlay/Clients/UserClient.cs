/*
 * Reads, creates, merges and updates SailPlay users. A user is named by a pair whose enum key
 * gives the parameter name, and every request is sent through the base, which adds the token and
 * store department.
 */
using System;
using System.Collections.Generic;
using Clients.SailPlay.Base;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using RestSharp;

namespace Clients.SailPlay.Clients
{
    public sealed class UserClient : BaseClient, IUserClient
    {
        public UserClient(ISenderClient senderClient, ILoginClient loginClient, Func<ISailPlayConfig> config)
            : base(senderClient, loginClient, config)
        {
        }

        public RestResponse<UserData> GetUserInfo(KeyValuePair<UserIdParam, object> userId, int history) =>
            Send<UserData>("users/info/", new Dictionary<string, object> { { userId.Key.ToParamName(), userId.Value }, { "history", history } });

        public RestResponse<UserTags> GetUserTags(KeyValuePair<UserIdParam, object> userId) =>
            Send<UserTags>("users/tags/list/", new Dictionary<string, object> { { userId.Key.ToParamName(), userId.Value } });

        public RestResponse<ActionsBalance> GetUserActionsBalance(KeyValuePair<UserIdParam, object> userId) =>
            Send<ActionsBalance>("marketing-actions/balance/", new Dictionary<string, object> { { userId.Key.ToParamName(), userId.Value } });

        /// <summary>
        /// Attributes and marketing actions are looked up only by phone, under "user_phone".
        /// </summary>
        public RestResponse<UserAttributes> GetUserAttributes(string phone) =>
            Send<UserAttributes>("users/custom-variables/", new Dictionary<string, object> { { UserIdParam.Phone.ToParamName(), phone } });

        public RestResponse<MarketingActions> GetMarketingActions(string phone) =>
            Send<MarketingActions>("marketing-actions/list/", new Dictionary<string, object> { { UserIdParam.Phone.ToParamName(), phone } });

        public RestResponse<UserData> CreateUser(Dictionary<UserIdParam, object> userIds)
        {
            var parameters = new Dictionary<string, object>();
            // Card and IikoCardId share the name "origin_user_id", so if both are passed, the
            // value enumerated last overwrites the other.
            foreach (var userId in userIds)
                parameters[userId.Key.ToParamName()] = userId.Value;

            return Send<UserData>("users/add/", parameters);
        }

        /// <summary>
        /// Each side can be named independently, for example from_user_phone together with
        /// to_origin_user_id.
        /// </summary>
        public RestResponse<UserData> MergeUsers(KeyValuePair<FromUserParam, object> fromUser, KeyValuePair<ToUserParam, object> toUser) =>
            Send<UserData>("users/merge/", new Dictionary<string, object>
            {
                { fromUser.Key.ToParamName(), fromUser.Value },
                { toUser.Key.ToParamName(), toUser.Value }
            });

        public RestResponse<UserData> UpdateUser(KeyValuePair<UserIdParam, object> userId, Dictionary<UpdateUserParam, object> fields)
        {
            var parameters = new Dictionary<string, object> { { userId.Key.ToParamName(), userId.Value } };
            // The fields are written after the user id, and no field name collides with a user-id
            // name. Gender goes out as its number, for example Female as "2", because the sender
            // formats enums as integers.
            foreach (var field in fields)
                parameters[field.Key.ToParamName()] = field.Value;

            return Send<UserData>("users/update/", parameters);
        }
    }
}
