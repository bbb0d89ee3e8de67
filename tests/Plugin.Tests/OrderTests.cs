/*
 * Runs the plugin's order jobs against the test SailPlay server, with one guest holding 100 points
 * and two promo codes. The server's settings drive the expected numbers: 10% of each position's
 * price is earned as points, and points may cover at most 50% of the total. The tests cover
 * payment types and the cheque processor that exist only while the plugin runs, and refusal of
 * points and discount payments added by hand. They also cover check-in by phone or card, the
 * points cap, promo code checks, payments, the cheque's loyalty block and the sending of closed
 * orders.
 */
using System.Linq;
using System.Reactive.Subjects;
using Plugin.App.Extensions.SailPlay;
using Plugin.App.Interfaces;
using Plugin.App.Workers;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using SailPlay.Server;
using Xunit;
using PromocodeStatus = Plugin.App.Services.SailPlay.LoyaltySailPlayService.PromocodeStatus;

namespace Plugin.Tests
{
    /// <summary>The jobs on an order: guests, points and promo codes, payments, the cheque and the sending of closed orders.</summary>
    public class OrderTests
    {
        /// <summary>
        /// With these settings the server earns floor(10% of each position's price after discount).
        /// Spendable points are capped at half the total and at the guest's 100 points.
        /// </summary>
        internal static SailPlayData Data() => new SailPlayData
        {
            PointsPercent = 10,
            MaxPointsPercent = 50,
            Users = { new User { Id = 1, Phone = "79990000001", OriginUserId = "1000000001", FirstName = "Анна", MiddleName = "Сергеевна", Points = 100 } },
            Promocodes =
            {
                new Promocode { Number = "WELCOME10", DiscountPercent = 10 },
                new Promocode { Number = "EXPIRED", CanBeApplied = false, DiscountPercent = 20 }
            }
        };

        /// <summary>An order of two borsch (250 each) with Anna checked in, as the check-in screen leaves it.</summary>
        private static IOrder OrderWithGuest(PluginStand stand)
        {
            // Two portions at 250 make a total of 500, the figure the expectations below start
            // from.
            var order = stand.Host.CreateOrder((stand.Host.AddProduct("101", "Борщ", 250m), 2m));
            // The phone carries a plus; the test server keeps only the digits before matching, so
            // it still finds the user stored as 79990000001.
            var guest = stand.Resolve<ISailPlayUserService>().GetUserDataByPhone("+79990000001");
            stand.Resolve<IOrderUserService>().AddUser(order, guest, stand.Host);
            return stand.Host.GetOrderById(order.Id);
        }

        [Fact]
        public void Plugin_RegistersItsPaymentSystemsAndChequeProcessorWhileItRuns()
        {
            // The stand is not under using, because it is disposed midway to see what the plugin
            // leaves behind.
            var stand = new PluginStand(Data());
            var order = stand.Host.CreateOrder((stand.Host.AddProduct("101", "Борщ", 250m), 1m));
            var byHand = stand.Host.CreateEditSession();
            // A points payment with no additional data stands for one the cashier added by hand.
            byHand.AddPaymentItem(10m, null, stand.PointsType, order);
            stand.Resolve<IProductService>();

            // While it runs, the plugin adds one cheque part, refuses the hand-added payment and
            // logs its start.
            Assert.Single(stand.Host.PrintCheque(order));
            Assert.Throws<PaymentActionFailedException>(() => stand.Host.SubmitChanges(stand.Resolve<ICredentials>(), byHand));
            Assert.Contains("INFO Plugin started.", stand.Host.Log);

            // Credentials are taken before Dispose so that the same ones can submit the edit
            // afterwards.
            var credentials = stand.Resolve<ICredentials>();
            stand.Dispose();

            // After Dispose no cheque part comes back, the product-change subscription is gone and
            // the same edit goes through.
            Assert.Empty(stand.Host.PrintCheque(order));
            Assert.False(((Subject<IProduct>)stand.Host.ProductChanged).HasObservers);
            stand.Host.SubmitChanges(credentials, byHand);
            Assert.Single(stand.Host.GetOrderById(order.Id).Payments);
        }

