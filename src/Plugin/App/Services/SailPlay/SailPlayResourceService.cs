/*
 * Gives BaseResourceService its theme choice from the DarkMode flag of the SailPlay plugin config.
 * Load runs only after _config is assigned, so anything it reads through IsDarkTheme finds the
 * config.
 */
using Plugin.App.Models.Configs;
using Plugin.Sdk.Serializers;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Services;

namespace Plugin.App.Services.SailPlay
{
    public class SailPlayResourceService : BaseResourceService
    {
        private readonly BaseConfigurationService<SailPlayPluginConfig> _config;

        public SailPlayResourceService(
            BaseConfigurationService<SailPlayPluginConfig> config)
        {
            _config = config;

            Load();
        }
        
        protected override bool IsDarkTheme => _config.Get().DarkMode;
    }
}
