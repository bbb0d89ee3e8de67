/*
 * One guest privilege: a description and a count, with text shown after the count.
 */
namespace Plugin.App.Models.SailPlay
{
    public class UserPrivilegeItem
    {
        public string Description { get; set; }
        public int Count { get; set; }
        public string CountPostfix { get; set; }
    }
}
