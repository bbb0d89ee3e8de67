using System.Collections.Generic;
using System.Linq;
using Clients.SailPlay.Models;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Extensions.SailPlay
{
    public static class OrderExtensions
    {
        /// <summary>The order's items as SailPlay's cart: positions numbered from 1, with the SKU, unit price and quantity.</summary>
        public static Dictionary<string, PurchaseCartPosition> GetCart(this IEnumerable<IOrderProductItem> items)
        {
            // Keys follow the enumeration order: three items give "1", "2" and "3".
            return items
                .Select((item, index) => new { Num = (index + 1).ToString(), Position = new PurchaseCartPosition
                {
                    Sku = item.Product.Number,
                    Price = item.Price,
                    Quantity = item.Amount
                } })
                .ToDictionary(item => item.Num, item => item.Position);
        }

        /// <summary>The order's number in SailPlay, unique across days and terminals: the order's id, then its number.</summary>
        public static string GetOrderNum(this IOrder order)
        {
            // The N format writes the id with no hyphens, so the last hyphen always comes just
            // before the number, as in "<id>-42". PrettifyOrderNum relies on this.
            return $"{order.Id:N}-{order.Number}";
        }
    }
}
