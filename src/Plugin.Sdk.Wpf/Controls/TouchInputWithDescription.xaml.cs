/*
 * Hosts a touch-friendly text field whose button opens an on-screen keyboard through the view
 * model, with a description caption, an optional clear button and an optional length counter. The
 * static change callbacks push values set on the dependency properties into
 * TouchInputWithDescriptionViewModel. The activation block binds view-model state back onto the
 * named XAML elements and binds the clear and edit commands. Text travels both ways: the property
 * callback forwards outside changes, and the two-way Bind copies edits made in the view model back
 * to the control. While an edit runs, the nearest enclosing Window or UserControl found by
 * Input_Loaded is hidden.
 */
namespace Plugin.Sdk.Wpf.Controls
{
    using System;
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using Converters;
    using Converters.Presenters;
    using ReactiveUI;
    using ReactiveUI.SourceGenerators;
    using Resto.Front.Api.UI;
    using Services;
    using Splat;

    public partial class TouchInputWithDescription : UserControl, IViewFor<TouchInputWithDescriptionViewModel>
    {
        /// <summary>
        /// Registered without a change callback, so assigning a new ViewModel does not copy the
        /// current property values into it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(TouchInputWithDescriptionViewModel),
            typeof(TouchInputWithDescription));

        /// <summary>
        /// The callback forwards outside assignments to the view model; the reverse direction comes
        /// from the Bind in the activation block.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text),
            typeof(string),
            typeof(TouchInputWithDescription),
            new PropertyMetadata(OnTextChanged));

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            nameof(Description),
            typeof(string),
            typeof(TouchInputWithDescription),
            new PropertyMetadata(OnDescriptionChanged));

        public static readonly DependencyProperty IsCleanableProperty = DependencyProperty.Register(
            nameof(IsCleanable),
            typeof(bool),
            typeof(TouchInputWithDescription),
            new PropertyMetadata(OnIsCleanableChanged));

        public static readonly DependencyProperty MaxSizeProperty = DependencyProperty.Register(
            nameof(MaxSize),
            typeof(int),
            typeof(TouchInputWithDescription),
            new PropertyMetadata(OnMaxSizeChanged));

        public static readonly DependencyProperty IsCountableProperty = DependencyProperty.Register(
            nameof(IsCountable),
            typeof(bool),
            typeof(TouchInputWithDescription),
            new PropertyMetadata(OnIsCountableChanged));

        public static readonly DependencyProperty ViewManagerProperty = DependencyProperty.Register(
            nameof(ViewManager),
            typeof(IViewManager),
            typeof(TouchInputWithDescription),
            new PropertyMetadata(OnViewManagerChanged));

        /// <summary>
        /// Read by the Text display converter each time Text emits, so a change here shows only
        /// after the next Text change.
        /// </summary>
        public static readonly DependencyProperty PresenterTypeProperty = DependencyProperty.Register(
            nameof(PresenterType),
            typeof(InputPresenterType),
            typeof(TouchInputWithDescription));


        public TouchInputWithDescription()
        {
            this.InitializeComponent();
            // Created after InitializeComponent and before activation, so the bindings and the
            // property callbacks find a view model unless it is later set to null.
            this.ViewModel = new TouchInputWithDescriptionViewModel(this);

            this.WhenActivated(disposable =>
            {
                this.OneWayBind(this.ViewModel, x => x.Description, x => x.DescriptionTextBlock.Text)
                    .DisposeWith(disposable);

                // Formats the displayed text by PresenterType: for PinCode, "1234" becomes "1 2 3
                // 4"; any type other than PinCode and PhoneNumber shows the text unchanged.
                this.OneWayBind(this.ViewModel, x => x.Text, x => x.ButtonElement.ContentStringFormat, x =>
                {
                    switch (this.PresenterType)
                    {
                        case InputPresenterType.PinCode:
                            return new PinCodePresenter().Convert(x);
                        case InputPresenterType.PhoneNumber:
                            return new PhonePresenter().Convert(x);
                    }

                    return x;
                }).DisposeWith(disposable);

                this.Bind(this.ViewModel, x => x.Text, x => x.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(this.ViewModel, x => x.CountText, x => x.SizeTextBlock.Text)
                    .DisposeWith(disposable);

                // Collapses the counter when CountText is null or empty, which OnTextChange
                // produces for empty text or when counting is off.
                this.OneWayBind(this.ViewModel, x => x.CountText, x => x.SizeTextBlock.Visibility,
                        x => string.IsNullOrEmpty(x) ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposable);

                this.OneWayBind(this.ViewModel, x => x.IsCleanable, x => x.ClearButton.Visibility,
                        x => x ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposable);

                this.BindCommand(this.ViewModel, x => x.ClearTextCommand, x => x.ClearButton)
                    .DisposeWith(disposable);

                this.BindCommand(this.ViewModel, x => x.EditCommand, x => x.ButtonElement)
                    .DisposeWith(disposable);

                // Hides TopParent while EditCommand is executing and shows it again when
                // IsExecuting turns false; the setter dereferences TopParent, so TopParent must be
                // set before a value arrives.
                this.WhenAnyObservable(x => x.ViewModel.EditCommand.IsExecuting)
                    .BindTo(this, x => x.TopParentVisibility, new TrueToHiddenConverter())
                    .DisposeWith(disposable);
            });

            // Applies the theme resources only when a BaseResourceService is registered in Splat;
            // otherwise the control keeps its XAML resources.
            Locator.Current?.GetService<BaseResourceService>()?.SetTheme(this.Resources);
        }

        public TouchInputWithDescriptionViewModel ViewModel
        {
            get => (TouchInputWithDescriptionViewModel) this.GetValue(ViewModelProperty);
            set => this.SetValue(ViewModelProperty, value);
        }

        // work as View property
        object IViewFor.ViewModel
        {
            // Explicit IViewFor member used by ReactiveUI; the setter casts, so assigning an
            // object of another type throws InvalidCastException.
            get => this.ViewModel;
            set => this.ViewModel = (TouchInputWithDescriptionViewModel) value;
        }

        public string Text
        {
            get => (string) this.GetValue(TextProperty);
            set => this.SetValue(TextProperty, value);
        }

        public string Description
        {
            get => (string) this.GetValue(DescriptionProperty);
            set => this.SetValue(DescriptionProperty, value);
        }

        public bool IsCleanable
        {
            get => (bool) this.GetValue(IsCleanableProperty);
            set => this.SetValue(IsCleanableProperty, value);
        }

        public int MaxSize
        {
            get => (int) this.GetValue(MaxSizeProperty);
            set => this.SetValue(MaxSizeProperty, value);
        }

        public bool IsCountable
        {
            get => (bool) this.GetValue(IsCountableProperty);
            set => this.SetValue(IsCountableProperty, value);
        }

        public IViewManager ViewManager
        {
            get => (IViewManager) this.GetValue(ViewManagerProperty);
            set => this.SetValue(ViewManagerProperty, value);
        }

        public InputPresenterType PresenterType
        {
            get => (InputPresenterType) this.GetValue(PresenterTypeProperty);
            set => this.SetValue(PresenterTypeProperty, value);
        }

        /// <summary>
        /// Set by Input_Loaded; stays null until then, or if no Window or UserControl ancestor is
        /// found.
        /// </summary>
        public FrameworkElement TopParent { get; set; }

        /// <summary>
        /// Proxies TopParent's Visibility so the edit binding can target it; both accessors throw
        /// while TopParent is null.
        /// </summary>
        public Visibility TopParentVisibility
        {
            get => this.TopParent.Visibility;
            set => this.TopParent.Visibility = value;
        }

        /// <summary>
        /// Compares before assigning, so the value coming back through the two-way Bind does not
        /// set the view model again; changes made while ViewModel is null are dropped.
        /// </summary>
        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TouchInputWithDescriptionViewModel viewModel = ((TouchInputWithDescription) sender)?.ViewModel;
            if (viewModel != null && viewModel.Text != (string) e.NewValue)
            {
                viewModel.Text = (string) e.NewValue;
            }
        }

        /// <summary>
        /// Like the callbacks below it, copies the new value into the matching view-model property
        /// only when a view model exists; skipped values are never replayed.
        /// </summary>
        private static void OnDescriptionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (((TouchInputWithDescription) sender)?.ViewModel != null)
            {
                ((TouchInputWithDescription) sender).ViewModel.Description = (string) e.NewValue;
            }
        }

        private static void OnIsCleanableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (((TouchInputWithDescription) sender)?.ViewModel != null)
            {
                ((TouchInputWithDescription) sender).ViewModel.IsCleanable = (bool) e.NewValue;
            }
        }

        private static void OnMaxSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (((TouchInputWithDescription) sender)?.ViewModel != null)
            {
                ((TouchInputWithDescription) sender).ViewModel.MaxSize = (int) e.NewValue;
            }
        }

        private static void OnIsCountableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (((TouchInputWithDescription) sender)?.ViewModel != null)
            {
                ((TouchInputWithDescription) sender).ViewModel.IsCountable = (bool) e.NewValue;
            }
        }

        /// <summary>
        /// Edit uses this manager to show the keyboard; while it is null, pressing the button only
        /// hides TopParent briefly.
        /// </summary>
        private static void OnViewManagerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (((TouchInputWithDescription) sender)?.ViewModel != null)
            {
                ((TouchInputWithDescription) sender).ViewModel.ViewManager = (IViewManager) e.NewValue;
            }
        }

        /// <summary>
        /// Walks up the visual tree starting at the argument's parent and returns the first Window
        /// or UserControl, so the argument itself is never returned; returns null at the root.
        /// </summary>
        public static FrameworkElement GetTopLevelParent(DependencyObject element)
        {
            for (DependencyObject parent = VisualTreeHelper.GetParent(element);
                parent != null;
                parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is Window || parent is UserControl)
                {
                    return parent as FrameworkElement;
                }
            }

            return null;
        }

        private void Input_Loaded(object sender, RoutedEventArgs e)
        {
            // Passes this.Parent, so the search begins above it, and neither this control nor its
            // direct parent can be chosen.
            this.TopParent = GetTopLevelParent(this.Parent);
        }
    }
}
