/*
 * Applies loyalty discounts and bonus-point payments to an order based on a SailPlay purchase
 * calculation. GetCalc sends the order's cart, coupon and customer phone or card to the purchase
 * client and caches a successful result per order id and revision. GetDiscount, GetPointsMax and
 * AddOrUpdatePayments derive their amounts from that result. Points the user chose to spend are
 * held in the app cache, keyed by order and first customer, and capped at the calculated maximum.
 * AddOrUpdatePayments removes the existing points and discount payments, recalculates, then adds
 * fresh items in one edit session. SendOrder and DeleteOrder create or remove the remote purchase,
 * and CheckPromocode classifies a coupon.
 */
using LazyCache;
using RestSharp;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Extensions.SailPlay;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using CartPosition = Clients.SailPlay.Models.PurchaseCartPosition;
using IPromocodeClient = Clients.SailPlay.Interfaces.IPromocodeClient;
using IPurchaseClient = Clients.SailPlay.Interfaces.IPurchaseClient;
using ICredentials = Resto.Front.Api.Data.Security.ICredentials;

namespace Plugin.App.Services.SailPlay
{
    public sealed class LoyaltySailPlayService : ILoyaltySailPlayService
    {
        /// <summary>
        /// Result of CheckPromocode. NotFound covers both a failed search and a search with no
        /// exact number match, while NotAvailable means the code exists but cannot be applied.
        /// </summary>
        public enum PromocodeStatus
        {
            Ok,
            NotFound,
            NotAvailable
        }

        private readonly ILogger _logger;
        private readonly IAppCache _appCache;
        private readonly ICredentials _credentials;
        private readonly IPromocodeClient _promocodeClient;
        private readonly IOrderPaymentService _paymentService;
        private readonly IOrderUserService _orderUserService;
        private readonly IOperationService _operationService;
        private readonly IPurchaseClient _purchaseClient;

        public LoyaltySailPlayService(
            ILogger logger,
            IAppCache appCache,
            ICredentials credentials,
            IPromocodeClient promocodeClient,
            IOrderPaymentService paymentService,
            IOrderUserService orderUserService,
            IOperationService operationService,
            IPurchaseClient purchaseClient)
        {
            _logger            = logger;
            _appCache          = appCache;
            _credentials       = credentials;
            _promocodeClient   = promocodeClient;
            _paymentService    = paymentService;
            _orderUserService  = orderUserService;
            _operationService  = operationService;
            _purchaseClient    = purchaseClient;
        }

        /// <summary>
        /// Rebuilds the loyalty payments from scratch. Each step re-reads the order because every
        /// deletion changes it, and the payment lookups and GetCalc must see the current state.
        /// </summary>
        public void AddOrUpdatePayments(IOrder order, IOperationService operationService)
        {
            // The caller's order object may be stale, so this works on the current copy from the
            // operation service.
            order = operationService.GetOrderById(order.Id);

            if (_paymentService.GetPointsCount(order) > decimal.Zero)
            {
                IPaymentType pointsType = _paymentService.GetPointPaymentType();
                // First cannot fail here, because a positive count means at least one payment of
                // this type exists.
                IPaymentItem pointPayment = order.Payments.First(item => item.Type.Id == pointsType.Id);
                operationService.DeletePaymentItem(pointPayment, order, _credentials);
            }

            // The points deletion changed the order, so reload before inspecting the discount
            // payments.
            order = operationService.GetOrderById(order.Id);

            if (_paymentService.GetDiscountCount(order) > decimal.Zero)
            {
                IPaymentType discountType = _paymentService.GetDiscountPaymentType();
                IPaymentItem discountPayment = order.Payments.First(item => item.Type.Id == discountType.Id);
                operationService.DeletePaymentItem(discountPayment, order, _credentials);
            }

            // The cache key in GetCalc includes the revision, so an order changed by the deletions
            // is calculated afresh instead of reusing an older result.
            order = operationService.GetOrderById(order.Id);

            CalcData? calcData = GetCalc(order);
            // Without a calculation no payment is added, but the deletions above have already been
            // applied.
            if (calcData is null) throw new TimeoutException();
            decimal oldPrice = calcData.Cart.Positions.Select(i => i.Price).Sum();
            decimal newPrice = calcData.Cart.Positions.Select(i => i.NewPrice).Sum();
            // Example: positions priced 500 and 300 with new prices 450 and 300 give a discount of
            // 800 - 750 = 50.
            decimal discount = oldPrice - newPrice;

            // Read back the capped value stored by AddProvisionalPoints. If nothing is stored it
            // reads as zero, so AddPoints adds nothing.
            decimal points = GetProvisionalPoints(order);

            _logger.Information("Old SailPlay cart price: {OldPrice}", oldPrice);
            _logger.Information("New cart price from SailPlay: {NewPrice}", newPrice);
            _logger.Information("Sum of points for substitution in receipt: {Points}", points);
            _logger.Information("Estimated discount amount for substitution in receipt: {Discount}", discount);

            // Points and discount go into a single session so they are submitted together by one
            // SubmitChanges call.
            IEditSession editSession = operationService.CreateEditSession();

            order = operationService.GetOrderById(order.Id);
            AddPoints(order, points, editSession);
            // Both helpers skip amounts that are not positive and log failures instead of
            // throwing.
            AddDiscount(order, discount, editSession);
            
            try
            {
                // An InvalidOperationException from submitting is logged at information level and
                // not rethrown.
                operationService.SubmitChanges(_credentials, editSession);
            }
            catch (InvalidOperationException exc)
            {
                _logger.Information(exc.Message);
            }
        }

