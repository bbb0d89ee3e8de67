/*
 * Wraps a loyalty-service user client with short-lived caching and shapes its replies into display
 * rows. Each card or phone lookup goes through IAppCache.GetOrAdd under a key that names the data
 * kind and the identifier. A Handle* helper then sets the entry's expiry: 15 seconds for raw
 * replies, 50 seconds for derived histories, and immediate expiry on failure, so failed results
 * are not served again. The registration and update methods call the client directly and report
 * outcomes through the operation service. The *ByPhone variants mirror the card ones and cache
 * under separate keys, so a card lookup and a phone lookup for one guest are fetched and expire
 * independently.
 */
using Clients.SailPlay;
using Clients.SailPlay.Base;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Plugin.App.Models.SailPlay;
using Plugin.Sdk.Wpf.Validators;
using RestSharp;
using Serilog;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;
using ILogger = Serilog.ILogger;

namespace Plugin.App.Services.SailPlay
{
	public sealed class SailPlayUserService : ISailPlayUserService
	{
		private readonly ILogger _logger;
		private readonly IUserClient _userClient;
		/// <summary>
		/// Shared cache. Keys such as "UserData by card X" or "UserData by phone X" keep card and
		/// phone lookups apart, and the histories hold their own keys on top of the user-data
		/// entry.
		/// </summary>
		private readonly IAppCache _appCache;
		/// <summary>
		/// Receives the user-facing error and notification texts from the registration and update
		/// methods; those methods return null after posting an error.
		/// </summary>
		private readonly IOperationService _operationService;

		public SailPlayUserService(ILogger logger, IUserClient userClient, IAppCache appCache, IOperationService operationService)
		{
			_logger = logger;
			_userClient = userClient;
			_appCache = appCache;
			_operationService = operationService;
		}

		public string[] GetTags(string card)
		{
			var key = $"UserTags by card {card}";
			return _appCache.GetOrAdd(key, entry => 
			{
				var resp = _userClient.GetUserTags(new KeyValuePair<UserIdParam, object>(UserIdParam.Card, card));
				return HandleUserTagsResponse(entry, resp);
			});
		}

		public string[] GetTagsByPhone(string phone)
		{
			var key = $"UserTags by phone {phone}";
			return _appCache.GetOrAdd(key, entry => 
			{
				var resp = _userClient.GetUserTags(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, phone));
				return HandleUserTagsResponse(entry, resp);
			});
		}

