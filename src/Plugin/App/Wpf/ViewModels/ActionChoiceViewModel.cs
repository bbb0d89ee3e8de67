/*
 * Shows the loyalty actions for one order and carries out the pick. Four commands build the next
 * view model through the Autofac container, passing this instance's view manager, operation
 * service, order and host screen, and push it onto the host screen's router. The other two run on
 * the WPF dispatcher of the hosting AppRouterScreen and close its window. Paying first detaches
 * the user from the order and clears provisional points; closing reports an
 * OperationCanceledException through the error callback. Exceptions thrown by any command are
 * logged, not rethrown.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Autofac;
using Plugin.App.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Wpf.ViewModels
{
	public class ActionChoiceViewModel : ReactiveObject, IRoutableViewModel
	{
		private readonly CompositeDisposable _disposables;
		private readonly ILogger _logger;
		private readonly IOrderUserService _orderUserService;
		private readonly IOrderPaymentService _paymentService;
		private readonly IOrderCouponService _couponService;
		private readonly ILoyaltySailPlayService _loyaltySailPlayService;
		private readonly IOperationService _operationService;
		private readonly IViewManager _viewManager;
		private readonly IOrder _order;
		/// <summary>
		/// Callback through which the caller learns of failures; Close uses it to signal
		/// cancellation, and of the navigation targets only the check-in view model receives it.
		/// </summary>
		private readonly Action<Exception> _onError;
		
		public ActionChoiceViewModel(ILogger logger, IOrderUserService orderUserService, IOrderPaymentService paymentService, IOrderCouponService couponService, ILoyaltySailPlayService loyaltySailPlayService, IOperationService operationService, IViewManager viewManager, IOrder order, Action<Exception> onError, IScreen screen)
		{
			_logger = logger;
			_orderUserService = orderUserService;
			_paymentService = paymentService;
			_couponService = couponService;
			_loyaltySailPlayService = loyaltySailPlayService;
			_operationService = operationService;
			_viewManager = viewManager;
			_order = order;
			_onError = onError;
			HostScreen = screen;

			// The method is called again on every execution, so each run resolves a fresh view
			// model from the container.
			GuestCheckinCommand = ReactiveCommand.CreateFromObservable(GuestCheckin);
			GuestRegistrationCommand = ReactiveCommand.CreateFromObservable(GuestRegistration);
			IssueGuestCardCommand = ReactiveCommand.CreateFromObservable(IssueGuestCard);
			AnonymousPromoCodeCommand = ReactiveCommand.CreateFromObservable(AnonymousPromoCode);
			ToPayCommand = ReactiveCommand.CreateFromObservable(ToPay);
			CloseCommand = ReactiveCommand.CreateFromObservable(Close);
			
			_disposables = new CompositeDisposable();
			// Subscribing to ThrownExceptions keeps a failing execution from reaching ReactiveUI's
			// default exception handler; the error is only written to the log.
			_disposables.Add(GuestCheckinCommand.ThrownExceptions.Subscribe(ex =>
			{
				_logger.Error(ex, ex.Message);
			}));
			_disposables.Add(GuestRegistrationCommand.ThrownExceptions.Subscribe(ex =>
			{
				_logger.Error(ex, ex.Message);
			}));
			_disposables.Add(IssueGuestCardCommand.ThrownExceptions.Subscribe(ex =>
			{
				_logger.Error(ex, ex.Message);
			}));
			_disposables.Add(AnonymousPromoCodeCommand.ThrownExceptions.Subscribe(ex =>
			{
				_logger.Error(ex, ex.Message);
			}));
			_disposables.Add(ToPayCommand.ThrownExceptions.Subscribe(ex =>
			{
				_logger.Error(ex, ex.Message);
			}));
			_disposables.Add(CloseCommand.ThrownExceptions.Subscribe(ex =>
			{
				_logger.Error(ex, ex.Message);
			}));
		}

		/// <summary>
		/// HostScreen must be an AppRouterScreen with a view; otherwise the cast yields null and
		/// reading this property throws.
		/// </summary>
		public System.Windows.Threading.Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;

		public string UrlPathSegment => "ActionChoiceView";

		public IScreen HostScreen { get; }
		
		public ReactiveCommand<Unit, IRoutableViewModel> GuestCheckinCommand { get; }
		public ReactiveCommand<Unit, IRoutableViewModel> GuestRegistrationCommand { get; }
		public ReactiveCommand<Unit, IRoutableViewModel> IssueGuestCardCommand { get; }
		public ReactiveCommand<Unit, IRoutableViewModel> AnonymousPromoCodeCommand { get; }
		public ReactiveCommand<Unit, Unit> ToPayCommand { get; }
		public ReactiveCommand<Unit, Unit> CloseCommand { get; }
		
		/// <summary>
		/// Autofac matches each NamedParameter to the constructor parameter of the same name, so
		/// renaming a parameter in the target view model makes the container try to resolve that
		/// argument on its own. The observable emits the view model once the router has pushed it.
		/// </summary>
		public IObservable<IRoutableViewModel> GuestCheckin()
		{
			return HostScreen.Router.Navigate.Execute(
				PluginContext.Container.Resolve<GuestCheckinViewModel>(
					new NamedParameter("viewManager", _viewManager),
					new NamedParameter("operationService", _operationService),
					new NamedParameter("order", _order),
					new NamedParameter("onError", _onError),
					new NamedParameter("screen", HostScreen)));
		}

		public IObservable<IRoutableViewModel> GuestRegistration()
		{
			return HostScreen.Router.Navigate.Execute(
				PluginContext.Container.Resolve<GuestRegistrationViewModel>(
					new NamedParameter("viewManager", _viewManager),
					new NamedParameter("operationService", _operationService),
					new NamedParameter("order", _order),
					new NamedParameter("screen", HostScreen)));
		}

		public IObservable<IRoutableViewModel> IssueGuestCard()
		{
			return HostScreen.Router.Navigate.Execute(
				PluginContext.Container.Resolve<IssueGuestCardViewModel>(
					new NamedParameter("viewManager", _viewManager),
					new NamedParameter("operationService", _operationService),
					new NamedParameter("order", _order),
					new NamedParameter("screen", HostScreen)));
		}

		public IObservable<IRoutableViewModel> AnonymousPromoCode()
		{
			return HostScreen.Router.Navigate.Execute(
				PluginContext.Container.Resolve<AnonymousPromocodeViewModel>(
					new NamedParameter("viewManager", _viewManager),
					new NamedParameter("operationService", _operationService),
					new NamedParameter("order", _order),
					new NamedParameter("screen", HostScreen)));
		}


		/// <summary>
		/// The task starts on the thread pool, but Dispatcher.Invoke runs the work synchronously on
		/// the view's UI thread, so the task completes only after the window has closed; completion
		/// is then delivered on RxApp.MainThreadScheduler.
		/// </summary>
		public IObservable<Unit> ToPay()
		{
			return Observable.StartAsync (() =>
				System.Threading.Tasks.Task.Factory.StartNew(() =>
				{
					Dispatcher.Invoke(() =>
					{
						// The user is removed and the provisional points cleared before the window
						// closes, all within one dispatcher call.
						_orderUserService.DeleteUser(_order, _operationService);
						_loyaltySailPlayService.ClearProvisionalPoints(_order);
						(HostScreen as AppRouterScreen).View.Close();
					});
				}), RxApp.MainThreadScheduler);
		}

		public IObservable<Unit> Close()
		{
			return Observable.StartAsync (() =>
				System.Threading.Tasks.Task.Factory.StartNew(() =>
				{
					Dispatcher.Invoke(() =>
					{
						// The cancellation is handed to the caller's callback instead of being
						// thrown, so it never reaches this command's ThrownExceptions.
						_onError.Invoke(new OperationCanceledException());
						(HostScreen as AppRouterScreen).View.Close();
					});
				}), RxApp.MainThreadScheduler);
		}
	}
}
