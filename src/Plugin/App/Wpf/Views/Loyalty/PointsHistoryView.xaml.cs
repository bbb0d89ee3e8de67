/*
 * Code-behind of a WPF view listing loyalty points history: on load it runs the view model's load
 * command, and while active it binds the items to a grid, shows an empty-state border when there
 * are none and a loading border while loading.
 */
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Models.SailPlay;
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views.Loyalty
{
    public partial class PointsHistoryView : UserControl, IViewFor<PointsHistoryViewModel>
    {
        /// <summary>
        /// Stored as a dependency property so that WPF bindings and ReactiveUI routing can both set
        /// the view model.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(PointsHistoryViewModel), typeof(PointsHistoryView));
        public PointsHistoryView()
        {
            InitializeComponent();
            this.WhenActivated(OnActivated);
            
            // If no BaseResourceService is registered with Splat, the theme is left as is.
            Locator.Current.GetService<BaseResourceService>()?.SetTheme(Resources);
        }

        public PointsHistoryViewModel ViewModel
        {
            get => (PointsHistoryViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        
        object? IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (PointsHistoryViewModel)value;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Execute returns a cold observable, so RunAsync subscribes to start the load; nothing
            // awaits it, and results reach the view only through the bindings.
            ViewModel.LoadHistoryCommand.Execute().RunAsync(CancellationToken.None);
        }

        private void OnActivated(CompositeDisposable disposable)
        {
            this.OneWayBind(ViewModel, x => x.HistoryItems, x => x.HistoryDataGrid.ItemsSource)
                .DisposeWith(disposable);
            // Null or zero items show the empty border; one or more items collapse it.
            this.OneWayBind(ViewModel, x => x.HistoryItems,
                    x => x.EmtyBorder.Visibility,
					x => x != null && x.Any() ? Visibility.Collapsed : Visibility.Visible)
					.DisposeWith(disposable); 
			// WhenAnyObservable resubscribes when ViewModel is replaced, so the loading border
			// tracks the current command's IsExecuting.
			this.WhenAnyObservable(x => x.ViewModel.LoadHistoryCommand.IsExecuting)
				.BindTo(
					this,
					x => x.LoadingBorder.Visibility,
					vmToViewConverterOverride: new TrueToVisibleConverter())
				.DisposeWith(disposable);
        }
    }
}
