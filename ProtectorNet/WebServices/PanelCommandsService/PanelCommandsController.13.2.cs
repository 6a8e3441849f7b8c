/*
 * Resumes overridden doors and Schlage locks, chosen by site or by a list of ids. Doors come from
 * non-deleted panels on non-deleted sites, are filtered by the OverrideDoors permission and soft
 * deletion, and are grouped by their panel's MAC address. Locks are mapped from their panel index
 * to their panel's MAC address. The grouped door indexes go to _webLink in one call, while each
 * lock is enabled through the engage gateway on its own background task. Activity entries are
 * written per door and saved once, and then the response lists the door indexes per panel.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.ModelBinder;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.STID.Server;
using ProtectorNet.TaskManager;
using ProtectorNet.RealTime;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public partial class PanelCommandsController : SydeRo
    {
        // Endpoint for releasing doors
        [Validate(ValidationType.FormatInvalid, ValidationType.DataInvalid)]
        [RateLimit(nameof(ErrorCode.OperationNotAllowed), TokenLimit = 3, ReplenishmentPeriod = 5, TokensPerPeriod = 1, RequestsPerDay = 720)]
        [AllowOfflinePanels(false)]
        [Produces(ResponseContentTypes.Json)]
        [ProducesResponseType(typeof(ResumeDoorResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ValidationExceptionResult), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(void), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(void), StatusCodes.Status403Forbidden)]
        [Permission(Permissions.OverrideDoors, false)]
        [HttpPost("resume-door")]
        public async Task<ActionResult<ResumeDoorResponse>> ResumeDoor([FromBody] ResumeDoorRequest request, [FromQuery] int? siteId)
        {
            await using var ket = await GetDb();
            var session = await GetAdminSession();

            // This is still an unexecuted query, and each branch below narrows it further before
            // anything is loaded.
            var panels = ket.Sites
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted();

            // This starts empty so that the emptiness check below has a value to test whichever
            // branch fills it.
            Dictionary<int, string> schlageLocks = new Dictionary<int, string>();
            Dictionary<string, List<Door>> dict;

            // A site id takes priority, so DoorIds in the body are ignored whenever siteId is set.
            if (siteId.HasValue)
            {
                var doors = await panels
                    .Where(t => t is DoorPanel)
                    .Select(a => (DoorPanel)a)
                    .Where(a => a.SiteId == siteId)
                    .SelectMany(a => a.Doors)
                    .Include(e => e.ParentPanel)
                    .Where(t => t is Door)
                    .Select(a => (Door)a)
                    .FilterDevicesByPermission<Door, HardwarePanel>(session, Permissions.OverrideDoors)
                    .FilterSoftDeleted()
                    .ToListAsync();

                // Grouping reads ParentPanel.PanelMacAddress, which is why the query includes
                // ParentPanel. Doors on the same panel end up in one list.
                dict = doors
                    .GroupBy(a => a.ParentPanel.PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());

                // The keys come from IndexOnPanel.Value, so every matched lock is expected to
                // carry an index, and its value is the panel's MAC address.
                schlageLocks = await ket.SchlageLocks
                    .Where(e => e.ParentPanel.SiteId == siteId)
                    .FilterDevicesByPermission<SchlageLock, HardwarePanel>(session, Permissions.OverrideDoors)
                    .FilterSoftDeleted()
                    .ToDictionaryAsync(a => a.IndexOnPanel.Value, a => a.ParentPanel.PanelMacAddress);
            }
            else if (request.DoorIds != null && request.DoorIds.Count > 0)
            {
                // The ids are copied to an array so that Contains can be translated into the
                // database query.
                var doorIds = request.DoorIds.ToArray();

                var doors = await panels
                    .Where(t => t is DoorPanel)
                    .SelectMany(a => a.Doors)
                    .Include(e => e.ParentPanel)
                    .Where(t => t is Door)
                    .Select(a => (Door)a)
                    .FilterDevicesByPermission<Door, HardwarePanel>(session, Permissions.OverrideDoors)
                    .Where(a => doorIds.Contains(a.Id))
                    .FilterSoftDeleted()
                    .ToListAsync();

                dict = doors
                    .GroupBy(a => a.ParentPanel.PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());

                // The same ids are matched against Schlage lock ids, so one request can name both
                // doors and locks.
                schlageLocks = await ket.SchlageLocks
                    .Where(e => doorIds.Contains(e.Id))
                    .Include(e => e.ParentPanel)
                    .FilterDevicesByPermission<SchlageLock, HardwarePanel>(session, Permissions.OverrideDoors)
                    .FilterSoftDeleted()
                    .ToDictionaryAsync(a => a.IndexOnPanel.Value, a => a.ParentPanel.PanelMacAddress);
            }
            else
            {
                // This is reached when there is no siteId and DoorIds is null or empty.
                return await ReturnValidationError(request, new[] { new ValidationResult(Lang.Validation.SiteOrDoorRequired, new[] { "SiteId", nameof(request.DoorIds) }) });
            }

            // The request fails only when neither doors nor locks survived the filters, so locks
            // alone are enough to continue.
            if (dict.Count == 0 && schlageLocks.Count == 0)
            {
                return await ReturnValidationError(request, new[] { new ValidationResult(Lang.Validation.DoorsRequired) });
            }

            // Doors without an IndexOnPanel are dropped from the command but stay grouped under
            // their panel, so a panel can receive an empty list.
            _webLink.ResumeOverriddenDoors(session.TenantId, session, dict.ToDictionary(a => a.Key, a => a.Value.Where(e => e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel.Value).ToList()));
            // One activity is written per door, including doors left out of the command for
            // lacking an index. No activity is written for the Schlage locks.
            foreach (var item in dict)
                foreach (var activity in item.Value)
                    _adminActivityFactory.Create(ket, activity, ActivityType.OverrideDoorResume);

            // Each lock is enabled on a task that is not awaited, so the response does not wait
            // for the gateway and the result is not observed here.
            foreach (var item in schlageLocks)
                if (_engageLink.Gateway != null)
                    _ = Task.Run(async () =>
                        await _engageLink.Gateway!
                            .Enable(item.Key, item.Value, createIfNeeded: true, clearExisting: false));

            // This single save writes every activity created in the loop, after the commands have
            // been issued.
            await ket.SaveChangesAsync();
            // The response repeats the door index lists sent to _webLink and leaves out the
            // Schlage locks.
            return Ok(new ResumeDoorResponse(dict.ToDictionary(a => a.Key, a => a.Value.Where(e => e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel.Value).ToList())));
        }
    }
}
