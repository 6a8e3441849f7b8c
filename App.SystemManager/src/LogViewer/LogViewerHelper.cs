using ProtectorNet.Config.Abstract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace App.SystemManager.LogViewer
{
    // Utilities for Log Viewer
    public class LogViewerHelper : ILogViewerHelper
    {
        private readonly IPathLocator _pathLocator;

        // DI
        public LogViewerHelper(IPathLocator pathLocator)
        {
            _pathLocator = pathLocator;
        }

        // Parse the last X lines from the log file.
        public string FindLogViewerFile(ApplicationType applicationType, LogType? logType, int numberOfLines)
        {
            var records = new List<string>();
            var logPath = FindLogFilePath(applicationType, logType);
            if (!File.Exists(logPath))
                return string.Empty;

            // Open our filestream with read-only FileAccess and read/write FileShare so the active writer is not blocked
            using (var fs = new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var sr = new StreamReader(fs);
                while (!sr.EndOfStream)
                {
                    records.Add(sr.ReadLine()); // Read each line into our List
                }
                fs.Close();

                records.Reverse(); // Swap the list order to get newlines at the top
            }

            if (records.LongCount() > numberOfLines)
                return string.Join("\r\n", records.Take(numberOfLines)); // Select only the number of rows as requested by the caller
            else
                return string.Join("\r\n", records); // Else, return all rows regardless of the number requested
        }

        // Utility to find number of lines in the log file.
        public long FindLogFileLineCount(ApplicationType applicationType, LogType? logType)
        {
            var records = new List<string>();
            var logPath = FindLogFilePath(applicationType, logType);
            if (!File.Exists(logPath))
                return 0;

            // Open our filestream with read-only FileAccess and read/write FileShare so the active writer is not blocked
            using (var fs = new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var sr = new StreamReader(fs);
                while (!sr.EndOfStream)
                {
                    records.Add(sr.ReadLine()); // Read each line into our List
                }
                fs.Close();
            }

            return records.Count(); // Return the resulting line count
        }

        public string FindLogFilePath(ApplicationType applicationType, LogType? logType)
        {
            if (applicationType == ApplicationType.SystemManager)
                return Path.Combine(_pathLocator.SysManagerLogPath, "SystemManager.log");
            else
                return Path.Combine(_pathLocator.WebServerLogPath, $"{logType.ToString()}.log");
        }
    }
}