		public UserData GetUserData(string card)
		{
			var key = $"UserData by card {card}";
			return _appCache.GetOrAdd(key, entry => 
			{
				// The second argument is passed through to the client unchanged.
				var resp = _userClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Card, card), 1);
				return HandleUserDataResponse(entry, resp);
			});

		}

		public UserData GetUserDataByPhone(string phone)
		{
			var key = $"UserData by phone {phone}";
			return _appCache.GetOrAdd(key, entry => 
			{
				var resp = _userClient.GetUserInfo(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, phone), 1);
				return HandleUserDataResponse(entry, resp);
			});
		}

		public ActionsBalance GetActionsBalance(string card)
		{
			var key = $"ActionsBalance by card {card}";
			return _appCache.GetOrAdd(key, entry => 
			{
				var resp = _userClient.GetUserActionsBalance(new KeyValuePair<UserIdParam, object>(UserIdParam.Card, card));
				return HandleActionsBalanceResponse(entry, resp);
			});
		}

		public ActionsBalance GetActionsBalanceByPhone(string phone)
		{
			var key = $"ActionsBalance by phone {phone}";
			return _appCache.GetOrAdd(key, entry => 
			{
				var resp = _userClient.GetUserActionsBalance(new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, phone));
				return HandleActionsBalanceResponse(entry, resp);
			});
		}

		/// <summary>
		/// Reuses the 15-second cached actions balance, so repeated calls within that window make
		/// no new request. A failed balance gives null rather than an empty array.
		/// </summary>
		public UserPrivilegeItem[] GetUserPrivileges(string card)
		{
			var marketingActions = GetActionsBalance(card)?.MarketingActionInfo;
			return HandleUserPrivilege(marketingActions);
		}

		public UserPrivilegeItem[] GetUserPrivilegesByPhone(string phone)
		{
			var marketingActions = GetActionsBalanceByPhone(phone)?.MarketingActionInfo;
			return HandleUserPrivilege(marketingActions);
		}

		/// <summary>
		/// Each history item becomes one row carrying its own action and PointsDelta. An item whose
		/// DebitedPointsDelta is above zero also gets a second "purchase_debited" row with the
		/// debit negated. Rows are sorted newest first and given a zero-based Id, a title and a
		/// description by action, and a running balance worked backwards from the account total.
		/// Example: total 100, newest row +20, next row -30: the rows show 100, then 80, then 110.
		/// </summary>
		public PointsHistoryRow[] GetPointsHistory(UserData user)
		{
			var writeOff = user.History
				.Where(item => item.DebitedPointsDelta > 0)
				.Select(item => new PointsHistoryRow
				{
					DateTime = item.ActionDate.DateTime,
					OrderNum = OrderNumSailPlayHelper.PrettifyOrderNum(item.OrderNum, _logger),
					Name = item.Name,
					Action = "purchase_debited",
					DeltaPoints = item.DebitedPointsDelta * -1
				});

			var points = user.History
				.Select(item => new PointsHistoryRow
				{
					DateTime = item.ActionDate.DateTime,
					OrderNum = OrderNumSailPlayHelper.PrettifyOrderNum(item.OrderNum, _logger),
					Name = item.Name,
					Action = item.Action,
					DeltaPoints = item.PointsDelta,
				})
				.ToList();

			// The write-off rows are appended after the regular rows. Because OrderByDescending is
			// a stable sort, a regular row and its debit row with the same timestamp keep that
			// order.
			points.AddRange(writeOff);

			// Nullable on purpose: if the account total is null, every CurrentPointBalance stays
			// null, because int? arithmetic with null yields null.
			int? accountTotal = user.Points.Total;

			return points
				.OrderByDescending(item => item.DateTime)
				.Select((item, index) =>
				{
					item.Id = index;
					switch (item.Action)
					{
						case "gift_purchase":
							item.Title = "Купоны за баллы";
							item.Description = "Выдача подарка за бонусы";
							break;
						case "purchase_debited":
							item.Title = $"Заказ {item.OrderNum}";
							item.Description = "Баллов потрачено";
							break;
						case "purchase":
							item.Title = $"Заказ {item.OrderNum}";
							item.Description = "Баллов начислено";
							break;
						case "extra":
							item.Title = "Экстра";
							item.Description = item.Name;
							break;
						case "registration":
							item.Title = "Регистрация";
							item.Description = item.Name;
							break;
						default:
							item.Title = string.Empty;
							item.Description = item.Name;
							break;
					}

					// The balance shown is the one after this row's change. Subtracting the delta
					// then gives the balance before it, which is the balance after the next older
					// row.
					item.CurrentPointBalance = accountTotal;
					accountTotal = accountTotal - item.DeltaPoints;

					return item;
				})
				.ToArray();
		}

		/// <summary>
		/// The history is cached for 50 seconds on top of GetUserData's own 15-second entry. So it
		/// can be up to 50 seconds older than a fresh user-data fetch.
		/// </summary>
		public PointsHistoryRow[] GetPointsHistory(string card)
		{
			var key = $"PointsHistoryRow by card {card}";
			return _appCache.GetOrAdd(key, entry => 
			{
				var user = GetUserData(card);
				return HandlePointsHistory(entry, user);
			});
		}

		public PointsHistoryRow[] GetPointsHistoryByPhone(string phone)
		{
			var key = $"PointsHistoryRow by phone {phone}";
			return _appCache.GetOrAdd(key, entry => 
			{
				var user = GetUserDataByPhone(phone);
				return HandlePointsHistory(entry, user);
			});
		}

		/// <summary>
		/// Only "purchase" actions are kept, newest first. Unlike the points history, Ids here
		/// start at 1, and the price is formatted with two decimals using the current culture.
		/// </summary>
		public OrderHistoryRow[] GetOrdersHistory(UserData user)
		{
			return user.History
				.Where(item => item.Action == "purchase")
				.OrderByDescending(item => item.ActionDate)
				.Select((item, index) =>
					new OrderHistoryRow
					{
						Id = index + 1,
						DateTime = item.ActionDate,
						OrderNum = OrderNumSailPlayHelper.PrettifyOrderNum(item.OrderNum, _logger),
						OrderPrice = item.Price.ToString("F2")
					})
				.ToArray();
		}

		public OrderHistoryRow[] GetOrdersHistory(string card)
		{
			var key = $"OrderHistoryRow by card {card}";
			return _appCache.GetOrAdd(key, entry => 
			{
				var user = GetUserData(card);
				return HandleOrderHistoryRow(entry, user);
			});
		}

		public OrderHistoryRow[] GetOrdersHistoryByPhone(string phone)
		{
			var key = $"OrderHistoryRow by phone {phone}";
			return _appCache.GetOrAdd(key, entry => 
			{
				var user = GetUserDataByPhone(phone);
				return HandleOrderHistoryRow(entry, user);
			});
		}

		public MarketingAction[] GetPersonalActions(UserData user)
		{
			return HandleMarketingAction(user);
		}

		/// <summary>
		/// Not cached at this level. The user lookup is cached, and HandleMarketingAction caches
		/// the actions by the user's phone.
		/// </summary>
		public MarketingAction[] GetPersonalActions(string card)
		{
			var user = GetUserData(card);
			return HandleMarketingAction(user);
		}

		public MarketingAction[] GetPersonalActionsByPhone(string phone)
		{
			var user = GetUserDataByPhone(phone);
			return HandleMarketingAction(user);
		}

		/// <summary>
		/// Each of these product methods fetches the user first, only to learn the phone number.
		/// The attribute request and its cache entry are keyed by phone plus the selector, whether
		/// the caller started from a card or a phone.
		/// </summary>
		public string[] GetFavoriteProducts(string card)
		{
			var user = GetUserData(card);
			return GetProductListFromUserAttr(user, result => result.FavouriteDish);
		}

		public string[] GetFavoriteProductsByPhone(string phone)
		{
			var user = GetUserDataByPhone(phone);
			return GetProductListFromUserAttr(user, result => result.FavouriteDish);
		}

		public string[] GetRecommendationProducts(string card)
		{
			var user = GetUserData(card);
			return GetProductListFromUserAttr(user, result => result.RecommendedDish);
		}

		public string[] GetRecommendationProductsByPhone(string phone)
		{
			var user = GetUserDataByPhone(phone);
			return GetProductListFromUserAttr(user, result => result.RecommendedDish);
		}

		public string[] GetBonusProducts(string card)
		{
			var user = GetUserData(card);
			return GetProductListFromUserAttr(user, result => result.BonusDish);
		}

		public string[] GetBonusProductsByPhone(string phone)
		{
			var user = GetUserDataByPhone(phone);
			return GetProductListFromUserAttr(user, result => result.BonusDish);
		}

		/// <summary>
		/// Picks one of four paths. The phone counts as used when the phone lookup succeeds, and
		/// isCardUsed is true when CardNumberValidator rejects the card. Phone unused and card
		/// rejected: create by phone only. Phone unused and card accepted: create with both. Phone
		/// used and card accepted: create a card-only user, then merge it into the phone user.
		/// Phone used and card rejected: report the number as taken. Each path posts either a
		/// notification or an error message.
		/// </summary>
		public UserData CreateGuest(string phone, string card)
		{
			var phoneExist = GetUserDataByPhone(phone);
			// A null lookup result, which includes a failed or expired cache fill, counts as an
			// unused phone.
			var isPhoneUsed = phoneExist?.Status == ResponceStatus.Success;
			var validator = new CardNumberValidator();
			var trackingResult = validator.Validate(card);
			var isCardUsed = !trackingResult.IsValid;

			if (!isPhoneUsed && isCardUsed)
			{
				phoneExist =  _userClient.CreateUser(new Dictionary<UserIdParam, object> 
				{
					{ UserIdParam.Phone, phone }
				})?.Data;

				if (phoneExist is null or { Status: not ResponceStatus.Success })
				{
					_operationService.AddErrorMessage("Не удалось создать аккаунт гостя");
					return null;
				}

				_operationService.AddNotificationMessage("Гость успешно зарегистрирован");
				return phoneExist;
			}
			
			if (!isPhoneUsed && !isCardUsed)
			{
				phoneExist = _userClient.CreateUser(new Dictionary<UserIdParam, object>
				{
					{ UserIdParam.Phone, phone },
					{ UserIdParam.Card, card }
				}).Data; 

				if (phoneExist is { Status: ResponceStatus.Success })
				{
					_operationService.AddNotificationMessage("Гость успешно зарегистрирован");
					return phoneExist;
				}

				_operationService.AddErrorMessage("Аккаунт не был создан.");
				return null;
			}
			
			if (isPhoneUsed && !isCardUsed)
			{
				// The card is registered as a separate user first. MergeUsers then moves it onto
				// the existing phone account, and the merge result is what gets returned.
				var createNewCardSailPlay = _userClient.CreateUser(new Dictionary<UserIdParam, object>
				{
					{ UserIdParam.Card, card },
				}).Data;

				if (createNewCardSailPlay is null or { Status: not ResponceStatus.Success })
				{
					_operationService.AddErrorMessage("Аккаунт не был создан.");
					return null;
				}

				phoneExist = _userClient.MergeUsers(
					new KeyValuePair<FromUserParam, object>(FromUserParam.Card, card),
					new KeyValuePair<ToUserParam, object>(ToUserParam.Phone, phone)
				).Data;

				if (phoneExist is not { Status: ResponceStatus.Success })
				{
					_operationService.AddErrorMessage("Не удалось зарегистрировать новую карту гостя");
					return null;
				}

				_operationService.AddNotificationMessage("Новая карта зарегистрирована");

				return phoneExist;
			}

			// Reached only when the phone is taken and the card was rejected by the validator. The
			// message asks the operator to enter a card number.
			Log.Error("Unable to create an account for {Phone} because the number is already taken.", phone);
			_operationService.AddErrorMessage($"Невозможно создать аккаунт для номера {phone}, так как номер уже занят. Введите, пожалуйста, номер карты.");
			return null;
		}

		/// <summary>
		/// Attaches a card to an existing phone account in two steps: create a card-only user, then
		/// merge it into the phone user. If creation fails, the card is reported as taken. If the
		/// merge fails, null is returned and the card-only user made in step one is left as it is.
		/// </summary>
		public UserData CreateNewCard(string phone, string newCard)
		{
			var user = GetUserDataByPhone(phone);
			// The phone lookup is cached, so an account created moments ago may only be found once
			// a failed lookup's immediate-expiry entry is gone.
			if (user?.Status != ResponceStatus.Success)
			{
				_operationService.AddErrorMessage($"Не найден аккаунт для номера {phone}. Необходимо зарегистрировать гостя.");
				return null;
			}

			var newCardUser = _userClient.CreateUser(new Dictionary<UserIdParam, object>
			{
				{ UserIdParam.Card, newCard },
			}).Data;

			if (newCardUser is null or { Status: not ResponceStatus.Success })
			{
				_operationService.AddErrorMessage($"Номер карты {newCard} уже занят.");
				return null;
			}

			var mergeUsers = _userClient.MergeUsers(
				new KeyValuePair<FromUserParam, object>(FromUserParam.Card, newCard),
				new KeyValuePair<ToUserParam, object>(ToUserParam.Phone, phone)
			).Data;

			if (mergeUsers is not { Status: ResponceStatus.Success })
			{
				_operationService.AddErrorMessage("Не удалось зарегистрировать новую карту гостя");
				return null;
			}

			_operationService.AddNotificationMessage("Новая карта зарегистрирована");

			return mergeUsers;
		}

		/// <summary>
		/// Finds the user by card, but the update itself is keyed by the user's phone inside the
		/// internal overload.
		/// </summary>
		public UserData UpdateUserData(
			string card,
			string newBirthDate = null,
			string newLastName = null,
			string newFirstName = null,
			string newMiddleName = null,
			Gender? newGender = null)
		{
			var user = GetUserData(card);
			return UpdateUserData(user, newBirthDate, newLastName, newFirstName, newMiddleName, newGender);
		}

		public UserData UpdateUserDataByPhone(
			string phone,
			string newBirthDate = null,
			string newLastName = null,
			string newFirstName = null,
			string newMiddleName = null,
			Gender? newGender = null)
		{
			var user = GetUserDataByPhone(phone);
			return UpdateUserData(user, newBirthDate, newLastName, newFirstName, newMiddleName, newGender);
		}

		/// <summary>
		/// Sets a 50-second lifetime only when there is a user with a non-null History. Otherwise
		/// it expires the entry at once and returns null, so a missing user is not remembered.
		/// </summary>
		internal OrderHistoryRow[] HandleOrderHistoryRow(ICacheEntry entry, UserData user)
		{
			if (user is not null && user.History is not null)
			{
				entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(50);
				return GetOrdersHistory(user);
			}

			entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
			return null;
		}

		internal PointsHistoryRow[] HandlePointsHistory(ICacheEntry entry, UserData user)
		{
			if (user is not null && user.History is not null)
			{
				entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(50);
				return GetPointsHistory(user);
			}

			entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
			return null;
		}

		/// <summary>
		/// Keeps only actions with exactly one of RemainingCount, RemainingDiscount or
		/// RemainingQuantity set. Actions with none, two or three set are dropped. The one value
		/// that is set becomes Count with a unit suffix: receipts for count, roubles for discount,
		/// positions for quantity. A null input gives null, not an empty array.
		/// </summary>
		internal UserPrivilegeItem[] HandleUserPrivilege(ReadOnlyCollection<MarketingAction> marketingActions)
		{
			if (marketingActions == null)
			{
				return null;
			}

			return marketingActions
				.Where(item =>
					item.RemainingCount.HasValue && !item.RemainingDiscount.HasValue && !item.RemainingQuantity.HasValue ||
					item.RemainingDiscount.HasValue && !item.RemainingCount.HasValue && !item.RemainingQuantity.HasValue ||
					item.RemainingQuantity.HasValue && !item.RemainingCount.HasValue && !item.RemainingDiscount.HasValue)
				.Select(item =>
				{
					var row = new UserPrivilegeItem
					{
						Description = item.Name
					};

					if (item.RemainingCount.HasValue)
					{
						// The if/else order matches the filter above, so exactly one branch runs
						// for every row that passes it.
						row.Count = (int) item.RemainingCount.Value;
						row.CountPostfix = "шт. (чеков)";
					}
					else if (item.RemainingDiscount.HasValue)
					{
						row.Count = (int) item.RemainingDiscount.Value;
						row.CountPostfix = "р.";
					}
					else if (item.RemainingQuantity.HasValue)
					{
						row.Count = (int) item.RemainingQuantity.Value;
						row.CountPostfix = "поз.";
					}

					return row;
				})
				.ToArray();
		}

		/// <summary>
		/// Success requires both a successful HTTP call and a Status of Success in the body.
		/// Anything else expires the entry at once and returns null.
		/// </summary>
		internal ActionsBalance HandleActionsBalanceResponse(ICacheEntry entry, RestResponse<ActionsBalance> resp)
		{
			if (resp.IsSuccessful && resp.Data is not null and { Status: ResponceStatus.Success })
			{
				entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(15);
				return resp.Data;
			}

			entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
			return null;
		}

		/// <summary>
		/// On failure this returns an empty array, not null, so tag callers never see null. Only
		/// "flag" events marked as both chain and campaign events are turned into tag names.
		/// </summary>
		internal string[] HandleUserTagsResponse(ICacheEntry entry, RestResponse<UserTags> resp)
		{
			if (resp.IsSuccessful && resp.Data is not null and { Status: ResponceStatus.Success })
			{
				entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(15);
				return resp.Data.Events
					.Where(item => item.Kind == "flag" && item.IsChainsEvent && item.IsCampaignsEvent)
					.Select(item => item.Name)
					.ToArray();
			}

			entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
			return Array.Empty<string>();
		}

		internal UserData HandleUserDataResponse(ICacheEntry entry, RestResponse<UserData> resp)
		{
			if (resp.IsSuccessful && resp.Data is not null and { Status: ResponceStatus.Success })
			{
				entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(15);
				return resp.Data;
			}

			entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
			return null;
		}

		/// <summary>
		/// The cache key combines the phone with the selector delegate's method name. Each distinct
		/// lambda compiles to its own method, so favourite, recommended and bonus lists are cached
		/// separately even though they come from the same attributes request. Every failure or
		/// missing piece (HTTP, status, result, selector, first entry, value) returns an empty
		/// array and expires the entry at once. A full result lives 15 seconds.
		/// </summary>
		internal string[] GetProductListFromUserAttr(UserData user, Func<UserAttributesResult, List<UserAttributesResultValue>> listGenerator)
		{
			if (user is null) return Array.Empty<string>();
			var key = $"UserAttributes by phone {user.Phone} {listGenerator?.Method.Name}";
			return _appCache.GetOrAdd(key, entry => 
			{
				var resp = _userClient.GetUserAttributes(user.Phone);

				if (!resp.IsSuccessful)
				{
					entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
					return Array.Empty<string>();
				}

				var userAttributes = resp?.Data;
				if (userAttributes.Status != ResponceStatus.Success)
				{
					entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
					return Array.Empty<string>();
				}

				if (userAttributes.Result is null)
				{
					entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
					return Array.Empty<string>();
				}

				if (listGenerator is null)
				{
					entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
					return Array.Empty<string>();
				}

				// Only the first entry of the chosen attribute list is used, and its value is
				// turned into SKUs by GetSkus.
				var attributeData = listGenerator(userAttributes.Result)?.FirstOrDefault();
				if (attributeData is null)
				{
					entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
					return Array.Empty<string>();
				}

				var valueData = attributeData.Value;
				if (valueData is null)
				{
					entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
					return Array.Empty<string>();
				}

				entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(15);
				return valueData.GetSkus().ToArray();
			});
		}

		/// <summary>
		/// Cached per phone for 15 seconds. Only items that are non-null, have Status 2 and have a
		/// non-blank name are kept. An item also needs either a "type" attribute equal to "coupon"
		/// or a "Personal" attribute equal to "1"; keys and values are compared ignoring case. Each
		/// kept item is turned into just a description.
		/// </summary>
		internal MarketingAction[] HandleMarketingAction(UserData user)
		{
			if (user is null) return Array.Empty<MarketingAction>();
			var key = $"MarketingAction by phone {user.Phone}";
			return _appCache.GetOrAdd(key, entry => 
			{
				var resp = _userClient.GetMarketingActions(user.Phone);

				if (!resp.IsSuccessful)
				{
					entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
					return Array.Empty<MarketingAction>();
				}

				var marketingActions = resp?.Data;
				if (marketingActions.Status != ResponceStatus.Success)
				{
					entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
					return Array.Empty<MarketingAction>();
				}

				entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(15);
				return marketingActions.MarketingActionItems
					.Where(item => item is not null)
					.Where(item => item.Status == 2)
					.Where(item => !string.IsNullOrWhiteSpace(item.Name))
					.Where(item => item.Attributes.Any(attribute => attribute.Key.Equals("type", StringComparison.OrdinalIgnoreCase)
						&& attribute.Value.Equals("coupon", StringComparison.OrdinalIgnoreCase)) ||
						item.Attributes.Any(attribute => attribute.Key.Equals("Personal", StringComparison.OrdinalIgnoreCase)
						&& attribute.Value.Equals("1", StringComparison.OrdinalIgnoreCase)))
					.Select(item => new MarketingAction
					{
						Description = item?.Name ?? "Нет описания."
					})
					.ToArray();
			});
		}

		/// <summary>
		/// Only non-blank strings and a gender that has a value are added to the parameters, so
		/// omitted fields are left unchanged on the server. If no field is given, an empty
		/// parameter set is sent. A null user skips the call and ends in the same error message as
		/// a failed update.
		/// </summary>
		internal UserData UpdateUserData(
			UserData user,
			string newBirthDate = null,
			string newLastName = null,
			string newFirstName = null,
			string newMiddleName = null,
			Gender? newGender = null)
		{
			var updateParams = new Dictionary<UpdateUserParam, object>();

			if (!string.IsNullOrWhiteSpace(newBirthDate))
			{
				updateParams.Add(UpdateUserParam.Birthday, newBirthDate);
			}

			if (!string.IsNullOrWhiteSpace(newLastName))
			{
				updateParams.Add(UpdateUserParam.LastName, newLastName);
			}

			if (!string.IsNullOrWhiteSpace(newFirstName))
			{
				updateParams.Add(UpdateUserParam.FirstName, newFirstName);
			}

			if (!string.IsNullOrWhiteSpace(newMiddleName))
			{
				updateParams.Add(UpdateUserParam.MiddleName, newMiddleName);
			}

			if (newGender.HasValue)
			{
				updateParams.Add(UpdateUserParam.Gender, newGender);
			}

			// The user is identified by phone even when they were first found by card.
			var updatedUser = user is null ? null : _userClient.UpdateUser(
				new KeyValuePair<UserIdParam, object>(UserIdParam.Phone, user.Phone),
				updateParams)?.Data;

			if (updatedUser is null or { Status: not ResponceStatus.Success })
			{
				_operationService.AddErrorMessage("Не удалось сохранить данные пользователя. Вы можете пропустить этот этап.");
				return null;
			}

			return updatedUser;
		}
	}
}
