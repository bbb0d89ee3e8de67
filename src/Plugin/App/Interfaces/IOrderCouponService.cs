/*
 * Reads the coupon kept on an order and adds one to it; either may return null.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    public interface IOrderCouponService
    {
        string? GetCoupon(IOrder order);

        string? AddCoupon(IOrder order, string coupon, IOperationService operationService);
    }
}
