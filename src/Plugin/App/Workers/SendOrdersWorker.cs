/*
 * Every 30 seconds, sends each closed order that is not yet marked as sent to the SailPlay loyalty
 * service, then marks it. The mark is an order external-data entry under the key "CheckSended"
 * holding "True". CheckSended reads it and AsSended writes it, so the mark is kept with the order
 * and not in memory. The worker starts itself from its constructor.
 */
using Awesome.Worker.Base;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Extensions;
using Serilog;
using System;
using System.Linq;
using System.Timers;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace Plugin.App.Workers
{
    [Precreation]
    public class SendOrdersWorker : BaseWorker
    {
        private readonly ICredentials _credentials;
        private readonly IOperationService _operationService;
        private readonly ILoyaltySailPlayService _loyaltySailPlayService;
        
        public SendOrdersWorker(
            ILogger logger, 
            ICredentials credentials,
            IOperationService operationService,
            ILoyaltySailPlayService loyaltySailPlayService)
            : base(nameof(SendOrdersWorker), TimeSpan.FromSeconds(30), false, logger)
        {
            _credentials = credentials;
            _operationService = operationService;
            _loyaltySailPlayService = loyaltySailPlayService;

            Start();
        }
        
        public override void Elapsed()
        {
            try
            {
                // If SendOrder returns null, the order stays unmarked and is tried again on the
                // next tick. An exception for any one order ends the rest of this tick's loop and
                // is only logged.
                _operationService.GetOrders(false, false)
                    .Where(item => item.Status == OrderStatus.Closed)
                    .Where(item => !CheckSended(item))
                    .ToList()
                    .ForEach(item =>
                    {
                        // The is { } pattern is a non-null test, so any non-null result from
                        // SendOrder counts as a successful send.
                        if (_loyaltySailPlayService.SendOrder(item) is { })
                        {
                            AsSended(item);
                        }
                    });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
            }
        }

        private bool CheckSended(IOrder order)
        {
            var externalData = _operationService.TryGetOrderExternalDataByKey(order, nameof(CheckSended));
            
            // A missing entry, or any text that does not parse as a boolean, counts as not sent.
            // Only a parsed true counts as sent, and parsing ignores case, so "True" from
            // true.ToString() matches.
            return bool.TryParse(externalData, out var result) && result;
        }
        
        private void AsSended(IOrder order)
        {
            // The order is fetched again by id before the write. If it can no longer be found, no
            // mark is written and the order will be sent again on the next tick.
            order = _operationService.TryGetOrderById(order.Id);
            
            if (order != null)
            {
                // The value is written under the same key that CheckSended reads, using the
                // worker's credentials.
                _operationService.AddOrderExternalData(nameof(CheckSended), true.ToString(), false, order, _credentials);
            }
        }
    }
}
