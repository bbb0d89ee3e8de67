/*
 * A ReactiveUI binding converter that formats a string as a grouped phone number and claims only
 * string-to-string bindings.
 */
namespace Plugin.Sdk.Wpf.Converters.Presenters
{
    using System;
    using System.Linq;

    using ReactiveUI;

    using Splat;

    /// <summary>
    ///     Показывает номер телефона как +7 999 123-45-67
    /// </summary>
    public class PhonePresenter : IBindingTypeConverter, IEnableLogger
    {
        /// <summary>
        /// Returns 100 for string to string and 0 otherwise, so ReactiveUI picks this converter
        /// only for string bindings.
        /// </summary>
        public int GetAffinityForObjects(Type fromType, Type toType)
        {
            if (fromType == typeof(string) && toType == typeof(string))
            {
                return 100;
            }
            return 0;
        }

        public string Convert(string phone)
        {
            if (this.TryConvert(phone, typeof(string), null, out var result))
            {
                return (string) result;
            }

            return phone;
        }

        /// <summary>
        /// Always succeeds for a string, even a short one that is returned unchanged; anything
        /// else, null included, passes through with false.
        /// </summary>
        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            if (from is string value)
            {
                result = FormatPhoneNumber(value);
                return true;
            }

            result = from;
            return false;
        }

        public static string FormatPhoneNumber(string value)
        {
            var digits = new string(value.Where(char.IsDigit).ToArray());
            if (digits.Length < 11)
            {
                return value;
            }

            // The last 10 digits are the local number and the digits before them the country code.
            // For example, "8 (999) 123-45-67" gives "+8 999 123-45-67", and the 12 digits
            // "380501234567" give "+38 050 123-45-67". Input with fewer than 11 digits is returned
            // as it came.
            var local = digits.Substring(digits.Length - 10);
            var code = digits.Substring(0, digits.Length - 10);
            return $"+{code} {local.Substring(0, 3)} {local.Substring(3, 3)}-{local.Substring(6, 2)}-{local.Substring(8, 2)}";
        }
    }
}
