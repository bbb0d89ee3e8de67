/*
 * Modal dialog window that sets itself up in its constructor. It registers attachment to the front
 * process for when it loads and maximizes itself on the primary screen. It builds its own view
 * model from the given title, text and button text, and merges the theme from the
 * BaseResourceService registered with Splat.
 */
using System.Windows;
using ReactiveUI;              
using Splat;                   
using Plugin.Sdk.Wpf.Services;   
using static Plugin.Sdk.Wpf.Helpers.ScreenHelper;
using static Plugin.Sdk.Wpf.Extensions.WindowExtensions;

namespace Plugin.Sdk.Wpf.Views
{
    public partial class SelectModifierDialog : IViewFor<SelectModifierViewModel>
    {
        /// <summary>
        /// ViewModel is backed by a dependency property, so XAML bindings see it change.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty
            = DependencyProperty.Register(
                nameof(ViewModel),
                typeof(SelectModifierViewModel),
                typeof(SelectModifierDialog));

        public SelectModifierViewModel ViewModel
        {
            get => (SelectModifierViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Assigning any object that is not a SelectModifierViewModel throws
            // InvalidCastException.
            set => ViewModel = (SelectModifierViewModel)value;
        }

        public SelectModifierDialog(
            string title,
            string text,
            string buttonText = null)
        {
            InitializeComponent();
            // This only subscribes to Loaded; reparenting happens when the dialog is first shown.
            this.AttachingToIikoWindowProcess();
            this.MoveToMonitor(GetPrimaryScreen());

            ViewModel = new SelectModifierViewModel(
                this,
                title,
                text,
                buttonText);

            // An empty WhenActivated block still hooks the view into ReactiveUI activation, with
            // nothing to dispose.
            this.WhenActivated(_ => { return; });

            // If no BaseResourceService is registered, the theme step is skipped and the window
            // keeps its own resources.
            Locator.Current?
                  .GetService<BaseResourceService>()?
                  .SetTheme(Resources);
        }
    }
}
