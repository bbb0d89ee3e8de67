/*
 * Gives the built container to the Splat Autofac resolver that RegisterScreens registered; it
 * throws if that registration is absent.
 */
using Autofac;

using Splat.Autofac;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ContainerExtensions
    {
        public static IContainer SetReactiveLifetimeScope(this IContainer container)
        {
            container.Resolve<AutofacDependencyResolver>()
                .SetLifetimeScope(container);

            return container;
        }
    }
}
