/*
 * Binding converter that hides an element when the bool is true; the touch input uses it to hide
 * its top parent while an edit runs.
 */
namespace Plugin.Sdk.Wpf.Converters
{
    using System;
    using System.Windows;

    using ReactiveUI;

    using Splat;

    /// <summary>
    ///     Преобразует TRUE в Visibility.Hidden
    /// </summary>
    public class TrueToHiddenConverter : IBindingTypeConverter, IEnableLogger
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            if (fromType == typeof(bool) && toType == typeof(Visibility))
            {
                return 100;
            }
            return 0;
        }

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            if (from is bool b)
            {
                // True gives Hidden, which keeps layout space; false gives Visible.
                result = b ? Visibility.Hidden : Visibility.Visible;
                return true;
            }

            // Non-bool input fails and falls back to Visible.
            result = Visibility.Visible;
            return false;
        }
    }
}
