/*
 * Lets a system administrator turn panel firmware updates on for their tenant with a one-time
 * code, extend them up to a maximum period, or turn them off; every endpoint replies with the same
 * status snapshot. Enabling checks lockout first, then verifies the code with clock slack, counts
 * wrong codes toward lockout and rejects a reused time step. Per-tenant unlock, attempt and
 * lockout state is held by the injected FirmwareUpdateUnlock; these methods only order calls to it
 * and log each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using OtpNet;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.CommServer;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.FirmwareUpdateUnlockService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[ApiExplorerSettings(IgnoreApi = true)]
public class FirmwareUpdateUnlockService : SydeRo
{
  /// <summary>
  /// One static generator is shared by every tenant and request, so all tenants accept the same
  /// codes; Otp.NET defaults give six-digit codes on 30-second steps.
  /// </summary>
  private static readonly Totp _totp = new(Base32Encoding.ToBytes("PLACEHOLDERBASE32SECRETKEY234567"));

  // 30s steps, ±6 steps (180s) of clock slack.
  private static readonly VerificationWindow _clockWindow = new(previous: 6, future: 6);

  private readonly FirmwareUpdateUnlock _firmwareUpdateUnlock;
  private readonly IUnknownPanelTracker _unknownPanelTracker;
  private readonly IVendorFeatures _vendorFeatures;
  private readonly ITimeProvider _timeProvider;
  private readonly ILogger<FirmwareUpdateUnlockService> _log;

  /// <summary>
  /// Only panels whose last connection falls within this span before now appear as waiting.
  /// </summary>
  private static readonly TimeSpan _waitingPanelWindow = TimeSpan.FromMinutes(15);

  public FirmwareUpdateUnlockService(IMultiTenantConfigurationManager mtConfigManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, FirmwareUpdateUnlock firmwareUpdateUnlock, IUnknownPanelTracker unknownPanelTracker, IVendorFeatures vendorFeatures, ITimeProvider timeProvider, ILogger<FirmwareUpdateUnlockService> log) : base(mtConfigManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
  {
    _firmwareUpdateUnlock = firmwareUpdateUnlock;
    _unknownPanelTracker = unknownPanelTracker;
    _vendorFeatures = vendorFeatures;
    _timeProvider = timeProvider;
    _log = log;
  }

  [HttpGet("/api/Panels/FirmwareUpdateUnlock")]
  [RequiresSysAdmin]
  [ProducesResponseType(StatusCodes.Status200OK)]
  public async Task<ActionResult<FirmwareUpdateUnlockStatus>> GetFirmwareUpdateUnlock(CancellationToken cancellationToken)
  {
    var session = await GetAdminSession();
    return Ok(BuildStatus(session));
  }

  [HttpPost("/api/Panels/FirmwareUpdateUnlock")]
  [RequiresSysAdmin]
  [ProducesResponseType(StatusCodes.Status200OK)]
  [ProducesResponseType(StatusCodes.Status400BadRequest)]
  public async Task<ActionResult<FirmwareUpdateUnlockStatus>> EnableFirmwareUpdateUnlock([FromBody] string code)
  {
    var session = await GetAdminSession();
    var tenant = session.TenantId;

    // Checked before the code, so a locked-out tenant gets no verification and no further failed
    // attempt is recorded.
    var lockoutEnd = _firmwareUpdateUnlock.GetLockoutEnd(tenant);
    if (lockoutEnd != null)
    {
      return await ReturnValidationError(LockoutMessage(lockoutEnd.Value));
    }

    // A null body becomes an empty string, which fails verification and counts as a wrong attempt;
    // on success timeStep holds the matched step, anywhere from six before to six after the
    // current one.
    if (!_totp.VerifyTotp(_timeProvider.UtcNow(), code ?? string.Empty, out var timeStep, _clockWindow))
    {
      // Returns true when this failure starts a lockout, whose end is then read back to build the
      // message.
      var lockedOut = _firmwareUpdateUnlock.RecordFailedAttempt(tenant);
      _log.LogWarning("Wrong panel firmware update code entered by administrator {AdministratorId}.", session.AdministratorId);

      if (lockedOut)
      {
        return await ReturnValidationError(LockoutMessage(_firmwareUpdateUnlock.GetLockoutEnd(tenant)!.Value));
      }

      var left = _firmwareUpdateUnlock.GetAttemptsLeft(tenant);
      return await ReturnValidationError($"That code is not valid. Check that the server time below is correct, then try again. {left} {(left == 1 ? "attempt" : "attempts")} left.");
    }

    // Replay check on the matched step, so the same code cannot enable updates twice while it is
    // still inside the window.
    if (_firmwareUpdateUnlock.IsCodeUsed(tenant, timeStep))
    {
      return await ReturnValidationError("That code was already used. Wait for the next code, then try again.");
    }

    // The returned expiry is only logged; the response is rebuilt from current state.
    var expiresUtc = _firmwareUpdateUnlock.Enable(tenant, timeStep);
    _log.LogWarning("Panel firmware updates enabled by administrator {AdministratorId} until {ExpiresUtc:u}.", session.AdministratorId, expiresUtc);
    return Ok(BuildStatus(session));
  }

  [HttpPost("/api/Panels/FirmwareUpdateUnlock/Extend")]
  [RequiresSysAdmin]
  [ProducesResponseType(StatusCodes.Status200OK)]
  [ProducesResponseType(StatusCodes.Status400BadRequest)]
  public async Task<ActionResult<FirmwareUpdateUnlockStatus>> ExtendFirmwareUpdateUnlock()
  {
    var session = await GetAdminSession();
    var tenant = session.TenantId;

    // Once the maximum window is reached, a new code is required to enable updates again.
    if (_firmwareUpdateUnlock.IsActive(tenant) && !_firmwareUpdateUnlock.CanExtend(tenant))
    {
      // Reached only while updates are on; when they are off, the request falls through to Extend
      // and the null check below.
      return await ReturnValidationError($"Panel firmware updates can't stay on for more than {FirmwareUpdateUnlock.MaxPeriod.TotalHours:0} hours. When they end, enter a new code to enable them again.");
    }

    var expiresUtc = _firmwareUpdateUnlock.Extend(tenant);
    if (expiresUtc is null)
    {
      // It turned off between the page loading and this click.
      return await ReturnValidationError("Panel firmware updates are off. Enter a new code to enable them.");
    }

    _log.LogWarning("Panel firmware updates extended by administrator {AdministratorId} until {ExpiresUtc:u}.", session.AdministratorId, expiresUtc.Value);
    return Ok(BuildStatus(session));
  }

  [HttpDelete("/api/Panels/FirmwareUpdateUnlock")]
  [RequiresSysAdmin]
  [ProducesResponseType(StatusCodes.Status200OK)]
  public async Task<ActionResult<FirmwareUpdateUnlockStatus>> DisableFirmwareUpdateUnlock()
  {
    var session = await GetAdminSession();
    // Disable returns false when nothing was on, so only an actual change is logged; the status is
    // returned either way.
    if (_firmwareUpdateUnlock.Disable(session.TenantId))
    {
      _log.LogWarning("Panel firmware updates turned off by administrator {AdministratorId}.", session.AdministratorId);
    }
    return Ok(BuildStatus(session));
  }

  private FirmwareUpdateUnlockStatus BuildStatus(HCCustomSession session)
  {
    var tenant = session.TenantId;

    // Uses local Now so it compares with LastConnection before that value is converted to UTC.
    var since = _timeProvider.Now() - _waitingPanelWindow;

    // Keeps panels with a known OEM other than this installation's partner that connected within
    // the window, newest first.
    var waitingPanels = _unknownPanelTracker.GetPanels(tenant)
        .Where(p => p.OEM is not null && p.OEM != OEMPartner.Unspecified && p.OEM != _vendorFeatures.OEMPartner && p.LastConnection >= since)
        .Select(p => new FirmwareUpdateUnlockWaitingPanel(p.MacAddress, ToUtc(p.LastConnection)))
        .OrderByDescending(p => p.LastAttempt)
        .ToList();

    // ServerTime lets the page show the server clock that codes are checked against.
    return new FirmwareUpdateUnlockStatus(_firmwareUpdateUnlock.GetExpiry(tenant), _firmwareUpdateUnlock.CanExtend(tenant), _timeProvider.UtcNow(), _firmwareUpdateUnlock.GetLockoutEnd(tenant), waitingPanels);
  }

  private string LockoutMessage(DateTime lockoutEndUtc)
  {
    // Rounds up and never shows less than 1: 4 min 10 s left gives 5, 20 s gives 1, and an end
    // already passed still gives 1.
    var minutes = Math.Max(1, (int)Math.Ceiling((lockoutEndUtc - _timeProvider.UtcNow()).TotalMinutes));
    return $"Too many wrong codes. Try again in {minutes} {(minutes == 1 ? "minute" : "minutes")}.";
  }

  // Everything crosses the wire as UTC.
  private static DateTime ToUtc(DateTime value) => value.Kind == DateTimeKind.Utc
      ? value
      : DateTime.SpecifyKind(value, DateTimeKind.Local).ToUniversalTime();
}

/// <summary>
/// Snapshot returned by every endpoint; LockedOutUntil is the tenant's lockout end or null, and
/// WaitingPanels is the filtered list from BuildStatus.
/// </summary>
public record FirmwareUpdateUnlockStatus(DateTime? ExpiresAt, bool CanExtend, DateTime ServerTime, DateTime? LockedOutUntil, List<FirmwareUpdateUnlockWaitingPanel> WaitingPanels);

/// <summary>
/// LastAttempt is the panel's last connection time in UTC.
/// </summary>
public record FirmwareUpdateUnlockWaitingPanel(string MacAddress, DateTime LastAttempt);
