/*
 * Checks where the plugin's configuration comes from, in turn: the built-in defaults, then a base
 * XML file in the host's configs directory, then a saved config. It also checks that an account
 * saved while the plugin runs is used for its next SailPlay call, without a restart.
 */
using System;
using System.IO;
using Clients.SailPlay.Models;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Serializers;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using SailPlay.Server;
using Serilog;
using Xunit;

namespace Plugin.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void Configuration_IsTheDefaultsAtFirst_ThenTheBaseFile_ThenWhatWasSaved()
        {
            // Each run gets a fresh folder under the temp path, named by a new Guid, so no config
            // file from an earlier run can replace the defaults.
            var host = new FrontHost(Path.Combine(Path.GetTempPath(), "sailplay-plugin-tests", Guid.NewGuid().ToString("N")));
            var service = new SailPlayPluginConfigurationService(
                host, new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions()))), new LoggerConfiguration().CreateLogger());

            var defaults = service.Get();
            Assert.Equal(("http://sailplay.ru", true, true), (defaults.FirstSailPlayAccount.Server, defaults.IsBonusesUse, defaults.DarkMode));

            // The base file is written straight into ConfigsDirectory, under the name the service
            // reads, and holds only a server; Load must return that server in place of the
            // default.
            XmlFileSerializer.Serialize(new SailPlayPluginConfig { FirstSailPlayAccount = new SailPlayConfig { Server = "http://base" } },
                Path.Combine(host.ConfigsDirectory, "base.sailplay_plugin_config.xml"));
            Assert.Equal("http://base", service.Load().FirstSailPlayAccount.Server);

            service.Save(new SailPlayPluginConfig
            {
                FirstSailPlayAccount = new SailPlayConfig { Server = "http://127.0.0.1:8090/", StoreDepartmentId = "1001", StoreDepartmentKey = "key", PinCode = "1234" },
                IsBonusesUse = false
            });

            var saved = service.Get();
            Assert.Equal(("http://127.0.0.1:8090/", "1001", "key", "1234", false),
                (saved.FirstSailPlayAccount.Server, saved.FirstSailPlayAccount.StoreDepartmentId, saved.FirstSailPlayAccount.StoreDepartmentKey,
                    saved.FirstSailPlayAccount.PinCode, saved.IsBonusesUse));
        }

        [Fact]
        public void SavedAccount_IsUsedByTheRunningPlugin_WithoutARestart()
        {
            // The key "wrong" makes sign-in fail, because the test server compares id, key and
            // pin, so the first lookup gives null.
            using var stand = new PluginStand(new SailPlayData { Users = { new User { Id = 1, Phone = "79990000001", FirstName = "Анна" } } }, key: "wrong");
            var users = stand.Resolve<ISailPlayUserService>();
            Assert.Null(users.GetUserDataByPhone("79990000001"));

            // Saving the test server's own account is the only change between the two lookups, and
            // the same users instance is asked again.
            stand.Resolve<BaseConfigurationService<SailPlayPluginConfig>>().Save(
                new SailPlayPluginConfig { FirstSailPlayAccount = stand.SailPlay.Config(), SecondSailPlayAccount = new SailPlayConfig(), IsBonusesUse = true });

            Assert.Equal("Анна", users.GetUserDataByPhone("79990000001")?.FirstName);
        }
    }
}
