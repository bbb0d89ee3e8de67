/*
 * Supplies the two file names and the default values for the SailPlay plugin configuration, while
 * BaseConfigurationService does the loading and caching. By default the first account gets a
 * server address and empty PIN and store fields, and the second account is left empty. Bonus use,
 * extra printing and the dark theme all start switched on.
 */
using Clients.SailPlay;
using Clients.SailPlay.Models;
using LazyCache;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Plugin.Sdk.Serializers;
using Resto.Front.Api;
using Serilog;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace Plugin.App.Services.SailPlay
{
    public sealed class SailPlayPluginConfigurationService : BaseConfigurationService<SailPlayPluginConfig>
    {
        /// <summary>
        /// All dependencies are passed straight to the base class; this type adds no state of its
        /// own.
        /// </summary>
        public SailPlayPluginConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger) 
            : base(integrationService, appCache, logger)
        {
        }

        /// <summary>
        /// A base file and a working file; how each is used is defined in BaseConfigurationService.
        /// </summary>
        protected override string BaseConfigFileName => "base.sailplay_plugin_config.xml";
        protected override string ConfigFileName => "sailplay_plugin_config.xml";
        
        protected override SailPlayPluginConfig GetDefaultConfig()
        {
            return new SailPlayPluginConfig
            {
                FirstSailPlayAccount = new SailPlayConfig
                {
                    Server = "http://sailplay.ru",
                    PinCode = "",
                    StoreDepartmentId = "",
                    StoreDepartmentKey = ""
                },

                SecondSailPlayAccount = new SailPlayConfig(),

                IsBonusesUse = true,
                PrintAdditionalInformation = true,
                
                DarkMode = true
            };
        }
    }
}
