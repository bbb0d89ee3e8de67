/*
 * Routed ReactiveUI screen that loads the SailPlay privileges of the customer tied to one order.
 * LoadPrivilegeCommand runs LoadPrivilege, which on a background task gets the phone for the order
 * from IOrderUserService. It then asks ISailPlayUserService for that phone's privileges. The
 * command's result becomes PrivilegeItems through an output property updated on the UI scheduler.
 * Nothing loads until the command is executed, and loading errors are only logged.
 */
using Plugin.App.Interfaces;
using Plugin.App.Models.SailPlay;
using ReactiveUI;
using Resto.Front.Api.Data.Orders;
using Serilog;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Plugin.Sdk.Wpf.ViewModels;
using System.Windows.Threading;

namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    public class UserPrivilegeViewModel : ReactiveObject, IRoutableViewModel
    {
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;

        private readonly IOrderUserService _orderUserService;
        private readonly ISailPlayUserService _sailPlayUserService;

        private readonly IOrder _order;
        private readonly ObservableAsPropertyHelper<IEnumerable<UserPrivilegeItem>> _privilegeItems;

        public UserPrivilegeViewModel(
            ILogger logger, 
            IOrderUserService orderUserService, 
            ISailPlayUserService sailPlayUserService, 
            IOrder order,
            IScreen screen)
        {
            _logger = logger;
            _orderUserService = orderUserService;
            _sailPlayUserService = sailPlayUserService;
            
            _order = order;
            HostScreen = screen;

            LoadPrivilegeCommand = ReactiveCommand.CreateFromObservable(LoadPrivilege);

            
            // PrivilegeItems is null until the first successful run. After a failed run it keeps
            // the last loaded list.
            _privilegeItems = LoadPrivilegeCommand.ToProperty(
                this, x => x.PrivilegeItems,
                scheduler: RxApp.MainThreadScheduler);

            _disposables = new CompositeDisposable();
            _disposables.Add(LoadPrivilegeCommand.ThrownExceptions.Subscribe(ex => 
            {
                _logger.Error(ex, ex.Message);
            }));
        }
        
        /// <summary>
        /// Precondition: HostScreen must be an AppRouterScreen with a view; for any other screen
        /// the cast yields null and reading this property throws.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen)
            .View.Dispatcher;

        public string UrlPathSegment => "UserPrivilegeView";
        public IScreen HostScreen { get; }

        public IEnumerable<UserPrivilegeItem> PrivilegeItems => _privilegeItems.Value;
        public ReactiveCommand<Unit, IEnumerable<UserPrivilegeItem>> LoadPrivilegeCommand { get; }

        public IObservable<IEnumerable<UserPrivilegeItem>> LoadPrivilege()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                // The phone always comes from the order given at construction, so each instance
                // serves only that one order.
                var phone = _orderUserService.GetUserPhone(_order);
                
                return _sailPlayUserService.GetUserPrivilegesByPhone(phone);
            }), RxApp.MainThreadScheduler);
        }
    }
}
