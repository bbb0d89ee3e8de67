/*
 * WPF view for GuestRegistrationViewModel. While active, it binds the phone and card inputs both
 * ways, ties the Back and Continue buttons to their commands, and hides the whole control while
 * Continue is executing; all these bindings end when the view deactivates. The theme comes from a
 * BaseResourceService in Splat's locator when one is registered.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views
{
    public partial class GuestRegistrationView : UserControl, IViewFor<GuestRegistrationViewModel>
    {
        /// <summary>
        /// Backing store for ViewModel, so setting it is a WPF property change that the activation
        /// bindings can observe.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(GuestRegistrationViewModel), typeof(GuestRegistrationView));

        public GuestRegistrationView()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                this.Bind(ViewModel, x => x.Phone, x => x.PhoneInput.Text)
                    .DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Card, x => x.CardInput.Text)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.BackCommand, x => x.BackButton)
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.ContinueCommand, x => x.ContinueButton)
                    .DisposeWith(disposable);

                this.WhenAnyObservable(x => x.ViewModel.ContinueCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                    .DisposeWith(disposable);
            });

            // With no locator or no registered resource service, the theme is skipped without
            // error.
            Locator.Current?.GetService<BaseResourceService>()?.SetTheme(this.Resources);
        }

        public GuestRegistrationViewModel ViewModel
        {
            get { return (GuestRegistrationViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A view model of another type makes this cast throw.
            set { ViewModel = (GuestRegistrationViewModel)value; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // ViewModel must already be set when the control loads; both inputs get the host's
            // view manager from it.
            PhoneInput.ViewManager = ViewModel.ViewManager;
            CardInput.ViewManager = ViewModel.ViewManager;
        }
    }
}
