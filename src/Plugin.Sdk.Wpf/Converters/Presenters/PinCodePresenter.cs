/*
 * Binding converter and helper that separates the characters of a string with spaces, used for PIN
 * display.
 */
namespace Plugin.Sdk.Wpf.Converters.Presenters
{
    using System;
    using System.Linq;

    using ReactiveUI;

    using Splat;

    /// <summary>
    ///     Добавляет пробелы между цифрами
    /// </summary>
    public class PinCodePresenter : IBindingTypeConverter, IEnableLogger
    {
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            if (fromType == typeof(string) && toType == typeof(string))
            {
                return 100;
            }
            return 0;
        }

        /// <summary>
        /// A null pin fails TryConvert's string check and is returned as is, so null comes back as
        /// null.
        /// </summary>
        public string Convert(string pin)
        {
            if (this.TryConvert(pin, typeof(string), null, out var result))
            {
                // ReSharper disable once PossibleNullReferenceException
                return (string) result;
            }

            return pin;
        }

        /// <summary>
        /// Ignores toType and conversionHint; any string input succeeds.
        /// </summary>
        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            if (from is string value)
            {
                result = FormatPinCodeNumber(value);
                return true;
            }

            result = from;
            return false;
        }

        public static string FormatPinCodeNumber(string value)
        {
            // Joins every character with a single space: "1234" becomes "1 2 3 4", and an empty
            // string stays empty.
            return string.Join(" ", value.ToArray());
        }
    }
}
