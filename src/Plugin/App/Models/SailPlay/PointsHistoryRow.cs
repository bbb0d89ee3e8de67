/*
 * Plain data row for one points-history entry. The timestamp, point delta and running balance are
 * nullable, so any entry may lack them.
 */
using System;

namespace Plugin.App.Models.SailPlay
{
    public class PointsHistoryRow
    {
        public int Id { get; set; }
        public DateTime? DateTime { get; set; }
        public string Name { get; set; }
        public string Action { get; set; }
        public string OrderNum { get; set; }
        public int? DeltaPoints { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Balance after this entry, when the row carries one.
        /// </summary>
        public int? CurrentPointBalance { get; set; }
    }
}
