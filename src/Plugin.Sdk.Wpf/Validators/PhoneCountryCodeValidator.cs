/*
 * Strips every "+" and maps null to empty before validating. It declares no rules, so as shown,
 * every result it returns is valid.
 */
using FluentValidation;

namespace Plugin.Sdk.Wpf.Validators
{
    public class PhoneCountryCodeValidator: AbstractValidator<string>
    {
        public new FluentValidation.Results.ValidationResult Validate(string context)
        {
            context = context ?? string.Empty;
            context = context.Replace("+","");
            return base.Validate(context);
        }
    }
}
