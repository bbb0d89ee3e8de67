/*
 * Forwards rendered Serilog events to the host's log. Error and Fatal go to Error with the
 * exception, Warning goes to Warn, and anything lower goes to Info; with no host log, nothing is
 * written.
 */
using Resto.Front.Api;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.Sdk.Logging
{
    /// <summary>Writes the plug-in's log events to the host's log.</summary>
    internal sealed class PluginLogSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage();
            if (logEvent.Level >= LogEventLevel.Error)
                PluginContext.Log?.Error(message, logEvent.Exception);
            else if (logEvent.Level == LogEventLevel.Warning)
                PluginContext.Log?.Warn(message);
            else
                PluginContext.Log?.Info(message);
        }
    }
}
