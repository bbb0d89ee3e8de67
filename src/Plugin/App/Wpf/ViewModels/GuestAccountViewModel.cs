/*
 * Base for routed screens that take a phone and a card; each subclass decides which input is valid
 * and which SailPlay call makes the account. Continue runs that call on a pool thread, adds the
 * returned guest to the order and navigates to the loyalty screen on the view's dispatcher. Errors
 * are logged and shown in the host, and a blank phone is refilled with a code from PhoneHelper.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Autofac;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// A screen that makes the guest's SailPlay account from a phone and a card, adds the guest to the order and goes on
    /// to the loyalty screen; when SailPlay makes no account, the user service has already told the cashier why.
    /// </summary>
    public abstract partial class GuestAccountViewModel : ReactiveObject, IRoutableViewModel
    {
        /// <summary>
        /// Holds this view model's own subscriptions to the phone and to both commands' errors.
        /// </summary>
        private readonly System.Reactive.Disposables.CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly IOrderUserService _orderUserService;
        private readonly IOperationService _operationService;
        private readonly IOrder _order;

        protected GuestAccountViewModel(
            ILogger logger,
            ISailPlayUserService sailPlayUserService,
            IOrderUserService orderUserService,
            IOperationService operationService,
            IViewManager viewManager,
            IOrder order,
            IScreen screen)
        {
            _logger = logger;
            SailPlayUserService = sailPlayUserService;
            _orderUserService = orderUserService;
            _operationService = operationService;
            _order = order;
            ViewManager = viewManager;
            HostScreen = screen;

            // Recomputed whenever Phone or Card changes; the result enables or disables
            // ContinueCommand.
            CanContinueObservable = this.WhenAnyValue(x => x.Phone, x => x.Card, CanContinue);

            CanBackObservable = this
                .WhenAnyValue(x => x.HostScreen.Router.NavigationStack.Count)
                .Select(count => count > 0);

            ContinueCommand = ReactiveCommand.CreateFromObservable(Continue, CanContinueObservable);
            BackCommand = ReactiveCommand.CreateFromObservable(() => HostScreen.Router.NavigateBack.Execute(), CanBackObservable);

            // Subscribing to ThrownExceptions logs command errors instead of leaving them to
            // ReactiveUI's default exception handler.
            _disposables = new System.Reactive.Disposables.CompositeDisposable
            {
                this.WhenAnyValue(x => x.Phone).Subscribe(OnPhoneChange),
                ContinueCommand.ThrownExceptions.Subscribe(OnError),
                BackCommand.ThrownExceptions.Subscribe(OnError)
            };
        }

        [Reactive]
        public partial string Phone { get; set; }

        [Reactive]
        public partial string Card { get; set; }

        /// <summary>
        /// HostScreen must be an AppRouterScreen, or this cast throws.
        /// </summary>
        public Dispatcher Dispatcher => ((AppRouterScreen)HostScreen).View.Dispatcher;

        public abstract string UrlPathSegment { get; }

        public IScreen HostScreen { get; }

        public IViewManager ViewManager { get; }

        public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

        public ReactiveCommand<Unit, IRoutableViewModel> BackCommand { get; }

        public IObservable<bool> CanContinueObservable { get; }

        public IObservable<bool> CanBackObservable { get; }

        protected ISailPlayUserService SailPlayUserService { get; }

        /// <summary>Makes the account in SailPlay; null when it was not made.</summary>
        protected abstract UserData CreateAccount();

        protected abstract bool CanContinue(string phone, string card);

        public IObservable<Unit> Continue()
        {
            // StartNew moves the SailPlay call off the UI thread. The command keeps executing
            // until the call ends, and the views use that to hide themselves.
            return Observable.StartAsync(() => Task.Factory.StartNew(OnContinueExecute), RxApp.MainThreadScheduler);
        }

        private void OnContinueExecute()
        {
            try
            {
                ViewManager.ChangeProgressBarMessage("Создание аккаунта гостя в SailPlay.");

                var userData = CreateAccount();
                // Null means no account was made: nothing is added and the screen stays open.
                if (userData != null)
                {
                    _orderUserService.AddUser(_order, userData, _operationService);

                    // Navigation must run on the UI thread; Invoke blocks this pool thread until
                    // it has run.
                    Dispatcher.Invoke(OnNavigateToLoyaltyView);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
                // The error is caught here, so the command itself completes and ThrownExceptions
                // never sees it.
                _operationService.AddErrorMessage(e.Message);
            }
            finally { ViewManager.ChangeProgressBarMessage("Подождите пожалуйста."); }
        }

        private void OnPhoneChange(string value)
        {
            // WhenAnyValue reports the current value at once, so a new screen starts with the
            // phone code, and clearing the field puts it back.
            if (string.IsNullOrWhiteSpace(value))
            {
                Dispatcher.Invoke(() => Phone = PhoneHelper.GetPhoneCode(_operationService));
            }
        }

        private void OnError(Exception ex) { _logger.Error(ex, ex.Message); }

        private void OnNavigateToLoyaltyView()
        {
            // The loyalty screen gets the same order, operation service, view manager and host
            // screen, and is pushed onto the router.
            HostScreen.Router.Navigate.Execute(
                PluginContext.Container.Resolve<LoyaltyViewModel>(
                    new NamedParameter("operationService", _operationService),
                    new NamedParameter("viewManager", ViewManager),
                    new NamedParameter("order", _order),
                    new NamedParameter("screen", HostScreen)));
        }
    }
}
