/*
 * Autofac registration steps for a front plug-in. They register host services from PluginContext,
 * the iiko user's credentials, and a logger that writes to the host log. They also scan an
 * assembly for workers, handlers, payment and cheque task processors, configuration services and
 * ...Service classes. Scanned workers, handlers and processors are single instances; on first
 * activation each adds its disposable, or its host registration handle, to a shared
 * CompositeDisposable, so disposing that subscription tears them down. The credentials need
 * IGeneralConstantsService, which AddGeneralConstantsService registers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Awesome.Worker.Base;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Logging;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Serilog;

namespace Plugin.Sdk.Extensions.Builder
{
    public static class ContainerBuilderExtensions
    {
        /// <summary>Registers the host's services and the credentials of the plug-in's iiko user.</summary>
        public static ContainerBuilder AddIiko(this ContainerBuilder builder)
        {
            // ExternallyOwned, so disposing the container leaves the host's services alone; each
            // is read from PluginContext when resolved.
            builder.Register(_ => PluginContext.Operations).As<IOperationService>().ExternallyOwned();
            builder.Register(_ => PluginContext.Notifications).As<INotificationService>().ExternallyOwned();
            builder.Register(_ => PluginContext.Integration).As<IPluginIntegrationService>().ExternallyOwned();
            // Signs in once by the plug-in user's PIN, on first resolve, and keeps the result for
            // the container's life.
            builder.Register(context => context.Resolve<IOperationService>()
                    .AuthenticateByPin(context.Resolve<IGeneralConstantsService>().IikoUserPin))
                .As<ICredentials>()
                .SingleInstance();

            return builder;
        }

        /// <summary>Registers the plug-in's logger, which writes to the host's log; it is the static Log.Logger too.</summary>
        public static ContainerBuilder AddLogger(
            this ContainerBuilder builder,
            Func<LoggerConfiguration> configuration,
            Func<IComponentContext, Dictionary<string, string>> getTags)
        {
            builder.Register(context =>
                {
                    var loggerConfiguration = configuration().WriteTo.Sink(new PluginLogSink());
                    // Each tag becomes a property on every log event; the tags are read from the
                    // container when ILogger is first resolved.
                    foreach (var tag in getTags(context))
                        loggerConfiguration = loggerConfiguration.Enrich.WithProperty(tag.Key, tag.Value);

                    // Setting the static logger here lets code outside the container log to the
                    // same sinks, but only after something has resolved ILogger.
                    Log.Logger = loggerConfiguration.CreateLogger();
                    return Log.Logger;
                })
                .As<ILogger>()
                .SingleInstance();

            return builder;
        }

        public static ContainerBuilder AddAndRegisterWorkers(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            // Workers are externally owned: the container never disposes them, only the
            // subscription does. The cast needs each worker to be IDisposable, and a worker that
            // is never resolved is never added.
            foreach (var type in assembly.GetConcreteTypes().Where(type => typeof(BaseWorker).IsAssignableFrom(type)))
                builder.RegisterType(type).AsSelf().SingleInstance().ExternallyOwned()
                    .OnActivated(e => subscription.Add((IDisposable)e.Instance));

            return builder;
        }

        public static ContainerBuilder AddAndRegisterHandlers(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            // Chosen only by a name ending in "Handler"; a handler that isn't IDisposable adds
            // Disposable.Empty, so activation never fails on a cast.
            foreach (var type in assembly.GetConcreteTypes().Where(type => type.Name.EndsWith("Handler")))
                builder.RegisterType(type).AsSelf().SingleInstance().ExternallyOwned()
                    .OnActivated(e => subscription.Add(e.Instance as IDisposable ?? Disposable.Empty));

            return builder;
        }

        /// <summary>Adds the plug-in's own registrations and its configuration services.</summary>
        public static ContainerBuilder AddPluginConfigurations(this ContainerBuilder builder, Interfaces.IFrontPlugin frontPlugin)
        {
            frontPlugin.Configuration(builder);

            // Matches only classes whose direct base is a closed BaseConfigurationService<>. Each
            // is registered as itself and as that base, so a class deriving from
            // BaseConfigurationService<X> also resolves as BaseConfigurationService<X>.
            foreach (var type in frontPlugin.GetType().Assembly.GetConcreteTypes().Where(IsConfigurationService))
                builder.RegisterType(type).AsSelf().As(type.BaseType).SingleInstance();

            return builder;
        }

        public static ContainerBuilder AddGeneralConstantsService<T>(this ContainerBuilder builder)
            where T : IGeneralConstantsService
        {
            builder.RegisterType<T>().As<IGeneralConstantsService>().SingleInstance();

            return builder;
        }

        public static ContainerBuilder AddAndRegisterPaymentProcessors(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            // On first activation, the processor is registered with the host as a payment system,
            // and the handle returned is added to the subscription to be disposed with it.
            foreach (var type in assembly.GetConcreteTypes().Where(type => typeof(IPaymentProcessor).IsAssignableFrom(type)))
                builder.RegisterType(type).AsSelf().As<IPaymentProcessor>().SingleInstance()
                    .OnActivated(e => subscription.Add(
                        e.Context.Resolve<IOperationService>().RegisterPaymentSystem((IPaymentProcessor)e.Instance)));

            return builder;
        }

        /// <summary>Logs the plug-in's start and stop in the host's log.</summary>
        public static ContainerBuilder AddAndRegisterPluginStateHandler(this ContainerBuilder builder, CompositeDisposable subscription)
        {
            // Logged once the container is built; the stop message is logged when the subscription
            // is disposed.
            builder.RegisterBuildCallback(_ => PluginContext.Log.Info("Plugin started."));
            subscription.Add(Disposable.Create(() => PluginContext.Log.Info("Plugin is stopping.")));

            return builder;
        }

        public static ContainerBuilder AddAndRegisterChequeTaskProcessor(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            // Same pattern as the payment processors, but registered with the host as cheque task
            // processors.
            foreach (var type in assembly.GetConcreteTypes().Where(type => typeof(IChequeTaskProcessor).IsAssignableFrom(type)))
                builder.RegisterType(type).AsSelf().As<IChequeTaskProcessor>().SingleInstance()
                    .OnActivated(e => subscription.Add(
                        e.Context.Resolve<IOperationService>().RegisterChequeTaskProcessor((IChequeTaskProcessor)e.Instance)));

            return builder;
        }

        /// <summary>Registers the assembly's ...Service classes, one instance each, as themselves, their interfaces and base types,
        /// keeping what was registered before as the default.</summary>
        public static ContainerBuilder RegisterServices(this ContainerBuilder builder, Assembly assembly)
        {
            foreach (var type in assembly.GetConcreteTypes().Where(type => type.Name.EndsWith("Service")))
            {
                // The services are all the type's interfaces plus each base class up to, but not
                // including, object; for example, C : B : A registers as C, B, A and C's
                // interfaces.
                var services = type.GetInterfaces().ToList();
                for (var baseType = type.BaseType; baseType != null && baseType != typeof(object); baseType = baseType.BaseType)
                    services.Add(baseType);

                // PreserveExistingDefaults keeps any earlier registration of the same service as
                // the default. So a type registered earlier, for example by
                // AddGeneralConstantsService or the plug-in's Configuration, is not replaced by a
                // scanned class.
                builder.RegisterType(type).AsSelf().As(services.ToArray()).SingleInstance().PreserveExistingDefaults();
            }

            return builder;
        }

        private static bool IsConfigurationService(Type type) =>
            type.BaseType is { IsGenericType: true } baseType
            && baseType.GetGenericTypeDefinition() == typeof(BaseConfigurationService<>);
    }
}
