/*
 * Shows four loyalty panels for the customer on one order: favourite dishes, recommended dishes,
 * dishes for points and personal promotion texts. Each panel has a ReactiveCommand built from one
 * Load method, and ToProperty turns that command's result into the bindable property, so the view
 * executes a command and binds to the matching property. Every load reads the customer's phone
 * through _orderUserService, asks _sailPlayUserService for data and keeps the result in _appCache
 * for 120 seconds when it holds something usable. The three dish loads share GetProducts, whose
 * padding makes each dish panel receive exactly three items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Clients.SailPlay.Models;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Interfaces;
using Plugin.App.Models.SailPlay;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    public class OffersViewModel : ReactiveObject, IRoutableViewModel
    {
        #region Fields

        /// <summary>
        /// Holds the ThrownExceptions subscriptions of the four commands.
        /// </summary>
        private readonly CompositeDisposable _disposables;

        private readonly ILogger _logger;

        private readonly IAppCache _appCache;

        private readonly IOrderUserService _orderUserService;

        private readonly ISailPlayUserService _sailPlayUserService;

        private readonly ICredentials _credentials;

        private readonly IProductService _productService;

        private readonly IOperationService _operationService;

        private readonly IOrder _order;

        /// <summary>
        /// Backs FavoriteDishes. The property reads null until LoadFavoriteDishesCommand first
        /// completes, and a failed run leaves the last value in place.
        /// </summary>
        private readonly ObservableAsPropertyHelper<IEnumerable<AddProductItem>> _favoriteDishes;
        
        private readonly ObservableAsPropertyHelper<IEnumerable<AddProductItem>> _recommendedDishes;
        
        private readonly ObservableAsPropertyHelper<IEnumerable<AddProductItem>> _dishesForPoints;
        
        private readonly ObservableAsPropertyHelper<IEnumerable<string>> _personalPromotions;

        #endregion

        #region Properties

        /// <summary>
        /// Relies on HostScreen being an AppRouterScreen. For any other IScreen the as cast gives
        /// null and this getter throws NullReferenceException.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;

        public string UrlPathSegment => "OffersView";

        public IScreen HostScreen { get; }

        public IEnumerable<AddProductItem> FavoriteDishes => _favoriteDishes.Value;
        
        public IEnumerable<AddProductItem> RecommendedDishes => _recommendedDishes.Value;
        
        public IEnumerable<AddProductItem> DishesForPoints => _dishesForPoints.Value;
        
        public IEnumerable<string> PersonalPromotions => _personalPromotions.Value;

        public ReactiveCommand<Unit, IEnumerable<AddProductItem>> LoadFavoriteDishesCommand { get; }
        
        public ReactiveCommand<Unit, IEnumerable<AddProductItem>> LoadRecommendedDishesCommand { get; }
        
        public ReactiveCommand<Unit, IEnumerable<AddProductItem>> LoadDishesForPointsCommand { get; }
        
        public ReactiveCommand<Unit, IEnumerable<string>> LoadPersonalPromotionsCommand { get; }

        #endregion

        #region Constructors

        public OffersViewModel(
            ILogger logger, 
            IAppCache appCache,
            ICredentials credentials,
            IProductService productService,
            IOrderUserService orderUserService,
            ISailPlayUserService sailPlayUserService,
            IOperationService operationService,
            IOrder order, 
            IScreen screen)
        {
            _logger = logger;
            _appCache = appCache;
            _credentials = credentials;
            _productService = productService;
            _orderUserService = orderUserService;
            _sailPlayUserService = sailPlayUserService;
            _operationService = operationService;
            _order = order;
            HostScreen = screen;

            // Each command calls its Load method again on every execution, so each run performs a
            // fresh cache lookup.
            LoadFavoriteDishesCommand = ReactiveCommand.CreateFromObservable(LoadFavoriteDishes);
            LoadRecommendedDishesCommand = ReactiveCommand.CreateFromObservable(LoadRecommendedDishes);
            LoadDishesForPointsCommand = ReactiveCommand.CreateFromObservable(LoadDishesForPoints);
            LoadPersonalPromotionsCommand = ReactiveCommand.CreateFromObservable(LoadPersonalPromotions);

            // ToProperty moves each command result onto RxApp.MainThreadScheduler before raising
            // the property change, because the loads deliver their results on
            // RxApp.TaskpoolScheduler.
            _favoriteDishes = LoadFavoriteDishesCommand
                .ToProperty(this, x => x.FavoriteDishes, scheduler: RxApp.MainThreadScheduler);
            
            _recommendedDishes = LoadRecommendedDishesCommand
                .ToProperty(this, x => x.RecommendedDishes, scheduler: RxApp.MainThreadScheduler);
            
            _dishesForPoints = LoadDishesForPointsCommand
                .ToProperty(this, x => x.DishesForPoints, scheduler: RxApp.MainThreadScheduler);
            
            _personalPromotions = LoadPersonalPromotionsCommand
                .ToProperty(this, x => x.PersonalPromotions, scheduler: RxApp.MainThreadScheduler);
            
            // Subscribing to ThrownExceptions sends a failing load to the log instead of to
            // ReactiveUI's default exception handler. The bound property keeps whatever it held
            // before.
            _disposables = new CompositeDisposable
            {
                LoadFavoriteDishesCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }),
                
                LoadRecommendedDishesCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }),
                
                LoadDishesForPointsCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }),
                
                LoadPersonalPromotionsCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }),
            };
        }

        #endregion

        #region Commands

        public IObservable<IEnumerable<AddProductItem>> LoadFavoriteDishes()
        {
            // The SailPlay and product lookups run inside a task from Task.Factory.StartNew, and
            // Observable.StartAsync delivers the result on RxApp.TaskpoolScheduler.
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
            {
                var userPhone = _orderUserService.GetUserPhone(_order);

                var cacheKey = $"{nameof(LoadFavoriteDishes)} {_order.Id} {userPhone}";
                
                // The factory runs only when the key is missing or its entry has expired;
                // otherwise the stored sequence is returned as it is.
                return _appCache.GetOrAdd(cacheKey, entry =>
                {
                    // Only this call reaches SailPlay. Its SKU array is captured by the deferred
                    // query that GetProducts returns.
                    var skus = _sailPlayUserService.GetFavoriteProductsByPhone(userPhone);

                    var products = GetProducts(skus);

                    // GetProducts is deferred, so this Any and every later enumeration of the
                    // cached result repeat the lookups through _productService. The padding
                    // entries from GetProducts are created without setting Name.
                    if (products.Any(item => item.Name != null))
                    {
                        entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(120);
                    }
                    else
                    {
                        // An absolute expiration of now marks the entry as expired at once, so the
                        // next load with the same key runs the factory again instead of reusing
                        // this result.
                        entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(0);
                    }
                    
                    // At least four padding entries follow the matches, so Take(3) always yields
                    // three items. One matched SKU gives [product, blank, blank], and no match
                    // gives three blanks.
                    return products.Take(3);
                });
            }),
            RxApp.TaskpoolScheduler);
        }
        
        public IObservable<IEnumerable<AddProductItem>> LoadRecommendedDishes()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
                {
                    var userPhone = _orderUserService.GetUserPhone(_order);

                    // Follows the same flow as LoadFavoriteDishes with SKUs from
                    // GetRecommendationProductsByPhone. The method name in the key keeps these
                    // entries apart from the other panels for the same order and phone.
                    var cacheKey = $"{nameof(LoadRecommendedDishes)} {_order.Id} {userPhone}";
                    
                    return _appCache.GetOrAdd(cacheKey, entry =>
                    {
                        var skus = _sailPlayUserService.GetRecommendationProductsByPhone(userPhone);

                        var products = GetProducts(skus);

                        if (products.Any(item => item.Name != null))
                        {
                            entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(120);
                        }
                        else
                        {
                            entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(0);
                        }

                        return products.Take(3);
                    });
                }),
                RxApp.TaskpoolScheduler);
        }
        
        public IObservable<IEnumerable<AddProductItem>> LoadDishesForPoints()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
                {
                    var userPhone = _orderUserService.GetUserPhone(_order);

                    // Follows the same flow as LoadFavoriteDishes with SKUs from
                    // GetBonusProductsByPhone, under a key prefixed with this method's name.
                    var cacheKey = $"{nameof(LoadDishesForPoints)} {_order.Id} {userPhone}";
                    
                    return _appCache.GetOrAdd(cacheKey, entry =>
                    {
                        var skus = _sailPlayUserService.GetBonusProductsByPhone(userPhone);

                        var products = GetProducts(skus);

                        if (products.Any(item => item.Name != null))
                        {
                            entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(120);
                        }
                        else
                        {
                            entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(0);
                        }
                        
                        return products.Take(3);
                    });
                }),
                RxApp.TaskpoolScheduler);
        }
        
        public IObservable<IEnumerable<string>> LoadPersonalPromotions()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() =>
                {
                    // Unlike the dish loads, this key uses the order's first customer id rather
                    // than the phone, so GetUserPhone runs only on a cache miss. With no
                    // customers, FirstOrDefault puts the element type's default value into the
                    // key.
                    var cacheKey = $"{nameof(LoadPersonalPromotions)} {_order.Id} {_order.CustomerIds.FirstOrDefault()}";
                    
                    return _appCache.GetOrAdd(cacheKey, entry =>
                    {
                        var userPhone = _orderUserService.GetUserPhone(_order);

                        var promotions = _sailPlayUserService.GetPersonalActionsByPhone(userPhone)
                            .Select(item => item.Description);

                        // Entries are kept for 120 seconds only if SailPlay returned at least one
                        // personal action.
                        if (promotions.Any())
                        {
                            entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(120);
                        }
                        else
                        {
                            // With no actions the entry expires at once.
                            entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(0);

                            // A single empty string is returned in this case, so the list shows
                            // one blank row rather than none.
                            promotions = promotions.Append(string.Empty);
                        }
                        
                        return promotions;
                    });
                }),
                RxApp.TaskpoolScheduler);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resolves each SKU with _productService.GetProductByIdentifier, drops SKUs that resolve
        /// to null, and maps the rest to AddProductItem rows carrying _credentials,
        /// _operationService and _order. Four blank AddProductItem entries always follow, so a
        /// caller taking three always gets three. Nothing runs until the result is enumerated, and
        /// each enumeration repeats the lookups. A null skus array throws ArgumentNullException
        /// right away from Select.
        /// </summary>
        internal IEnumerable<AddProductItem> GetProducts(string[] skus)
        {
            var products = skus.Select(sku => _productService.GetProductByIdentifier(sku))
                .Where(item => item != null)
                .Select(item => new AddProductItem
                {
                    Id = item.Id,
                    Name = item.Name,
                    Price = item.Price,
                    Credentials = _credentials,
                    OperationService = _operationService,
                    Order = _order
                })
                .Append(new AddProductItem())
                .Append(new AddProductItem())
                .Append(new AddProductItem())
                .Append(new AddProductItem());

            return products;
        }

        #endregion
    }
}
