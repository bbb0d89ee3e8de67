/*
 * Exercises guest registration and card issue through the resolved user service, against a local
 * server seeded with two users. One has a phone with 100 points and no card; the other's phone
 * already holds card 2000000002. Each test checks the returned user, the server's user list and
 * the messages the host showed.
 */
using System.Linq;
using Plugin.App.Interfaces;
using SailPlay.Server;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>Guest registration and new cards, through SailPlayUserService and the SailPlay stand-in.</summary>
    public class RegistrationTests
    {
        private static PluginStand Stand() => new PluginStand(new SailPlayData
        {
            Users =
            {
                new User { Id = 1, Phone = "79990000001", Points = 100 },
                new User { Id = 2, Phone = "79990000002", OriginUserId = "2000000002" }
            }
        });

        [Fact]
        public void CreateGuest_RegistersANewPhone_WithOrWithoutACard()
        {
            using var stand = Stand();
            var users = stand.Resolve<ISailPlayUserService>();

            // An empty card string ends up as a null card, and the leading plus is dropped from
            // the stored phone.
            var withoutCard = users.CreateGuest("+79990000003", "");
            var withCard = users.CreateGuest("+79990000004", "3000000004");

            Assert.Equal(("79990000003", null), (withoutCard.Phone, withoutCard.OriginUserId));
            Assert.Equal(("79990000004", "3000000004"), (withCard.Phone, withCard.OriginUserId));
            // The two seeded users plus the two just created.
            Assert.Equal(4, stand.SailPlay.Data.Users.Count);
            Assert.Equal(2, stand.Host.Messages.Count(item => item == ("notification", "Гость успешно зарегистрирован")));
        }

        [Fact]
        public void CreateGuest_MergesANewCardIntoAKnownPhone_AndRefusesAKnownPhoneWithoutACard()
        {
            using var stand = Stand();
            var users = stand.Resolve<ISailPlayUserService>();

            // A known phone with a card has the card joined to the existing user, keeping its 100
            // points instead of creating a second user.
            var merged = users.CreateGuest("+79990000001", "1000000001");
            var refused = users.CreateGuest("+79990000002", null);

            Assert.Equal(("79990000001", "1000000001", 100), (merged.Phone, merged.OriginUserId, merged.Points.Total));
            Assert.Null(refused);
            Assert.Equal(2, stand.SailPlay.Data.Users.Count);
            // Messages are compared as the whole list in order, so any extra notification fails
            // the test.
            Assert.Equal(
                new[]
                {
                    ("notification", "Новая карта зарегистрирована"),
                    ("error", "Невозможно создать аккаунт для номера +79990000002, так как номер уже занят. Введите, пожалуйста, номер карты.")
                },
                stand.Host.Messages);
        }

        [Fact]
        public void CreateNewCard_GivesAKnownPhoneANewCard_AndRefusesACardAlreadyTaken()
        {
            using var stand = Stand();
            var users = stand.Resolve<ISailPlayUserService>();

            var issued = users.CreateNewCard("+79990000001", "1000000001");
            // Card 2000000002 already belongs to the second user, so the call returns null and
            // that user keeps the card.
            var taken = users.CreateNewCard("+79990000001", "2000000002");

            Assert.Equal(("79990000001", "1000000001"), (issued.Phone, issued.OriginUserId));
            Assert.Null(taken);
            Assert.Equal("2000000002", stand.SailPlay.Data.Users.Single(user => user.Phone == "79990000002").OriginUserId);
            Assert.Equal(("error", "Номер карты 2000000002 уже занят."), stand.Host.Messages.Last());
        }
    }
}
