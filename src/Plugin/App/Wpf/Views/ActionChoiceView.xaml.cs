/*
 * Presents a menu of guest actions as a WPF user control that ReactiveUI can pair with an
 * ActionChoiceViewModel. The view model is stored in a dependency property, and the untyped
 * IViewFor.ViewModel setter casts into it, so assigning any other type throws
 * InvalidCastException. Each time the control is activated, six view-model commands are bound to
 * their buttons, and every binding is released through the activation's disposable when the
 * control deactivates.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views
{
    public partial class ActionChoiceView : UserControl, IViewFor<ActionChoiceViewModel>
    {
        /// <summary>
        /// Registered without metadata, so ViewModel starts as null until a view locator or the
        /// host assigns it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(ActionChoiceViewModel),
            typeof(ActionChoiceView));

        public ActionChoiceViewModel ViewModel
        {
            get { return (ActionChoiceViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (ActionChoiceViewModel)value; }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public ActionChoiceView()
        {
            this.InitializeComponent();

            // Each binding gets its own activation block; BindCommand sets the button's Command,
            // so the button's enabled state follows that command's CanExecute.
            this.WhenActivated(disposable => this.BindCommand(ViewModel, x => x.GuestCheckinCommand, x => x.GuestCheckinButton)
                .DisposeWith(disposable));
            
            this.WhenActivated(disposable => this.BindCommand(ViewModel, x => x.GuestRegistrationCommand, x => x.GuestRegistrationButton)
                .DisposeWith(disposable));
            
            this.WhenActivated(disposable => this.BindCommand(ViewModel, x => x.IssueGuestCardCommand, x => x.IssueGuestCardButton)
                .DisposeWith(disposable));
            
            this.WhenActivated(disposable => this.BindCommand(ViewModel, x => x.AnonymousPromoCodeCommand, x => x.AnonymousPromoCodeButton)
                .DisposeWith(disposable));
            
            this.WhenActivated(disposable => this.BindCommand(ViewModel, x => x.ToPayCommand, x => x.ToPayButton)
                .DisposeWith(disposable));
            
            this.WhenActivated(disposable => this.BindCommand(ViewModel, x => x.CloseCommand, x => x.CloseButton)
                .DisposeWith(disposable));

            // The theme is applied only when the Splat locator has a BaseResourceService
            // registered; otherwise the control keeps the resources from its XAML.
            Locator.Current?.GetService<BaseResourceService>()?.SetTheme(this.Resources);
        }
    }
}
