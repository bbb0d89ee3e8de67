/*
 * Plug-in settings: two SailPlay account configurations plus switches for using bonuses, printing
 * additional information and dark mode.
 */
using Clients.SailPlay.Models;

namespace Plugin.App.Models.Configs
{
    public class SailPlayPluginConfig
    {
        public SailPlayConfig FirstSailPlayAccount { get; set; }

        public SailPlayConfig SecondSailPlayAccount { get; set; }

        public bool IsBonusesUse { get; set; }

        public bool PrintAdditionalInformation { get; set; }

        public bool DarkMode { get; set; }
    }
}
