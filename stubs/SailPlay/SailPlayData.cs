// Stand-in for SailPlay's API v2 server: the data it keeps, given by the caller (a test, or a JSON file for the start command).
using System;
using System.Collections.Generic;

namespace SailPlay.Server
{
    public class SailPlayData
    {
        public Department Department { get; set; } = new Department();
        /// <summary>Points a purchase earns, in percent of what is paid.</summary>
        public decimal PointsPercent { get; set; } = 10;
        /// <summary>The share of a cart, in percent, that a guest may pay with points.</summary>
        public decimal MaxPointsPercent { get; set; } = 50;
        public List<User> Users { get; set; } = new List<User>();
        public List<MarketingAction> MarketingActions { get; set; } = new List<MarketingAction>();
        public List<Promocode> Promocodes { get; set; } = new List<Promocode>();
        public List<Purchase> Purchases { get; set; } = new List<Purchase>();
    }

    public class Department
    {
        public string Id { get; set; }
        public string Key { get; set; }
        public string Pin { get; set; }
    }

    public class User
    {
        public long Id { get; set; }
        public string Phone { get; set; }
        public string OriginUserId { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string BirthDate { get; set; }
        public int? Sex { get; set; }
        public int Points { get; set; }
        public List<HistoryItem> History { get; set; } = new List<HistoryItem>();
        public List<Tag> Tags { get; set; } = new List<Tag>();
        /// <summary>Attribute name (favourite_dish, recommended_dish, bonus_dish) to its value (SKUs joined by commas).</summary>
        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();
        public List<ActionBalance> ActionBalances { get; set; } = new List<ActionBalance>();
    }

    public class HistoryItem
    {
        public string Action { get; set; }
        public DateTimeOffset ActionDate { get; set; }
        public string OrderNum { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public int? PointsDelta { get; set; }
        public int? DebitedPointsDelta { get; set; }
    }

    public class Tag
    {
        public string Name { get; set; }
        public string Kind { get; set; } = "flag";
        public bool IsChainsEvent { get; set; } = true;
        public bool IsCampaignsEvent { get; set; } = true;
    }

    public class ActionBalance
    {
        public string Name { get; set; }
        public decimal? RemainingCount { get; set; }
        public decimal? RemainingDiscount { get; set; }
        public decimal? RemainingQuantity { get; set; }
    }

    public class MarketingAction
    {
        public string Name { get; set; }
        public int Status { get; set; }
        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();
    }

    public class Promocode
    {
        public string Number { get; set; }
        public bool CanBeApplied { get; set; } = true;
        public decimal DiscountPercent { get; set; }
    }

    public class Purchase
    {
        public long Id { get; set; }
        public string OrderNum { get; set; }
        public long UserId { get; set; }
        public decimal Price { get; set; }
        public int PointsEarned { get; set; }
        public int PointsSpent { get; set; }
    }
}
