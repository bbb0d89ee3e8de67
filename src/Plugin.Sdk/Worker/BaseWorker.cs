/*
 * The timer fires once per start because AutoReset is off, and Run restarts it after each Elapsed,
 * so the interval counts from the end of one run and runs never overlap. Dispose takes the same
 * lock, so it waits for a running Elapsed and marks the worker so that later callbacks do nothing.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using Timer = System.Timers.Timer;

namespace Awesome.Worker.Base
{
    /// <summary>Runs Elapsed every interval, one run at a time, from Start until it is disposed.</summary>
    public abstract class BaseWorker : IDisposable
    {
        private readonly object _runLock = new object();
        private readonly Timer _timer;
        private readonly bool _runOnStart;
        private bool _disposed;

        protected BaseWorker(string name, TimeSpan interval, bool runOnStart, ILogger logger)
        {
            Name = name;
            Logger = logger;
            _runOnStart = runOnStart;
            _timer = new Timer(interval.TotalMilliseconds) { AutoReset = false };
            _timer.Elapsed += (_, _) => Run();
        }

        public string Name { get; }

        protected ILogger Logger { get; }

        public abstract void Elapsed();

        public void Start()
        {
            Logger.Information("Worker {Worker} started", Name);
            // With runOnStart, the first run happens at once on a pool thread, and that run then
            // starts the timer.
            if (_runOnStart)
                Task.Run(Run);
            else
                _timer.Start();
        }

        public void Dispose()
        {
            lock (_runLock)
            {
                _disposed = true;
                _timer.Dispose();
            }
        }

        private void Run()
        {
            lock (_runLock)
            {
                if (_disposed)
                    return;

                try
                {
                    Elapsed();
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed, so one failing run doesn't stop later
                    // ones.
                    Logger.Error(ex, "Worker {Worker} failed", Name);
                }
                finally
                {
                    _timer.Start();
                }
            }
        }
    }
}