        [Fact]
        public void PaymentProcessors_RefuseAPaymentAddedByHand_AcceptOneWithCustomData()
        {
            using var stand = new PluginStand(Data());
            var order = stand.Host.CreateOrder((stand.Host.AddProduct("101", "Борщ", 250m), 1m));
            var credentials = stand.Resolve<ICredentials>();

            foreach (var type in new[] { stand.PointsType, stand.DiscountType })
            {
                var byHand = stand.Host.CreateEditSession();
                // CustomData of a single space counts as added by hand, just as null does in the
                // test above; "42" is accepted.
                byHand.AddPaymentItem(10m, new ExternalPaymentItemAdditionalData { CustomData = " " }, type, order);
                var refused = Assert.Throws<PaymentActionFailedException>(() => stand.Host.SubmitChanges(credentials, byHand));
                Assert.Equal("Данный тип оплаты не может быть добавлен вручную.", refused.Message);

                var byPlugin = stand.Host.CreateEditSession();
                byPlugin.AddPaymentItem(10m, new ExternalPaymentItemAdditionalData { CustomData = "42" }, type, order);
                stand.Host.SubmitChanges(credentials, byPlugin);
            }

            // Both accepted payments stay on the order, the points first and then the discount.
            Assert.Equal(new[] { stand.PointsType.Id, stand.DiscountType.Id }, stand.Host.GetOrderById(order.Id).Payments.Select(item => item.Type.Id));
        }

        [Fact]
        public void CheckIn_AddsTheGuestFoundByPhoneOrCardToTheOrderAsOneClient()
        {
            using var stand = new PluginStand(Data());
            var users = stand.Resolve<ISailPlayUserService>();
            var orderUsers = stand.Resolve<IOrderUserService>();
            var borsch = stand.Host.AddProduct("101", "Борщ", 250m);

            Assert.Null(users.GetUserDataByPhone("79990000009"));

            var first = stand.Host.CreateOrder((borsch, 1m));
            // The guest is checked in once by phone with a plus and once by card number
            // (OriginUserId). Both must lead to the same single host client.
            orderUsers.AddUser(first, users.GetUserDataByPhone("+79990000001"), stand.Host);
            var second = stand.Host.CreateOrder((borsch, 1m));
            orderUsers.AddUser(second, users.GetUserData("1000000001"), stand.Host);

            var client = Assert.Single(stand.Host.Clients);
            // The client's name is the first and middle names joined by a space, and the card
            // number is the OriginUserId. The phone is still known for the order checked in by
            // card.
            Assert.Equal(("Анна Сергеевна", "1000000001"), (client.Name, client.CardNumber));
            Assert.Equal(new[] { client.Id }, stand.Host.GetOrderById(first.Id).CustomerIds);
            Assert.Equal(new[] { client.Id }, stand.Host.GetOrderById(second.Id).CustomerIds);
            Assert.Equal("79990000001", orderUsers.GetUserPhone(second));
        }

        [Fact]
        public void ProvisionalPoints_AreCappedByThePointsTheGuestMaySpend()
        {
            using var stand = new PluginStand(Data());
            var order = OrderWithGuest(stand);
            var loyalty = stand.Resolve<ILoyaltySailPlayService>();

            // The test server caps points at the lower of the guest's points and half the total.
            // Half of 500 is 250, but the guest holds 100, so the cap is 100.
            Assert.Equal(100m, loyalty.GetPointsMax(order));
            // 500 is cut to the cap of 100; the later 40 replaces that amount rather than adding
            // to it.
            loyalty.AddProvisionalPoints(500m, order);
            Assert.Equal(100m, loyalty.GetProvisionalPoints(order));
            loyalty.AddProvisionalPoints(40m, order);
            Assert.Equal(40m, loyalty.GetProvisionalPoints(order));
            loyalty.ClearProvisionalPoints(order);
            Assert.Equal(0m, loyalty.GetProvisionalPoints(order));
        }

        [Fact]
        public void Promocodes_AreCheckedInSailPlayAndSetAsTheOrdersCoupon()
        {
            using var stand = new PluginStand(Data());
            var loyalty = stand.Resolve<ILoyaltySailPlayService>();
            var coupons = stand.Resolve<IOrderCouponService>();
            var order = stand.Host.CreateOrder((stand.Host.AddProduct("101", "Борщ", 250m), 1m));

            // EXPIRED exists but cannot be applied, while UNKNOWN is not found at all.
            Assert.Equal(PromocodeStatus.Ok, loyalty.CheckPromocode("WELCOME10"));
            Assert.Equal(PromocodeStatus.NotAvailable, loyalty.CheckPromocode("EXPIRED"));
            Assert.Equal(PromocodeStatus.NotFound, loyalty.CheckPromocode("UNKNOWN"));

            // This order has no guest, yet the coupon is still set and read back from it.
            Assert.Equal("WELCOME10", coupons.AddCoupon(order, "WELCOME10", stand.Host));
            Assert.Equal("WELCOME10", coupons.GetCoupon(order));
        }

