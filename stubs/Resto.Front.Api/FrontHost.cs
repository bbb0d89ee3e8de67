// Stand-in for the iikoFront host: a plain in-memory terminal behind the API stand-in, for the tests and the example.
// It keeps orders, products, clients, payment types and order external data, applies edit sessions,
// calls the registered payment systems and cheque processors, and records the messages it is asked to show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public sealed class FrontHost : IOperationService, INotificationService, IPluginIntegrationService, ILog
    {
        private readonly List<Order> _orders = new List<Order>();
        private int _revision;
        private readonly List<Product> _products = new List<Product>();
        private readonly List<Client> _clients = new List<Client>();
        private readonly List<PaymentType> _paymentTypes = new List<PaymentType>();
        private readonly Dictionary<string, IPaymentProcessor> _paymentSystems = new Dictionary<string, IPaymentProcessor>();
        private readonly List<IChequeTaskProcessor> _chequeProcessors = new List<IChequeTaskProcessor>();
        private readonly Dictionary<(Guid, string), string> _externalData = new Dictionary<(Guid, string), string>();
        private readonly Dictionary<string, Action<IViewManager>> _buttons = new Dictionary<string, Action<IViewManager>>();
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new Subject<EntityChangedEventArgs<IOrder>>();
        private readonly Subject<IProduct> _productChanged = new Subject<IProduct>();
        private readonly Subject<(IOrder, IOperationService, IViewManager)> _navigatingToPayment = new Subject<(IOrder, IOperationService, IViewManager)>();

        public FrontHost(string configsDirectory)
        {
            ConfigsDirectory = configsDirectory;
            Directory.CreateDirectory(configsDirectory);
        }

        public string ConfigsDirectory { get; }
        public string PhoneCountryCode { get; set; } = "7";
        public HashSet<string> UserPins { get; } = new HashSet<string>();
        public HostViewManager ViewManager { get; } = new HostViewManager();
        public List<(string Kind, string Text)> Messages { get; } = new List<(string, string)>();
        public List<string> Log { get; } = new List<string>();
        public IReadOnlyList<IClient> Clients => _clients;
        public IEnumerable<string> Buttons => _buttons.Keys;

        /// <summary>Sets PluginContext as iikoFront does before it creates a plug-in.</summary>
        public FrontHost Start()
        {
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
            return this;
        }

        public IProduct AddProduct(string number, string name, decimal price, params string[] groupModifiers)
        {
            var product = new Product { Id = Guid.NewGuid(), Number = number, Name = name, Price = price, GroupModifiers = groupModifiers };
            _products.Add(product);
            _productChanged.OnNext(product);
            return product;
        }

        public IPaymentType AddPaymentType(string name, string paymentSystemKey = null)
        {
            var paymentType = new PaymentType { Id = Guid.NewGuid(), Name = name, SystemKey = paymentSystemKey };
            _paymentTypes.Add(paymentType);
            return paymentType;
        }

        public IOrder CreateOrder(params (IProduct product, decimal amount)[] items)
        {
            var order = new Order { Id = Guid.NewGuid(), Number = _orders.Count + 1, Revision = Interlocked.Increment(ref _revision) };
            order.GuestList.Add(new Guest { Id = Guid.NewGuid(), Name = "Гость 1" });
            foreach (var (product, amount) in items)
                order.ItemList.Add(new OrderItem { Id = Guid.NewGuid(), Product = product, Amount = amount, Price = product.Price });
            _orders.Add(order);
            return order;
        }

        public void CloseOrder(IOrder order) => Change(order, o => o.Status = OrderStatus.Closed);

        /// <summary>The cashier goes from the order to the payment screen; false when a plug-in cancels it.</summary>
        public bool GoToPayment(IOrder order)
        {
            try
            {
                _navigatingToPayment.OnNext((GetOrderById(order.Id), this, ViewManager));
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        /// <summary>The cashier presses a button of the plug-ins menu.</summary>
        public void PressButton(string caption) => _buttons[caption](ViewManager);

        /// <summary>The cash register prints the order's cheque: the documents that the cheque processors add after it.</summary>
        public List<BeforeDoCheckActionResult> PrintCheque(IOrder order)
        {
            return _chequeProcessors
                .Select(processor => processor.BeforeDoCheckAction(new ChequeTask { OrderId = order.Id }, null, new CashRegisterChequeExtensions(), ViewManager))
                .ToList();
        }

        #region ILog

        void ILog.Info(string message) => Log.Add("INFO " + message);
        void ILog.Warn(string message) => Log.Add("WARN " + message);
        void ILog.Error(string message, Exception exception) => Log.Add("ERROR " + message + (exception is null ? "" : " " + exception));

        #endregion

        #region IPluginIntegrationService, INotificationService

        public string GetConfigsDirectoryPath() => ConfigsDirectory;

        public IDisposable AddButton(string caption, Action<IViewManager> callback)
        {
            _buttons.Add(caption, callback);
            return Disposable.Create(() => _buttons.Remove(caption));
        }

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;
        public IObservable<IProduct> ProductChanged => _productChanged;
        public IObservable<(IOrder order, IOperationService operationService, IViewManager viewManager)> NavigatingToPaymentScreen => _navigatingToPayment;

        #endregion

        #region IOperationService

        public ICredentials AuthenticateByPin(string pin)
        {
            if (!UserPins.Contains(pin))
                throw new ConstraintViolationException("Неверный пин-код.");
            return new Credentials();
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor)
        {
            _paymentSystems.Add(paymentProcessor.PaymentSystemKey, paymentProcessor);
            return Disposable.Create(() => _paymentSystems.Remove(paymentProcessor.PaymentSystemKey));
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor)
        {
            _chequeProcessors.Add(chequeTaskProcessor);
            return Disposable.Create(() => _chequeProcessors.Remove(chequeTaskProcessor));
        }

        public string GetPhoneCountryCode() => PhoneCountryCode;

        public IOrder GetOrderById(Guid orderId) =>
            _orders.FirstOrDefault(item => item.Id == orderId) ?? throw new EntityNotFoundException($"Order {orderId} not found.");

        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool includeArchived = false) =>
            _orders.Where(item => includeDeleted || item.Status != OrderStatus.Deleted).ToList();

        public IEditSession CreateEditSession() => new EditSession();

        public void SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            CheckCredentials(credentials);
            var session = (EditSession)editSession;
            foreach (var payment in session.Payments)
            {
                var key = ((PaymentType)payment.Type).SystemKey;
                if (key != null && _paymentSystems.TryGetValue(key, out var processor))
                    processor.CollectData(payment.Order.Id, payment.Type.Id, null, null, ViewManager, new PaymentDataContext(payment.CustomData));
            }

            foreach (var payment in session.Payments)
                Change(payment.Order, o => o.PaymentList.Add(new PaymentItem { Id = Guid.NewGuid(), Sum = payment.Sum, Type = payment.Type }));
            foreach (var item in session.Items)
                Change(item.Order, o => o.ItemList.Add(new OrderItem { Id = Guid.NewGuid(), Product = item.Product, Amount = item.Amount, Price = item.Product.Price }));
        }

        public void DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            CheckCredentials(credentials);
            Change(order, o => o.PaymentList.RemoveAll(item => item.Id == paymentItem.Id));
        }

        public void ChangeOrderIikoCard5Coupon(string coupon, IOrder order, ICredentials credentials)
        {
            CheckCredentials(credentials);
            Change(order, o => o.Card51Info.Coupon = coupon);
        }

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            _externalData.TryGetValue((order.Id, key), out var value) ? value : null;

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials)
        {
            CheckCredentials(credentials);
            Change(order, o => _externalData[(o.Id, key)] = value);
        }

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => _paymentTypes;

        public string GetPaymentSystemKey(IPaymentType paymentType) => ((PaymentType)paymentType).SystemKey;

        public IClient GetClientById(Guid clientId) =>
            TryGetClientById(clientId) ?? throw new EntityNotFoundException($"Client {clientId} not found.");

        public IClient TryGetClientById(Guid clientId) => _clients.FirstOrDefault(item => item.Id == clientId);

        public IClient TryGetClientByPhone(ICredentials credentials, string phone) =>
            _clients.FirstOrDefault(item => item.Phones.Any(p => p.Value == phone));

        public IClient CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated, ICredentials credentials)
        {
            CheckCredentials(credentials);
            var client = new Client
            {
                Id = id,
                Name = name,
                CardNumber = cardNumber,
                Phones = phones.Select(item => (IPhone)new Phone { Value = item.PhoneValue, IsMain = item.IsMain }).ToList()
            };
            _clients.Add(client);
            return client;
        }

        public void ChangeClientName(string name, IClient client, ICredentials credentials)
        {
            CheckCredentials(credentials);
            ((Client)client).Name = name;
        }

        public void AddClientToOrder(ICredentials credentials, IOrder order, IClient client)
        {
            CheckCredentials(credentials);
            Change(order, o => o.Customers.Add(client.Id));
        }

        public void RemoveOrderClient(ICredentials credentials, IOrder order, IClient client)
        {
            CheckCredentials(credentials);
            Change(order, o => o.Customers.Remove(client.Id));
        }

        public IProduct GetProductById(Guid productId) =>
            TryGetProductById(productId) ?? throw new EntityNotFoundException($"Product {productId} not found.");

        public IProduct TryGetProductById(Guid productId) => _products.FirstOrDefault(item => item.Id == productId);

        public IReadOnlyList<IProduct> GetAllProducts() => _products;

        public IReadOnlyList<IProductGroupModifier> GetGroupModifiers(IProduct product) =>
            ((Product)product).GroupModifiers.Select(name => (IProductGroupModifier)new GroupModifier { Name = name }).ToList();

        public void AddErrorMessage(string message) => Messages.Add(("error", message));
        public void AddWarningMessage(string message) => Messages.Add(("warning", message));
        public void AddNotificationMessage(string message) => Messages.Add(("notification", message));

        #endregion

        private static void CheckCredentials(ICredentials credentials)
        {
            if (credentials is not Credentials)
                throw new ConstraintViolationException("Operation needs the credentials of a signed-in user.");
        }

        private void Change(IOrderStub order, Action<Order> change)
        {
            var stored = (Order)GetOrderById(order.Id);
            lock (stored)
            {
                change(stored);
                stored.Revision = Interlocked.Increment(ref _revision);
            }
            _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(stored));
        }

        private sealed class Credentials : ICredentials { }

        private sealed class PaymentDataContext : IPaymentDataContext
        {
            private readonly string _customData;
            public PaymentDataContext(string customData) => _customData = customData;
            public string GetCustomData() => _customData;
        }

        private sealed class EditSession : IEditSession
        {
            public List<(IOrderStub Order, decimal Sum, IPaymentType Type, string CustomData)> Payments { get; } = new List<(IOrderStub, decimal, IPaymentType, string)>();
            public List<(IOrderStub Order, decimal Amount, IProduct Product)> Items { get; } = new List<(IOrderStub, decimal, IProduct)>();

            public void AddPaymentItem(decimal sum, ExternalPaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrderStub order) =>
                Payments.Add((order, sum, paymentType, additionalData?.CustomData));

            /// <summary>
            /// This stub drops the guest and appends the item to the order as a whole. The
            /// iikoFront edit session adds the item to the guest it is given.
            /// </summary>
            public void AddOrderProductItem(decimal amount, IProduct product, IOrderStub order, IOrderGuestItem guest) =>
                Items.Add((order, amount, product));
        }

        private sealed class Order : IOrder
        {
            public Guid Id { get; set; }
            public int Number { get; set; }
            public OrderStatus Status { get; set; }
            public int Revision { get; set; }
            public List<OrderItem> ItemList { get; } = new List<OrderItem>();
            public List<Guest> GuestList { get; } = new List<Guest>();
            public List<PaymentItem> PaymentList { get; } = new List<PaymentItem>();
            public List<Guid> Customers { get; } = new List<Guid>();
            public Card51Info Card51Info { get; } = new Card51Info();
            public IReadOnlyList<IOrderProductItem> Items => ItemList.ToList();
            public IReadOnlyList<IOrderGuestItem> Guests => GuestList.ToList();
            public IReadOnlyList<IPaymentItem> Payments => PaymentList.ToList();
            public IReadOnlyList<Guid> CustomerIds => Customers.ToList();
            public IIikoCard51OrderInfo IikoCard51Info => Card51Info;
        }

        private sealed class Card51Info : IIikoCard51OrderInfo
        {
            public string Coupon { get; set; }
        }

        private sealed class OrderItem : IOrderProductItem
        {
            public Guid Id { get; set; }
            public IProduct Product { get; set; }
            public decimal Amount { get; set; }
            public decimal Price { get; set; }
            public decimal Cost => Price * Amount;
        }

        private sealed class Guest : IOrderGuestItem
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
        }

        private sealed class PaymentItem : IPaymentItem
        {
            public Guid Id { get; set; }
            public decimal Sum { get; set; }
            public IPaymentType Type { get; set; }
        }

        private sealed class PaymentType : IPaymentType
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string SystemKey { get; set; }
        }

        private sealed class Product : IProduct
        {
            public Guid Id { get; set; }
            public string Number { get; set; }
            public string Name { get; set; }
            public decimal Price { get; set; }
            public string[] GroupModifiers { get; set; }
        }

        private sealed class GroupModifier : IProductGroupModifier
        {
            public string Name { get; set; }
        }

        private sealed class Client : IClient
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string CardNumber { get; set; }
            public IReadOnlyList<IPhone> Phones { get; set; }
        }

        private sealed class Phone : IPhone
        {
            public string Value { get; set; }
            public bool IsMain { get; set; }
        }
    }

    /// <summary>The host's view manager: the answers that a test or the example sets, and the progress messages shown.</summary>
    public sealed class HostViewManager : IViewManager
    {
        public IUser PermissionUser { get; set; }
        public string KeyboardAnswer { get; set; }
        public List<string> ProgressMessages { get; } = new List<string>();

        /// <summary>
        /// This stub shows nothing: it ignores the permission code and the show-name flag and
        /// returns whatever PermissionUser a test has set. The iikoFront view manager asks the
        /// cashier in a popup and checks that permission.
        /// </summary>
        public IUser ShowCheckPermissionPopup(string permissionCode, bool showUserName) => PermissionUser;

        /// <summary>
        /// This stub shows no keyboard and ignores the title, initial text, length limit and other
        /// flags, so the answer can be longer than maxLength. iikoFront lets the cashier type on an
        /// on-screen keyboard.
        /// </summary>
        public string ShowKeyboard(string title, string initialText, bool isMultiline, int maxLength, bool capitalize, bool isPassword) => KeyboardAnswer;

        /// <summary>
        /// This stub only records each message in ProgressMessages. iikoFront changes the text of
        /// the progress bar on screen.
        /// </summary>
        public void ChangeProgressBarMessage(string message) => ProgressMessages.Add(message);
    }
}
