/*
 * Busy-overlay user control whose constructor loads its XAML and, when a BaseResourceService is
 * registered, applies its theme to the control's resources.
 */
namespace Plugin.Sdk.Wpf.Controls
{
    using System.Windows.Controls;

    using Plugin.Sdk.Wpf.Services;

    using Splat;

    /// <summary>
    ///     Логика взаимодействия для WaitBorder.xaml
    /// </summary>
    public partial class WaitBorder : UserControl
    {
        public WaitBorder()
        {
            this.InitializeComponent();

            Locator.Current?.GetService<BaseResourceService>()?.SetTheme(this.Resources);
        }
    }
}
