/*
 * Releases overridden elevator floors by building one floor query over all non-deleted elevator
 * panels, then narrowing it either to the panels of one site or to the requested floor ids, with a
 * per-floor permission filter. The loaded floors are grouped by their panel's MAC address. That
 * map is turned into relay numbers and handed to `_webLink` in one call. An admin activity is then
 * queued per floor and saved in a single batch, and the response carries the same relay map that
 * was sent.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.ModelBinder;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.ACE;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using System.Net.Mail;
using System.Security.Cryptography;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Assa.Session;
using ProtectorNet.StatusManager.Abstract;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.Reports;
using Microsoft.EntityFrameworkCore.Query;
using System.Security.Claims;
using System.Security.Policy;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Licensing;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using ProtectorNet.NCE;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Config;
using Microsoft.Extensions.Options;
using Microsoft.FeatureManagement;
using ProtectorNet.Obsidian;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Database;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.WebServices;
using System.IO.Compression;
using System.IO;
using System.Net.Http;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public partial class PanelCommandsController : SydeRo
    {
        /// <summary>
        /// The attribute only requires `ManageElevators` in some partition. Which floors the admin
        /// may actually touch is decided later by `FilterActorByPermission`. On the route without
        /// `{siteId}`, `siteId` is null, so the caller must supply `FloorIds`.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Override_Floor)]
        [IgnoreLicenseRequestFilter]
        [HttpPost("/api/PanelCommands/ResumeFloor")]
        [HttpPost("/api/PanelCommands/{siteId}/ResumeFloor")]
        public async Task<ActionResult<ResumeFloorResponse>> ResumeFloor([FromRoute] int? siteId, [FromBody] ResumeFloor request)
        {
            // The context is disposed when the action ends, so every query and `SaveChangesAsync`
            // must finish before returning.
            using var db = await GetDb();
            var session = await GetAdminSession();

            // This is only a composed query and nothing runs yet. Both branches extend it and
            // execute it with `ToListAsync`.
            var hardwarePanels = db.Sites
                .Include("Panels.Elevators.Floors.Parent.ParentPanel")
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .Where(t => t is ElevatorPanel)
                .Select(a => (ElevatorPanel)a)
                .FilterSoftDeleted();

            Dictionary<string, List<Floor>> dict;

            // A site id takes precedence, and `FloorIds` is ignored whenever `siteId` is present.
            if (siteId != null)
            {
                var query =
                    hardwarePanels.Where(a => a.SiteId == siteId)
                    .SelectMany(a => a.Elevators).FilterSoftDeleted()
                    .SelectMany(a => a.Floors).FilterSoftDeleted()
                    .FilterActorByPermission(session, e => e.Parent.ParentPanel.PartitionId, e=> e.Id, Permissions.Override_Floor);
                // Floors outside the admin's permitted partitions were already removed in the
                // query. A site whose floors are all filtered out yields an empty list here.
                var floors = await query.ToListAsync();

                // Grouping by MAC address gives one entry per panel. For example, three floors on
                // two panels produce two keys, so `ToDictionary` never sees a duplicate key.
                dict = floors
                        .GroupBy(a => ((HardwarePanel)a.Parent.ParentPanel).PanelMacAddress)
                        .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else if(request.FloorIds != null && request.FloorIds.Count > 0)
            {
                // The ids are copied to an array so `Contains` can be used inside the query.
                // Unknown ids match nothing, and repeated ids still return each floor once.
                var floorsIds = request.FloorIds.ToArray();
                var query =
                    hardwarePanels.SelectMany(a => a.Elevators).FilterSoftDeleted()
                    .SelectMany(a => a.Floors).FilterSoftDeleted()
                    .Where(a => floorsIds.Contains(a.Id))
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, e => e.Parent.ParentPanel.PartitionId, e=> e.Id, Permissions.Override_Floor);

                var floors = await query.ToListAsync();

                dict = floors
                    .GroupBy(a => ((HardwarePanel)a.Parent.ParentPanel).PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else
            {
                // This error is reached only when neither a site id nor a non-empty `FloorIds` is
                // given, and it names both fields.
                return await ReturnValidationError(request, new ValidationResult(Validation.SiteOrFloorRequired, new[] { "SiteId", nameof(request.FloorIds) }));
            }

            // An empty map means no floor matched or survived the permission filter. The action
            // stops here, so nothing is sent and no activity is logged.
            if(dict.Count == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.FloorsRequired));

            // The relay number treats `ExpanderIndex` as 1-based with eight relays per expander.
            // For example, expander 2, relay 3 gives (2 − 1) * 8 + 3 = 11. The release is sent
            // before the activities are saved, so a failed save does not undo it.
            _webLink.ResumeOverriddenFloors(session.TenantId, dict.ToDictionary(a => a.Key, a => a.Value.Select(b => (b.ExpanderIndex - 1) * 8 + b.RelayIndex).ToList()));

            //add admin activity
            foreach (var item in dict)
            {
                foreach (var floor in item.Value)
                {
                    // Each activity is only added to `db` here. All of them are persisted together
                    // by the single save below.
                    _adminActivityFactory.Create(db, floor, ActivityType.OverrideFloorResume);
                }
            }
            await db.SaveChangesAsync();

            // The relay numbers are recomputed with the same formula as the release call, so both
            // formulas must change together.
            return new OkObjectResult(new ResumeFloorResponse(dict.ToDictionary(a => a.Key, a => a.Value.Select(b => (b.ExpanderIndex - 1) * 8 + b.RelayIndex).ToList())));
        }
    }
}
