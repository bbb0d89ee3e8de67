// Stand-in for SailPlay's API v2 server: an HttpListener on 127.0.0.1 that answers the endpoints the client calls,
// with JSON computed from the in-memory data and the request (sign-in, users, tags, attributes, marketing actions,
// promo codes, cart pricing, purchases and their deletion).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SailPlay.Server
{
    public sealed class SailPlayServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly SailPlayData _data;
        private readonly HashSet<string> _tokens = new HashSet<string>();

        public SailPlayServer(int port, SailPlayData data)
        {
            _data = data;
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        public SailPlayData Data => _data;

        public SailPlayServer Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
            return this;
        }

        public void Dispose() => _listener.Close();

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                JObject answer;
                var status = 200;
                try
                {
                    var request = ReadParameters(context.Request);
                    var path = context.Request.Url.AbsolutePath;
                    lock (_data)
                        answer = Handle(path.StartsWith("/api/v2/") ? path.Substring("/api/v2/".Length) : path, request);
                    if (answer is null)
                    {
                        status = 404;
                        answer = Error("unknown method " + path);
                    }
                }
                catch (Exception ex)
                {
                    status = 400;
                    answer = Error(ex.Message);
                }

                var body = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private JObject Handle(string method, Dictionary<string, string> request)
        {
            if (method == "login/")
                return Login(request);

            if (!request.TryGetValue("token", out var token) || !_tokens.Contains(token)
                || request.Get("store_department_id") != _data.Department.Id)
                return Error("invalid token");

            switch (method)
            {
                case "users/info/": return WithUser(request, user => UserJson(user, request.Get("history") == "1"));
                case "users/add/": return AddUser(request);
                case "users/update/": return WithUser(request, user => UpdateUser(user, request));
                case "users/merge/": return MergeUsers(request);
                case "users/tags/list/": return WithUser(request, user => Ok(new JProperty("events", new JArray(user.Tags.Select(TagJson)))));
                case "users/custom-variables/": return WithUser(request, AttributesJson);
                case "marketing-actions/list/": return Ok(new JProperty("marketing_actions", new JArray(_data.MarketingActions.Select(ActionJson))));
                case "marketing-actions/balance/": return WithUser(request, user => Ok(new JProperty("marketing_actions", new JArray(user.ActionBalances.Select(BalanceJson)))));
                case "promocodes/search/": return SearchPromocodes(request);
                case "purchases/calc/": return Calc(request, FindUser(request)).Answer;
                case "purchases/new/": return WithUser(request, user => CreatePurchase(user, request));
                case "purchases/delete/": return DeletePurchase(request);
                default: return null;
            }
        }

        private JObject Login(Dictionary<string, string> request)
        {
            if (request.Get("store_department_id") != _data.Department.Id
                || request.Get("store_department_key") != _data.Department.Key
                || request.Get("pin_code") != _data.Department.Pin)
                return Error("wrong store department credentials");

            var token = Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            return Ok(new JProperty("token", token));
        }

        private JObject AddUser(Dictionary<string, string> request)
        {
            var phone = Digits(request.Get("user_phone"));
            var card = request.Get("origin_user_id");
            if (phone is null && card is null)
                return Error("no user identifier");
            if (phone != null && _data.Users.Any(user => user.Phone == phone))
                return Error("user with this phone already exists");
            if (card != null && _data.Users.Any(user => user.OriginUserId == card))
                return Error("user with this origin_user_id already exists");

            var created = new User { Id = _data.Users.Select(user => user.Id).DefaultIfEmpty().Max() + 1, Phone = phone, OriginUserId = card };
            _data.Users.Add(created);
            return UserJson(created, false);
        }

        private JObject UpdateUser(User user, Dictionary<string, string> request)
        {
            user.FirstName = request.Get("first_name") ?? user.FirstName;
            user.LastName = request.Get("last_name") ?? user.LastName;
            user.MiddleName = request.Get("middle_name") ?? user.MiddleName;
            user.BirthDate = request.Get("birth_date") ?? user.BirthDate;
            if (request.Get("sex") is { } sex)
                user.Sex = int.Parse(sex);
            return UserJson(user, false);
        }

        private JObject MergeUsers(Dictionary<string, string> request)
        {
            var from = FindUser(request.Get("from_user_phone"), request.Get("from_origin_user_id"));
            var to = FindUser(request.Get("to_user_phone"), request.Get("to_origin_user_id"));
            if (from is null || to is null || from == to)
                return Error("users to merge not found");

            to.Points += from.Points;
            to.History.AddRange(from.History);
            to.OriginUserId = from.OriginUserId ?? to.OriginUserId;
            to.Phone ??= from.Phone;
            _data.Users.Remove(from);
            return UserJson(to, false);
        }

        private JObject SearchPromocodes(Dictionary<string, string> request)
        {
            var number = request.Get("number");
            var found = _data.Promocodes.Where(item => item.Number == number)
                .Select(item => new JObject { ["number"] = item.Number, ["can_be_applied"] = item.CanBeApplied });
            return Ok(new JProperty("promocodes", new JArray(found)));
        }

        private (JObject Answer, decimal Price, int Points) Calc(Dictionary<string, string> request, User user)
        {
            var cart = JObject.Parse(request.Get("cart") ?? "{}");
            var codes = (request.Get("promocodes") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var applied = _data.Promocodes.Where(item => codes.Contains(item.Number) && item.CanBeApplied).ToList();
            var discount = Math.Min(100m, applied.Sum(item => item.DiscountPercent));

            var positions = new JArray();
            decimal total = 0;
            var points = 0;
            foreach (var position in cart.Properties().Select(item => (JObject)item.Value))
            {
                var quantity = (decimal)position["quantity"];
                var price = (decimal)position["price"] * quantity;
                var newPrice = Math.Round(price * (100 - discount) / 100, 2);
                var positionPoints = user is null ? 0 : (int)Math.Floor(newPrice * _data.PointsPercent / 100);
                total += newPrice;
                points += positionPoints;
                positions.Add(new JObject
                {
                    ["product"] = new JObject { ["sku"] = position["sku"], ["name"] = position["sku"] },
                    ["quantity"] = quantity,
                    ["price"] = price,
                    ["new_price"] = newPrice,
                    ["points"] = positionPoints
                });
            }

            var maxPoints = user is null ? 0 : Math.Min(user.Points, (int)Math.Floor(total * _data.MaxPointsPercent / 100));
            var textBlocks = applied.Select(item => new JObject { ["value"] = $"Промокод {item.Number}: скидка {item.DiscountPercent:0.##}%" });
            var answer = Ok(new JProperty("cart", new JObject
            {
                ["positions"] = positions,
                ["total_points"] = points,
                ["total_discount_points_max_for_user"] = maxPoints,
                ["text_blocks"] = new JArray(textBlocks)
            }));
            return (answer, total, points);
        }

        private JObject CreatePurchase(User user, Dictionary<string, string> request)
        {
            var orderNum = request.Get("order_num");
            if (string.IsNullOrEmpty(orderNum) || _data.Purchases.Any(item => item.OrderNum == orderNum))
                return Error("purchase with this order_num already exists");

            var spent = int.Parse(request.Get("points_spent") ?? "0");
            if (spent < 0 || spent > user.Points)
                return Error("not enough points");

            var (_, price, earned) = Calc(request, user);
            var purchase = new Purchase
            {
                Id = _data.Purchases.Select(item => item.Id).DefaultIfEmpty().Max() + 1,
                OrderNum = orderNum, UserId = user.Id, Price = price, PointsEarned = earned, PointsSpent = spent
            };
            _data.Purchases.Add(purchase);
            user.Points += earned - spent;
            user.History.Add(new HistoryItem
            {
                Action = "purchase", ActionDate = DateTimeOffset.Now, OrderNum = orderNum, Name = "Покупка",
                Price = price, PointsDelta = earned, DebitedPointsDelta = spent
            });

            return Ok(new JProperty("purchase", new JObject
            {
                ["id"] = purchase.Id, ["order_num"] = orderNum, ["price"] = price, ["points_delta"] = earned - spent
            }));
        }

        private JObject DeletePurchase(Dictionary<string, string> request)
        {
            var purchase = _data.Purchases.FirstOrDefault(item => item.OrderNum == request.Get("order_num"));
            if (purchase is null)
                return Error("purchase not found");

            var user = _data.Users.FirstOrDefault(item => item.Id == purchase.UserId);
            if (user != null)
            {
                user.Points -= purchase.PointsEarned - purchase.PointsSpent;
                user.History.RemoveAll(item => item.Action == "purchase" && item.OrderNum == purchase.OrderNum);
            }

            _data.Purchases.Remove(purchase);
            return Ok();
        }

        private JObject WithUser(Dictionary<string, string> request, Func<User, JObject> answer)
        {
            var user = FindUser(request);
            return user is null ? Error("user not found") : answer(user);
        }

        private User FindUser(Dictionary<string, string> request) => FindUser(request.Get("user_phone"), request.Get("origin_user_id"));

        private User FindUser(string phone, string card)
        {
            phone = Digits(phone);
            if (phone != null)
                return _data.Users.FirstOrDefault(user => user.Phone == phone);
            return card is null ? null : _data.Users.FirstOrDefault(user => user.OriginUserId == card);
        }

        private static JObject UserJson(User user, bool withHistory)
        {
            var json = Ok(
                new JProperty("id", user.Id),
                new JProperty("first_name", user.FirstName),
                new JProperty("middle_name", user.MiddleName),
                new JProperty("last_name", user.LastName),
                new JProperty("phone", user.Phone),
                new JProperty("origin_user_id", user.OriginUserId),
                new JProperty("points", new JObject { ["total"] = user.Points }));
            if (withHistory)
                json["history"] = new JArray(user.History.Select(item => new JObject
                {
                    ["action"] = item.Action,
                    ["action_date"] = item.ActionDate.ToString("o"),
                    ["order_num"] = item.OrderNum,
                    ["name"] = item.Name,
                    ["price"] = item.Price,
                    ["points_delta"] = item.PointsDelta,
                    ["debited_points_delta"] = item.DebitedPointsDelta
                }));
            return json;
        }

        private static JObject AttributesJson(User user)
        {
            var result = new JObject();
            foreach (var attribute in user.Attributes)
                result[attribute.Key] = new JArray(new JObject { ["value"] = attribute.Value });
            return Ok(new JProperty("result", result));
        }

        private static JObject TagJson(Tag tag) => new JObject
        {
            ["name"] = tag.Name, ["kind"] = tag.Kind, ["is_chains_event"] = tag.IsChainsEvent, ["is_campaigns_event"] = tag.IsCampaignsEvent
        };

        private static JObject ActionJson(MarketingAction action) => new JObject
        {
            ["name"] = action.Name, ["status"] = action.Status, ["attributes"] = JObject.FromObject(action.Attributes)
        };

        private static JObject BalanceJson(ActionBalance balance) => new JObject
        {
            ["name"] = balance.Name,
            ["remaining_count"] = balance.RemainingCount,
            ["remaining_discount"] = balance.RemainingDiscount,
            ["remaining_quantity"] = balance.RemainingQuantity
        };

        private static JObject Ok(params JProperty[] properties)
        {
            var json = new JObject(new JProperty("status", "ok"));
            foreach (var property in properties)
                json.Add(property);
            return json;
        }

        private static JObject Error(string message) => new JObject { ["status"] = "error", ["message"] = message };

        private static string Digits(string phone) => phone is null ? null : new string(phone.Where(char.IsDigit).ToArray());

        private static Dictionary<string, string> ReadParameters(HttpListenerRequest request)
        {
            var text = request.Url.Query.TrimStart('?');
            if (request.HasEntityBody)
            {
                using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
                text += "&" + reader.ReadToEnd();
            }

            return text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .GroupBy(pair => Decode(pair[0]))
                .ToDictionary(group => group.Key, group => Decode(group.Last().ElementAtOrDefault(1) ?? ""));
        }

        private static string Decode(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));
    }

    internal static class DictionaryExtensions
    {
        public static string Get(this Dictionary<string, string> request, string name) =>
            request.TryGetValue(name, out var value) && value.Length > 0 ? value : null;
    }
}
