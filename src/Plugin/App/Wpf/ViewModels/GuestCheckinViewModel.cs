/*
 * Runs a routed WPF screen that identifies the guest of an order by phone or card before moving on
 * to the loyalty screen. Load fills the fields from the user already attached to the order,
 * preferring the phone. Continue is enabled when either field passes its validator; it looks the
 * guest up in SailPlay by phone if Phone is not blank and otherwise by card, attaches the result
 * to the order and navigates the host router to a LoyaltyViewModel resolved from the container.
 * Work runs on thread-pool tasks, property writes go through the view's Dispatcher, and failures
 * are logged and reported as operation-service messages. An empty Phone is refilled with a phone
 * code from PhoneHelper.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels.Loyalty;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Validators;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Threading;

namespace Plugin.App.Wpf.ViewModels
{
    public partial class GuestCheckinViewModel : ReactiveObject, IRoutableViewModel
    {
        #region property

        private readonly System.Reactive.Disposables.CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderUserService _orderUserService;
        private readonly IOperationService _operationService;
        private readonly IOrder _order;
        private readonly Action<Exception> _onError;

        [Reactive]
        public partial string Phone { get; set; }

        [Reactive]
        public partial string Card { get; set; }

        /// <summary>
        /// Requires HostScreen to be an AppRouterScreen whose View already exists, because
        /// OnPhoneChange uses it during construction.
        /// </summary>
        public Dispatcher Dispatcher => ((AppRouterScreen)HostScreen).View.Dispatcher;

        #endregion property

        #region constructor

        public GuestCheckinViewModel(
            ILogger logger,
            ISailPlayUserService sailPlayUserService,
            IOrderUserService orderUserService,
            IOperationService operationService,
            IViewManager viewManager,
            IOrder order,
            Action<Exception> onError,
            IScreen screen)
        {
            _logger = logger;
            _sailPlayUserService = sailPlayUserService;
            _orderUserService = orderUserService;
            _operationService = operationService;
            _order = order;
            _onError = onError;
            ViewManager = viewManager;
            HostScreen = screen;

            // CanContinue is re-run on each change of Phone or Card.
            CanContinueObservable = this.WhenAnyValue(x => x.Phone, x => x.Card, CanContinue);

            CanBackObservable = this
                .WhenAnyValue(x => x.HostScreen.Router.NavigationStack.Count)
                .Select(count => count > 0);

            LoadCommand = ReactiveCommand.CreateFromObservable(Load);
            ContinueCommand = ReactiveCommand.CreateFromObservable(Continue, CanContinueObservable);
            // Returns the view model that the host router's NavigateBack produces; it is enabled
            // only while the navigation stack has at least one entry.
            BackCommand = ReactiveCommand.CreateFromObservable(() => HostScreen.Router.NavigateBack.Execute(), CanBackObservable);

            // WhenAnyValue emits the current Phone at once, so a null Phone at construction is
            // replaced by the phone code straight away.
            _disposables = new System.Reactive.Disposables.CompositeDisposable
            {
                this.WhenAnyValue(x => x.Phone).Subscribe(OnPhoneChange),
                LoadCommand.ThrownExceptions.Subscribe(OnError),
                ContinueCommand.ThrownExceptions.Subscribe(OnError),
                BackCommand.ThrownExceptions.Subscribe(OnError)
            };
        }

        #endregion constructor

        #region IRoutableViewModel

        /// <summary>
        /// Url path segment.
        /// </summary>
        public string UrlPathSegment => "GuestCheckinView";

        /// <summary>
        /// Host screen.
        /// </summary>
        public IScreen HostScreen { get; }

        #endregion IRoutableViewModel

        #region commands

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
        public ReactiveCommand<Unit, IRoutableViewModel> BackCommand { get; }

        /// <summary>
        /// Continue command can be executed.
        /// </summary>
        public IObservable<bool> CanContinueObservable { get; }

        /// <summary>
        /// Back command can be executed.
        /// </summary>
        public IObservable<bool> CanBackObservable { get; }

        #endregion commands

        #region method

        /// <summary>
        /// Get info.
        /// </summary>
        /// <returns>Unit.</returns>
        public IObservable<Unit> Load()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                try
                {
                    // Progress text is shown while the order's user phone and card are read.
                    ViewManager.ChangeProgressBarMessage("Получение информации о добавленном в заказ пользователе.");

                    var phone = _orderUserService.GetUserPhone(_order);
                    var card = _orderUserService.GetUserCard(_order);

                    Dispatcher.Invoke(() =>
                        {
                            // Phone wins over card: if both are present, Phone is kept and Card is
                            // cleared. Setting Phone to an empty string fires OnPhoneChange, which
                            // writes the phone code back into Phone.
                            if (!string.IsNullOrWhiteSpace(phone))
                            {
                                Phone = phone;
                                Card = string.Empty;
                            }
                            else if (!string.IsNullOrWhiteSpace(card))
                            {
                                Card = card;
                                Phone = string.Empty;
                            }
                            else
                            {
                                Phone = string.Empty;
                                Card = string.Empty;
                            }
                        });
                }
                catch (Exception e)
                {
                    // Failures are caught and logged here, so they do not reach
                    // LoadCommand.ThrownExceptions.
                    _logger.Error(e, e.Message);
                }
                finally { ViewManager.ChangeProgressBarMessage("Подождите пожалуйста."); }
            }), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Continue command.
        /// </summary>
        /// <returns>Unit.</returns>
        public IObservable<Unit> Continue()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(OnContinueExecute), RxApp.MainThreadScheduler);
        }

        internal bool CanContinue(string phone, string card)
        {
            // New validator instances are created on each evaluation. Either one valid field
            // enables Continue, even if the other holds invalid text.
            var validPhone = new PhoneValidator().Validate(phone).IsValid;
            var validCard = new CardNumberValidator().Validate(card).IsValid;

            return validPhone || validCard;
        }

        /// <summary>
        /// Blank or whitespace input is replaced with the code from PhoneHelper, so after any
        /// change Phone is not left blank.
        /// </summary>
        private void OnPhoneChange(string value)
        {
            var result = value;

            if (string.IsNullOrWhiteSpace(result))
            {
                Dispatcher.Invoke(() => Phone = PhoneHelper.GetPhoneCode(_operationService));
            }
            else if (result != value)
            {
                Dispatcher.Invoke(() => Phone = result);
            }
        }

        private void OnError(Exception ex) { _logger.Error(ex, ex.Message); }
        private void OnUnhandledError(Exception ex) { _logger.Error(ex, ex.Message); }

        /// <summary>
        /// Phone is checked before Card, so a non-blank Phone decides the lookup even when a card
        /// is entered.
        /// </summary>
        private void OnContinueExecute()
        {
            try
            {
                Clients.SailPlay.Models.UserData userData = null;

                if (!string.IsNullOrWhiteSpace(Phone))
                {
                    ViewManager.ChangeProgressBarMessage("Получение информации о пользователе через номер телефона.");

                    userData = _sailPlayUserService.GetUserDataByPhone(Phone);
                }
                else if (!string.IsNullOrWhiteSpace(Card))
                {
                    ViewManager.ChangeProgressBarMessage("Получение информации о пользователе через номер карты.");

                    userData = _sailPlayUserService.GetUserData(Card);
                }
                else { _operationService.AddErrorMessage("Для продолжени необходимо ввести номер телефона или карты."); }

                // A user is attached only for a non-null response whose Status is Success.
                if (userData == null || userData.Status != Clients.SailPlay.Enums.ResponceStatus.Success) { _operationService.AddErrorMessage("Неудалось получить информацию о госте."); }
                else
                {
                    // The user is attached before navigation, so the loyalty screen opens for an
                    // order that already has this guest.
                    _orderUserService.AddUser(_order, userData, _operationService);

                    Dispatcher.Invoke(OnNavigateToLoyaltyView);
                }
            }
            catch (Exception e)
            {
                // Failures are logged and shown to the operator here, so they do not reach
                // ContinueCommand.ThrownExceptions. The finally block resets the progress text in
                // every case.
                _logger.Error(e, e.Message);
                _operationService.AddErrorMessage(e.Message);
            }
            finally { ViewManager.ChangeProgressBarMessage("Подождите пожалуйста."); }
        }

        private void OnNavigateToLoyaltyView()
        {
            // Autofac matches NamedParameter by constructor parameter name, so these names must
            // match LoyaltyViewModel's constructor. The new screen is pushed onto HostScreen's
            // router, which enables Back there.
            HostScreen.Router.Navigate.Execute(
                PluginContext.Container.Resolve<LoyaltyViewModel>(
                    new NamedParameter("operationService", _operationService),
                    new NamedParameter("viewManager", ViewManager),
                    new NamedParameter("order", _order),
                    new NamedParameter("screen", HostScreen)));
        }

        #endregion method
    }
}
