/*
 * Runs a routed WPF screen on which a promocode is checked and added to one order. Load reads the
 * order's current coupon into both Promocode and OrderCoupon, and the apply command is enabled
 * only while the two differ, so the user must edit the text before applying. ApplyPromocode asks
 * the loyalty service for the code's status and adds the coupon to the order only when the status
 * is Ok; every outcome sets one message and also passes it to the operation service. Each command
 * runs its body on a task started by Task.Factory.StartNew, writes bound properties through the
 * view's Dispatcher, and delivers its result on RxApp.MainThreadScheduler. Close and Back dispose
 * the subscriptions held in _disposables before leaving the screen.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Plugin.App.Interfaces;
using Plugin.App.Services.SailPlay;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Validators;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Anonymous promocode view model.
    /// </summary>
    public partial class AnonymousPromocodeViewModel : ReactiveObject, IRoutableViewModel, IScreen
    {
        #region property

        /// <summary>
        /// Holds the subscriptions that clear one message when the other is set and those that log
        /// command exceptions; Close and Back dispose it.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly IOrderCouponService _couponService;
        private readonly ICredentials _credentials;
        private readonly IOrderUserService _userService;
        private readonly IOrderPaymentService _paymentService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly ILoyaltySailPlayService _loyaltyService;
        private readonly IOperationService _operationService;

        /// <summary>
        /// The order that GetCoupon and AddCoupon act on.
        /// </summary>
        private readonly IOrder _order;

        /// <summary>
        /// Text the user edits; it is compared with OrderCoupon to enable applying.
        /// </summary>
        [Reactive]
        public partial string Promocode { get; set; }

        /// <summary>
        /// Coupon on the order, as read by Load or as returned by AddCoupon.
        /// </summary>
        [Reactive]
        public partial string OrderCoupon { get; set; }

        [Reactive]
        public partial string ErrorMessage { get; set; }

        [Reactive]
        public partial string InfoMessage { get; set; }

        /// <summary>
        /// Casts HostScreen to AppRouterScreen, so the host screen must be that type, or an
        /// InvalidCastException is thrown on first use.
        /// </summary>
        public Dispatcher Dispatcher => ((AppRouterScreen) HostScreen).View.Dispatcher;

        #endregion property

        #region constructor

        /// <summary>
        /// Anonymous promocode view model.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="operationService">Operation service.</param>
        /// <param name="viewManager">View manager.</param>
        /// <param name="couponService">Coupon service.</param>
        /// <param name="order">Order.</param>
        /// <param name="credentials">Credentials.</param>
        /// <param name="userService">User service.</param>
        /// <param name="paymentService">Payment service.</param>
        /// <param name="sailPlayUserService">SailPlay user service.</param>
        /// <param name="screen">Screen.</param>
        /// <param name="loyaltyService">Loyalty service.</param>
        public AnonymousPromocodeViewModel(
            ILogger logger,
            IOrderCouponService couponService,
            ICredentials credentials,
            IOrderUserService userService,
            IOrderPaymentService paymentService,
            ISailPlayUserService sailPlayUserService,
            ILoyaltySailPlayService loyaltyService,
            IOperationService operationService,
            IViewManager viewManager,
            IOrder order,
            IScreen screen)
        {
            // This view model is also an IScreen with its own router, but Back navigates through
            // HostScreen.Router.
            Router = new RoutingState();
            _logger = logger;
            _couponService = couponService;
            _credentials = credentials;
            _userService = userService;
            _paymentService = paymentService;
            _sailPlayUserService = sailPlayUserService;
            _loyaltyService = loyaltyService;
            _operationService = operationService;
            _order = order;
            ViewManager = viewManager;
            HostScreen = screen;

            // Back is enabled only while the host's navigation stack is not empty: a count of 0
            // gives false and 1 gives true.
            CanBackObservable = this
                .WhenAnyValue(x => x.HostScreen.Router.NavigationStack.Count)
                .Select(count => count > 0);

            // Re-evaluated on each change of either property; see CanApplyPromocode for the rule.
            CanApplyPromocodeObservable = this
                .WhenAnyValue(x => x.OrderCoupon, x => x.Promocode, CanApplyPromocode);

            // Load and Continue are built without a can-execute observable, so they are always
            // enabled.
            LoadCommand = ReactiveCommand.CreateFromObservable(Load);
            ContinueCommand = ReactiveCommand.CreateFromObservable(Close);
            BackCommand = ReactiveCommand.CreateFromObservable(Back, CanBackObservable);
            ApplyPromocodeCommand = ReactiveCommand.CreateFromObservable(ApplyPromocode, CanApplyPromocodeObservable);

            _disposables = new System.Reactive.Disposables.CompositeDisposable();

            // Together with the next subscription this shows one message at a time. The Where
            // filter stops a loop: writing an empty string to the other message does not pass its
            // filter, so nothing clears back.
            _disposables.Add(this.WhenAnyValue(vm => vm.InfoMessage)
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Subscribe(value => ErrorMessage = string.Empty));

            _disposables.Add(this.WhenAnyValue(vm => vm.ErrorMessage)
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Subscribe(value => InfoMessage = string.Empty));

            // Subscribing to ThrownExceptions lets ReactiveUI route a failing command body here to
            // be logged, instead of passing it to its default exception handler.
            _disposables.Add(LoadCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
            _disposables.Add(ContinueCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
            _disposables.Add(BackCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
            _disposables.Add(ApplyPromocodeCommand.ThrownExceptions.Subscribe(ex => { _logger.Error(ex, ex.Message); }));
        }

        #endregion constructor

        #region Implementation of IRoutableViewModel

        /// <summary>
        /// Url path segment.
        /// </summary>
        public string UrlPathSegment => "AnonymousPromocodeView";

        /// <summary>
        /// Host screen.
        /// </summary>
        public IScreen HostScreen { get; }

        #endregion Implementation of IRoutableViewModel

        #region Implementation of IScreen

        /// <summary>
        /// View manager.
        /// </summary>
        public IViewManager ViewManager { get; }

        /// <summary>
        /// Load command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> LoadCommand { get; }

        /// <summary>
        /// Continue command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

        /// <summary>
        /// Back command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> BackCommand { get; }

        /// <summary>
        /// Apply promocode command.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ApplyPromocodeCommand { get; }

        /// <summary>
        /// Back command can be executed.
        /// </summary>
        public IObservable<bool> CanBackObservable { get; }

        /// <summary>
        /// Apply promocode command can be executed.
        /// </summary>
        public IObservable<bool> CanApplyPromocodeObservable { get; }

        /// <summary>
        /// Router.
        /// </summary>
        public RoutingState Router { get; }

        #endregion Implementation of IScreen

        #region method

        /// <summary>
        /// Get info.
        /// </summary>
        /// <returns>Observable.</returns>
        public IObservable<Unit> Load()
        {
            // The body runs on a thread-pool task, so bound properties are written only inside
            // Dispatcher.Invoke.
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                try
                {
                    ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");

                    // Both properties get the same value. For a coupon "ABC", CanApplyPromocode
                    // gives false until the user changes Promocode to, say, "ABCD".
                    var coupon = _couponService.GetCoupon(_order);

                    Dispatcher.Invoke(() =>
                    {
                        Promocode = coupon;
                        OrderCoupon = coupon;
                    });
                }
                finally
                {
                    // Runs even when GetCoupon throws; that exception then reaches
                    // LoadCommand.ThrownExceptions and is logged.
                    ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");
                }
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Close.
        /// </summary>
        /// <returns>Observable.</returns>
        public IObservable<Unit> Close()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                // After this the message-clearing and exception-logging subscriptions no longer
                // run for this view model.
                _disposables.Dispose();

                // The window belongs to the UI thread, so it is closed through its Dispatcher.
                Dispatcher.Invoke(() =>
                {
                    ((AppRouterScreen) HostScreen).View.Close();
                });
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Back.
        /// </summary>
        /// <returns>Observable.</returns>
        public IObservable<Unit> Back()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                _disposables.Dispose();

                // Starts the host router's NavigateBack from the UI thread, leaving this screen.
                Dispatcher.Invoke(() => HostScreen.Router.NavigateBack.Execute().RunAsync());
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Apply promocode.
        /// </summary>
        /// <returns>Observable.</returns>
        public IObservable<Unit> ApplyPromocode()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                // Promocode is read from the background task; the returned status picks one of the
                // four branches below.
                var promocodeStatus = _loyaltyService.CheckPromocode(Promocode);
                
                if (promocodeStatus == LoyaltySailPlayService.PromocodeStatus.Ok)
                {
                    // Only an Ok status changes the order. Writing the returned coupon to
                    // OrderCoupon re-evaluates CanApplyPromocode, so if it equals Promocode,
                    // applying is disabled again.
                    var coupon = _couponService.AddCoupon(_order, Promocode, _operationService);

                    Dispatcher.Invoke(() =>
                    {
                        OrderCoupon = coupon;
                        InfoMessage = "Промокод был добавлен.";
                    });

                    // Dispatcher.Invoke has already returned, so InfoMessage holds the text just
                    // set when it is forwarded.
                    _operationService.AddWarningMessage(InfoMessage);
                }
                else if (promocodeStatus == LoyaltySailPlayService.PromocodeStatus.NotFound)
                {
                    Dispatcher.Invoke(() =>
                    {
                        ErrorMessage = "Промокод не был найден.";
                    });

                    _operationService.AddWarningMessage(ErrorMessage);
                }
                else if (promocodeStatus == LoyaltySailPlayService.PromocodeStatus.NotAvailable)
                {
                    Dispatcher.Invoke(() =>
                    {
                        ErrorMessage = "Промокод не доступен.";
                    });

                    _operationService.AddWarningMessage(ErrorMessage);
                }
                else
                {
                    // Any status other than Ok, NotFound or NotAvailable ends here.
                    Dispatcher.Invoke(() =>
                    {
                        ErrorMessage = "Промокод не был добавлен.";
                    });

                    _operationService.AddWarningMessage(ErrorMessage);
                }
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Ordinal string inequality: null against null gives false, null against "" gives true,
        /// and "ABC" against "abc" gives true.
        /// </summary>
        private bool CanApplyPromocode(string orderCoupon, string promocode)
        {
            return promocode != orderCoupon;
        }

        #endregion method
    }
}
