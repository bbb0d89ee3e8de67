/*
 * Shows the user's privilege history list with an empty-state placeholder and a loading overlay,
 * binding both to UserPrivilegeViewModel while the view is active and starting the load command
 * once the control is loaded.
 */
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Plugin.App.Wpf.Views.Loyalty
{
    /// <summary>
    /// Логика взаимодействия для UserPrivilegeView.xaml
    /// </summary>
    public partial class UserPrivilegeView : IViewFor<UserPrivilegeViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(UserPrivilegeViewModel), typeof(UserPrivilegeView));

        public UserPrivilegeView()
        {
            InitializeComponent();
            this.WhenActivated(OnActivated);
            Splat.Locator.Current?.GetService<BaseResourceService>()?.SetTheme(this.Resources);
        }

        private void OnActivated(CompositeDisposable disposable)
        {
            this.OneWayBind(ViewModel, x => x.PrivilegeItems, x => x.HistoryItemsControl.ItemsSource).DisposeWith(disposable);
            // The placeholder is collapsed as soon as PrivilegeItems has an element and visible
            // when it is null or empty. For example, a list of zero items shows EmtyBorder.
            this.OneWayBind(ViewModel, x => x.PrivilegeItems, x => x.EmtyBorder.Visibility,
                x => x != null && x.Any() ? Visibility.Collapsed : Visibility.Visible).DisposeWith(disposable);
            this.WhenAnyObservable(x => x.ViewModel.LoadPrivilegeCommand.IsExecuting)
                .BindTo(this, x => x.LoadingBorder.Visibility, null, new TrueToVisibleConverter()).DisposeWith(disposable);
        }

        public UserPrivilegeViewModel ViewModel
        {
            get => (UserPrivilegeViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Because of the cast, assigning a view model of any other type through the
            // non-generic interface throws InvalidCastException, while null is accepted.
            set => ViewModel = (UserPrivilegeViewModel)value;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the load without awaiting it; RunAsync subscribes to the cold Execute
            // observable, which is what runs the command. ViewModel must be set before Loaded
            // fires.
            ViewModel.LoadPrivilegeCommand.Execute().RunAsync(CancellationToken.None);
        }
    }
}
