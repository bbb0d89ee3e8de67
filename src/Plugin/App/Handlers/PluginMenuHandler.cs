/*
 * Adds a button to the host's plug-ins menu when the container creates this [Precreation] class. A
 * click opens the SailPlay configurator screen over iikoFront on the primary screen, passing the
 * host's view manager, and Dispose removes the button.
 */
using System;
using Autofac;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Plugin.App.Handlers
{
    /// <summary>The plug-in's button in iikoFront's plug-ins menu: it opens the SailPlay settings.</summary>
    [Precreation]
    public sealed class PluginMenuHandler : IDisposable
    {
        public const string ButtonCaption = "Настройки SailPlay";

        private readonly IDisposable _button;

        public PluginMenuHandler(IPluginIntegrationService integrationService)
        {
            // AddButton returns the handle that Dispose later uses to take the button off the
            // menu.
            _button = integrationService.AddButton(ButtonCaption, OnButtonClick);
        }

        private static void OnButtonClick(IViewManager viewManager)
        {
            PluginContext.Container.ShowAppRouter<SailPlayConfiguratorViewModel>(
                ProcessAttachingType.ToIikoFront,
                ScreenHelper.GetPrimaryScreen(),
                new NamedParameter("viewManager", viewManager));
        }

        public void Dispose() => _button.Dispose();
    }
}
