/*
 * Searches SailPlay for a promocode as "number", next to the user id; the id's parameter name
 * comes from its UserIdParam key, for example "user_phone" for Phone. The base adds the token and
 * store department.
 */
using System;
using System.Collections.Generic;
using Clients.SailPlay.Base;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using RestSharp;

namespace Clients.SailPlay.Clients
{
    public sealed class PromocodeClient : BaseClient, IPromocodeClient
    {
        public PromocodeClient(ISenderClient senderClient, ILoginClient loginClient, Func<ISailPlayConfig> config)
            : base(senderClient, loginClient, config)
        {
        }

        public RestResponse<PromocodesResponceContent> SearchPromocode(string promocode, KeyValuePair<UserIdParam, object> userId) =>
            Send<PromocodesResponceContent>("promocodes/search/", new Dictionary<string, object>
            {
                { "number", promocode },
                { userId.Key.ToParamName(), userId.Value }
            });
    }
}
