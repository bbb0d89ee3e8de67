/*
 * Shows a WPF configuration form whose text fields, check boxes and theme radio buttons are bound
 * two ways to the view model, and whose save and close buttons run its commands. The bindings are
 * created on activation and disposed with it. When the form loads, the input fields get the view
 * model's view manager and a command loads the configuration.
 */
#region

using System.Threading;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

#endregion

namespace Plugin.App.Wpf.Views
{
  public partial class SailPlayConfiguratorView : IViewFor<SailPlayConfiguratorViewModel>
  {
    public SailPlayConfiguratorView()
    {
      InitializeComponent();
      
      this.WhenActivated(disposable =>
      {
        this.Bind(ViewModel, x => x.Server, x => x.ServerInput.Text)
          .DisposeWith(disposable);
        
        this.Bind(ViewModel, x => x.PinCode, x => x.PincodeInput.Text)
          .DisposeWith(disposable);
        
        this.Bind(ViewModel, x => x.StoreDepartmentId, x => x.StoreDepartmentIdInput.Text)
          .DisposeWith(disposable);
        
        this.Bind(ViewModel, x => x.StoreDepartmentKey, x => x.StoreDepartmentKeyInput.Text)
          .DisposeWith(disposable); 
        
        this.Bind(ViewModel, x => x.IsBonusesUse, x => x.IsBonusesUseCheckBox.IsChecked)
          .DisposeWith(disposable);
        
        this.Bind(ViewModel, x => x.PrintAdditionalInformation, x => x.PrintAdditionalInformationCheckBox.IsChecked)
          .DisposeWith(disposable);
        
        // The dark radio shows DarkMode directly; a null IsChecked coming back from it counts as
        // dark.
        this.Bind(ViewModel, x => x.DarkMode, x => x.DarkRadio.IsChecked, x => x, x => x ?? true)
          .DisposeWith(disposable);
        
        // The light radio shows the inverse of DarkMode; a null IsChecked from it becomes !(true),
        // so DarkMode is set to false.
        this.Bind(ViewModel, x => x.DarkMode, x => x.LightRadio.IsChecked, x => !x, x => !(x ?? true))
          .DisposeWith(disposable);

        this.BindCommand(ViewModel, x => x.SaveConfigCommand, x => x.ContinueButton)
          .DisposeWith(disposable);
        
        // The view's Visibility follows the save command's executing state, passed through
        // TrueToHiddenConverter.
        this.WhenAnyObservable(x => x.ViewModel.SaveConfigCommand.IsExecuting)
          .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
          .DisposeWith(disposable);
        
        this.BindCommand(ViewModel, x => x.CloseCommand, x => x.CloseButton)
          .DisposeWith(disposable);
      });

      // The null-conditional calls skip theming when there is no locator or no registered resource
      // service.
      Locator.Current?.GetService<BaseResourceService>()?.SetTheme(Resources);
    }

    /// <summary>
    /// Storing ViewModel as a dependency property lets XAML bindings set it.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
      nameof(ViewModel),
      typeof(SailPlayConfiguratorViewModel),
      typeof(SailPlayConfiguratorView));

    public SailPlayConfiguratorViewModel ViewModel
    {
      get => (SailPlayConfiguratorViewModel)GetValue(ViewModelProperty);
      set => SetValue(ViewModelProperty, value);
    }

    object IViewFor.ViewModel
    {
      get => ViewModel;
      // Any non-null value of another type throws InvalidCastException.
      set => ViewModel = (SailPlayConfiguratorViewModel)value;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // ViewModel is read without a null check, so it must be assigned before Loaded fires.
      ServerInput.ViewManager = ViewModel.ViewManager;
      PincodeInput.ViewManager = ViewModel.ViewManager;
      StoreDepartmentIdInput.ViewManager = ViewModel.ViewManager;
      StoreDepartmentKeyInput.ViewManager = ViewModel.ViewManager;

      // The returned task is not awaited, so Loaded returns before loading completes.
      ViewModel.LoadConfigCommand.Execute().RunAsync(CancellationToken.None);
    }
  }
}
