/*
 * Starts and stops the front-office plugin. The EntryPoint constructor builds an Autofac container
 * through a chain of SDK extension calls. These register workers, handlers, payment processors and
 * screens from the executing assembly, collect their subscriptions in one CompositeDisposable,
 * publish the container to the static PluginContext, and run the plugin. FrontPlugin supplies the
 * plugin's own registrations: the cache, the product service, the SailPlay clients and the account
 * config. Dispose undoes this in order: it stops the plugin, disposes the container, disposes the
 * subscriptions, and then flushes the Serilog logger.
 */
using System;
using System.Reflection;
using System.Reactive.Disposables;
using Autofac;
using Plugin.App;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Extensions.Container;
using Plugin.Sdk.Wpf.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Serilog;
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Clients.SailPlay;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Clients;

namespace Plugin
{
    [PluginLicenseModuleId(61040018)]
    public sealed class EntryPoint : Resto.Front.Api.IFrontPlugin
    {
        private readonly IContainer _container;
        private readonly Plugin.Sdk.Interfaces.IFrontPlugin _frontPlugin;
        /// <summary>
        /// Collects the subscriptions handed to the registration calls in the chain below; Dispose
        /// releases it after the container.
        /// </summary>
        private readonly CompositeDisposable _subscription;

        public EntryPoint()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // Must exist before the container chain, which receives it in several registration
                // calls.
                _subscription = new CompositeDisposable();


                _frontPlugin = new FrontPlugin();

                // Order matters here: Build must come before the container is passed to
                // PluginContext.SetContainer and the reactive lifetime scope, and RunPlugin comes
                // last, after CreateAllWithPrecreationAttribute.
                _container = new ContainerBuilder()
                            .AddIiko()
                            .AddLogger(() => new LoggerConfiguration(), _frontPlugin.GetTags)

#region MandatoryPluginRegistration
                            .AddAndRegisterWorkers(assembly, _subscription)
#endregion

                            .AddAndRegisterHandlers(assembly, _subscription)
                            .AddPluginConfigurations(_frontPlugin)
                            .AddGeneralConstantsService<GeneralConstantsService>()
                            .AddAndRegisterPaymentProcessors(assembly, _subscription)
                            .AddAndRegisterPluginStateHandler(_subscription)
                            .AddAndRegisterChequeTaskProcessor(assembly, _subscription)
                            .RegisterScreens(assembly)
                            .RegisterServices(assembly)
                            .Build()


                            .SetContainerToLocator(PluginContext.SetContainer)
                            .SetReactiveLifetimeScope()
                            .CreateAllWithPrecreationAttribute()

                            .RunPlugin(_frontPlugin, _subscription);

            }
            catch (Exception ex)
            {
                // _container is assigned only if the whole chain succeeds, so after a failure it
                // stays null; the error is logged here rather than rethrown.
                Resto.Front.Api.PluginContext.Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Each teardown step has its own try block, so a failure in one step does not skip the
        /// later ones; InvalidComObjectException is logged only as a warning and any other
        /// exception as an error.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _frontPlugin.Stop(_container);
            }
            catch(System.Runtime.InteropServices.InvalidComObjectException e)
            {
                Resto.Front.Api.PluginContext.Log.Warn(e.Message);
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
            }

            try
            {
                _container.Dispose();
            }
            catch(System.Runtime.InteropServices.InvalidComObjectException e)
            {
                Resto.Front.Api.PluginContext.Log.Warn(e.Message);
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
            }

            try
            {
                _subscription.Dispose();
            }
            catch(System.Runtime.InteropServices.InvalidComObjectException e)
            {
                Resto.Front.Api.PluginContext.Log.Warn(e.Message);
            }
            catch (Exception e)
            {
                Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
            }

            // Flushes and closes Serilog's static Log before the final message, which goes through
            // the front API log instead.
            Log.CloseAndFlush();
            Resto.Front.Api.PluginContext.Log.Info("Plugin stopped.");
        }
    }

    /// <summary>
    /// Static access point to the built container; Container is null until SetContainer is called
    /// from the container chain.
    /// </summary>
    public static class PluginContext
    {
        public static IContainer Container { get; private set; }

        public static void SetContainer(IContainer container)
        {
            Container = container;
        }
    }

    public class FrontPlugin : Plugin.Sdk.Interfaces.IFrontPlugin
    {
        /// <summary>
        /// Passed to AddLogger as the tag source; each call returns a new, empty dictionary.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> GetTags(IComponentContext context)
        {
            var tags = new System.Collections.Generic.Dictionary<string, string>();
            return tags;
        }

        /// <summary>
        /// Registrations without SingleInstance use Autofac's default lifetime, so each resolve of
        /// a client or of ISailPlayConfig gets a fresh instance, while IAppCache and
        /// IProductService are shared.
        /// </summary>
        public void Configuration(ContainerBuilder builder)
        {
             // Register the caching service to the context when requested from another resource. Cache it so only one version is created.
            builder.Register((context) =>
            {
                // No constructor parameters, therefore create the CachingService. In future if it needs any parameters for its constructor, can use "context" to resolve
                return new CachingService();
            }).As<IAppCache>().SingleInstance();

            builder.RegisterType<ProductService>().As<IProductService>().SingleInstance();

            // Register the PromocodeClient to the context when requested from another resource
            builder.RegisterType<PromocodeClient>().As<IPromocodeClient>();

            // Register the PurchaseClient to the context when requested from another resource
            builder.RegisterType<PurchaseClient>().As<IPurchaseClient>();

            // Register the SenderClient to the context when requested from another resource
            builder.RegisterType<SenderClient>().As<ISenderClient>();

            // Register the LoginClient to the context when requested from another resource
            builder.RegisterType<LoginClient>().As<ILoginClient>();

            // Register the UserClient to the context when requested from another resource
            builder.RegisterType<UserClient>().As<IUserClient>();

            // Register the first SailPlay account
            builder.Register((context) =>
            {
                // The configuration is read on every resolve of ISailPlayConfig, so the account
                // reflects whatever Get returns at that moment.
                var pluginConfig = context.Resolve<BaseConfigurationService<SailPlayPluginConfig>>().Get();
                var firstSailPlayAccount = pluginConfig.FirstSailPlayAccount;
                return firstSailPlayAccount;
            }).As<ISailPlayConfig>();
        }

        public void Run(IContainer container, CompositeDisposable subscription)
        {
        }

        /// <summary>
        /// Called first in EntryPoint.Dispose; its body is empty.
        /// </summary>
        public void Stop(IContainer container)
        {
        }
    }
}
