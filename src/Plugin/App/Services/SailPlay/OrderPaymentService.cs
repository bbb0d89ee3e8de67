/*
 * Finds the payment types used for loyalty discounts and points, and totals an order's payments of
 * each type. The discount type is matched by its payment system key. The points type is matched by
 * the name "SailPlay" ignoring case, and by the points system key only when no name matches. Both
 * totals are zero when the type is not found.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using System;
using System.Linq;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using Plugin.App.Interfaces;
using Plugin.App.Processors;

namespace Plugin.App.Services.SailPlay
{
    public sealed class OrderPaymentService : IOrderPaymentService
    {
        private readonly IOperationService _operationService;

        public OrderPaymentService(IOperationService operationService)
        {
            _operationService = operationService;
        }

        public IPaymentType? GetDiscountPaymentType()
        {
            return _operationService.GetPaymentTypes()
                .FirstOrDefault(item => _operationService.GetPaymentSystemKey(item) == DiscountProcessor.DiscountSystemKey);
        }
        /// <summary>
        /// Unlike the name match, the key fallback uses SingleOrDefault, so it throws if several
        /// payment types share the points key.
        /// </summary>
        public IPaymentType? GetPointPaymentType()
        {
            IPaymentType? paymentType = _operationService.GetPaymentTypes()
                .FirstOrDefault(i => i.Name.Equals("SailPlay", StringComparison.OrdinalIgnoreCase));
            if (paymentType is null)
                paymentType = _operationService.GetPaymentTypes()
                    .SingleOrDefault(item => _operationService.GetPaymentSystemKey(item) == PointProcessor.PointSystemKey);
            return paymentType;
        }
        /// <summary>
        /// Sums every payment of the points type. For example, payments of 100 and 50 give 150.
        /// </summary>
        public decimal GetPointsCount(IOrder order)
        {
            IPaymentType? paymentType = GetPointPaymentType();
            if (paymentType is null) return decimal.Zero;
            return order.Payments
                .Where(item => item.Type.Id == paymentType.Id)
                .Sum(item => item.Sum);
        }

        public decimal GetDiscountCount(IOrder order)
        {
            IPaymentType? paymentType = GetDiscountPaymentType();
            if (paymentType is null) return decimal.Zero;
            return order.Payments
                .Where(item => item.Type.Id == paymentType.Id)
                .Sum(item => item.Sum);
        }
    }
}
