/*
 * Finds the payment types for SailPlay discount and points, which may be absent, and an order's
 * count of each.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    public interface IOrderPaymentService
    {
        IPaymentType? GetDiscountPaymentType();

        IPaymentType? GetPointPaymentType();

        decimal GetPointsCount(IOrder order);

        decimal GetDiscountCount(IOrder order);
    }
}
