/*
 * Manages the system clock and timezone through timedatectl and hwclock. NTP state is read from
 * the key=value output of timedatectl show through ISystemManager.ExecuteProcess. Setting a manual
 * time is refused while NTP is on, and syncing is refused while it is off. The time, local RTC
 * mode and timezone steps start their own processes and block until those exit, without capturing
 * any output.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using ProtectorNet.Native.Abstract;

namespace ProtectorNet.Native.Linux;

/// <summary>
///     Linux support for Date and Time Management
///     This includes NTP or setting the local date and time
/// </summary>
public class LinuxDateTimeConfig : IDateTimeConfig
{
    private readonly ILogger<LinuxDateTimeConfig> _logger;
    private readonly ISystemManager _systemManager;

    public LinuxDateTimeConfig(ILogger<LinuxDateTimeConfig> logger, ISystemManager systemManager)
    {
        _logger = logger;
        _systemManager = systemManager;
    }

    public bool NTPSupport => true;

    public async Task<bool> IsNTPEnabled()
    {
        var results = await _systemManager.ExecuteProcess("timedatectl", "show");
        // For example, the line NTP=yes gives true, while NTP=no or a missing NTP= line gives
        // false.
        var ntpEnabled = results.FirstOrDefault(e => e.StartsWith("NTP="));
        if (ntpEnabled == null) return false;
        return ntpEnabled == "NTP=yes";
    }

    public async Task SetNTP(bool ntpEnabled)
    {
        // bool.ToString yields True or False, which is lowered to the true or false that set-ntp
        // takes.
        await _systemManager.ExecuteProcess("timedatectl", $"set-ntp {ntpEnabled.ToString().ToLower()}");
        if (ntpEnabled)
        {
            await Task.Delay(100);
            // hwclock -w copies the current system time into the hardware clock.
            await _systemManager.ExecuteProcess("hwclock", "-w");
        }
    }

    public async Task SyncNTP()
    {
        if (!await IsNTPEnabled()) throw new InvalidOperationException("NTP is disabled and cannot be synced");
        await _systemManager.ExecuteProcess("systemctl", "restart systemd-timesyncd");
        await _systemManager.ExecuteProcess("hwclock", "-w");
    }

    public async Task UpdateDateTime(DateTime newTime)
    {
        // A manual time is accepted only while NTP is off.
        if (await IsNTPEnabled()) throw new InvalidOperationException("Cannot update datetime when NTP is enabled");

        // /usr/bin/timedatectl set-time '2007-12-01 13:01:16'
        _logger.LogInformation($"Executing /usr/bin/timedatectl set-time '{newTime:yyyy-MM-dd HH:mm:ss}'");

        // Puts the hardware clock in local-time mode before the time is set, so the set-time below
        // is stored in the RTC as local time.
        using var setLocalRTC = new Process();
        setLocalRTC.StartInfo = new ProcessStartInfo
        {
            FileName = "timedatectl",
            WorkingDirectory = "/usr/bin",
            Arguments = "set-local-rtc 1"
        };
        setLocalRTC.Start();
        setLocalRTC.WaitForExit();

        using var setDate = new Process();
        // The format gives zero-padded, 24-hour fields, and the Kind of newTime is not looked at,
        // so the value is applied as local wall-clock time.
        setDate.StartInfo = new ProcessStartInfo
        {
            FileName = "timedatectl",
            WorkingDirectory = "/usr/bin",
            Arguments = $"set-time \"{newTime:yyyy-MM-dd HH:mm:ss}\""
        };
        setDate.Start();
        setDate.WaitForExit();
    }

    public Task UpdateTimezone(TimeZoneInfo newTimezone)
    {
        // timedatectl set-timezone Asia/Jakarta

        _logger.LogInformation("Updating system timezone to {0}", newTimezone.Id);

        using var setTimezone = new Process();
        // On Linux, TimeZoneInfo.Id is an IANA name such as Europe/Berlin, which is passed to
        // set-timezone unquoted.
        setTimezone.StartInfo = new ProcessStartInfo
        {
            FileName = "timedatectl",
            WorkingDirectory = "/usr/sbin",
            Arguments = $"set-timezone {newTimezone.Id}"
        };
        setTimezone.Start();
        setTimezone.WaitForExit();

        // The work is synchronous, so the returned task is already complete once the process has
        // exited.
        return Task.CompletedTask;
    }
}
