/*
 * Loads the points history of the customer attached to one order and exposes it as HistoryItems
 * for a routed view. LoadHistoryCommand runs LoadHistory, and ToProperty publishes each result on
 * the main-thread scheduler. Failures are logged through ThrownExceptions and leave the previous
 * list in place. No cache is involved, so every execution queries SailPlay again.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Plugin.App.Interfaces;
using Plugin.App.Models.SailPlay;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    public class PointsHistoryViewModel : ReactiveObject, IRoutableViewModel
    {
        #region Fields

        private readonly CompositeDisposable _disposables;
        
        private readonly ILogger _logger;
        
        private readonly IOrderUserService _orderUserService;

        private readonly ISailPlayUserService _sailPlayUserService;

        private readonly IOrder _order;

        private readonly ObservableAsPropertyHelper<IEnumerable<PointsHistoryRow>> _historyItems;
        #endregion

        #region Properties

        /// <summary>
        /// Relies on HostScreen being an AppRouterScreen. For any other IScreen the as cast gives
        /// null and this getter throws NullReferenceException.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;

        public string UrlPathSegment => "PointsHistoryView";

        public IScreen HostScreen { get; }

        /// <summary>
        /// Reads null until LoadHistoryCommand first completes successfully.
        /// </summary>
        public IEnumerable<PointsHistoryRow> HistoryItems => _historyItems.Value;

        public ReactiveCommand<Unit, IEnumerable<PointsHistoryRow>> LoadHistoryCommand { get; }

        #endregion

        #region Constructors

        public PointsHistoryViewModel(
            ILogger logger, 
            IOrderUserService orderUserService,
            ISailPlayUserService sailPlayUserService,
            IOrder order,
            IScreen screen
            )
        {
            _logger = logger;
            _orderUserService = orderUserService;
            _sailPlayUserService = sailPlayUserService;
            _order = order;
            HostScreen = screen;

            LoadHistoryCommand = ReactiveCommand.CreateFromObservable(LoadHistory);
            
            _historyItems = LoadHistoryCommand
                .ToProperty(this, x => x.HistoryItems, scheduler: RxApp.MainThreadScheduler);
            
            // Logging ThrownExceptions keeps a failed load away from ReactiveUI's default
            // exception handler.
            _disposables = new CompositeDisposable
            {
                LoadHistoryCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                })
            };
        }

        #endregion

        #region Commands

        public IObservable<IEnumerable<PointsHistoryRow>> LoadHistory()
        {
            // The user data lookup and GetPointsHistory run in a task from Task.Factory.StartNew.
            // StartAsync delivers the result on RxApp.MainThreadScheduler, matching
            // OrdersHistoryViewModel.
            return Observable.StartAsync(() =>
                Task.Factory.StartNew(() =>
                {
                    var userData = _orderUserService.GetUserData(_order);
                    
                    var historyItems = _sailPlayUserService.GetPointsHistory(userData);
                    
                    return historyItems;
                }), RxApp.MainThreadScheduler);
        }

        #endregion
    }
}
