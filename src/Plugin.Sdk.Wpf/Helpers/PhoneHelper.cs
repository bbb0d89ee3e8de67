using Resto.Front.Api;

namespace Plugin.Sdk.Wpf.Helpers
{
    public static class PhoneHelper
    {
        /// <summary>The phone country code of the terminal, with which a phone input starts.</summary>
        public static string GetPhoneCode(IOperationService operationService)
        {
            // A country code of 7 gives "+7".
            return "+" + operationService.GetPhoneCountryCode();
        }
    }
}
