/*
 * Three kinds of input presentation: none, PIN code, phone number.
 */
namespace Plugin.Sdk.Wpf.Controls
{
    public enum InputPresenterType
    {
        None,
        PinCode,
        PhoneNumber
    }
}
