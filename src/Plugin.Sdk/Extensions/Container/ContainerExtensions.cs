/*
 * Extension steps for an Autofac container at plug-in startup. Each returns the container it was
 * given, so they can be chained: hand the container to a setter, create every [Precreation] class,
 * then run the plug-in with a subscription it can add to.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;

namespace Plugin.Sdk.Extensions.Container
{
    public static class ContainerExtensions
    {
        public static IContainer SetContainerToLocator(this IContainer container, Action<IContainer> setContainer)
        {
            setContainer(container);

            return container;
        }

        /// <summary>Creates every registered class marked [Precreation].</summary>
        public static IContainer CreateAllWithPrecreationAttribute(this IContainer container)
        {
            // Grouping by concrete type keeps one registration per class, so a class registered
            // under several services is resolved once here.
            var registrations = container.ComponentRegistry.Registrations
                .Where(registration => registration.Activator.LimitType.GetCustomAttribute<PrecreationAttribute>() != null)
                .GroupBy(registration => registration.Activator.LimitType)
                .Select(group => group.First());

            foreach (var registration in registrations)
                container.ResolveService(registration.Services.First());

            return container;
        }

        public static IContainer RunPlugin(this IContainer container, IFrontPlugin frontPlugin, CompositeDisposable subscription)
        {
            frontPlugin.Run(container, subscription);

            return container;
        }
    }
}
