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

            IReadonlyDependencyResolver resolver = Locator.Current;
            if (resolver == null)
            {
                return;
            }

            BaseResourceService resourceService = resolver.GetService<BaseResourceService>();
            if (resourceService != null)
            {
                resourceService.SetTheme(this.Resources);
            }
        }
    }
}
