/*
 * Writes log entries to the console, one line each: local time, a padded level tag (red for
 * errors, yellow for warnings), the last segment of the category and the formatted message. A
 * stack trace follows when an exception is given. The provider hands one lock object to every
 * logger it creates, so output from concurrent loggers never interleaves, including the colour
 * switch. Scopes are not tracked and this code filters no level.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.Config.Common
{
    public class CleanConsoleProvider : ILoggerProvider
    {
        /// <summary>
        /// Shared by all loggers this provider creates; locking on it keeps the colour change, the
        /// text and the reset of one entry together.
        /// </summary>
        private object consoleLock = new object();

        public ILogger CreateLogger(string categoryName)
        {
            return new ConsoleLogger(consoleLock, categoryName);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            //Nothing to dispose.
        }

        public class ConsoleLogger : ILogger
        {
            private readonly string categoryName;

            private object consoleLock;

            public ConsoleLogger(object consoleLock, string categoryName)
            {
                this.consoleLock = consoleLock;
                this.categoryName = categoryName;
            }

            public IDisposable BeginScope<TState>(TState state)
            {
                // return null instead of a scope.
                return null;
            }

            /// <summary>
            /// Always true, so any level filtering is left to the logging framework's
            /// configuration.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel)
            {
                return true;
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                // The time uses a 12-hour clock with AM/PM, and None matches no case below, so
                // those entries are written without a level tag.
                lock (consoleLock)
                {
                    // Write time
                    Console.Write(DateTime.Now.ToString("MMM dd hh:mm:ss.ff tt"));
                    // Write level
                    switch (logLevel)
                    {
                        case LogLevel.Critical:
                            Console.ForegroundColor = ConsoleColor.DarkRed;
                            Console.Write(" CRIT  ");
                            break;
                        case LogLevel.Error:
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.Write(" ERROR ");
                            break;
                        case LogLevel.Warning:
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.Write(" WARN  ");
                            break;
                        case LogLevel.Information:
                            Console.Write(" INFO  ");
                            break;
                        case LogLevel.Debug:
                            Console.Write(" DEBUG ");
                            break;
                        case LogLevel.Trace:
                            Console.Write(" TRACE ");
                            break;
                    }
                    // Reset after the tag so the colour covers only the level. Category
                    // "ProtectorNet.Config.Common.DIExtensions" prints as "[DIExtensions]". When
                    // an exception has an inner exception, both the message formatter and the
                    // printed stack trace use the inner one.
                    Console.ResetColor();
                    // Write category name
                    Console.WriteLine("[" + categoryName.Split(".").Last() + "]: " + formatter(state, exception?.InnerException ?? exception));
                    // Write exception (if any)
                    if (exception != null)
                        Console.WriteLine(exception.InnerException?.StackTrace ?? exception.StackTrace);
                }
            }
        }
    }
}