        /// <summary>
        /// Stores how many points to spend on this order, capped by the calculated maximum. For
        /// example, a request for 300 with a maximum of 120 stores 120. The key includes the first
        /// customer id, so switching the customer leaves the stored points behind under the old
        /// key.
        /// </summary>
        public void AddProvisionalPoints(decimal points, IOrder order)
        {
            // The lock spans the maximum lookup and the write, so GetCalc may run its remote
            // request while the lock is held.
            lock (_appCache)
            {
                decimal max = GetPointsMax(order);
                points = points > max ? max : points;
                _appCache.Add($"Provisional points {order.Id} {order.CustomerIds?.FirstOrDefault()}",
                    points);
            }
        }

        public decimal GetProvisionalPoints(IOrder order)
        {
            lock (_appCache)
            {
                // The key format must match the one in AddProvisionalPoints and
                // ClearProvisionalPoints exactly, or the points are not found.
                return _appCache.Get<decimal>($"Provisional points {order.Id} {order.CustomerIds?.FirstOrDefault()}");
            }
        }

        public void ClearProvisionalPoints(IOrder order)
        {
            lock (_appCache)
            {
                _appCache.Remove($"Provisional points {order.Id} {order.CustomerIds?.FirstOrDefault()}");
            }
        }

        public CalcData? GetCalc(IOrder order)
        {
            // Returns null when the order no longer exists.
            order = _operationService.TryGetOrderById(order.Id);
            if (order is null) return null;

            // The key changes with every revision, so any edit to the order forces a new
            // calculation.
            string cacheId = string.Format("{0} {1} {2}", nameof(GetCalc), order.Id, order.Revision);
            return _appCache.GetOrAdd(cacheId, entry =>
            {
                var queryParams =
                    new Dictionary<CalcParam, object>
                    {
                        { CalcParam.Cart, order.Items.GetCart() },
                        { CalcParam.Test, 1 },
                        { CalcParam.Promocodes, GetPromocodes(order) }
                    };
                string phone = _orderUserService.GetUserPhone(order);
                string card = _orderUserService.GetUserCard(order);
                // Phone takes precedence over card. If neither is set, the request carries no user
                // identifier.
                if (!string.IsNullOrWhiteSpace(phone))
                    queryParams.Add(CalcParam.Phone, phone);
                else if (!string.IsNullOrWhiteSpace(card))
                    queryParams.Add(CalcParam.IikoCardId, card);

                CalcData? data = _purchaseClient.Calc(queryParams).Data;
                if (data is not null && data.Status == ResponceStatus.Success)
                {
                    // Successful results stay cached for one minute for this revision.
                    entry.AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(1);
                    return data;
                }

                // Failed or empty responses expire at once, so null is not kept and the next call
                // retries the request.
                entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
                return null;
            });
        }

        /// <summary>
        /// Returns the cart total minus the discounted total from the calculation, or zero when the
        /// calculation, cart or positions are missing.
        /// </summary>
        public decimal GetDiscount(IOrder order)
        {
            CalcData? calcData = GetCalc(order);
            if (calcData is null) return decimal.Zero;
            if (calcData.Cart is null) return decimal.Zero;
            if (calcData.Cart.Positions is null) return decimal.Zero;
            decimal oldPrice = calcData.Cart.Positions.Select(i => i.Price).Sum();
            decimal newPrice = calcData.Cart.Positions.Select(i => i.NewPrice).Sum();
            decimal discount = oldPrice - newPrice;

            _logger.Information("Old SailPlay cart price: {OldPrice}", oldPrice);
            _logger.Information("New cart price from SailPlay: {NewPrice}", newPrice);
            _logger.Information("Estimated discount amount for substitution in receipt: {Discount}", discount);
            return discount;
        }

        /// <summary>
        /// Maximum number of points the user may spend on this cart according to the calculation,
        /// or zero when there is no calculation or cart.
        /// </summary>
        public decimal GetPointsMax(IOrder order)
        {
            CalcData? calcData = GetCalc(order);
            if (calcData is null) return decimal.Zero;
            if (calcData.Cart is null) return decimal.Zero;
            return calcData.Cart.TotalDiscountPointsMaxForUser;
        }

