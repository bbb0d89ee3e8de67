/*
 * Prices carts, records purchases and deletes them by order number in SailPlay. Each request maps
 * its enum keys to SailPlay's names and is sent through the base, which adds the token and store
 * department.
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
    public sealed class PurchaseClient : BaseClient, IPurchaseClient
    {
        public PurchaseClient(ISenderClient senderClient, ILoginClient loginClient, Func<ISailPlayConfig> config)
            : base(senderClient, loginClient, config)
        {
        }

        public RestResponse<CalcData> Calc(Dictionary<CalcParam, object> parameters)
        {
            var request = new Dictionary<string, object>();
            // Each CalcParam becomes its wire name, for example Phone becomes "user_phone"; the
            // sender drops null values later.
            foreach (var parameter in parameters)
                request[parameter.Key.ToParamName()] = parameter.Value;

            return Send<CalcData>("purchases/calc/", request);
        }

        public RestResponse<PurchaseResponceContent> CreatePurchase(Dictionary<CreatePurchaseParam, object> parameters, KeyValuePair<UserIdParam, object> userId)
        {
            var request = new Dictionary<string, object>();
            foreach (var parameter in parameters)
                request[parameter.Key.ToParamName()] = parameter.Value;
            // A user id whose value is null is left out, so the purchase goes out with no user
            // named.
            if (userId.Value != null)
                request[userId.Key.ToParamName()] = userId.Value;

            return Send<PurchaseResponceContent>("purchases/new/", request);
        }

        public RestResponse<DeletedPurchaseResponceContent> DeletePurchase(string orderNum) =>
            Send<DeletedPurchaseResponceContent>("purchases/delete/", new Dictionary<string, object> { { "order_num", orderNum } });
    }
}
