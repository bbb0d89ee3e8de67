/*
 * Holds a dark and a light theme ResourceDictionary and merges one of them into a given
 * dictionary. Load must run before SetTheme, or a null dictionary is merged. Subclasses can
 * override the URIs and IsDarkTheme, and Load reads the URIs through the virtual properties, so
 * overridden paths are what get loaded.
 */
using System;
using System.Windows;

namespace Plugin.Sdk.Wpf.Services
{
    public abstract class BaseResourceService
    {
        protected virtual string DarkThemeUri => $"/Plugin.Sdk.Wpf;component/Styles/Theme.Colors.Dark.xaml";
        protected virtual string LightThemeUri => $"/Plugin.Sdk.Wpf;component/Styles/Theme.Colors.Light.xaml";

        protected virtual ResourceDictionary DarkThemeResourceDictionary { get; set; }
        protected virtual ResourceDictionary LightThemeResourceDictionary { get; set; }
        /// <summary>
        /// Defaults to true, so the dark dictionary is merged unless a subclass overrides this.
        /// </summary>
        protected virtual bool IsDarkTheme { get; } = true;
        public virtual void SetTheme(ResourceDictionary dictionary)
        {
            if (IsDarkTheme)
            {
                dictionary.MergedDictionaries.Add(DarkThemeResourceDictionary);
            }
            else
            {
                dictionary.MergedDictionaries.Add(LightThemeResourceDictionary);
            }
        }
        protected virtual void Load()
        {
            // With "as", a XAML root that is not a ResourceDictionary yields null instead of
            // throwing.
            DarkThemeResourceDictionary = Application.LoadComponent(
                new Uri(DarkThemeUri, UriKind.Relative)) as ResourceDictionary;
            
            LightThemeResourceDictionary = Application.LoadComponent(
                new Uri(LightThemeUri, UriKind.Relative)) as ResourceDictionary;
        }
    }
}
