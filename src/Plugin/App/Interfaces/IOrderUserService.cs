/*
 * Links a SailPlay guest to an order: its phone, card and guest data may be null, and the guest is
 * added or removed through an operation service.
 */
using Clients.SailPlay.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    public interface IOrderUserService
    {
        string? GetUserPhone(IOrder order);

        string? GetUserCard(IOrder order);

        UserData? GetUserData(IOrder order);

        void AddUser(IOrder order, UserData userData, IOperationService operationService);

        void DeleteUser(IOrder order, IOperationService operationService);
    }
}
