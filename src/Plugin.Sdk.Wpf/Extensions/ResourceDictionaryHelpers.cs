/*
 * Makes sure a WPF application exists, then empties the dictionary and merges in the
 * application-wide resources so it shares their theme.
 */
using System.Windows;

using Plugin.Sdk.Wpf.Services;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ResourceDictionaryHelpers
    {
        public static void SetTheme(this ResourceDictionary dictionary)
        {
            Application.Current.Initialize();
            dictionary.Clear();
            
            dictionary.MergedDictionaries
                .Add(Application.Current.Resources);
        }
    }
}
