/*
 * Builds a complete plug-in instance for tests. It starts a local SailPlay server holding the
 * test's data and a started front host in its own temporary folder. It adds the two payment types
 * used by the point and discount processors, and writes a config file pointing the first account
 * at that server. An Autofac container is then wired from the plug-in assembly and run. Every
 * registration receives the shared Subscription, and Dispose tears the pieces down. The cache
 * provider is static and the container goes to a process-wide locator, so the assembly turns off
 * test parallelization.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using Autofac;
using Clients.SailPlay.Models;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Models.Configs;
using Plugin.App.Processors;
using Plugin.App.Services;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Extensions.Container;
using Plugin.Sdk.Serializers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using SailPlay.Server;
using Serilog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    /// <summary>
    /// The plug-in in the host stand-in, joined as EntryPoint joins it (WPF screens aside), its SailPlay setting
    /// pointing at the SailPlay stand-in on 127.0.0.1.
    /// </summary>
    public sealed class PluginStand : IDisposable
    {
        public PluginStand(SailPlayData data = null, string key = "key")
        {
            // The plug-in's CachingService shares LazyCache's static default cache: each stand starts with an empty one.
            CachingService.DefaultCacheProvider = new Lazy<ICacheProvider>(() => new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
            SailPlay = new SailPlayStand(data);
            // A fresh GUID in "N" form (32 hex digits, no hyphens) gives each stand its own host
            // folder, so configs written by one test never reach another.
            Host = new FrontHost(Path.Combine(Path.GetTempPath(), "sailplay-plugin-tests", Guid.NewGuid().ToString("N"))).Start();
            Host.UserPins.Add(new GeneralConstantsService().IikoUserPin);
            PointsType = Host.AddPaymentType(PointProcessor.PointSystemName, PointProcessor.PointSystemKey);
            DiscountType = Host.AddPaymentType(DiscountProcessor.DiscountSystemName, DiscountProcessor.DiscountSystemKey);
            // The config file and both payment types exist before the container is built and the
            // plug-in is run below. The key argument flows into the first account, so a test can
            // pass a wrong one.
            XmlFileSerializer.Serialize(
                new SailPlayPluginConfig { FirstSailPlayAccount = SailPlay.Config(key), SecondSailPlayAccount = new SailPlayConfig(), IsBonusesUse = true },
                Path.Combine(Host.ConfigsDirectory, "sailplay_plugin_config.xml"));

            var assembly = typeof(EntryPoint).Assembly;
            var frontPlugin = new FrontPlugin();
            Container = new ContainerBuilder()
                .AddIiko()
                .AddLogger(() => new LoggerConfiguration(), frontPlugin.GetTags)
                .AddAndRegisterWorkers(assembly, Subscription)
                .AddAndRegisterHandlers(assembly, Subscription)
                .AddPluginConfigurations(frontPlugin)
                .AddGeneralConstantsService<GeneralConstantsService>()
                .AddAndRegisterPaymentProcessors(assembly, Subscription)
                .AddAndRegisterPluginStateHandler(Subscription)
                .AddAndRegisterChequeTaskProcessor(assembly, Subscription)
                .RegisterServices(assembly)
                .Build()
                .SetContainerToLocator(PluginContext.SetContainer)
                .CreateAllWithPrecreationAttribute()
                .RunPlugin(frontPlugin, Subscription);
        }

        public SailPlayStand SailPlay { get; }
        public FrontHost Host { get; }
        public IContainer Container { get; }
        /// <summary>
        /// Initialized with the property, before the constructor body runs, so it already exists
        /// when the builder chain receives it.
        /// </summary>
        public CompositeDisposable Subscription { get; } = new CompositeDisposable();
        public IPaymentType PointsType { get; }
        public IPaymentType DiscountType { get; }

        public T Resolve<T>() => Container.Resolve<T>();

        /// <summary>
        /// Disposes the container first, then the subscriptions collected during registration, then
        /// stops the SailPlay server.
        /// </summary>
        public void Dispose()
        {
            Container.Dispose();
            Subscription.Dispose();
            SailPlay.Dispose();
        }
    }
}
