// Stand-in for iikoFront's plug-in API (Resto.Front.Api): the services that this project calls.
// Not the real API: only the members that the plug-in uses, served by the in-memory FrontHost.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception exception = null);
    }

    public static class PluginContext
    {
        public static ILog Log { get; internal set; }
        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
        public static IPluginIntegrationService Integration { get; internal set; }
    }

    public interface IReceiptPrinter
    {
    }

    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }
        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
        IDisposable AddButton(string caption, Action<IViewManager> callback);
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<IProduct> ProductChanged { get; }
        IObservable<(IOrder order, IOperationService operationService, IViewManager viewManager)> NavigatingToPaymentScreen { get; }
    }

    public interface IOperationService
    {
        ICredentials AuthenticateByPin(string pin);
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);
        string GetPhoneCountryCode();

        IOrder GetOrderById(Guid orderId);
        IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool includeArchived = false);
        IEditSession CreateEditSession();
        void SubmitChanges(ICredentials credentials, IEditSession editSession);
        void DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        void ChangeOrderIikoCard5Coupon(string coupon, IOrder order, ICredentials credentials);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials);

        IReadOnlyList<IPaymentType> GetPaymentTypes();
        string GetPaymentSystemKey(IPaymentType paymentType);

        IClient GetClientById(Guid clientId);
        IClient TryGetClientById(Guid clientId);
        IClient TryGetClientByPhone(ICredentials credentials, string phone);
        IClient CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated, ICredentials credentials);
        void ChangeClientName(string name, IClient client, ICredentials credentials);
        void AddClientToOrder(ICredentials credentials, IOrder order, IClient client);
        void RemoveOrderClient(ICredentials credentials, IOrder order, IClient client);

        IProduct GetProductById(Guid productId);
        IProduct TryGetProductById(Guid productId);
        IReadOnlyList<IProduct> GetAllProducts();
        IReadOnlyList<IProductGroupModifier> GetGroupModifiers(IProduct product);

        void AddErrorMessage(string message);
        void AddWarningMessage(string message);
        void AddNotificationMessage(string message);
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Extensions
{
    using Resto.Front.Api.Exceptions;

    public static class OperationServiceExtensions
    {
        public static IOrder TryGetOrderById(this IOperationService operationService, Guid orderId)
        {
            try
            {
                return operationService.GetOrderById(orderId);
            }
            catch (EntityNotFoundException)
            {
                return null;
            }
        }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message) { }
    }

    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message) { }
    }

    public class ConstraintViolationException : Exception
    {
        public ConstraintViolationException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        IUser ShowCheckPermissionPopup(string permissionCode, bool showUserName);
        string ShowKeyboard(string title, string initialText, bool isMultiline, int maxLength, bool capitalize, bool isPassword);
        void ChangeProgressBarMessage(string message);
    }
}

namespace Resto.Front.Api.Editors
{
    using Resto.Front.Api.Editors.Stubs;

    public interface IEditSession
    {
        void AddPaymentItem(decimal sum, ExternalPaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrderStub order);
        void AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, IOrderGuestItem guest);
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    public interface IOrderStub
    {
        Guid Id { get; }
    }
}

namespace Resto.Front.Api.Devices
{
    using Resto.Front.Api.Data.Device;
    using Resto.Front.Api.Data.Device.Results;
    using Resto.Front.Api.Data.Device.Tasks;

    public interface IChequeTaskProcessor
    {
        bool IsPrimary { get; }
        BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
    }
}
