/*
 * Resolves a front product from an identifier that is either a GUID or a product number, and
 * caches number lookups in the shared app cache. A number lookup first gets a dictionary from
 * number to product id, building it from all products when the cache has none. It then caches the
 * product found for that number. A product-change notification, subscribed to in the constructor,
 * evicts both the changed product's cached lookup and the whole dictionary, so the next lookup
 * rebuilds them. Dispose ends that subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.App.Interfaces;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Serilog;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using RestSharp;
using Resto.Front.Api.Data.Assortment;
using System.Reactive.Linq;
using Resto.Front.Api.Data.Common;

namespace Plugin.App.Services.SailPlay
{
    public sealed class ProductService : IProductService, IDisposable
    {
        private readonly IAppCache _appCache;
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;
        private readonly IDisposable _subscription;

        public ProductService(
            IAppCache appCache,
            IOperationService operationService,
            INotificationService notificationService,
            ILogger logger)
        {
            _appCache = appCache;
            _operationService = operationService;
            _logger = logger;

            _subscription = notificationService.ProductChanged
                .Subscribe(OnProductChanged);
        }

        public IProduct GetProductByIdentifier(string identifier)
        {
            // A string that parses as a GUID is treated as a product id; any other string is
            // looked up as a product number.
            if (Guid.TryParse(identifier, out var productId))
            {
                return _operationService.TryGetProductById(productId);
            }
            
            return GetProductByNumber(identifier);
        }

        public IProduct GetProductByNumber(string number)
        {
            const string cacheKey = "GetProductByNumber";
            const string searchDictionaryKey = "All pair product id to number";
            
            // The outer key holds one cached result per number, e.g. "GetProductByNumber 100". The
            // inner key holds the single shared dictionary that every number lookup reads.
            return _appCache.GetOrAdd($"{cacheKey} {number}", (_) =>
            {
                var dictionary = _appCache.GetOrAdd(searchDictionaryKey, entry =>
                {
                    // Products are grouped by number, and only numbers held by exactly one product
                    // enter the dictionary. For example, two products numbered 100 and one
                    // numbered 200 give a dictionary holding only 200, so a lookup of 100 returns
                    // null and the duplicates are logged as a warning.
                    var groups = _operationService.GetAllProducts()
                        .Select(item => new {Id = item.Id, Number = item.Number, Name = item.Name})
                        .GroupBy(item => item.Number);

                    var problemProducts = groups.Where(item => item.Count() > 1);
                    var uniqueProducts = groups.Where(item => item.Count() == 1).SelectMany(item => item);

                    if (problemProducts.Any())
                    {
                        _logger.Warning("Problem products:{ProblemProducts}", problemProducts.ToJson(Formatting.Indented));
                    }

                    // The dictionary expires one hour after it is built, so it is rebuilt then
                    // even if no change notification arrives.
                    entry.AbsoluteExpiration = DateTimeOffset.Now.AddHours(1);

                    return uniqueProducts.ToDictionary(item => item.Number, item => item.Id);
                });

                return dictionary.TryGetValue(number, out var productId) 
                    ? _operationService.GetProductById(productId) 
                    : null;
            });
        }

        /// <summary>
        /// The key strings must match those in GetProductByNumber, or the stale entries would stay
        /// cached. Exceptions are logged here rather than thrown back into the notification
        /// subscription.
        /// </summary>
        private void OnProductChanged(IProduct product)
        {
            const string cacheKey = "GetProductByNumber";
            const string searchDictionaryKey = "All pair product id to number";
            
            try
            {
                _appCache.Remove($"{cacheKey} {product.Number}");
                _appCache.Remove(searchDictionaryKey);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        public void Dispose() => _subscription.Dispose();
    }
}
