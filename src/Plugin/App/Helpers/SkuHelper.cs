using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.App.Helpers
{
    public static class SkuHelper
    {
        /// <summary>The SKUs in a SailPlay attribute value: separated by commas, semicolons or spaces.</summary>
        public static IEnumerable<string> GetSkus(this string value)
        {
            // Example: "12, 34;;56" gives "12", "34", "56"; the trim removes tabs or line breaks
            // left on a piece.
            return value
                .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(sku => sku.Trim())
                .Where(sku => sku.Length > 0);
        }
    }
}
