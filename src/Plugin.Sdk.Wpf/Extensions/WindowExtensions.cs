/*
 * Window placement helpers. MoveToMonitor maximizes a window on a given screen.
 * AttachingToIikoWindowProcess keeps the window on top and out of the taskbar. Once the window has
 * loaded, it also makes the window a native child of the main window of the process named in the
 * constant, if that process is running.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

using System.Windows.Interop;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class WindowExtensions
    {
        private const string IikoFrontProcessName = "iikoFront.Net";
        
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
        
        public static void MoveToMonitor(this Window window, Screen monitor)
        {
            // Manual placement is needed for Left and Top to take effect. The window is then
            // maximized on the monitor those coordinates fall in.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.WindowState = WindowState.Maximized;
            window.Left = monitor.Bounds.Left;
            window.Top = monitor.Bounds.Top;
        }
        
        public static void AttachingToIikoWindowProcess(this Window view)
        {
            view.Topmost = true;
            view.ShowInTaskbar = false;
                    
            view.ShowActivated = true;

            // SingleOrDefault gives null when no such process runs, and throws if more than one
            // does.
            var iikoFrontProcess = Process
                .GetProcessesByName(IikoFrontProcessName).SingleOrDefault();
            
            // SetParent needs the window's native handle, which exists only once the window is
            // loaded, so this runs from Loaded rather than immediately.
            void SetParentWindow(object sender, RoutedEventArgs e)
            {
                if (iikoFrontProcess != null)
                {
                    // The window state and startup location are saved before reparenting and
                    // restored afterwards.
                    var windowStartupLocation = view.WindowStartupLocation;
                    var windowState = view.WindowState;
                    var hwnd = iikoFrontProcess.MainWindowHandle;
                    
                    SetParent(new WindowInteropHelper(view).Handle, hwnd);
                    view.WindowState = windowState;
                    view.WindowStartupLocation = windowStartupLocation;
                }
                
                // The handler unsubscribes itself, so reparenting happens only on the first load.
                view.Loaded -= SetParentWindow;
            }
            
            view.Loaded += SetParentWindow;
            
        }
    }
}
