/*
 * Data shapes exchanged with SailPlay: an account's settings, and answers about users, points,
 * history, tags, marketing actions, attributes, cart positions and promocodes. Classes derived
 * from BaseResponceContent are whole answers that carry a status and a message; the others are
 * nested inside them. The JSON names are fixed by attributes, so renaming a property leaves the
 * wire format unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using Clients.SailPlay.Base;

namespace Clients.SailPlay.Models
{
    /// <summary>
    /// A settable ISailPlayConfig. The clients read it through a Func on every call, so an edited
    /// value takes effect on the next request, and LoginClient signs in again when any of the four
    /// fields changes.
    /// </summary>
    public class SailPlayConfig : ISailPlayConfig
    {
        public string Server { get; set; }
        public string PinCode { get; set; }
        public string StoreDepartmentId { get; set; }
        public string StoreDepartmentKey { get; set; }
    }

    public class UserData : BaseResponceContent
    {
        [JsonPropertyName("id")] public long Id { get; set; }
        [JsonPropertyName("first_name")] public string FirstName { get; set; }
        [JsonPropertyName("middle_name")] public string MiddleName { get; set; }
        [JsonPropertyName("last_name")] public string LastName { get; set; }
        [JsonPropertyName("phone")] public string Phone { get; set; }
        [JsonPropertyName("origin_user_id")] public string OriginUserId { get; set; }
        /// <summary>
        /// Null when the answer has no "points" object.
        /// </summary>
        [JsonPropertyName("points")] public UserPoints Points { get; set; }
        [JsonPropertyName("history")] public List<UserHistoryItem> History { get; set; }
    }

    public class UserPoints
    {
        /// <summary>
        /// Whole points; a total missing from the answer reads as 0.
        /// </summary>
        [JsonPropertyName("total")] public int Total { get; set; }
    }

    public class UserHistoryItem
    {
        [JsonPropertyName("action")] public string Action { get; set; }
        [JsonPropertyName("action_date")] public DateTimeOffset ActionDate { get; set; }
        [JsonPropertyName("order_num")] public string OrderNum { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; }
        [JsonPropertyName("price")] public decimal Price { get; set; }
        /// <summary>
        /// Nullable, so a missing delta stays null and can be told apart from a delta of zero.
        /// </summary>
        [JsonPropertyName("points_delta")] public int? PointsDelta { get; set; }
        [JsonPropertyName("debited_points_delta")] public int? DebitedPointsDelta { get; set; }
    }

    public class UserTags : BaseResponceContent
    {
        [JsonPropertyName("events")] public List<UserTagEvent> Events { get; set; }
    }

    public class UserTagEvent
    {
        [JsonPropertyName("name")] public string Name { get; set; }
        [JsonPropertyName("kind")] public string Kind { get; set; }
        [JsonPropertyName("is_chains_event")] public bool IsChainsEvent { get; set; }
        [JsonPropertyName("is_campaigns_event")] public bool IsCampaignsEvent { get; set; }
    }

    public class MarketingAction
    {
        [JsonPropertyName("name")] public string Name { get; set; }
        [JsonPropertyName("status")] public int Status { get; set; }
        /// <summary>
        /// Starts empty, so an answer without "attributes" leaves an empty dictionary, not null.
        /// </summary>
        [JsonPropertyName("attributes")] public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();
        [JsonPropertyName("remaining_count")] public decimal? RemainingCount { get; set; }
        [JsonPropertyName("remaining_discount")] public decimal? RemainingDiscount { get; set; }
        [JsonPropertyName("remaining_quantity")] public decimal? RemainingQuantity { get; set; }
        /// <summary>
        /// Never read from JSON; it stays null until other code sets it.
        /// </summary>
        [JsonIgnore] public string Description { get; set; }
    }

    /// <summary>The balances of the marketing actions that a user takes part in.</summary>
    public class ActionsBalance : BaseResponceContent
    {
        [JsonPropertyName("marketing_actions")] public List<MarketingAction> MarketingActionList { get; set; }
        /// <summary>
        /// A read-only view over MarketingActionList; null when that list is null.
        /// </summary>
        [JsonIgnore] public ReadOnlyCollection<MarketingAction> MarketingActionInfo => MarketingActionList?.AsReadOnly();
    }

    public class MarketingActions : BaseResponceContent
    {
        [JsonPropertyName("marketing_actions")] public List<MarketingAction> MarketingActionItems { get; set; }
    }

    public class UserAttributes : BaseResponceContent
    {
        [JsonPropertyName("result")] public UserAttributesResult Result { get; set; }
    }

    public class UserAttributesResult
    {
        /// <summary>
        /// Each list holds entries whose Value is a comma-separated string of SKUs.
        /// </summary>
        [JsonPropertyName("favourite_dish")] public List<UserAttributesResultValue> FavouriteDish { get; set; }
        [JsonPropertyName("recommended_dish")] public List<UserAttributesResultValue> RecommendedDish { get; set; }
        [JsonPropertyName("bonus_dish")] public List<UserAttributesResultValue> BonusDish { get; set; }
    }

    public class UserAttributesResultValue
    {
        /// <summary>The dishes' SKUs, separated by commas.</summary>
        [JsonPropertyName("value")] public string Value { get; set; }
    }

    /// <summary>A position of the cart that SailPlay prices.</summary>
    public class PurchaseCartPosition
    {
        [JsonPropertyName("sku")] public string Sku { get; set; }
        [JsonPropertyName("price")] public decimal Price { get; set; }
        /// <summary>
        /// Decimal, so fractional quantities such as 0.5 are kept.
        /// </summary>
        [JsonPropertyName("quantity")] public decimal Quantity { get; set; }
    }

    public class Promocode
    {
        [JsonPropertyName("number")] public string Number { get; set; }
        [JsonPropertyName("can_be_applied")] public bool CanBeApplied { get; set; }
    }
}
