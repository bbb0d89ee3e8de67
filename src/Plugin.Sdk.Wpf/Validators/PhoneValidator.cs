/*
 * Checks a phone string of 11 to 12 characters after every "+" is removed, and requires that one
 * of its first four prefixes passes PhoneCountryCodeValidator.
 */
using FluentValidation;

namespace Plugin.Sdk.Wpf.Validators
{
    public class PhoneValidator: AbstractValidator<string>
    {
        public PhoneValidator()
        {
            // Every rule is checked, so the Must rule can run even when the length rule has
            // failed. That is why the helper guards short strings.
            RuleFor(item => item)
                .Length(11, 12)
                .NotEmpty()
                .NotNull()
                .Must(CheckRealCountryCode);
        }

        /// <summary>
        /// Tries prefixes from longest to shortest and passes on the first accepted one. For
        /// "79161234567" it tries "7916", then "791", "79" and "7".
        /// </summary>
        private bool CheckRealCountryCode(string value)
        {
            // Strings of four characters or fewer fail here, which also keeps Substring(0, 4)
            // within range.
            if (value.Length <= 4)
                return false;
            
            var validator = new PhoneCountryCodeValidator();

            if (validator.Validate(value.Substring(0, 4)).IsValid)
                return true;
            
            if (validator.Validate(value.Substring(0, 3)).IsValid)
                return true;
            
            if (validator.Validate(value.Substring(0, 2)).IsValid)
                return true;
            
            if (validator.Validate(value.Substring(0, 1)).IsValid)
                return true;

            return false;
        }
        
        public new FluentValidation.Results.ValidationResult Validate(string context)
        {
            context = context ?? string.Empty;
            // For example, "+79161234567" (12 characters) becomes "79161234567" (11 characters)
            // before the length rule runs.
            context = context.Replace("+","");
            return base.Validate(context);
        }
    }
}
