using Serilog;

namespace Plugin.App.Helpers
{
    public static class OrderNumSailPlayHelper
    {
        /// <summary>The order number that the cashier knows, from the one that GetOrderNum sent to SailPlay.</summary>
        public static string PrettifyOrderNum(string orderNum, ILogger logger)
        {
            // Null, empty and whitespace-only numbers are returned as they are.
            if (string.IsNullOrWhiteSpace(orderNum))
                return orderNum;

            // "<id>-42" gives "42". A number with no hyphen, or one ending in a hyphen, is logged
            // and returned unchanged.
            var separator = orderNum.LastIndexOf('-');
            if (separator < 0 || separator == orderNum.Length - 1)
            {
                logger.Debug("SailPlay order number {OrderNum} was not sent by this plug-in", orderNum);
                return orderNum;
            }

            return orderNum.Substring(separator + 1);
        }
    }
}
