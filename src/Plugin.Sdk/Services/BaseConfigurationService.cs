/*
 * Loads a configuration of type T once and keeps it in IAppCache. Get loads on first use. Load
 * tries the plug-in's own file, then the shipped base file, then the subclass defaults. Save
 * writes the own file and drops the cached copy.
 */
using System;
using System.IO;
using LazyCache;
using Plugin.Sdk.Serializers;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk.Services
{
    /// <summary>A plug-in configuration kept as an XML file in the host's configuration folder.</summary>
    public abstract class BaseConfigurationService<T> where T : class
    {
        private readonly IPluginIntegrationService _integrationService;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        protected BaseConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger)
        {
            _integrationService = integrationService;
            _appCache = appCache;
            _logger = logger;
        }

        /// <summary>The file that ships with the plug-in's defaults; read when the plug-in's own file is not there.</summary>
        protected abstract string BaseConfigFileName { get; }

        protected abstract string ConfigFileName { get; }

        protected abstract T GetDefaultConfig();

        /// <summary>
        /// Keyed by the concrete subclass, so different configurations sharing one cache do not
        /// overwrite each other.
        /// </summary>
        private string CacheKey => GetType().FullName;

        public T Get() => _appCache.GetOrAdd(CacheKey, Load);

        public T Load()
        {
            foreach (var fileName in new[] { ConfigFileName, BaseConfigFileName })
            {
                var path = GetPath(fileName);
                if (!File.Exists(path))
                    continue;

                try
                {
                    return XmlFileSerializer.Deserialize<T>(path);
                }
                catch (Exception ex)
                {
                    // A file that exists but can't be read is logged and skipped, so a broken own
                    // file falls back to the base file.
                    _logger.Error(ex, "The configuration {Path} can't be read", path);
                }
            }

            return GetDefaultConfig();
        }

        public void Save(T config)
        {
            XmlFileSerializer.Serialize(config, GetPath(ConfigFileName));
            // Evicted after writing, so the next Get reads the saved file back; if writing throws,
            // the old cached value stays.
            _appCache.Remove(CacheKey);
        }

        private string GetPath(string fileName) => Path.Combine(_integrationService.GetConfigsDirectoryPath(), fileName);
    }
}
