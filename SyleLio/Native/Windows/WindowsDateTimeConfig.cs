/*
 * Applies date, time and time zone changes to the Windows host. UpdateDateTime converts the value
 * to UTC, packs it into a struct for the Win32 SetSystemTime call, and turns a nonzero last-error
 * code into an exception. UpdateTimezone runs tzutil. NTP is reported as unsupported.
 */
using System;
using Microsoft.Extensions.Logging;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading.Tasks;
using ProtectorNet.Native.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.Native.Windows
{
    public class WindowsDateTimeConfig : IDateTimeConfig
    {
        private readonly ILogger<WindowsDateTimeConfig> _logger;

        /// <summary>
        /// Sequential layout with eight 16-bit fields in this order matches the native SYSTEMTIME
        /// structure, so each field lands at the offset the native call reads; reordering or
        /// retyping a field would pass a different time.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SystemTime
        {
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }

        // Import the SetSystemTime function
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern void SetSystemTime(ref SystemTime st);

        public WindowsDateTimeConfig(ILogger<WindowsDateTimeConfig> logger)

        {
            _logger = logger;
        }
        /// <summary>
        /// Reports false; the three NTP members below throw NotImplementedException when called.
        /// </summary>
        public bool NTPSupport { get => false; }

        public Task<bool> IsNTPEnabled() => throw new NotImplementedException();

        public Task SetNTP(bool ntpEnabled) => throw new NotImplementedException();

        public Task SyncNTP() => throw new NotImplementedException();

        public Task UpdateDateTime(DateTime newTime)
        {
            // SetSystemTime takes UTC. A Local or Unspecified value is treated as local time, so
            // 12:00 on a host at UTC+2 becomes 10:00, while a Utc value passes through unchanged.
            newTime = TimeZoneInfo.ConvertTimeToUtc(newTime);
            SystemTime st = new SystemTime
            {
                wYear = (short)newTime.Year,
                wMonth = (short)newTime.Month,
                wDay = (short)newTime.Day,
                wHour = (short)newTime.Hour,
                wMinute = (short)newTime.Minute,
                wSecond = (short)newTime.Second,
                wMilliseconds = (short)newTime.Millisecond
            };

            _logger.LogInformation("Setting system time to {0}", newTime);
            SetSystemTime(ref st);

            // SetLastError = true on the import is what lets the error be read here. The switch
            // turns 1314 and 87 into the permission and argument exceptions shown, and any other
            // code into a general exception.
            int errorCode = Marshal.GetLastWin32Error();
            if (errorCode != 0)
            {
                throw errorCode switch
                {
                    1314 => new InvalidOperationException("Service is not permitted to change system time"),
                    87 => new ArgumentException("Invalid datetime provided to SetSystemTime", nameof(newTime)),
                    _ => new Exception($"SetSystemTime failed with error code {errorCode}")
                };
            }

            return Task.CompletedTask;
        }

        public Task UpdateTimezone(TimeZoneInfo newTimezone)
        {
            using Process timezoneProcess = new Process();
            timezoneProcess.StartInfo = new ProcessStartInfo
            {
                FileName = "tzutil.exe",
                ArgumentList = { "/s", newTimezone.Id },
                UseShellExecute = false,
                CreateNoWindow = true
            };

            timezoneProcess.Start();
            timezoneProcess.WaitForExit();
            // Clears cached zone data so TimeZoneInfo.Local in this process reflects the zone
            // tzutil just set.
            TimeZoneInfo.ClearCachedData();

            return Task.CompletedTask;
        }
    }
}
