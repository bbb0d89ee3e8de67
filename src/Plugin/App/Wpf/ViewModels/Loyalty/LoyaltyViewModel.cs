/*
 * Drives a loyalty screen for one order. It loads the customer's name, phone, points balance,
 * point cap and current coupon, lets the operator apply points or a promocode, and hosts its own
 * router for sub-pages such as offers, order history, points history and privileges. Each command
 * wraps a Task.Factory.StartNew body in Observable.StartAsync on the main-thread scheduler, makes
 * blocking service calls on the background task, and writes bound properties through the host
 * view's Dispatcher. Load must run first, because LoadTags reads the Phone that Load sets. Close
 * and Back dispose the shared subscriptions, so order-change reactions and command error logging
 * stop after either runs.
 */
using Autofac;
using Clients.SailPlay.Models;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Wpf.ViewModels.Loyalty
{
	public partial class LoyaltyViewModel : ReactiveObject, IRoutableViewModel, IScreen
	{
		/// <summary>
		/// Holds the two message-clearing links, the error-logging subscription for every command,
		/// and the order-change subscription; Close and Back dispose it.
		/// </summary>
		private readonly CompositeDisposable _disposables;
		private readonly ILogger _logger;
		/// <summary>
		/// Two constructor parameters of the same type are kept apart: provisional-point calls go
		/// through this field, while GetPointsMax and CheckPromocode go through _loyaltyService.
		/// </summary>
		private readonly ILoyaltySailPlayService _loyaltySailPlayService;
		private readonly IOrderCouponService _couponService;
		private readonly ICredentials _credentials;
		private readonly IOrderUserService _userService;
		private readonly IOrderPaymentService _paymentService;
		private readonly ISailPlayUserService _sailPlayUserService;
		private readonly ILoyaltySailPlayService _loyaltyService;
		private readonly IOperationService _operationService;
		private readonly IOrder _order;
		/// <summary>
		/// Backs Tags with the latest result of LoadTagsCommand, delivered on the main-thread
		/// scheduler.
		/// </summary>
		private readonly ObservableAsPropertyHelper<IEnumerable<string>> _tags;

		public LoyaltyViewModel(ILogger logger,
			ILoyaltySailPlayService loyaltySailPlayService,
			IOrderCouponService couponService,
			ICredentials credentials,
			INotificationService notificationService,
			IOrderUserService userService,
			IOrderPaymentService paymentService,
			ISailPlayUserService sailPlayUserService,
			ILoyaltySailPlayService loyaltyService,
			IOperationService operationService,
			IViewManager viewManager,
			IOrder order,
			IScreen screen)
		{
			_logger = logger;
			_loyaltySailPlayService = loyaltySailPlayService;
			_couponService = couponService;
			_credentials = credentials;
			_userService = userService;
			_paymentService = paymentService;
			_sailPlayUserService = sailPlayUserService;
			_loyaltyService = loyaltyService;
			_operationService = operationService;
			ViewManager = viewManager;
			_order = order;
			HostScreen = screen;

			// Back is enabled only while the host router has something on its navigation stack; a
			// count of 0 yields false.
			CanBackObservable = this.WhenAnyValue(x => x.HostScreen.Router.NavigationStack.Count)
				.Select(count => count > 0);

			// Applying points is enabled only when the entered Points differs from what is already
			// applied; for example, 50 against 50 disables the command until the value is edited.
			CanApplyPointsObservable = this.WhenAnyValue(
				x => x.AppliedPoints,
				x => x.Points,
				CanApplyPoints);

			// Applying a promocode is enabled only when the typed text differs from the coupon
			// already on the order.
			CanApplyPromocodeObservable = this.WhenAnyValue(
				x => x.OrderCoupon,
				x => x.Promocode,
				CanApplyPromocode);

			LoadCommand = ReactiveCommand.CreateFromObservable(Load);
			LoadTagsCommand = ReactiveCommand.CreateFromObservable(LoadTags);
			ShowOrdersHistoryCommand = ReactiveCommand.CreateFromObservable(ShowOrdersHistory);
			ShowPointsHistoryCommand = ReactiveCommand.CreateFromObservable(ShowPointsHistory);
			ShowPrivilegeCommand = ReactiveCommand.CreateFromObservable(ShowPrivilege);
			ShowOffersCommand = ReactiveCommand.CreateFromObservable(ShowOffers);
			CloseCommand = ReactiveCommand.CreateFromObservable(Close);
			BackCommand = ReactiveCommand.CreateFromObservable(Back, CanBackObservable);
			ApplyPointsCommand = ReactiveCommand.CreateFromObservable(ApplyPoints, CanApplyPointsObservable);
			ApplyPromocodeCommand = ReactiveCommand.CreateFromObservable(ApplyPromocode, CanApplyPromocodeObservable);

			// Created after the commands because ToProperty subscribes to LoadTagsCommand, which
			// must already exist.
			_tags = LoadTagsCommand.ToProperty(this, x => x.Tags, scheduler: RxApp.MainThreadScheduler);

			// The first two links keep the messages exclusive: a non-blank InfoMessage clears
			// ErrorMessage and the reverse. The blank filter stops the cleared value from
			// triggering the other link, so they never loop.
			_disposables = new CompositeDisposable
			{
				this.WhenAnyValue(vm => vm.InfoMessage)
					.Where(item => !string.IsNullOrWhiteSpace(item))
					.Subscribe(value => ErrorMessage = string.Empty),

				this.WhenAnyValue(vm => vm.ErrorMessage)
					.Where(item => !string.IsNullOrWhiteSpace(item))
					.Subscribe(value => InfoMessage = string.Empty),

				LoadCommand.ThrownExceptions
					.Subscribe(ex =>
					{
						// Every command's ThrownExceptions is subscribed, so a failed service call
						// is only logged and never reaches the UI as a message.
						_logger.Error(ex, ex.Message);
					}),

				LoadTagsCommand.ThrownExceptions
					.Subscribe(ex =>
					{
						_logger.Error(ex, ex.Message);
					}),

				ShowOffersCommand.ThrownExceptions
					.Subscribe(ex =>
					{
						_logger.Error(ex, ex.Message);
					}),

				ShowOrdersHistoryCommand.ThrownExceptions
					.Subscribe(ex =>
					{
						_logger.Error(ex, ex.Message);
					}),

				ShowPointsHistoryCommand.ThrownExceptions
					.Subscribe(ex =>
					{
						_logger.Error(ex, ex.Message);
					}),

				ShowPrivilegeCommand.ThrownExceptions
					.Subscribe(ex =>
					{
						_logger.Error(ex, ex.Message);
					}),

				CloseCommand.ThrownExceptions
					.Subscribe(ex =>
					{
						_logger.Error(ex, ex.Message);
					}),

				BackCommand.ThrownExceptions
					.Subscribe(ex =>
					{
						_logger.Error(ex, ex.Message);
					}),

				ApplyPointsCommand.ThrownExceptions
					.Subscribe(ex =>
					{
						_logger.Error(ex, ex.Message);
					}),

				ApplyPromocodeCommand.ThrownExceptions
					.Subscribe(ex =>
					{
						_logger.Error(ex, ex.Message);
					}),

				notificationService.OrderChanged
					.Where(item => item.Entity.Id == _order.Id)
					.Subscribe(OnOrderChanged)
			};
		}

		/// <summary>
		/// Source-generated properties raise change notifications, which is what the WhenAnyValue
		/// guards and the message links observe.
		/// </summary>
		[Reactive]
		public partial string FirstName { get; set; }
		[Reactive]
		public partial string MiddleName { get; set; }
		[Reactive]
		public partial string Phone { get; set; }
		[Reactive]
		public partial decimal PointsBalance { get; set; }
		[Reactive]
		public partial decimal MaxPoints { get; set; }
		[Reactive]
		public partial decimal Points { get; set; }
		[Reactive]
		public partial decimal AppliedPoints { get; set; }
		[Reactive]
		public partial string Promocode { get; set; }
		[Reactive]
		public partial string OrderCoupon { get; set; }
		[Reactive]
		public partial string ErrorMessage { get; set; }
		[Reactive]
		public partial string InfoMessage { get; set; }

		[Reactive]
		public partial bool IsShowOffers { get; set; }
		[Reactive]
		public partial bool IsShowOrdersHistory { get; set; }
		[Reactive]
		public partial bool IsShowPointsHistory { get; set; }
		[Reactive]
		public partial bool IsShowPrivilege { get; set; }

		/// <summary>
		/// Casts HostScreen to AppRouterScreen, so a different IScreen throws InvalidCastException.
		/// Every background task uses this dispatcher to write bound properties on the UI thread.
		/// </summary>
		public System.Windows.Threading.Dispatcher Dispatcher => ((AppRouterScreen)HostScreen).View.Dispatcher;
		public string UrlPathSegment => "LoyaltyView";
		public IScreen HostScreen { get; }
		public IViewManager ViewManager { get; }

		public IEnumerable<string> Tags => _tags.Value;

		public ReactiveCommand<Unit, Unit> LoadCommand { get; }
		public ReactiveCommand<Unit, IEnumerable<string>> LoadTagsCommand { get; }
		public ReactiveCommand<Unit, Unit> ShowOffersCommand { get; }
		public ReactiveCommand<Unit, Unit> ShowOrdersHistoryCommand { get; }
		public ReactiveCommand<Unit, Unit> ShowPointsHistoryCommand { get; }
		public ReactiveCommand<Unit, Unit> ShowPrivilegeCommand { get; }
		public ReactiveCommand<Unit, Unit> CloseCommand { get; }
		public ReactiveCommand<Unit, Unit> BackCommand { get; }
		public ReactiveCommand<Unit, Unit> ApplyPointsCommand { get; }
		public ReactiveCommand<Unit, Unit> ApplyPromocodeCommand { get; }

		public IObservable<bool> CanBackObservable { get; }
		public IObservable<bool> CanApplyPointsObservable { get; }
		public IObservable<bool> CanApplyPromocodeObservable { get; }
		/// <summary>
		/// Router is this view model's own routing state as an IScreen. The Show commands reset it,
		/// so at most one child page is on its stack.
		/// </summary>
		public RoutingState Router { get; } = new RoutingState();

		/// <summary>
		/// The four service calls run on a background task, then all properties are set in one
		/// Dispatcher.Invoke. The finally block restores the generic progress message even when a
		/// call throws.
		/// </summary>
		public IObservable<Unit> Load()
		{
			return Observable
			   .StartAsync(() =>
			   {
				   return Task.Factory
					   .StartNew(() =>
					   {
						   try
						   {
							   ViewManager.ChangeProgressBarMessage("Получение информации о пользователе.");

							   var user = _userService.GetUserData(_order);
							   var points = _loyaltySailPlayService.GetProvisionalPoints(_order);
							   var pointsMax = _loyaltyService.GetPointsMax(_order);
							   var coupon = _couponService.GetCoupon(_order);

							   Dispatcher.Invoke(() =>
							   {
								   FirstName = user.FirstName;
								   MiddleName = user.MiddleName;
								   // Strips every "+" and prefixes one, so "123" and "+123" both
								   // become "+123". A null phone throws here and faults Load.
								   Phone = "+" + user.Phone.Replace("+", "");
								   PointsBalance = user.Points.Total;
								   MaxPoints = pointsMax;
								   // Points shows the provisional points already applied when they
								   // are above zero, otherwise the cap. For example, 0 applied
								   // with a cap of 300 gives Points 300 and AppliedPoints 0,
								   // enabling Apply. With 120 applied, Points and AppliedPoints
								   // are both 120, so Apply stays disabled.
								   Points = points > decimal.Zero ? points : pointsMax;
								   AppliedPoints = points;
								   // Setting both to the same coupon keeps ApplyPromocode disabled
								   // until the text is edited.
								   Promocode = coupon;
								   OrderCoupon = coupon;

								   // These visibility flags are assigned only here, with offers
								   // shown first.
								   IsShowOffers = true;
								   IsShowOrdersHistory = false;
								   IsShowPointsHistory = false;
								   IsShowPrivilege = false;
							   });
						   }
						   finally
						   {
							   ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");
						   }
					   }).ContinueWith(task =>
					   {
						   // Rethrows any failure from the load task, so the observable faults
						   // into LoadCommand's error log and tags are only requested after a
						   // successful load.
						   task.GetAwaiter().GetResult();
						   // Started without awaiting; failures surface through
						   // LoadTagsCommand.ThrownExceptions.
						   LoadTagsCommand.Execute().RunAsync();
					   });
			   }, RxApp.MainThreadScheduler);
		}

		public IObservable<IEnumerable<string>> LoadTags()
		{
			return Observable
				.StartAsync(() =>
				{
					return Task.Factory
						.StartNew(() =>
						{
							try
							{
								ViewManager.ChangeProgressBarMessage("Получение тегов пользователя.");

								// Reads Phone from the background thread; before Load has run it
								// is still unset.
								var tags = _sailPlayUserService.GetTagsByPhone(Phone);

								return tags;
							}
							finally
							{
								ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");
							}
						});
				}, RxApp.MainThreadScheduler);
		}

		public IObservable<Unit> Close()
		{
			return Observable
				.StartAsync(() =>
				{
					return Task.Factory.StartNew(() =>
					{
						// Disposing before closing stops order-change handling and command error
						// logging for this instance.
						_disposables.Dispose();

						Dispatcher.Invoke(() =>
						{
							((AppRouterScreen)HostScreen).View.Close();
						});
					});
				}, RxApp.MainThreadScheduler);
		}

		public IObservable<Unit> Back()
		{
			return Observable
				.StartAsync(() =>
				{
					return Task.Factory.StartNew(() =>
					{
						_disposables.Dispose();

						Dispatcher.Invoke(() =>
						{
							// Navigates the host router back; this instance's subscriptions are
							// already disposed, so it no longer reacts to order changes.
							HostScreen.Router.NavigateBack.Execute().RunAsync();
						});
					});
				}, RxApp.MainThreadScheduler);
		}

		public IObservable<Unit> ShowPointsHistory()
		{
			return Observable
				.StartAsync(() =>
				{
					return Task.Factory.StartNew(() =>
					{
						Dispatcher.Invoke(() =>
						{
							// Each Show command resolves its child view model from the container,
							// passing the order and this instance as "screen" so the child
							// navigates inside this router. NavigateAndReset clears the previous
							// child page.
							Router.NavigateAndReset.Execute(
								PluginContext.Container.Resolve<PointsHistoryViewModel>(new NamedParameter("order", _order), new NamedParameter("screen", this)));
						});
					});
				}, RxApp.MainThreadScheduler);
		}

		public IObservable<Unit> ShowOrdersHistory()
		{
			return Observable
				.StartAsync(() =>
				{
					return Task.Factory.StartNew(() =>
					{
						Dispatcher.Invoke(() =>
						{
							Router.NavigateAndReset.Execute(
								PluginContext.Container.Resolve<OrdersHistoryViewModel>(new NamedParameter("order", _order), new NamedParameter("screen", this)));
						});
					});
				}, RxApp.MainThreadScheduler);
		}

		public IObservable<Unit> ShowPrivilege()
		{
			return Observable
				.StartAsync(() =>
				{
					return Task.Factory.StartNew(() =>
					{
						Dispatcher.Invoke(() =>
						{
							Router.NavigateAndReset.Execute(
								PluginContext.Container.Resolve<UserPrivilegeViewModel>(new NamedParameter("order", _order), new NamedParameter("screen", this)));
						});
					});
				}, RxApp.MainThreadScheduler);
		}

		public IObservable<Unit> ShowOffers()
		{
			return Observable
				.StartAsync(() =>
				{
					return Task.Factory.StartNew(() =>
					{
						Dispatcher.Invoke(() =>
						{
							// Offers also receive the operation service, unlike the other child
							// pages.
							Router.NavigateAndReset.Execute(
								PluginContext.Container.Resolve<OffersViewModel>(new NamedParameter("operationService", _operationService), new NamedParameter("order", _order), new NamedParameter("screen", this)));
						});
					});
				}, RxApp.MainThreadScheduler);
		}

		public IObservable<Unit> ApplyPoints()
		{
			return Observable
				.StartAsync(() =>
				{
					return Task.Factory.StartNew(() =>
					{
						// Caps the request at MaxPoints; entering 500 with a cap of 300 applies
						// 300 and rewrites Points to 300.
						var points = Points > MaxPoints ? MaxPoints : Points;
						_loyaltySailPlayService.AddProvisionalPoints(points, _order);
						// AppliedPoints is read back from the service rather than copied, so the
						// screen shows what the service holds after the add.
						var provisionalPoints = _loyaltySailPlayService.GetProvisionalPoints(_order);

						Dispatcher.Invoke(() =>
						{
							Points = points;
							AppliedPoints = provisionalPoints;
						});
					});
				}, RxApp.MainThreadScheduler);
		}

		public IObservable<Unit> ApplyPromocode()
		{
			return Observable
				.StartAsync(() =>
				{
					return Task.Factory.StartNew(() =>
					{
						// Every outcome is both shown on screen and passed to AddWarningMessage.
						// Only Ok changes the order.
						var status = _loyaltyService.CheckPromocode(Promocode);

						if (status == LoyaltySailPlayService.PromocodeStatus.Ok)
						{
							var coupon = _couponService.AddCoupon(_order, Promocode, _operationService);

							Dispatcher.Invoke(() =>
							{
								// Recording the added coupon as OrderCoupon makes it equal to
								// Promocode, which disables the command again.
								OrderCoupon = coupon;
								InfoMessage = "Промокод был добавлен.";
							});

							// Dispatcher.Invoke is synchronous, so InfoMessage already holds the
							// new text when it is read here.
							_operationService.AddWarningMessage(InfoMessage);
						}
						else if (status == LoyaltySailPlayService.PromocodeStatus.NotFound)
						{
							Dispatcher.Invoke(() =>
							{
								ErrorMessage = "Промокод не был найден.";
							});

							_operationService.AddWarningMessage(ErrorMessage);
						}
						else if (status == LoyaltySailPlayService.PromocodeStatus.NotAvailable)
						{
							Dispatcher.Invoke(() =>
							{
								ErrorMessage = "Промокод не доступен.";
							});

							_operationService.AddWarningMessage(ErrorMessage);
						}
						else
						{
							Dispatcher.Invoke(() =>
							{
								ErrorMessage = "Промокод не был добавлен.";
							});

							_operationService.AddWarningMessage(ErrorMessage);
						}
					});
				}, RxApp.MainThreadScheduler);
		}

		private bool CanApplyPromocode(string orderCoupon, string promocode)
		{
			// Plain string inequality; two nulls compare equal, so the command is disabled before
			// anything is loaded.
			return promocode != orderCoupon;
		}

		private bool CanApplyPoints(decimal appliedPoints, decimal points)
		{
			return points != appliedPoints;
		}

		/// <summary>
		/// Receives change events only for this order, filtered by id in the constructor. It
		/// re-reads the order, recomputes the cap, clears provisional points and resets Points to
		/// the new cap. The work runs in an unobserved Task.Run, so errors are caught and logged
		/// here.
		/// </summary>
		private void OnOrderChanged(EntityChangedEventArgs<IOrder> entity)
		{
			Task.Run(() =>
			{
				try
				{
					var order = _operationService.GetOrderById(entity.Entity.Id);
					var pointsMax = _loyaltyService.GetPointsMax(order);
					var coupon = _couponService.GetCoupon(_order);

					_loyaltySailPlayService.ClearProvisionalPoints(_order);

					Dispatcher.Invoke(() =>
					{
						OrderCoupon = coupon;
						MaxPoints = pointsMax;
						// Reads back the MaxPoints value assigned just above, so Points equals
						// pointsMax.
						Points = MaxPoints;
					});
				}
				catch (Exception ex)
				{
					_logger.Error(ex, ex.Message);
				}
			});
		}
	}
}
