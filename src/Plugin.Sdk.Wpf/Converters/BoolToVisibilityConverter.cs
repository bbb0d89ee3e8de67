/*
 * Binding converter from bool to Visibility whose result can be inverted by Not.
 */
namespace Plugin.Sdk.Wpf.Converters
{
    using System;
    using System.Windows;

    using ReactiveUI;

    using Splat;

    public class BoolToVisibilityConverter : IBindingTypeConverter, IEnableLogger
    {
        public bool Not
        {
            get;
            set;
        }

        public BoolToVisibilityConverter()
        {
            this.Not = false;
        }

        public BoolToVisibilityConverter(bool not)
        {
            this.Not = not;
        }

        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            // Offers itself only for bool-to-Visibility bindings, with affinity 100; every other
            // pair gets 0.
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
                // Not flips the input by XOR: true with Not false gives Visible, and true with Not
                // true gives Hidden; Hidden keeps layout space, unlike Collapsed.
                result = b ^ this.Not ? Visibility.Visible : Visibility.Hidden;
                return true;
            }

            // Non-bool input reports failure, with Visible as the fallback.
            result = Visibility.Visible;
            return false;
        }
    }
}
