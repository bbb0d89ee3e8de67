/*
 * Screen lookups that return null instead of throwing when no screen matches.
 */
using System;
using System.Windows.Forms;

namespace Plugin.Sdk.Wpf.Helpers
{
    public static class ScreenHelper
    {
        public static Screen GetPrimaryScreen() => GetScreen(item => item.Primary);
        
        public static Screen GetScreenWithNumber(int number)
        {
            try
            {
                // An out-of-range index, such as 2 with two screens attached, throws; the catch
                // turns that into null.
                return Screen.AllScreens[number];
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// GetScreen returns the first screen in Screen.AllScreens that satisfies the predicate, or
        /// null if none does.
        /// </summary>
        public static Screen GetScreen(Func<Screen, bool> func)
        {
            foreach (var screen in Screen.AllScreens)
            {
                if(func(screen))
                    return screen;
            }

            return null;
        }
    }
}
