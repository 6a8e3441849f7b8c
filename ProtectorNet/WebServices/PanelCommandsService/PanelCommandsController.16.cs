/*
 * Sets a crisis level on a group of doors and records an admin activity for each one. It also
 * defines request and response types for checking which panels are online and for starting and
 * stopping realtime status. The controller action checks that the requested level exists for the
 * session's customer. It then collects the permitted, non-deleted doors and groups them by their
 * parent panel's MAC address. Those groups are reduced to on-panel door indexes and sent through
 * _webLink. Finally it logs one activity per door, saves once, and returns the same panel-to-index
 * mapping.
 */
using ProtectorNet.Auth.Abstract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Lockset.Schlage.Common;
using Microsoft.FeatureManagement;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.Email;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using ProtectorNet.DateHelpers;
using ProtectorNet.ModelBinder;
using System.ComponentModel;
using ProtectorNet.NCE.Expressions;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public partial class PanelCommandsController : SydeRo
    {
        public async Task<ActionResult<SetCrisisLevelOnDoorResponse>> SetDoorCrisisLevel(SetCrisisLevelOnDoor request, int? siteId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            
            // The level is matched within the session's customer only. If several rows share the
            // level, FirstOrDefault takes the first one, and no match returns a validation error
            // before any doors are queried.
            var crisisLevel = db.SecurityLevels.BindCustomer(session.CustomerId).FirstOrDefault(a => a.Level == request.CrisisLevel);
            if (crisisLevel == null)
            {
                return await ReturnValidationError(request, new[]
                {
                    new ValidationResult(Validation.CrisisLevelNotFound,new[]{nameof(request.CrisisLevel)})
                });
            }

            // This only builds a query over non-deleted panels of non-deleted sites. It runs only
            // inside whichever branch below adds filters and calls ToListAsync.
            var hardwarePanels = db.Sites.FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted();

            Dictionary<string, List<Door>> doorsByPanel = null;
            // A site id takes precedence, so when both a site id and DoorIds are supplied, DoorIds
            // is ignored.
            if (siteId.HasValue)
            {
                var panels = await hardwarePanels
                    .Where(a => a is DoorPanel)
                    .Select(a => (DoorPanel)a)
                    .Where(a => a.SiteId == siteId)
                    .SelectMany(a => a.Doors)
                    .Include(e => e.ParentPanel)
                    .Where(a => a is Door).Select(a => (Door)a).FilterDevicesByPermission(session)
                    .FilterSoftDeleted()
                    .ToListAsync();
                // The Include above loads ParentPanel, so its MAC address can serve as the
                // grouping key. GroupBy makes each key unique, so ToDictionary cannot hit a
                // duplicate.
                doorsByPanel = panels.GroupBy(a => a.ParentPanel.PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else if (request.DoorIds != null && request.DoorIds.Count > 0)
            {
                // Requested ids that match no permitted, non-deleted door are silently dropped
                // rather than reported. For example, ids {4, 9} where only 4 is visible yield just
                // door 4.
                int[] doorIds = request.DoorIds.ToArray();
                var panels = await hardwarePanels
                    .Where(a => a is DoorPanel)
                    .SelectMany(a => a.Doors)
                    .Include(e => e.ParentPanel)
                    .Where(a => a is Door).Select(a => (Door)a).FilterDevicesByPermission(session)
                    .Where(a => doorIds.Contains(a.Id)).FilterSoftDeleted()
                    .ToListAsync();
                doorsByPanel = panels.GroupBy(a => a.ParentPanel.PanelMacAddress)
                    .ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
            }
            else
            {
                return await ReturnValidationError(request, new[]
                {
                    new ValidationResult(Validation.SiteOrDoorRequired,new[]{nameof(request.SiteId) ,nameof(request.DoorIds)})
                });
            }

            // This is reached when the filters leave nothing, such as a site whose doors are all
            // deleted or outside the session's permissions.
            if (doorsByPanel.Count == 0)
            {
                return await ReturnValidationError(request, new[]
                {
                    new ValidationResult(Validation.DoorsRequired)
                });
            }

            // Doors without an IndexOnPanel are left out of the command. A panel whose doors all
            // lack an index is still sent, with an empty list.
            _webLink.SetCrisisModeOnDoors(session.TenantId, session, doorsByPanel.ToDictionary(a => a.Key, a => a.Value.Where(e => e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel.Value).ToList()), crisisLevel);

            foreach (var p in doorsByPanel)
            {
                foreach (var p2 in p.Value)
                {
                    // Level 0 is treated as resuming normal operation, so it is logged without the
                    // level object. Activities are created for every collected door, including
                    // those that had no index to send.
                    if(crisisLevel.Level == 0)
                        _adminActivityFactory.Create(db,p2,ActivityType.ResumeCrisisLevel);
                    else
                        _adminActivityFactory.Create(db, p2, ActivityType.SetCrisisLevel,crisisLevel);
                }
            }
            // One save persists all the activity records created in the loop above.
            await db.SaveChangesAsync();

            // The response echoes the requested level number and rebuilds the same panel-to-index
            // mapping that was sent to _webLink.
            return new OkObjectResult(new SetCrisisLevelOnDoorResponse(request.CrisisLevel,doorsByPanel.ToDictionary(a=>a.Key,a=>a.Value.Where(e=>e.IndexOnPanel.HasValue).Select(b=>b.IndexOnPanel.Value).ToList())));
        }


    }    

    public class PanelsOnline
    {
        public PanelsOnline()
        {


        }


    }

    public class PanelsOnlineResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        public IEnumerable<string> PanelsOnline { get; } = new List<string>();

        public IEnumerable<string> PanelsOffline { get; } = new List<string>();

        /// <summary>
        /// The constructor replaces the empty default lists with the arguments as given, so passing
        /// null leaves that property null.
        /// </summary>
        public PanelsOnlineResponse(IEnumerable<string> panelsOnline, IEnumerable<string> panelsOffline)
        {
            PanelsOffline = panelsOffline;
            PanelsOnline = panelsOnline;
        }
    }

    public class StartRealtimeStatus
    {
        [Description("Existing Guid provided by previous status request")]
        public Guid? ExistingId { get; set; }

        
        [Description("Optional Partition Filter")]
        public IEnumerable<int> PartitionIds { get; } = new List<int>();

        [Description("Optional List of Panel Mac Address. Use either MacAddress for singluar or MacAddresses for multiple, never both.")]
        public IEnumerable<string> MacAddresses { get; } = new List<string>();

        /// <summary>
        /// Both lists are get-only, so the constructor is the only place they can be set.
        /// </summary>
        public StartRealtimeStatus(IEnumerable<int> partitionIds, IEnumerable<string> macAddresses)
        {
            PartitionIds = partitionIds;
            MacAddresses = macAddresses;
        }

    }

    public class StartRealtimeStatusResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        [Description("Status Mode")]
        public string StatusMode { get; set; }

        public Guid Id { get; set; }
    }

    public class StopRealtimeStatus
    {
        public StopRealtimeStatus()
        {

        }
    }

}
