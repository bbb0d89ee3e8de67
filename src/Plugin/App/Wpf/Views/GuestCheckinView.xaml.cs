/*
 * Lets a guest be identified by phone or by card, binding both inputs to a GuestCheckinViewModel
 * while the control is active. Only one input can be used at a time: the phone box is enabled only
 * while the card text is empty, and the card box only while the phone still equals the value from
 * PhoneHelper.GetPhoneCode. On Loaded, the handler hands the view model's ViewManager to both
 * inputs and starts LoadCommand, so ViewModel must be set before the control loads.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Resto.Front.Api;
using Splat;

namespace Plugin.App.Wpf.Views
{
    public partial class GuestCheckinView : UserControl, IViewFor<GuestCheckinViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(GuestCheckinViewModel), typeof(GuestCheckinView));

        /// <summary>
        /// The binding converters capture operationService, so GetPhoneCode is called again on
        /// every Phone change rather than once.
        /// </summary>
        public GuestCheckinView(IOperationService operationService)
        {
            InitializeComponent();
            this.WhenActivated(disposable =>
            {
                this.Bind(ViewModel, x => x.Phone, x => x.PhoneInput.Text)
                    .DisposeWith(disposable);
                // The clear option is offered only once Phone differs from the bare phone code;
                // when Phone equals the code exactly, there is nothing to clear.
                this.OneWayBind(ViewModel, x => x.Phone, x => x.PhoneInput.IsCleanable,
                        x => x != PhoneHelper.GetPhoneCode(operationService))
                    .DisposeWith(disposable);
                // A null Card also fails this equality, so the phone box stays disabled until Card
                // is exactly the empty string.
                this.OneWayBind(ViewModel, x => x.Card, x => x.PhoneInput.IsEnabled, x => x == string.Empty)
                    .DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Card, x => x.CardInput.Text)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.Phone, x => x.CardInput.IsEnabled,
                        x => x == PhoneHelper.GetPhoneCode(operationService))
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.BackCommand, x => x.BackButton)
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.ContinueCommand, x => x.ContinueButton)
                    .DisposeWith(disposable);

                // Both IsExecuting streams write the same Visibility through
                // TrueToHiddenConverter, so whichever stream emits last decides it; the two are
                // not combined.
                this.WhenAnyObservable(x => x.ViewModel.ContinueCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                    .DisposeWith(disposable);

                this.WhenAnyObservable(x => x.ViewModel.LoadCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                    .DisposeWith(disposable);
            });

            Locator.Current?.GetService<BaseResourceService>()?.SetTheme(this.Resources);
        }

        public GuestCheckinViewModel ViewModel
        {
            get { return (GuestCheckinViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (GuestCheckinViewModel)value; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This dereferences ViewModel, which throws if it is still null when Loaded fires.
            PhoneInput.ViewManager = ViewModel.ViewManager;
            CardInput.ViewManager = ViewModel.ViewManager;
            // RunAsync subscribes and so starts the load, but its task is not awaited and cannot
            // be cancelled from here.
            ViewModel.LoadCommand.Execute().RunAsync(CancellationToken.None);
        }
    }
}
