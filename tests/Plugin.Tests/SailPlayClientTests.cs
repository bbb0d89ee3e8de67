/*
 * Drives the SailPlay HTTP clients directly against a local server seeded with one user who has
 * 100 points. Each test builds one sender and one login client, shared by the user and purchase
 * clients. All of them read the same config through closures. The tests check login with a wrong
 * key, lookup of an unknown phone, and a purchase followed by its deletion.
 */
using System.Collections.Generic;
using System.Linq;
using Clients.SailPlay.Clients;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using SailPlay.Server;
using Xunit;

namespace Plugin.Tests
{
    public class SailPlayClientTests
    {
        /// <summary>
        /// Looks the user up by phone with a leading plus while the seeded phone has none, and the
        /// lookups in these tests still find the user.
        /// </summary>
        private static readonly KeyValuePair<UserIdParam, object> Anna = new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, "+79990000001");

        private static SailPlayStand Stand() => new SailPlayStand(new SailPlayData
        {
            Users = { new User { Id = 1, Phone = "79990000001", FirstName = "Анна", Points = 100 } }
        });

        private static (UserClient Users, PurchaseClient Purchases) Clients(SailPlayConfig config)
        {
            var sender = new SenderClient(() => config);
            var login = new LoginClient(sender, () => config);
            return (new UserClient(sender, login, () => config), new PurchaseClient(sender, login, () => config));
        }

        [Fact]
        public void WrongDepartmentKey_GivesNoTokenAndFailedResponses()
        {
            using var stand = Stand();
            var config = stand.Config(key: "wrong");

            // A key that does not match the department's yields no token, and a user call then
            // comes back with an Error status in its body.
            Assert.Null(new LoginClient(new SenderClient(() => config), () => config).GetToken());
            Assert.Equal(ResponceStatus.Error, Clients(config).Users.GetUserInfo(Anna, 1).Data.Status);
        }

        [Fact]
        public void UnknownPhone_GivesErrorStatus()
        {
            using var stand = Stand();
            var users = Clients(stand.Config()).Users;

            var response = users.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, "79990000002"), 1);

            // The HTTP call itself succeeds; the unknown phone shows only as Error in the response
            // body, while the known user is still found.
            Assert.True(response.IsSuccessful);
            Assert.Equal(ResponceStatus.Error, response.Data.Status);
            Assert.Equal("Анна", users.GetUserInfo(Anna, 1).Data.FirstName);
        }

        [Fact]
        public void Purchase_ChangesPointsAndHistory_DeleteReversesIt()
        {
            using var stand = Stand();
            var (users, purchases) = Clients(stand.Config());
            var cart = new Dictionary<string, PurchaseCartPosition>
            {
                ["1"] = new PurchaseCartPosition { Sku = "101", Price = 250m, Quantity = 2 }
            };

            // Cart total is 2 × 250 = 500; 30 points are spent and no promocode is sent.
            var purchase = purchases.CreatePurchase(new Dictionary<CreatePurchaseParam, object>
            {
                { CreatePurchaseParam.Cart, cart },
                { CreatePurchaseParam.VendorCode, "1001-15" },
                { CreatePurchaseParam.PointsSpent, 30 },
                { CreatePurchaseParam.Promocodes, null }
            }, Anna).Data;

            Assert.Equal(ResponceStatus.Success, purchase.Status);
            var user = users.GetUserInfo(Anna, 1).Data;
            // Balance is 100 − 30 spent + 50 earned = 120, and the purchase is recorded as one
            // history item under its vendor code.
            Assert.Equal(100 - 30 + 50, user.Points.Total);
            var item = Assert.Single(user.History);
            Assert.Equal(("purchase", "1001-15", 500m, 50, 30), (item.Action, item.OrderNum, item.Price, item.PointsDelta.Value, item.DebitedPointsDelta.Value));

            // Deleting by the same order number restores the balance to 100 and clears the
            // history; a second delete finds nothing and returns Error.
            Assert.Equal(ResponceStatus.Success, purchases.DeletePurchase("1001-15").Data.Status);
            user = users.GetUserInfo(Anna, 1).Data;
            Assert.Equal(100, user.Points.Total);
            Assert.Empty(user.History);
            Assert.Equal(ResponceStatus.Error, purchases.DeletePurchase("1001-15").Data.Status);
        }
    }
}
