/*
 * Reads and changes host settings (hostname, local time zone, clock and NTP use), delegating each
 * change to INetworkConfig or IDateTimeConfig. QuerySettings gathers the current values plus the
 * system time zones for selection. UpdateSettings applies only the fields that differ from the
 * current state and reports how many changes it made. NTP reads and changes depend on
 * IDateTimeConfig.NTPSupport.
 */
namespace App.SystemManager.Controllers
{
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using App.SystemManager.Helpers;
  using Microsoft.AspNetCore.Authorization;
  using Microsoft.AspNetCore.Mvc;
  using ProtectorNet.Native.Abstract;

  [Authorize]
  public class SettingsService : SystemManagerBaseController
  {
    private readonly INetworkConfig _networkConfig;
    private readonly IDateTimeConfig _dateTimeConfig;
    
    public SettingsService(INetworkConfig networkConfig, IDateTimeConfig dateTimeConfig)
    {
      _networkConfig = networkConfig;
      _dateTimeConfig = dateTimeConfig;
    }

    [HttpGet("/api/Settings")]
    public async Task<IActionResult> QuerySettings()
    {
      // Maps each time zone Id to its display name, built from the zones this OS knows.
      var timeZones = new Dictionary<string, string>();
      foreach(var tz in TimeZoneInfo.GetSystemTimeZones())
      {
        timeZones.Add(tz.Id, tz.DisplayName);
      }

      var currentTZ = TimeZoneInfo.Local.Id;
      // Both the Universal and Etc/UTC ids are reported as UTC.
      if (currentTZ == "Universal" || currentTZ == "Etc/UTC")
        currentTZ = "UTC";

      // NTPEnabled stays null where NTP control is unsupported, so clients can tell unsupported
      // apart from disabled.
      bool? ntpEnabled = null;
      if (_dateTimeConfig.NTPSupport)
        ntpEnabled = await _dateTimeConfig.IsNTPEnabled();

      return Ok(
        new QuerySettingsResponse()
        {
          Hostname = await _networkConfig.GetHostname(),
          CurrentTime = DateTime.Now,
          TimeZone = currentTZ,
          AvailableTimeZones = timeZones,
          NTPSupport = _dateTimeConfig.NTPSupport,
          NTPEnabled = ntpEnabled
        });
    }

    [HttpPut("/api/Settings")]
    [Authorize(Roles = "SystemAdmin")]
    public async Task<IActionResult> UpdateSettings([FromBody] UpdateSettingsRequest request)
    {
      // Counts the steps applied. For example, a new hostname plus a new time zone gives 2, and a
      // request matching the current settings gives 0.
      int changes = 0;
      if (!string.IsNullOrEmpty(request.Hostname) && await _networkConfig.GetHostname() != request.Hostname)
      {
        await _networkConfig.UpdateHostname(request.Hostname);
        changes++;
      }

      if (!string.IsNullOrEmpty(request.TimeZone) && request.TimeZone != TimeZoneInfo.Local.Id)
      {
        TimeZoneInfo tz = null;
        // An unknown zone id is turned into an ArgumentException below. Other lookup failures are
        // not caught here and propagate.
        try
        {
          tz = TimeZoneInfo.FindSystemTimeZoneById(request.TimeZone);
        }
        catch (TimeZoneNotFoundException)
        {
        }
        if (tz == null)
          throw new ArgumentException("Invalid timezone specified");

        await _dateTimeConfig.UpdateTimezone(tz);
        // Clears the cached local zone so that later TimeZoneInfo.Local reads in this process,
        // including the NewTime conversion below, use the new zone.
        TimeZoneInfo.ClearCachedData();
        changes++;
      }

      // When NTP is supported and the requested flag differs, toggling NTP is the only clock
      // change and NewTime is ignored. NewTime is applied in every other case, including when NTP
      // is unsupported or the flag already matches.
      if (_dateTimeConfig.NTPSupport && request.NTPEnabled != await _dateTimeConfig.IsNTPEnabled())
      {
        await _dateTimeConfig.SetNTP(request.NTPEnabled);
        changes++;
      }
      else if (request.NewTime != null)
      {
        // NewTime is read as UTC and converted to local time before being set. A value whose Kind
        // is Local makes ConvertTimeFromUtc throw.
        var localTime = TimeZoneInfo.ConvertTimeFromUtc(request.NewTime.Value, TimeZoneInfo.Local);
        await _dateTimeConfig.UpdateDateTime(localTime);
        changes++;
      }

      return Ok(new
      {
        Changes = changes,
        CurrentTime = DateTime.Now
      });
    }

    [HttpPut("/api/Settings/SyncNTP")]
    public async Task<IActionResult> SyncNTP()
    {
      // Refuses with an exception when NTP control is unavailable, so the call never completes
      // without syncing.
      if (!_dateTimeConfig.NTPSupport)
        throw new InvalidOperationException("Controlling NTP is not supported in this environment");

      await _dateTimeConfig.SyncNTP();
      return Ok(new { CurrentTime = DateTime.Now });
    }
  }

  public class UpdateSettingsRequest
  {
    public string Hostname { get; set; }
    public DateTime? NewTime { get; set; }
    public string TimeZone { get; set; }
    public bool NTPEnabled { get; set; }

  }

  public class QuerySettingsResponse
  {
    public bool NTPSupport { get; set; }
    public bool? NTPEnabled { get; set; }
    public string Hostname { get; set; }
    public DateTime CurrentTime { get; set; }
    public string TimeZone { get; set; }
    public Dictionary<string, string> AvailableTimeZones { get; set; }
  }
}
