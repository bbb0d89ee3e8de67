/*
 * SailPlay loyalty work for one order: writing its SailPlay payments, provisional points that can
 * be added, read and cleared, the calculation and points maximum, promocode checks and sending the
 * order. GetCalc and SendOrder can return null.
 */
using Clients.SailPlay.ResponceContent;
using Plugin.App.Services.SailPlay;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    public interface ILoyaltySailPlayService
    {
        void AddOrUpdatePayments(IOrder order, IOperationService operationService);

        void AddProvisionalPoints(decimal points, IOrder order);

        decimal GetProvisionalPoints(IOrder order);

        void ClearProvisionalPoints(IOrder order);

        CalcData? GetCalc(IOrder order);

        decimal GetPointsMax(IOrder order);

        LoyaltySailPlayService.PromocodeStatus CheckPromocode(string promocode, string? phone = null);

        PurchaseResponceContent? SendOrder(IOrder order);
    }
}
