/*
 * Writes each log entry to the console as a local timestamp, a level tag, the last dot-separated
 * part of the category name and the formatted message. Every logger the provider creates shares
 * one lock object, so writes and color changes from different loggers never interleave. Disposal
 * only suppresses finalization.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace App.SystemManager
{


    public class CleanConsoleProvider : ILoggerProvider
    {
        /// <summary>
        /// Shared by every logger this provider creates, so the lock in Log covers all of their
        /// console output.
        /// </summary>
        private object consoleLock = new object();

        public ILogger CreateLogger(string categoryName) =>
            new ConsoleLogger(consoleLock, categoryName);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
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

            /// <summary>
            /// Scopes are not supported, and no scope object is returned.
            /// </summary>
            public IDisposable BeginScope<TState>(TState state) => null;

            public bool IsEnabled(LogLevel logLevel) => true;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                lock (consoleLock)
                {
                    // Uses a 12-hour clock with hundredths of a second, for example "Mar 05
                    // 02:07:09.43 PM".
                    Console.Write(DateTime.Now.ToString("MMM dd hh:mm:ss.ff tt"));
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
                    // Resetting here colors only the level tag, so the category and message keep
                    // the default color.
                    Console.ResetColor();
                    // A category of "App.SystemManager.Worker" prints as "[Worker]". When the
                    // exception has an inner exception, the inner one is passed to the formatter,
                    // and its stack trace is printed on the next line.
                    Console.WriteLine("["+categoryName.Split(".").Last()+"]: "+ formatter(state, (exception?.InnerException ?? exception)));
                    if (exception != null) Console.WriteLine((exception.InnerException?.StackTrace ?? exception.StackTrace));
                }
            }
        }
    }
}
