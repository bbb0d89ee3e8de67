/*
 * Maps the customer attached to an order to a phone, a card number and loyalty user data, and
 * attaches or detaches a front-end client that matches a loyalty user. Phone and card are taken
 * from the first customer id on the reloaded order. GetUserData looks up the loyalty profile by
 * phone first, then by card, and caches the result for 120 seconds. AddUser finds or creates a
 * client by phone, aligns its name and attaches it. DeleteUser detaches the first customer.
 */
using LazyCache;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using System;
using System.Linq;
using Clients.SailPlay.Models;
using Plugin.App.Interfaces;
using IOrder = Resto.Front.Api.Data.Orders.IOrder;

namespace Plugin.App.Services.SailPlay
{
    public sealed class OrderUserService : IOrderUserService
    {
        private readonly IAppCache _appCache;
        private readonly IOperationService _operationService;
        private readonly ISailPlayUserService _userSailPlayService;
        private readonly ICredentials _credentials;

        public OrderUserService(IAppCache appCache, IOperationService operationService, ISailPlayUserService userSailPlayService, ICredentials credentials)
        {
            _appCache           = appCache;
            _operationService   = operationService;
            _userSailPlayService = userSailPlayService;
            _credentials = credentials;
        }

        /// <summary>
        /// Returns the value of the main phone of the first customer, or null when the order has no
        /// customer or the customer has no main phone.
        /// </summary>
        public string? GetUserPhone(IOrder order)
        {
            order = _operationService.TryGetOrderById(order.Id);
            Guid customerId = order.CustomerIds.FirstOrDefault();
            if (customerId == default)
                return null;
            return _operationService.GetClientById(customerId)
                .Phones.FirstOrDefault(item => item.IsMain)?.Value;
        }

        /// <summary>
        /// Card number of the first customer, or null when the order has no customer.
        /// </summary>
        public string? GetUserCard(IOrder order)
        {
            order = _operationService.TryGetOrderById(order.Id);
            Guid customerId = order.CustomerIds.FirstOrDefault();
            if (customerId == default)
                return null;
            return _operationService.GetClientById(customerId).CardNumber;
        }

        public UserData? GetUserData(IOrder order)
        {
            string? phone = GetUserPhone(order);
            string? card = GetUserCard(order);
            // Both values form the key, so the same phone with a different card is a separate
            // cache entry.
            string cacheId = "OrderUserService " + phone + " " + card;
            return _appCache.GetOrAdd(cacheId, entry =>
            {
                if (!string.IsNullOrWhiteSpace(phone))
                {
                    entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(120);
                    return _userSailPlayService.GetUserDataByPhone(phone);
                }
                if (!string.IsNullOrWhiteSpace(card))
                {
                    entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(120);
                    return _userSailPlayService.GetUserData(card);
                }

                // Without a phone or card, the null result expires immediately instead of being
                // cached.
                entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(0);
                return null;
            });
        }

        /// <summary>
        /// Finds the client by the loyalty phone or creates one, then attaches it to the order.
        /// </summary>
        public void AddUser(IOrder order, UserData userData, IOperationService operationService)
        {
            var client = operationService.TryGetClientByPhone(_credentials, userData.Phone);
            order = _operationService.TryGetOrderById(order.Id);
            // A fixed placeholder name is used when there is no first name. The middle name is
            // added only after a first name, so "Ann" with middle name "B" becomes "Ann B".
            string name = "Без имени";
            if (!string.IsNullOrEmpty(userData.FirstName))
            {
                name = userData.FirstName;
                if (!string.IsNullOrEmpty(userData.MiddleName))
                {
                    name = userData.FirstName + " " + userData.MiddleName;
                }
            }

            if (client is null)
            {
                // A new client gets a fresh id, the loyalty phone as its main phone, the loyalty
                // user id and the current time.
                client = operationService.CreateClient(
                    Guid.NewGuid(),
                    name,
                    new System.Collections.Generic.List<PhoneDto> { new PhoneDto { IsMain = true, PhoneValue = userData.Phone } },
                    userData.OriginUserId,
                    DateTime.Now,
                    _credentials);
            }
            else
            {
                // Rename only when the names differ ignoring case, then re-read the client so the
                // attached object carries the new name.
                if (!client.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    operationService.ChangeClientName(name, client, _credentials);
                    client = operationService.TryGetClientByPhone(_credentials, userData.Phone);
                }
            }
            operationService.AddClientToOrder(_credentials, order, client);
        }

        /// <summary>
        /// Does nothing when the order has no customer. Otherwise only the first customer is
        /// removed.
        /// </summary>
        public void DeleteUser(IOrder order, IOperationService operationService)
        {
            order = _operationService.TryGetOrderById(order.Id);
            Guid customerId = order.CustomerIds.FirstOrDefault();
            if (customerId == default)
                return;
            IClient client = _operationService.TryGetClientById(customerId);
            // The order is read again right before removal so the call uses its latest state.
            order = _operationService.TryGetOrderById(order.Id);
            operationService.RemoveOrderClient(_credentials, order, client);
        }
    }
}
