/*
 * Hosts ReactiveUI navigation. The view gets its AppRouterScreen from the constructor and hands
 * itself back to the screen. While active, it feeds the screen's Router into RoutedViewHost, which
 * shows the view for the current route.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf.Views;

public partial class AppRouter : IViewFor<AppRouterScreen>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(AppRouterScreen), typeof(AppRouter));

    public AppRouterScreen ViewModel
    {
        get => (AppRouterScreen)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (AppRouterScreen)value;
    }

    public AppRouter(AppRouterScreen appRouterViewModel)
    {
        InitializeComponent();
        ViewModel = appRouterViewModel;
        // ViewModel must be assigned first, because the screen is reached through it.
        ViewModel.View = this;


        // The binding is one way, so the host follows the screen's router and never writes back.
        this.WhenActivated(disposables
            => { this.OneWayBind(ViewModel, x => x.Router, x => x.RoutedViewHost.Router).DisposeWith(disposables); }
        );
    }
}