        [Fact]
        public void AddOrUpdatePayments_TurnsPointsAndDiscountIntoPayments_AndReplacesThem()
        {
            using var stand = new PluginStand(Data());
            var order = OrderWithGuest(stand);
            var loyalty = stand.Resolve<ILoyaltySailPlayService>();
            stand.Resolve<IOrderCouponService>().AddCoupon(order, "WELCOME10", stand.Host);
            loyalty.AddProvisionalPoints(40m, order);

            // Called twice: the second call must replace the payments, not add a second pair.
            loyalty.AddOrUpdatePayments(order, stand.Host);
            loyalty.AddOrUpdatePayments(order, stand.Host);

            var payments = stand.Host.GetOrderById(order.Id).Payments.Select(item => (item.Type.Id, item.Sum));
            // Points pay the 40 asked for; the discount is 10% of 500 from WELCOME10, which is 50.
            Assert.Equal(new[] { (stand.PointsType.Id, 40m), (stand.DiscountType.Id, 50m) }, payments);
        }

        [Fact]
        public void Cheque_ShowsTextBlocksDiscountsAndTheBonusesBeforeAndAfter()
        {
            using var stand = new PluginStand(Data());
            var order = OrderWithGuest(stand);
            var loyalty = stand.Resolve<ILoyaltySailPlayService>();
            stand.Resolve<IOrderCouponService>().AddCoupon(order, "WELCOME10", stand.Host);
            loyalty.AddProvisionalPoints(50m, order);
            loyalty.AddOrUpdatePayments(order, stand.Host);

            var markup = Assert.Single(Assert.Single(stand.Host.PrintCheque(order)).AfterCheque).Markup;
            // Each markup element becomes one line: a pair gives its left and right joined by a
            // space, and any other element gives its text.
            var lines = markup.Elements()
                .Select(item => item.Name == "pair" ? item.Attribute("left").Value + " " + item.Attribute("right").Value : item.Value)
                .ToList();

            // The server's text block for the applied code comes through unchanged.
            Assert.Contains("Промокод WELCOME10: скидка 10%", lines);
            Assert.Contains("Списано бонусов: -50", lines);
            // Sums go through string.Format so that the decimal separator follows the current
            // culture. The total discount is 50 points plus the 50 discount, which is 100.
            Assert.Contains("Скидка по акциям: " + string.Format("-{0:0.00}", 50m), lines);
            Assert.Contains(" Борщ " + string.Format("-{0:0.00}", 50m), lines);
            Assert.Contains("Итого скидка: " + string.Format("-{0:0.00}", 100m), lines);
            Assert.Contains("Бонусов (до операции): 100", lines);
            // Earned: 500 less 10% is 450, and 10% of that, floored, is 45. The balance after is
            // 100 - 50 + 45 = 95.
            Assert.Contains("Накоплено бонусов: 45", lines);
            Assert.Contains("Бонусов (после операции): 95", lines);
        }

        [Fact]
        public void SendOrdersWorker_SendsAClosedOrderOnce_WithThePointsSpent()
        {
            using var stand = new PluginStand(Data());
            var order = OrderWithGuest(stand);
            var loyalty = stand.Resolve<ILoyaltySailPlayService>();
            loyalty.AddProvisionalPoints(30m, order);
            loyalty.AddOrUpdatePayments(order, stand.Host);
            stand.Host.CloseOrder(order);
            var worker = stand.Resolve<SendOrdersWorker>();

            // The worker ticks twice; the closed order must still give one purchase.
            worker.Elapsed();
            worker.Elapsed();

            var purchase = Assert.Single(stand.SailPlay.Data.Purchases);
            // The purchase carries its 30 points and a price of 500, the whole cart with no promo
            // code. 10% of 500 earns 50, so the guest ends with 100 - 30 + 50 = 120.
            Assert.Equal((order.GetOrderNum(), 30, 500m), (purchase.OrderNum, purchase.PointsSpent, purchase.Price));
            Assert.Equal(100 - 30 + 50, stand.SailPlay.Data.Users.Single().Points);
            // CheckSended, stored on the order as the text True, marks the order as sent.
            Assert.Equal("True", stand.Host.TryGetOrderExternalDataByKey(order, "CheckSended"));
        }
    }
}
