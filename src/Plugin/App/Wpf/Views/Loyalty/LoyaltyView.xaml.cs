/*
 * Shows a customer's loyalty data, in WPF with ReactiveUI bindings, and lets the user apply points
 * and a promocode. Each time the view is activated, it binds view-model properties and commands to
 * named controls and collects every binding so deactivation releases them together. The Loaded
 * handler reads the plugin configuration to show or hide the points area, passes the view model's
 * ViewManager to both inputs and starts LoadCommand. While that command runs, the view's
 * Visibility follows LoadCommand.IsExecuting through TrueToHiddenConverter.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Plugin.App.Models.Configs;
using ReactiveUI;
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Services;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Converters.Presenters;
using Splat;

namespace Plugin.App.Wpf.Views.Loyalty
{
    /// <summary>
    /// Вью клиентской программы лояльности.
    /// </summary>
    public partial class LoyaltyView : IViewFor<LoyaltyViewModel>
    {
        /// <summary>
        /// Registered as a dependency property so the ViewModel accessors below store the value
        /// through GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(LoyaltyViewModel), typeof(LoyaltyView));

        /// <summary>
        /// Only read in UserControl_Loaded, where its IsBonusesUse flag decides whether PointsGrid
        /// is shown.
        /// </summary>
        private readonly BaseConfigurationService<SailPlayPluginConfig> _configurationService;

        public LoyaltyView(BaseConfigurationService<SailPlayPluginConfig> configurationService)
        {
            InitializeComponent();

            _configurationService = configurationService;

            // Every binding is added to the activation's disposable, so re-activation creates
            // fresh bindings instead of piling up subscriptions.
            this.WhenActivated(disposable =>
            {
                // The view model's router drives the nested view host.
                this.OneWayBind(ViewModel, x => x.Router, x => x.RoutedInfoViewHost.Router)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.FirstName, x => x.FirstNameTextBlock.Text)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.MiddleName, x => x.MiddleNameTextBlock.Text)
                    .DisposeWith(disposable);
                // The phone value reaches the text block only after PhonePresenter.Convert; this
                // creates a new presenter on each activation.
                this.OneWayBind(ViewModel, x => x.Phone, x => x.PhoneTextBlock.Text, new PhonePresenter().Convert)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.PointsBalance, x => x.PointsBalanceTextBlock.Text)
                    .DisposeWith(disposable);

                // Two-way binding: typed text flows back into Points and Promocode, which the
                // apply commands can then read.
                this.Bind(ViewModel, x => x.Points, x => x.PointsInput.Text)
                    .DisposeWith(disposable);
                this.Bind(ViewModel, x => x.Promocode, x => x.PromocodeInput.Text)
                    .DisposeWith(disposable);

                // Each radio button pairs a two-way IsChecked binding with a command run on its
                // Checked event, so checking it both updates the flag and runs the matching Show
                // command.
                this.Bind(ViewModel, x => x.IsShowOffers, x => x.OffersRadio.IsChecked)
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.ShowOffersCommand, x => x.OffersRadio, nameof(OffersRadio.Checked))
                    .DisposeWith(disposable);
                this.Bind(ViewModel, x => x.IsShowOrdersHistory, x => x.OrdersHistoryRadio.IsChecked)
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.ShowOrdersHistoryCommand, x => x.OrdersHistoryRadio, nameof(OrdersHistoryRadio.Checked))
                    .DisposeWith(disposable);
                this.Bind(ViewModel, x => x.IsShowPointsHistory, x => x.PointsHistoryRadio.IsChecked)
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.ShowPointsHistoryCommand, x => x.PointsHistoryRadio, nameof(PointsHistoryRadio.Checked))
                    .DisposeWith(disposable);
                this.Bind(ViewModel, x => x.IsShowPrivilege, x => x.PrivilegeRadio.IsChecked)
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.ShowPrivilegeCommand, x => x.PrivilegeRadio, nameof(PrivilegeRadio.Checked))
                    .DisposeWith(disposable);

                this.BindCommand(ViewModel, x => x.BackCommand, x => x.BackButton)
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.CloseCommand, x => x.ContinueButton)
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.ApplyPointsCommand, x => x.ApplyPointsButton)
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.ApplyPromocodeCommand, x => x.ApplyPromocodeButton)
                    .DisposeWith(disposable);

                // A null or empty tag list shows "Нет тегов."; otherwise there is one tag per
                // line, e.g. ["A", "B"] becomes "A\nB".
                this.OneWayBind(ViewModel, x => x.Tags, x => x.TagsTextBlock.Text, x => x != null && x.Any() ? string.Join("\n", x) : "Нет тегов.")
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.InfoMessage, x => x.InfoTextBlock.Text)
                    .DisposeWith(disposable);
                // The border collapses for a null, empty or whitespace-only message, so "  " is
                // still set as text but stays hidden.
                this.OneWayBind(ViewModel, x => x.InfoMessage, x => x.InfoBorder.Visibility, x => string.IsNullOrWhiteSpace(x) ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, x => x.ErrorMessage, x => x.ErrorTextBlock.Text)
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, x => x.ErrorMessage, x => x.ErrorBorder.Visibility, x => string.IsNullOrWhiteSpace(x) ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposable);

                // WhenAnyObservable follows LoadCommand.IsExecuting through the current ViewModel,
                // so replacing the view model switches the source.
                this.WhenAnyObservable(x => x.ViewModel.LoadCommand.IsExecuting)
                    .BindTo(this, x => x.Visibility, vmToViewConverterOverride: new TrueToHiddenConverter())
                    .DisposeWith(disposable);
            });

            // The null-conditional calls skip theming without error if no locator or resource
            // service is registered.
            Locator.Current?.GetService<Plugin.Sdk.Wpf.Services.BaseResourceService>()?.SetTheme(Resources);
        }

        /// <inheritdoc />
        public LoyaltyViewModel ViewModel
        {
            get => (LoyaltyViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <inheritdoc />
        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of another type throws InvalidCastException; null is passed through.
            set => ViewModel = (LoyaltyViewModel)value;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The configuration is read again on every Loaded, so a changed flag applies the next
            // time the view loads.
            if (_configurationService.Get().IsBonusesUse)
            {
                PointsGrid.Visibility = Visibility.Visible;
            }
            else
            {
                PointsGrid.Visibility = Visibility.Collapsed;
            }

            // ViewModel must already be set when Loaded fires; otherwise these lines throw
            // NullReferenceException.
            PointsInput.ViewManager = ViewModel.ViewManager;
            PromocodeInput.ViewManager = ViewModel.ViewManager;

            // Loading starts last, after the points area and input ViewManagers are set.
            ViewModel.LoadCommand.Execute().RunAsync();
        }
    }
}
