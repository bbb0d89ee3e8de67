/*
 * Shows four loyalty offer lists (dishes for points, favorite dishes, personal promotions and
 * recommended dishes), each fed from a view-model collection and paired with a loading overlay
 * that is visible while its load command runs. The constructor defers the bindings to activation
 * and applies a theme. The Loaded handler then starts all four load commands, so a ViewModel must
 * already be assigned by then.
 */
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views.Loyalty
{
    /// <summary>
    /// Логика взаимодействия для OffersView.xaml
    /// </summary>
    public partial class OffersView : IViewFor<OffersViewModel>
    {
        /// <summary>
        /// Backs ViewModel with a dependency property so it can be set or bound from XAML like any
        /// WPF property.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
          DependencyProperty.Register(nameof(ViewModel), typeof(OffersViewModel), typeof(OffersView));

        public OffersView()
        {
            InitializeComponent();
            // Bindings are built in OnActivated each time the view activates and are disposed
            // through the passed CompositeDisposable on deactivation, so they do not outlive the
            // visual tree.
            this.WhenActivated(OnActivated);
            // The theme is applied only when the locator returns a BaseResourceService; otherwise
            // the null-conditional calls skip it. It runs after InitializeComponent so the XAML
            // resources already exist.
            Splat.Locator.Current?.GetService<BaseResourceService>()?.SetTheme(this.Resources);
        }

        private void OnActivated(CompositeDisposable disposable)
        {
            this.OneWayBind(ViewModel, x => x.DishesForPoints, x => x.DishesForPointsItemsControl.ItemsSource)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, x => x.FavoriteDishes, x => x.FavoriteDishesItemsControl.ItemsSource)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, x => x.PersonalPromotions, x => x.PersonalPromotionsItemsControl.ItemsSource)
                .DisposeWith(disposable);
            this.OneWayBind(ViewModel, x => x.RecommendedDishes, x => x.RecommendedDishesItemsControl.ItemsSource)
                .DisposeWith(disposable);

            // WhenAnyObservable follows the ViewModel property, so assigning a new view model
            // switches the overlay to that instance's IsExecuting stream.
            this.WhenAnyObservable(x => x.ViewModel.LoadDishesForPointsCommand.IsExecuting)
                .BindTo(this, x => x.LoadingDishesForPointsBorder.Visibility, null, new TrueToVisibleConverter())
                .DisposeWith(disposable);
            this.WhenAnyObservable(x => x.ViewModel.LoadFavoriteDishesCommand.IsExecuting)
                .BindTo(this, x => x.LoadingFavoriteDishesBorder.Visibility, null, new TrueToVisibleConverter())
                .DisposeWith(disposable);
            this.WhenAnyObservable(x => x.ViewModel.LoadRecommendedDishesCommand.IsExecuting)
                .BindTo(this, x => x.LoadingRecommendedDishesBorder.Visibility, null, new TrueToVisibleConverter())
                .DisposeWith(disposable);
            this.WhenAnyObservable(x => x.ViewModel.LoadPersonalPromotionsCommand.IsExecuting)
                .BindTo(this, x => x.LoadingPersonalPromotionsBorder.Visibility, null, new TrueToVisibleConverter())
                .DisposeWith(disposable);
        }

        public OffersViewModel ViewModel
        {
            get => (OffersViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (OffersViewModel)value;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Execute returns a cold observable and RunAsync subscribes to it, which is what runs
            // the command. Nothing is awaited, so the four loads start without waiting on one
            // another.
            ViewModel.LoadDishesForPointsCommand.Execute().RunAsync(CancellationToken.None);
            ViewModel.LoadFavoriteDishesCommand.Execute().RunAsync(CancellationToken.None);
            ViewModel.LoadRecommendedDishesCommand.Execute().RunAsync(CancellationToken.None);
            ViewModel.LoadPersonalPromotionsCommand.Execute().RunAsync(CancellationToken.None);
        }
    }
}
