/*
 * Accepts only a string of exactly 10 characters. This Validate hides the base one and turns null
 * into an empty string, so null fails as empty instead of erroring.
 */
using FluentValidation;

namespace Plugin.Sdk.Wpf.Validators
{
    public class CardNumberValidator: AbstractValidator<string>
    {
        public CardNumberValidator()
        {
            RuleFor(item => item)
                .Length(10)
                .NotEmpty()
                .NotNull();
        }

        public new FluentValidation.Results.ValidationResult Validate(string context)
        {
            context = context ?? string.Empty;
            return base.Validate(context);
        }
    }
}
