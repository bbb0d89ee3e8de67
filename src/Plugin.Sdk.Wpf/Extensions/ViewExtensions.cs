/*
 * Hosts WPF inside a process that may have no Application. Initialize starts one on its own STA
 * thread and blocks until it has started. Shutdown stops that thread's dispatcher and waits for
 * the thread to end.
 */
using System.Windows;
using System.Threading;
using System.Windows.Threading;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ViewExtensions
    {
        public static void Initialize(this Application application)
        {
            // Call sites pass Application.Current, so a null receiver means no application exists
            // yet. Only in that case is one created; an existing one is left alone.
            if(application is not null)
                return;
            
            var uiThreadStartedSignal = new ManualResetEvent(false);
            try
            {
                var uiThread = new Thread(() =>
                {
                    // With OnExplicitShutdown, closing dialogs does not end the application, so
                    // later dialogs can still use its dispatcher until Shutdown is called.
                    var app = new Application {
                        ShutdownMode = ShutdownMode.OnExplicitShutdown
                    };

                    StartupEventHandler onStartup = null;
                    // The handler signals the waiting caller and then unsubscribes itself, so it
                    // runs once.
                    onStartup = (sender, e) =>
                    {
                        uiThreadStartedSignal.Set();
                        
                        app.Startup -= onStartup;
                    };

                    app.Startup += onStartup;
                    
                    app.Run();
                });

                // WPF objects require an STA thread, and the state must be set before Start.
                uiThread.SetApartmentState(ApartmentState.STA);
                uiThread.Start();
                
                // This blocks until Startup fires, so Application.Current and its running
                // Dispatcher are ready before the caller uses them.
                uiThreadStartedSignal.WaitOne();
            }
            finally 
            {
                uiThreadStartedSignal.Dispose();
            }
        }
        public static void Shutdown(this Application application)
        {
            application.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
            // This must not be called on the application's own thread, because that thread would
            // wait on itself.
            application.Dispatcher.Thread.Join();
        }
    }
}
