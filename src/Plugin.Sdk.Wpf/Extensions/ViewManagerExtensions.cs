/*
 * Thin wrappers over the front API's IViewManager, for permission checks and on-screen keyboard
 * input.
 */
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ViewManagerExtensions
    {
        public static bool CheckAdminPermission(this IViewManager viewManager)
        {
            // A non-null popup result is taken to mean the permission was granted.
            var result = viewManager.ShowCheckPermissionPopup("B_ADM", true);

            return result != null;
        }
        
        public static string FromKeyboard(
            this IViewManager viewManager,
            string name,
            string initialText = "",
            bool isMultiline = true,
            int maxLength = int.MaxValue,
            bool capitalize = false,
            bool isPassword = false)
        {
            var value = viewManager.ShowKeyboard(name, initialText, isMultiline, maxLength, capitalize, isPassword);

            // When the keyboard returns no value, the caller gets initialText back instead of
            // null.
            return value ?? initialText;
        }
        
    }
}
