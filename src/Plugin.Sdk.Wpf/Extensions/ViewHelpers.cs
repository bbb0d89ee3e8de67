/*
 * Shows a routed dialog from any thread.
 */
using System.Linq;
using System.Windows;

using Autofac;
using DynamicData.Kernel;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Views;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ViewHelpers
    {
        public static void ShowAppRouter<T>(
            this IContainer container,
            ProcessAttachingType attachingType,
            System.Windows.Forms.Screen screen, params NamedParameter[] parameters)
            where T: IRoutableViewModel
        {
            // ShowAppRouter first ensures a WPF application exists. It then does all window work
            // on that application's thread: it resolves the router window, attaches it to the
            // front process or moves it to a screen if asked, navigates to T, and shows it
            // modally.
            Application.Current.Initialize();
            
            System.Windows.Application.Current.Dispatcher.Invoke(
                () =>
                {
                    var routerScreen = container.Resolve<AppRouter>();

                    if (attachingType == ProcessAttachingType.ToIikoFront)
                    {
                        routerScreen.AttachingToIikoWindowProcess();
                    }

                    if (screen is not null)
                        routerScreen.MoveToMonitor(screen);
                    
                    // The router's ViewModel is passed as the named parameter "screen", so T's
                    // constructor parameter called screen receives it alongside the caller's
                    // parameters.
                    parameters = parameters.Append(new NamedParameter("screen", routerScreen.ViewModel)).AsArray();

                    routerScreen.ViewModel.Router.Navigate
                        .Execute(container.Resolve<T>(parameters));
                    
                    // ShowDialog runs inside Dispatcher.Invoke, so ShowAppRouter returns only
                    // after the dialog closes.
                    routerScreen.ShowDialog();
                });
        }
    }
}
