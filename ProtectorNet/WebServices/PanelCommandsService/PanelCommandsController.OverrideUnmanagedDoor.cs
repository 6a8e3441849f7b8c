/*
 * Sends an override, unlock or lockdown command to the unmanaged doors of a site or of a list of
 * door ids, then records one admin activity per door. The caller's session drives both the
 * permission filtering of the door query and the tenant the command is sent for. Matched doors are
 * grouped by their parent panel's MAC address, and that grouping is used three times: to build the
 * per-panel index lists sent in one call, to write the activity log, and to shape the response.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.PanelCommandsService
{

  [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
  public partial class PanelCommandsController : SydeRo
  {
    /// <summary>
    /// The first route leaves siteId null, so only a request that lists DoorIds can succeed through
    /// it.
    /// </summary>
    [HttpPost("/api/PanelCommands/OverrideUnmanagedDoor")]
    [HttpPost("/api/PanelCommands/{siteId}/OverrideUnmanagedDoor")]
    [IgnoreLicenseRequestFilter]
    public async Task<ActionResult<OverrideDoorResponse>> OverrideUnmanagedDoor([FromRoute] int? siteId, [FromBody] OverrideUnmanagedDoor request)
    {
      using var db = await GetDb();
      // The session's permissions filter the door queries below, and its TenantId addresses the
      // panel command.
      var session = await GetAdminSession();

      if (!ValidateModelState(out var validationError))
        return validationError;

      // This query is only composed here and is not run until a branch below adds ToListAsync;
      // ThenInclude loads ParentPanel so the doors can later be grouped by PanelMacAddress.
      var sites = db.Sites
          .FilterSoftDeleted()
          .SelectMany(a => a.Panels)
          .Include(a => a.Doors)
          .ThenInclude(a => a.ParentPanel)
          .FilterSoftDeleted();

      // A mode matching neither branch keeps this default, so it is checked as Unlocked.
      Permissions timeZonePermission = Permissions.Override_Door_Unlock;

      if (request.TimeZoneMode == UnmanagedDoorTimeZoneMode.Unlocked)
        timeZonePermission = Permissions.Override_Door_Unlock;
      else if (request.TimeZoneMode == UnmanagedDoorTimeZoneMode.Locked)
        timeZonePermission = Permissions.Override_Door_Lockdown;

      // Likewise, an override type outside the three listed cases is checked as until resumed.
      Permissions overrideTypePermission = Permissions.Override_Door_UntilResumed;

      if (request.OverrideType == OverrideTypes.Resume)
        overrideTypePermission = Permissions.Override_Door_UntilResumed;
      else if (request.OverrideType == OverrideTypes.Schedule)
        overrideTypePermission = Permissions.Override_Door_NextSchedule;
      else if (request.OverrideType == OverrideTypes.Time)
        overrideTypePermission = Permissions.Override_Door_TimedOverride;

      List<Db.UnmanagedDoor> doors;

      // A route siteId takes precedence, and any DoorIds in the body are then ignored.
      if (siteId.HasValue)
        doors = await sites
            .Where(a => a.SiteId == siteId)
            .Where(t => t is IOPanel)
            .Select(a => (IOPanel)a)
            .Is<IOPanel>()
            .PRS<IOPanel>()
            .SelectMany(a => a.Doors)
            .Where(t => t is UnmanagedDoor)
            .Select(a => (UnmanagedDoor)a)
            .FilterDevicesByPermission<UnmanagedDoor, HardwarePanel>(session, timeZonePermission)
            .FilterDevicesByPermission<UnmanagedDoor, HardwarePanel>(session, overrideTypePermission)
            .FilterSoftDeleted()
            .ToListAsync();
      else if (request.DoorIds != null && request.DoorIds.Count > 0)
      {
        // Copied to an array so Contains can be translated into the database query.
        var doorIds = request.DoorIds.ToArray();
        doors = await sites
            .Where(t => t is IOPanel)
            .Select(a => (IOPanel)a)
            .Is<IOPanel>()
            .PRS<IOPanel>()
            .SelectMany(a => a.Doors)
            .Where(t => t is UnmanagedDoor)
            .Select(a => (UnmanagedDoor)a)
            .FilterDevicesByPermission<UnmanagedDoor, HardwarePanel>(session, timeZonePermission)
            .FilterDevicesByPermission<UnmanagedDoor, HardwarePanel>(session, overrideTypePermission)
            .Where(a => doorIds.Contains(a.Id))
            .FilterSoftDeleted()
            .ToListAsync();
      }
      else
        return await ReturnValidationError(request,
          new ValidationResult(Lang.Validation.SiteOrDoorRequired, new[] { "SiteId", nameof(request.DoorIds) }));

      // Example: doors A and B on panel M1 and door C on panel M2 give {M1: [A, B], M2: [C]}.
      var doorsGroupedByPanel = doors.GroupBy(a => a.ParentPanel.PanelMacAddress)
                                     .ToDictionary(a => a.Key, a => a.Select(a => a).ToList());

      // Empty means the filters removed every door, so nothing is sent or logged.
      if (doorsGroupedByPanel.Count == 0)
      {
        if (request.DoorIds != null && request.DoorIds.Count > 0)
          return await ReturnValidationError(request, new ValidationResult("Door(s) not overriden Due to Incorrect Permission"));
        else
          return await ReturnValidationError(request, new ValidationResult(Lang.Validation.DoorsRequired));
      }
      var indexGroupedByPanel = new Dictionary<string, List<int>>();
      foreach (var panel in doorsGroupedByPanel.Keys)
      {
        // Doors with a null IndexOnPanel are left out of the command but are still logged and
        // counted below.
        List<int> doorsList = doorsGroupedByPanel[panel]
                                .Select(a => a.IndexOnPanel)
                                .Where(a => a.HasValue)
                                .Select(a => a.Value)
                                .ToList();
        indexGroupedByPanel.Add(panel, doorsList);
      }

      // One call carries every panel's door indexes, and it is made before any activity is saved.
      _webLink.OverrideUnmanagedDoors(session.TenantId, indexGroupedByPanel, request.TimeZoneMode, request.OverrideType, request.Minutes);

      var overridenDoorCount = 0;
      foreach (var panelDoors in doorsGroupedByPanel)
      {
        foreach (var door in panelDoors.Value)
        {
          // Counts each matched door, including those without an index.
          ++overridenDoorCount;
          // Only a timed override records the minutes; an unlisted type writes no activity.
          switch (request.OverrideType)
          {
            case OverrideTypes.Resume:
              _adminActivityFactory.Create(db, door, ActivityType.OverrideUnmanagedDoorResume, request.TimeZoneMode.ToString());
              break;
            case OverrideTypes.Schedule:
              _adminActivityFactory.Create(db, door, ActivityType.OverrideUnmanagedDoorAuto, request.TimeZoneMode.ToString());
              break;
            case OverrideTypes.Time:
              _adminActivityFactory.Create(db, door, ActivityType.OverrideUnmanagedDoorTimed, request.TimeZoneMode.ToString(), request.Minutes.ToString());
              break;
            default:
              break;
          }
        }
      }
      // Saves all activity records created in the loop in a single call.
      await db.SaveChangesAsync();

      if (request.DoorIds != null && request.DoorIds.Count > 0)
      {
        var totalOverridenDoors = request.DoorIds.Count;
        // Example: three ids requested but two doors matched gives 2 < 3, so this error is
        // returned even though those two doors were already commanded and logged.
        if (overridenDoorCount < totalOverridenDoors)
          return await ReturnValidationError(request, new ValidationResult("Some Doors Were Not Overriden due to Incorrect Permissions"));
      }

      // The response lists, per panel MAC address, the same door indexes that were sent to the
      // panels.
      return new OkObjectResult(
          new OverrideUnmanagedDoorResponse(request.OverrideType,
                                            request.TimeZoneMode,
                                            doorsGroupedByPanel.ToDictionary(a => a.Key, a => a.Value
                                            .Where(e => e.IndexOnPanel != null)
                                            .Select(b => b.IndexOnPanel.Value)
                                            .ToList())));

    }
  }
}
