/*
 * A WPF input control that pairs a text box with a description line and keeps its values in an
 * InputWithDescriptionViewModel, which the constructor creates. The Text, Description and
 * ClickCommand dependency properties copy each new value into the view model through static change
 * callbacks. While the control is active, ReactiveUI binds the view model's Description one way to
 * the description block and its Text both ways with the text box. Theme resources come from a
 * BaseResourceService found through the Splat locator, when one is registered.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf.Controls;

/// <summary>
/// Логика взаимодействия для InputWithDescription.xaml
/// </summary>
public partial class InputWithDescription : IViewFor<InputWithDescriptionViewModel>
{
    public InputWithDescription()
    {
        InitializeComponent();
        // The view model is created before any XAML-set property can change, because the change
        // callbacks skip forwarding while ViewModel is null.
        ViewModel = new InputWithDescriptionViewModel(this);
        
        // These bindings are built on each activation and disposed on deactivation, so they are
        // not left on an unloaded control.
        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, x => x.Description, x => x.DescriptionTextBlock.Text)
                .DisposeWith(disposable);
            
            // This is a two-way binding, so typing in the text box updates ViewModel.Text, and
            // setting ViewModel.Text updates the box.
            this.Bind(ViewModel, x => x.Text, x => x.TextBoxElement.Text)
                .DisposeWith(disposable);
        });
       // The theme is applied to this control's own Resources. If there is no locator or no
       // registered service, this step is skipped without error.
       Locator.Current?.GetService<BaseResourceService>()?.SetTheme(Resources);
    }

    #region Binding

    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(InputWithDescriptionViewModel), typeof(InputWithDescription));

    public InputWithDescriptionViewModel ViewModel
    {
        get => (InputWithDescriptionViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    /// <summary>
    /// This explicit implementation lets ReactiveUI reach the view model through IViewFor. The cast
    /// throws on an object of another type, while null passes through.
    /// </summary>
    object? IViewFor.ViewModel
    {
        get => this.ViewModel;
        set => ViewModel = (InputWithDescriptionViewModel)value;
    }

    #endregion

    #region DependencyProperties

    /// <summary>
    /// There is no default value, so Text reads null until it is set, and each change runs
    /// OnTextChanged.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(
            nameof(Text), 
            typeof(string),
            typeof(InputWithDescription), 
            new PropertyMetadata(OnTextChanged));
    
    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(
            nameof(Description), 
            typeof(string), 
            typeof(InputWithDescription),
            new PropertyMetadata(OnDescriptionChanged));
    
    public static readonly DependencyProperty ClickCommandProperty =
        DependencyProperty.Register(
            nameof(ClickCommand),
            typeof(ICommand), 
            typeof(InputWithDescription), 
            new PropertyMetadata(OnClickCommandChanged));
    
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    public ICommand ClickCommand
    {
        get => (ICommand) GetValue(InputWithDescription.ClickCommandProperty);
        set => SetValue(InputWithDescription.ClickCommandProperty, value);
    }
    

    /// <summary>
    /// Setting Text="abc" copies "abc" to ViewModel.Text, and the two-way binding then shows it in
    /// the text box.
    /// </summary>
    private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (((InputWithDescription)sender)?.ViewModel != null)
            ((InputWithDescription)sender).ViewModel.Text =  (string)e.NewValue;
    }

    private static void OnDescriptionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (((InputWithDescription)sender)?.ViewModel != null)
            ((InputWithDescription)sender).ViewModel.Description = (string)e.NewValue;
    }

    /// <summary>
    /// The command is only stored on the view model; nothing in this class attaches it to an
    /// element.
    /// </summary>
    private static void OnClickCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        if (((InputWithDescription)sender)?.ViewModel != null)
            ((InputWithDescription)sender).ViewModel.ClickCommand = (ICommand)e.NewValue;
    }

    #endregion
}
