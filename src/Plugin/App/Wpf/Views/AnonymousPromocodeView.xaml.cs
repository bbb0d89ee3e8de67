/*
 * Binds a promo-code entry screen to its view model with ReactiveUI. While the control is active,
 * the text box is two-way bound to Promocode, the buttons run the view model's commands, and the
 * info and error texts appear in borders that collapse when the text is empty. On load, the view
 * hands the view model's ViewManager to the input box and starts LoadCommand. LoadCommand's
 * IsExecuting stream drives the control's own visibility. Every binding is added to the activation
 * disposable, so each one is torn down when the view deactivates.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Converters;
using Splat;
using Plugin.Sdk.Wpf.Services;
using Plugin.Sdk.Wpf.Extensions;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for AnonymousPromocodeView.xaml
    /// </summary>
    public partial class AnonymousPromocodeView : UserControl, IViewFor<AnonymousPromocodeViewModel>
    {
        public AnonymousPromocodeView()
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                this.Bind(ViewModel, x => x.Promocode, x => x.PromocodeInput.Text)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.BackCommand, x => x.BackButton)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.ContinueCommand, x => x.ContinueButton)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.ApplyPromocodeCommand, x => x.ApplyPromocodeButton)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.InfoMessage, x => x.InfoTextBlock.Text)
                    .DisposeWith(disposable);

                // A null, empty or whitespace-only message collapses the border, so "  " hides it
                // and "Applied" shows it; the error border below follows the same rule.
                this.OneWayBind(ViewModel, x => x.InfoMessage, x => x.InfoBorder.Visibility, x => string.IsNullOrWhiteSpace(x) ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.ErrorMessage, x => x.ErrorTextBlock.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.ErrorMessage, x => x.ErrorBorder.Visibility, x => string.IsNullOrWhiteSpace(x) ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposable);

                // WhenAnyObservable follows LoadCommand even when ViewModel is replaced, and
                // passes IsExecuting through TrueToHiddenConverter into this control's own
                // Visibility.
                this.WhenAnyObservable(x => x.ViewModel.LoadCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.ContinueCommand, x => x.ContinueButton)
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.BackCommand, x => x.BackButton)
                    .DisposeWith(disposable);
            });

            // The null-conditional calls skip theming when there is no current locator or no
            // BaseResourceService is registered.
            Locator.Current?.GetService<BaseResourceService>()?.SetTheme(Resources);
        }

        public AnonymousPromocodeViewModel ViewModel
        {
            get => (AnonymousPromocodeViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Assigning a value of another type throws InvalidCastException from the cast; null
            // passes through.
            set => ViewModel = (AnonymousPromocodeViewModel)value;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PromocodeInput.ViewManager = ViewModel.ViewManager;
            // ReactiveCommand.Execute returns a cold observable, so RunAsync is what subscribes
            // and actually starts the load; with CancellationToken.None it cannot be cancelled
            // from here.
            ViewModel.LoadCommand.Execute().RunAsync(CancellationToken.None);
        }

        /// <summary>
        /// Backing dependency property for ViewModel; the bindings set up in WhenActivated read the
        /// view model through it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(AnonymousPromocodeViewModel), typeof(AnonymousPromocodeView));
    }
}
