/*
 * Routing host: a RoutingState used to navigate view models, plus a View reference to the router
 * window that only this assembly can set.
 */
using System.Reactive.Concurrency;

using Plugin.Sdk.Wpf.Views;

using ReactiveUI;

namespace Plugin.Sdk.Wpf.ViewModels
{
    public class AppRouterScreen: ReactiveObject, IScreen
    {
        public RoutingState Router { get; }
        public AppRouter View { get; internal set; }
        public AppRouterScreen()
        {
            Router = new RoutingState();
        }
    }
}
