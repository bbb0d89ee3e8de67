/*
 * Checks what the plugin reads about one guest from the test SailPlay server and turns into the
 * loyalty screen's data: tags, points and order histories, privileges, dishes stored as SKUs in
 * custom attributes, and personal promotions. Each test builds a fresh stand from the same data.
 * Several of its lists hold entries that must be left out next to the ones that must show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.App.Services.SailPlay;
using Plugin.App.Wpf.ViewModels.Loyalty;
using Resto.Front.Api.Data.Security;
using Serilog;
using SailPlay.Server;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>What the loyalty screen's tabs show of a guest: tags, histories, privileges, dishes and promotions.</summary>
    public class GuestInfoTests
    {
        private const string Phone = "79990000001";

        private static PluginStand Stand() => new PluginStand(new SailPlayData
        {
            Users =
            {
                new User
                {
                    // A balance of 250 is what the history below adds up to: 100 for registration,
                    // then 50 spent and 200 earned on the purchase.
                    Id = 1, Phone = Phone, FirstName = "Анна", Points = 250,
                    Tags = { new Tag { Name = "VIP" }, new Tag { Name = "Скрытый", IsCampaignsEvent = false } },
                    History =
                    {
                        new HistoryItem { Action = "registration", ActionDate = new DateTimeOffset(2026, 1, 10, 12, 0, 0, TimeSpan.Zero), Name = "Регистрация", PointsDelta = 100 },
                        new HistoryItem
                        {
                            Action = "purchase", ActionDate = new DateTimeOffset(2026, 2, 1, 19, 30, 0, TimeSpan.Zero), OrderNum = "0f8e6a1c-15",
                            Name = "Покупка", Price = 2000m, PointsDelta = 200, DebitedPointsDelta = 50
                        }
                    },
                    Attributes = { ["favourite_dish"] = "101, 102", ["recommended_dish"] = "103", ["bonus_dish"] = "104" },
                    ActionBalances =
                    {
                        new ActionBalance { Name = "Кофе в подарок", RemainingCount = 2 },
                        new ActionBalance { Name = "Скидка на день рождения", RemainingDiscount = 300 },
                        new ActionBalance { Name = "Неясная", RemainingCount = 1, RemainingQuantity = 1 }
                    }
                }
            },
            MarketingActions =
            {
                new MarketingAction { Name = "Десерт дня", Status = 2, Attributes = { ["Personal"] = "1" } },
                new MarketingAction { Name = "Купон на кофе", Status = 2, Attributes = { ["type"] = "coupon" } },
                new MarketingAction { Name = "Закончилась", Status = 1, Attributes = { ["Personal"] = "1" } },
                new MarketingAction { Name = "Не личная", Status = 2, Attributes = { ["Personal"] = "0", ["limit"] = "1" } },
                new MarketingAction { Name = "Для всех", Status = 2, Attributes = { ["type"] = "discount" } }
            }
        });

        [Fact]
        public void PointsHistory_HasTitlesDescriptionsAndTheRunningBalance()
        {
            using var stand = Stand();
            var users = stand.Resolve<ISailPlayUserService>();

            var rows = users.GetPointsHistory(users.GetUserDataByPhone(Phone));

            // Rows come newest first, each with the balance after it. Registration gives 100,
            // spending 50 on order 0f8e6a1c-15 leaves 50, and earning 200 on it gives 250. One
            // purchase yields two rows, titled with the part of the order number after the dash.
            Assert.Equal(
                new[]
                {
                    ("Заказ 15", "Баллов начислено", 200, 250),
                    ("Заказ 15", "Баллов потрачено", -50, 50),
                    ("Регистрация", "Регистрация", 100, 100)
                },
                rows.Select(row => (row.Title, row.Description, row.DeltaPoints.Value, row.CurrentPointBalance.Value)));
        }

        [Fact]
        public void OrdersHistory_ListsThePurchasesWithTheCashiersOrderNumbers()
        {
            using var stand = Stand();
            var users = stand.Resolve<ISailPlayUserService>();

            var row = Assert.Single(users.GetOrdersHistory(users.GetUserDataByPhone(Phone)));

            // The order number comes back as 15, the part after the dash. The price is formatted
            // with F2 in the current culture, so the expected text is built the same way rather
            // than written out.
            Assert.Equal((1, "15", 2000m.ToString("F2")), (row.Id, row.OrderNum, row.OrderPrice));
        }

        [Fact]
        public void Privileges_ShowTheActionsWithOneKindOfRemainder()
        {
            using var stand = Stand();

            var privileges = stand.Resolve<ISailPlayUserService>().GetUserPrivilegesByPhone(Phone);

            // Coffee has a count (postfix "шт. (чеков)") and the birthday action a discount sum
            // (postfix "р."). "Неясная" sets both a count and a quantity, and it must not appear.
            Assert.Equal(
                new[] { ("Кофе в подарок", 2, "шт. (чеков)"), ("Скидка на день рождения", 300, "р.") },
                privileges.Select(item => (item.Description, item.Count, item.CountPostfix)));
        }

        [Fact]
        public void Offers_MapEachAttributesDishesToProductsBySku_AndListPersonalPromotions()
        {
            using var stand = Stand();
            // Products are added under the SKUs stored in the guest's attributes, so that each SKU
            // can be turned back into a dish name.
            foreach (var (sku, name) in new[] { ("101", "Борщ"), ("102", "Пельмени"), ("103", "Морс"), ("104", "Блины") })
                stand.Host.AddProduct(sku, name, 100m);
            var users = stand.Resolve<ISailPlayUserService>();
            var products = stand.Resolve<IProductService>();
            IEnumerable<string> Dishes(string[] skus) => skus.Select(sku => products.GetProductByIdentifier(sku).Name);

            // The attribute is the one string "101, 102", and it must give two dishes in that
            // order.
            Assert.Equal(new[] { "Борщ", "Пельмени" }, Dishes(users.GetFavoriteProductsByPhone(Phone)));
            Assert.Equal(new[] { "Морс" }, Dishes(users.GetRecommendationProductsByPhone(Phone)));
            Assert.Equal(new[] { "Блины" }, Dishes(users.GetBonusProductsByPhone(Phone)));
            // Of the five actions, only the two with status 2 that are marked Personal = 1 or
            // typed coupon are expected. The ended one (status 1), the one with Personal = 0 and
            // the plain discount are left out.
            Assert.Equal(new[] { "Десерт дня", "Купон на кофе" }, users.GetPersonalActionsByPhone(Phone).Select(item => item.Description));
        }

        [Fact]
        public void OffersScreen_ShowsTheDishesThatSailPlayGaveTheGuestAfterALookThatFoundNone()
        {
            using var stand = Stand();
            foreach (var (sku, name) in new[] { ("101", "Борщ"), ("102", "Пельмени"), ("103", "Морс"), ("104", "Блины") })
                stand.Host.AddProduct(sku, name, 100m);
            // The attributes are set aside and emptied in the server data itself, so the first
            // look finds no dishes while the guest still exists.
            var attributes = stand.SailPlay.Data.Users[0].Attributes;
            stand.SailPlay.Data.Users[0].Attributes = new Dictionary<string, string>();
            var order = stand.Host.CreateOrder();
            stand.Resolve<IOrderUserService>().AddUser(order, stand.Resolve<ISailPlayUserService>().GetUserDataByPhone(Phone), stand.Host);
            var offers = new OffersViewModel(
                stand.Resolve<ILogger>(), stand.Resolve<IAppCache>(), stand.Resolve<ICredentials>(), stand.Resolve<IProductService>(),
                stand.Resolve<IOrderUserService>(), stand.Resolve<ISailPlayUserService>(), stand.Host, order, null);
            // Each Load returns an observable, and Wait blocks until its last value; names that
            // are null are dropped before comparing.
            IEnumerable<string>[] Look() => new[] { offers.LoadFavoriteDishes(), offers.LoadRecommendedDishes(), offers.LoadDishesForPoints() }
                .Select(dishes => dishes.Wait().Select(item => item.Name).Where(name => name != null)).ToArray();

            Assert.All(Look(), Assert.Empty);
            // Restoring the attributes is the only change before the second look, so that look
            // must ask SailPlay again instead of keeping the first, empty answer.
            stand.SailPlay.Data.Users[0].Attributes = attributes;

            Assert.Equal(new[] { new[] { "Борщ", "Пельмени" }, new[] { "Морс" }, new[] { "Блины" } }, Look());
        }

        [Fact]
        public void AnUnknownGuest_HasNoDishesOrPromotions_AndTheCashierIsToldThatNoDataWasSaved()
        {
            using var stand = Stand();
            var users = stand.Resolve<ISailPlayUserService>();

            // 79990000009 is not in the data. The lookups give empty results without telling the
            // cashier, while the update returns null and posts one error message, the only message
            // the host holds.
            Assert.Empty(users.GetFavoriteProductsByPhone("79990000009"));
            Assert.Empty(users.GetPersonalActionsByPhone("79990000009"));
            Assert.Null(((SailPlayUserService)users).UpdateUserDataByPhone("79990000009", newFirstName: "Ольга"));
            Assert.Equal(("error", "Не удалось сохранить данные пользователя. Вы можете пропустить этот этап."), Assert.Single(stand.Host.Messages));
        }

        [Fact]
        public void Tags_AreTheGuestsChainAndCampaignFlags()
        {
            using var stand = Stand();

            // The tag whose IsCampaignsEvent is false is left out, which leaves only VIP.
            Assert.Equal(new[] { "VIP" }, stand.Resolve<ISailPlayUserService>().GetTagsByPhone(Phone));
        }
    }
}
