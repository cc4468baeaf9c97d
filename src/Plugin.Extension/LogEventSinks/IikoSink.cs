/*
 * Serilog sink that writes each event to the Resto front plugin log. It renders the message with
 * the given format provider and picks the Resto method from the event level.
 */
using Serilog.Core;
using Serilog.Events;
using System;
using RestoLogger = Resto.Front.Api.PluginContext.Log;

namespace Plugin.Extension.LogEventSinks
{
    public class IikoSink : ILogEventSink
    {
        private readonly IFormatProvider _formatProvider;

        public IikoSink(IFormatProvider formatProvider)
        {
            _formatProvider = formatProvider;
        }

        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage(_formatProvider);

            var levelIsError = logEvent.Level == LogEventLevel.Error;
            // This is checked before the plain Error branch so that an attached exception is
            // passed along rather than dropped.
            if (levelIsError && logEvent.Exception != null)
            {
                RestoLogger.Error(message, logEvent.Exception);
                return;
            }

            if (levelIsError)
            {
                RestoLogger.Error(message);
                return;
            }

            if (logEvent.Level == LogEventLevel.Information)
            {
                RestoLogger.Info(message);
                return;
            }

            // Fatal, Warning, Debug and Verbose all end up here, so Fatal events are logged as
            // warnings.
            RestoLogger.Warn(message);
        }
    }
}
