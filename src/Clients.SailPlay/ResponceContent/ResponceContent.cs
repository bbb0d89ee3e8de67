/*
 * Answer bodies that SailPlay returns for sign-in, cart pricing, purchase creation, deletion and
 * promocode search. Each one inherits a status and a message, and the nested classes mirror the
 * JSON of the priced cart and of the purchase.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Clients.SailPlay.Base;
using Clients.SailPlay.Models;

namespace Clients.SailPlay.ResponceContent
{
    public class LoginResponceContent : BaseResponceContent
    {
        /// <summary>
        /// LoginClient stores this only when the status is ok.
        /// </summary>
        [JsonPropertyName("token")] public string Token { get; set; }
    }

    /// <summary>The cart as SailPlay prices it for the user.</summary>
    public class CalcData : BaseResponceContent
    {
        [JsonPropertyName("cart")] public CalcCart Cart { get; set; }
    }

    public class CalcCart
    {
        [JsonPropertyName("positions")] public List<CalcPosition> Positions { get; set; }
        /// <summary>
        /// TotalPoints is an int while TotalDiscountPointsMaxForUser is a decimal; each reads as 0
        /// when absent.
        /// </summary>
        [JsonPropertyName("total_points")] public int TotalPoints { get; set; }
        [JsonPropertyName("total_discount_points_max_for_user")] public decimal TotalDiscountPointsMaxForUser { get; set; }
        [JsonPropertyName("text_blocks")] public List<CalcTextBlock> TextBlocks { get; set; }
    }

    public class CalcPosition
    {
        [JsonPropertyName("product")] public CalcProduct Product { get; set; }
        /// <summary>
        /// A decimal quantity for each position, the same type as PurchaseCartPosition uses.
        /// </summary>
        [JsonPropertyName("quantity")] public decimal Quantity { get; set; }
        [JsonPropertyName("price")] public decimal Price { get; set; }
        [JsonPropertyName("new_price")] public decimal NewPrice { get; set; }
        [JsonPropertyName("points")] public int Points { get; set; }
    }

    public class CalcProduct
    {
        [JsonPropertyName("sku")] public string Sku { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; }
    }

    public class CalcTextBlock
    {
        [JsonPropertyName("value")] public string Value { get; set; }
    }

    public class PurchaseResponceContent : BaseResponceContent
    {
        [JsonPropertyName("purchase")] public Purchase Purchase { get; set; }
    }

    public class Purchase
    {
        [JsonPropertyName("id")] public long Id { get; set; }
        [JsonPropertyName("order_num")] public string OrderNum { get; set; }
        [JsonPropertyName("price")] public decimal Price { get; set; }
        /// <summary>
        /// Not nullable, unlike UserHistoryItem's deltas, so an absent delta reads as 0.
        /// </summary>
        [JsonPropertyName("points_delta")] public int PointsDelta { get; set; }
    }

    /// <summary>
    /// Adds no fields: only Status and Message tell whether the deletion went through.
    /// </summary>
    public class DeletedPurchaseResponceContent : BaseResponceContent
    {
    }

    public class PromocodesResponceContent : BaseResponceContent
    {
        /// <summary>
        /// Null when the answer has no "promocodes" list.
        /// </summary>
        [JsonPropertyName("promocodes")] public List<Promocode> Promocodes { get; set; }
    }
}
