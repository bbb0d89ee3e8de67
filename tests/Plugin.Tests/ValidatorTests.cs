/*
 * Checks the phone and card-number validators on a few inputs, null included.
 */
using Plugin.Sdk.Wpf.Validators;
using Xunit;

namespace Plugin.Tests
{
    public class ValidatorTests
    {
        /// <summary>
        /// The failing phone has a plus and only ten digits; both accepted forms carry eleven
        /// digits.
        /// </summary>
        [Theory]
        [InlineData("79991234567", true)]
        [InlineData("+79991234567", true)]
        [InlineData("+7999123456", false)]
        [InlineData(null, false)]
        public void PhoneValidator_AcceptsElevenOrTwelveDigitsWithoutPlus(string? phone, bool valid)
        {
            Assert.Equal(valid, new PhoneValidator().Validate(phone).IsValid);
        }

        /// <summary>
        /// Ten characters pass, nine fail, and null fails.
        /// </summary>
        [Theory]
        [InlineData("1234567890", true)]
        [InlineData("123456789", false)]
        [InlineData(null, false)]
        public void CardNumberValidator_AcceptsTenCharacters(string? card, bool valid)
        {
            Assert.Equal(valid, new CardNumberValidator().Validate(card).IsValid);
        }
    }
}
