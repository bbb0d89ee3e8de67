/*
 * Binding converter that shows an element for true and hides it for false, the inverse of
 * TrueToHiddenConverter.
 */
namespace Plugin.Sdk.Wpf.Converters
{
    using System;
    using System.Windows;

    using ReactiveUI;

    using Splat;

    /// <summary>
    ///     Преобразует TRUE в Visibility.Vissibile. FALSE = Hidden
    /// </summary>
    public class TrueToVisibleConverter : IBindingTypeConverter, IEnableLogger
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
                // False gives Hidden rather than Collapsed, so the element still takes layout
                // space.
                result = b ? Visibility.Visible : Visibility.Hidden;
                return true;
            }

            // Non-bool input fails with Hidden as the fallback, whereas TrueToHiddenConverter
            // falls back to Visible.
            result = Visibility.Hidden;
            return false;
        }
    }
}
