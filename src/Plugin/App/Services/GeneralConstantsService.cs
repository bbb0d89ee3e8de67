/*
 * Supplies fixed plugin settings through IGeneralConstantsService: a license module id, a release
 * version string, a user PIN, error-reporting and log endpoints, a project name and a release
 * type.
 */
using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        public const int PluginLicense = 61040018;
        public const string Version = "0.1.10";
        
        public int PluginLicenseModuleId => PluginLicense;
        public string IikoUserPin => "<iiko-user-pin>";
        public string ReleaseVersion => Version;
        
        public string SentryDsn => "https://<sentry-public-key>@sentry.example/73";
        public string ElkUrl => "https://logs.example";
        public string ProjectName => "iiko-braleria-sailplay";
        public string ReleaseType => "market";
    }
}
