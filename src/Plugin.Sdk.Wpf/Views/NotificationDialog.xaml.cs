/*
 * A window that shows a title, a message and one button, which closes it. The constructor places
 * the window, then builds its view model from the arguments. While active, the title, text and
 * button label are bound one way and the button runs the close command. The theme resources are
 * applied last.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf.Views;

/// <summary>
/// Логика взаимодействия для NotificationDialog.xaml
/// </summary>
public partial class NotificationDialog : Window, IViewFor<NotificationDialogViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(NotificationDialogViewModel), typeof(NotificationDialog));

    public NotificationDialogViewModel? ViewModel
    {
        get => (NotificationDialogViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (NotificationDialogViewModel)value;
    }

    public NotificationDialog(string title, string text, string? buttonText = null)
    {
        InitializeComponent();
        
        // Placement runs after InitializeComponent, so the window's elements and properties
        // already exist. The window then moves to the primary screen.
        this.AttachingToIikoWindowProcess();
        this.MoveToMonitor(ScreenHelper.GetPrimaryScreen());
        
        // A null buttonText is passed as is, and the view model substitutes its own default label.
        ViewModel = new NotificationDialogViewModel(this, title, text, buttonText);
        
        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, viewModel => viewModel.Title, view => view.TitleBlock.Text)
                .DisposeWith(disposables);
            
            this.OneWayBind(ViewModel, viewModel => viewModel.Text, view => view.TextBlock.Text)
                .DisposeWith(disposables);
            
            this.OneWayBind(ViewModel, viewModel => viewModel.ButtonText, view => view.ContinueButton.Content)
                .DisposeWith(disposables);
            
            // BindCommand ties the button's click to CloseCommand, so pressing it closes this
            // dialog.
            this.BindCommand(ViewModel, viewModel => viewModel.CloseCommand, view => view.ContinueButton)
                .DisposeWith(disposables);
        });
        
        
        // If no BaseResourceService is registered, the window keeps its own resources unchanged.
        Locator.Current?.GetService<BaseResourceService>()?.SetTheme(Resources);
    }
}