        /// <summary>
        /// Searches for the code, passing the phone as the user identifier even when it is null.
        /// </summary>
        public PromocodeStatus CheckPromocode(string promocode, string? phone = null)
        {
            var promocodeResult = _promocodeClient.SearchPromocode
                (promocode, new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, phone));
            if (promocodeResult is null
                || promocodeResult.StatusCode is HttpStatusCode.BadRequest
                || promocodeResult.Data?.Status is not ResponceStatus.Success)
                return PromocodeStatus.NotFound;

            // Only an entry whose number equals the input with ordinal, case-sensitive comparison
            // counts as a match.
            Promocode? item = promocodeResult.Data?.Promocodes.FirstOrDefault(item => item.Number.Equals(promocode));
            if (item is null)
                return PromocodeStatus.NotFound;

            if (item.CanBeApplied)
                return PromocodeStatus.Ok;
            else
                return PromocodeStatus.NotAvailable;
        }

        /// <summary>
        /// Deletes the remote purchase by the order number and returns the response content, or
        /// null when there is no response or no content.
        /// </summary>
        public DeletedPurchaseResponceContent? DeleteOrder(IOrder order)
        {
            RestResponse<DeletedPurchaseResponceContent> responce =
                _purchaseClient.DeletePurchase(order.GetOrderNum());
            if (responce is null) return null;
            if (responce.Data is null) return null;
            return responce.Data;
        }

        /// <summary>
        /// Registers the order as a purchase, sending the points paid, the order number as vendor
        /// code, the coupon and the cart.
        /// </summary>
        public PurchaseResponceContent? SendOrder(IOrder order)
        {
            order = _operationService.TryGetOrderById(order.Id);
            var queryParams = new Dictionary<CreatePurchaseParam, object>
            {
                { CreatePurchaseParam.PointsSpent, (int)_paymentService.GetPointsCount(order) },
                { CreatePurchaseParam.VendorCode, order.GetOrderNum() },
                { CreatePurchaseParam.Promocodes, GetPromocodes(order) },
                { CreatePurchaseParam.Cart, order.Items.GetCart() },
                { CreatePurchaseParam.Test, 1 }
            };

            KeyValuePair<UserIdParam, object> userId;
            string phone = _orderUserService.GetUserPhone(order);
            string card = _orderUserService.GetUserCard(order);

            // Same phone-then-card choice as in GetCalc. With neither, a default pair is passed.
            if (!string.IsNullOrWhiteSpace(phone))
                userId = new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, phone);
            else if (!string.IsNullOrWhiteSpace(card))
                userId = new KeyValuePair<UserIdParam, object>(UserIdParam.IikoCardId, card);
            else userId = new KeyValuePair<UserIdParam, object>();

            RestResponse<PurchaseResponceContent> responce =
                _purchaseClient.CreatePurchase(queryParams, userId);
            if (responce is null) return null;
            if (responce.Data is null) return null;
            return responce.Data;
        }

        /// <summary>
        /// Wraps the order's coupon in a one-element array, or returns null when the coupon is
        /// blank.
        /// </summary>
        private string[]? GetPromocodes(IOrder order)
        {
            if (!string.IsNullOrWhiteSpace(order.IikoCard51Info.Coupon))
                return new string[] { order.IikoCard51Info.Coupon };
            return null;
        }

        /// <summary>
        /// Adds a discount payment to the session only for a positive amount. Each item gets a
        /// fresh GUID as custom data.
        /// </summary>
        private void AddDiscount(IOrder order, decimal discount, IEditSession editSession)
        {
            if (discount > decimal.Zero)
            {
                try
                {
                    IPaymentType paymentType = _paymentService.GetDiscountPaymentType();
                    editSession.AddPaymentItem(
                        discount,
                        new ExternalPaymentItemAdditionalData { CustomData = Guid.NewGuid().ToString() },
                        paymentType,
                        order);

                    _logger.Information("A discount was added to the order in the amount of: {Discount}",
                        discount);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to add discount: {ErrorMessage}", e.Message);
                }
            }
        }

        /// <summary>
        /// Adds a points payment to the session only for a positive amount. Each item gets a fresh
        /// GUID, and errors are logged rather than thrown.
        /// </summary>
        private void AddPoints(IOrder order, decimal points, IEditSession editSession)
        {
            if (points > decimal.Zero)
            {
                try
                {
                    IPaymentType paymentType = _paymentService.GetPointPaymentType();
                    editSession.AddPaymentItem(
                        points,
                        new ExternalPaymentItemAdditionalData { CustomData = Guid.NewGuid().ToString() },
                        paymentType,
                        order);

                    _logger.Information("A bonus type has been added to the order in the amount of: {Points}",
                        points);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to add bonus points: {ErrorMessage}", e.Message);
                }
            }
        }
    }
}
