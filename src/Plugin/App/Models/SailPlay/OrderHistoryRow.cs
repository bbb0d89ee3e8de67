/*
 * Plain data row for one past order: its id, a timestamp with offset, the order number and the
 * price kept as text.
 */
using System;

namespace Plugin.App.Models.SailPlay
{
    public class OrderHistoryRow
    {
        public int Id { get; set; }
        public DateTimeOffset DateTime { get; set; }
        public string OrderNum { get; set; }
        public string OrderPrice { get; set; }
    }
}
