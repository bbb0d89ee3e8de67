/*
 * Reads and sets the coupon stored in an order's loyalty card info, reloading the order before
 * each step. Deleting a coupon means writing an empty string through the same path as adding one.
 * GetCoupon returns null when the order has no card info.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using Plugin.App.Interfaces;

namespace Plugin.App.Services.SailPlay
{
    public sealed class OrderCouponService : IOrderCouponService
    {
        private readonly IOperationService _operationService;
        private readonly ICredentials _credentials;

        public OrderCouponService(IOperationService operationService, ICredentials credentials)
        {
            _operationService = operationService;
            _credentials = credentials;
        }

        public string? GetCoupon(IOrder order)
        {
            order = _operationService.GetOrderById(order.Id);
            return order.IikoCard51Info?.Coupon;
        }

        /// <summary>
        /// The change is made through the passed-in operation service, while the order is read
        /// through the injected one.
        /// </summary>
        public string? AddCoupon(IOrder order, string coupon, IOperationService operationService)
        {
            order = _operationService.GetOrderById(order.Id);
            operationService.ChangeOrderIikoCard5Coupon(coupon, order, _credentials);
            // GetCoupon reloads the order, so the returned value is the coupon as stored after the
            // change.
            return GetCoupon(order);
        }

        public void DeleteCoupon(IOrder order, IOperationService operationService)
        {
            AddCoupon(order, string.Empty, operationService);
        }
    }
}
