/*
 * Resumes unmanaged doors on I/O panels in response to a POST, choosing the doors by a site id in
 * the route or by door ids in the body. When a site id is given, it takes precedence. Both paths
 * build the same base query over sites and panels that are not soft-deleted. They keep only
 * unmanaged doors the admin session may delete, read and write, and group them by their parent
 * panel's MAC address. The local ResumeDoors function sends each panel's door indexes to the panel
 * link, records one admin activity per door, saves once, and reports skipped doors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.NCE;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public partial class PanelCommandsController : SydeRo
    {
        /// <summary>
        /// Two routes share this action, and siteId is null when the route without it is used.
        /// </summary>
        [HttpPost("/api/PanelCommands/ResumeUnmanagedDoor")]
        [IgnoreLicenseRequestFilter]
        [RequiresAccessToAnyPartition(Permissions.Override_Door_Resume)]
        [HttpPost("/api/PanelCommands/{siteId}/ResumeUnmanagedDoor")]
        public async Task<ActionResult<ResumeDoorResponse>> ResumeUnmanagedDoor([FromRoute] int? siteId, [FromBody] ResumeUnmanagedDoor request)
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            // This base query is shared by both branches and flattens every live site's panels
            // into one sequence.
            var query = db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted();

            // With a site id, any DoorIds in the body are ignored.
            if (siteId.HasValue) {
                // The Include loads ParentPanel so the grouping by PanelMacAddress, which runs in
                // memory after ToListAsync, has the panel available.
                var doors = (await PanelModelHelpers.PRS(PanelModelHelpers.Is(query.Where(a => a.SiteId == siteId)
                    .Where(a => a is IOPanel)))
                    .SelectMany(a => a.Doors).Include(a => a.ParentPanel).Where(t => t is UnmanagedDoor).Select(a => (UnmanagedDoor)a).FilterDevicesByPermission<UnmanagedDoor, HardwarePanel>(session, Permissions.Override_Door_Resume).FilterSoftDeleted().ToListAsync()).
                     GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.Select(a => a).ToList());


                return await ResumeDoors(db, session, doors);


            }

            if (request.DoorIds != null && request.DoorIds.Count > 0)
            {
                var doorIds = request.DoorIds.ToArray();

                var doors = (await PanelModelHelpers.PRS(PanelModelHelpers.Is(query
                   .Where(t => t is IOPanel)))
                   .SelectMany(a => a.Doors).Include(a => a.ParentPanel)
                       .Where(t => t is UnmanagedDoor).Select(a => (UnmanagedDoor)a)
                       .FilterDevicesByPermission<UnmanagedDoor, HardwarePanel>(session, Permissions.Override_Door_Resume)
                       .Where(a=>doorIds.Contains(a.Id))
                       .FilterSoftDeleted()
                       .ToListAsync()).GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.Select(a => a).ToList());



                return await ResumeDoors(db, session, doors);
            }

            // This is reached when there is no site id and no door ids.
            return await ReturnValidationError(request, new ValidationResult(Validation.SiteOrDoorRequired, new[] { "SiteId", "DoorIds" }) );


            async Task<ActionResult<ResumeDoorResponse>> ResumeDoors(MainDatabaseContext db, HCCustomSession session, Dictionary<string, List<UnmanagedDoor>> doors)
            {
                // An empty result with no door ids means the site had no eligible doors. With door
                // ids, none of them passed the filters.
                if (doors.Count == 0)
                {
                    if (request.DoorIds == null || request.DoorIds.Count == 0)
                    {
                        return await ReturnValidationError(request, new ValidationResult(Validation.DoorsRequired));
                    }

                   
                    return await ReturnValidationError(request, new ValidationResult("Door(s) not resumed Due to Incorrect Permission"));
                   
                }

                // Doors without IndexOnPanel are left out of this command, but they still get an
                // activity record and are still counted below.
                _webLink.ResumeOverriddenUnmanagedDoors(session.TenantId, doors.ToDictionary(a => a.Key, a => a.Value.Where(a => a.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel.Value).ToList()));

                var i = 0;
                foreach (var item in doors)
                {

                    foreach (var door in item.Value) {
                        i++;
                        _adminActivityFactory.Create(db, door, ActivityType.OverrideUnmanagedDoorResume);
                    }
                }

                // A single save commits every activity record before the partial-resume check, so
                // records persist even when an error is returned.
                await db.SaveChangesAsync();

                if (request.DoorIds != null && request.DoorIds.Count > 0)
                {
                    // For example, 5 requested ids with 3 matching doors gives i = 3, which is
                    // less than 5, so an error is returned although 3 doors were resumed. A
                    // repeated id is counted once.
                    var resumedcount = request.DoorIds.Distinct().Count();
                    if (i < resumedcount)
                    {
                        return await ReturnValidationError(request,new ValidationResult("Some Doors Were Not Resumed due to Incorrect Permissions"));
                    }
                }
                // The response uses the same panel-to-index mapping that was sent to the panel
                // link.
                return new OkObjectResult(new ResumeDoorResponse(doors.ToDictionary(a=>a.Key,a=>a.Value.Where(e=>e.IndexOnPanel.HasValue).Select(b=>b.IndexOnPanel.Value).ToList())));
            }
        }
       }
}
