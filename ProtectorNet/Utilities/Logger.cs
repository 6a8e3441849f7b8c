/*
 * A static log for code that has no injected logger (the DW Spectrum actions): each line goes to NLog under its
 * source's name, with the tenant and the device it is about.
 */
using Microsoft.Extensions.Logging;
using System;

namespace ProtectorNet.Utilities
{
    public static class Logger
    {
        public static void LogForAgentPanel(LogLevel level, string source, string message, Guid tenantId, int deviceId)
        {
            var nlogLevel = level switch
            {
                LogLevel.Trace => NLog.LogLevel.Trace,
                LogLevel.Debug => NLog.LogLevel.Debug,
                LogLevel.Information => NLog.LogLevel.Info,
                LogLevel.Warning => NLog.LogLevel.Warn,
                LogLevel.Error => NLog.LogLevel.Error,
                LogLevel.Critical => NLog.LogLevel.Fatal,
                _ => NLog.LogLevel.Off
            };
            NLog.LogManager.GetLogger(source).Log(nlogLevel, "{0} (tenant {1}, device {2})", message, tenantId, deviceId);
        }
    }
}
