/*
 * Exposes two POST endpoints that send door commands straight to panels through _webLink: one
 * resumes overridden unmanaged doors, the other applies a decoded crisis security level. Both take
 * the same path: build a soft-delete- and permission-filtered door query, narrow it by site or by
 * the requested door ids, and group the doors by their parent panel's MAC address. They then send
 * the command, record a CommandSentToDoor activity per door, save the context once, and return a
 * map from panel MAC to the doors' panel indices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.Models;
using UnmanagedDoorList = System.Collections.Generic.List<ProtectorNet.Db.UnmanagedDoor>;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    /// <summary>
    /// Controller is used for sending commands to the panel directly
    /// </summary>
    public partial class PanelCommandsController : SydeRo
    {
        /// <summary>
        /// Resumes an unmanaged door after it and it has been overriden
        /// </summary>
        [RegionServiceFilter(AllowNonPayingTenant.Yes, null, null, null)]
        [EndpointAction(Actions.EditDoor, ActionSuffixes.Controller, false, true)]
        [HttpPost]
        [RequireDatabaseAccess]
        [Route("/api/v1/panelcommandsservice/resumedoor")]
        [RequestSizeCheck(1000000)]
        public async Task<ActionResult<ResumeDoorResponse>> ResumeUnmanagedDoor(int? siteId, [FromBody,ValidateModel]ResumeUnmanagedDoor request)
        {
            var databaseContext = await GetDb();
            var adminSession = await GetAdminSession();
            // Soft-deleted sites and panels are removed before the site filter is applied, so a
            // deleted site yields no panels even if its id is passed.
            var panelQuery = databaseContext.Sites
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted();

            if (siteId.HasValue)
                panelQuery = panelQuery.Where(a => a.SiteId == siteId);

            // Only IO panels that are hardware panels contribute doors, and only unmanaged doors
            // the admin may control are kept; ParentPanel is included because the grouping below
            // keys on its MAC address.
            var doorsQuery = panelQuery
            .Where(a => a is IOPanel)
            .Is<HardwarePanel>()
            .PRS<HardwarePanel>()
            .SelectMany(a => a.Doors)
            .Include(a => a.ParentPanel)
            .Where(t => t is UnmanagedDoor)
            .Select(a => (UnmanagedDoor) a)
            .FilterDevicesByPermission(adminSession, Permissions.ControlDoors)
            .FilterSoftDeleted();
            
            var doorCollection = new Dictionary<string, UnmanagedDoorList>();
            
            // A site id takes precedence: when present, every eligible door at that site is
            // resumed and request.DoorIds is ignored.
            if (siteId.HasValue)
            {
                // GroupBy guarantees unique keys, so ToDictionary cannot hit duplicates; for
                // example, doors 4 and 9 on panel "AA" and door 12 on panel "BB" become {"AA": [4,
                // 9], "BB": [12]}.
                var allUnmanagedDoors = (await doorsQuery.ToListAsync()).GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
                
                doorCollection = allUnmanagedDoors;
            } else if (request.DoorIds is { Count: > 0 } )
            {
                // Copied to an array so the Contains call can be translated into an SQL IN clause.
                var targetDoors = request.DoorIds.ToArray();
                
                var allUnmanagedDoors = await doorsQuery
                    .Where(a => targetDoors.Contains(a.Id))
                    .ToListAsync();
                
                doorCollection = allUnmanagedDoors.GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.Select(b => b).ToList());

            }
            else
                return await ReturnValidationError(request,
                    new ValidationResult(Validation.SiteOrDoorRequired, new []{nameof(request.SiteId), nameof(request.DoorIds)}));
            
            // Reached when the site has no eligible doors, or none of the requested ids survive
            // the permission and soft-delete filters.
            if (doorCollection.Count == 0)
                return await ReturnValidationError(request,
                    new ValidationResult(Validation.DoorsRequired));
            
            // ask the connection manager to resume these doors. 
            _webLink.ResumeOverriddenUnmanagedDoors(adminSession.TenantId, adminSession,doorCollection.ToDictionary(
                a => a.Key, a => a.Value.Where(e => e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel!.Value).ToList()
                ));
            
            // Activities are created for every resolved door, including those without
            // IndexOnPanel, even though such doors were left out of the command map sent above.
            foreach (var door in doorCollection)
            foreach (var d in door.Value)
                _adminActivityFactory.Create<UnmanagedDoor>(databaseContext, d,
                    ActivityType.CommandSentToDoor);

            await databaseContext.SaveChangesAsync();
            
            // The response repeats the command map: doors without IndexOnPanel are omitted, so a
            // panel can map to an empty list.
            return new OkObjectResult(new ResumeDoorResponse(doorCollection.ToDictionary(
                a => a.Key, a => a.Value.Where(e => e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel!.Value).ToList()
            )));
        }

        /// <summary>
        /// Sets crisis level on a door remotely
        /// </summary>
        [RegionServiceFilter(AllowNonPayingTenant.Yes, null, null, null)]
        [EndpointAction(Actions.EditDoor, ActionSuffixes.Controller, false, true)]
        [HttpPost]
        [RequireDatabaseAccess]
        [Route("/api/v1/panelcommandsservice/setcrisislevelondoor")]
        [RequestSizeCheck(1000000)]
        public async Task<ActionResult<SetCrisisLevelOnDoorResponse>> SetCrisisLevelOnDoor(int? siteId, [FromBody,ValidateModel]SetCrisisLevelOnDoor request)
        {
            var databaseContext = await GetDb();
            var adminSession = await GetAdminSession();

            // Decoded once and shared by the commands sent to every panel.
            var securityLevel =
                ProtectorNet.Db.SecurityLevel.Decode(request.SecurityLevel);
            // A null siteId makes the site predicate always true, so every site is searched; Doors
            // are included for the SelectMany below.
            var panelQuery = databaseContext.Sites
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .Where(a => !siteId.HasValue || a.SiteId == siteId)
                .Where(a => a is IOPanel)
                .Include(t => t.Doors);

            // Unlike the resume endpoint, managed and unmanaged doors are both kept, since a
            // crisis level applies to either kind.
            var doorsQuery = panelQuery
                .SelectMany(a => a.Doors)
                .Include(a => a.ParentPanel)
                .FilterDevicesByPermission(adminSession, Permissions.ControlDoors)
                .FilterSoftDeleted();
            
            var doorCollection = new Dictionary<string, List<Door>>();
            
            // As in ResumeUnmanagedDoor, a site id wins over request.DoorIds.
            if (siteId.HasValue)
            {
                var allDoors = (await doorsQuery.ToListAsync()).GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.Select(b => b).ToList());
                
                doorCollection = allDoors;
            } else if (request.DoorIds is { Count: > 0 } )
            {
                var targetDoors = request.DoorIds.ToArray();
                
                var allDoors = await doorsQuery
                    .Where(a => targetDoors.Contains(a.Id))
                    .ToListAsync();
                
                doorCollection = allDoors.GroupBy(a => a.ParentPanel.PanelMacAddress).ToDictionary(a => a.Key, a => a.Select(b => b).ToList());

            }
            else
                return await ReturnValidationError(request,
                    new ValidationResult(Validation.SiteOrDoorRequired, Array.Empty<string>())); 
            
            if (doorCollection.Count == 0)
                return await ReturnValidationError(request,
                    new ValidationResult(Validation.DoorsRequired));
            
            foreach (var vk in doorCollection)
            {
                // This is the same list object stored in doorCollection, so entries added below
                // also show up in the response built at the end.
                var collectedDoors = vk.Value;
                
                //figure out out of this set of doors which ones are managed and unmanged doors. 
                var unmanagedDoors = collectedDoors.OfType<UnmanagedDoor>().ToList();

                // Declared per panel, so synthetic ids restart for each panel; an unmanaged door
                // with two input and one output MAC gets entries with Id 0, -1 and -2 named
                // FakeDoor:0 to FakeDoor:2.
                var idx = 0;
                // Each input or output device MAC of an unmanaged door becomes its own Door entry
                // so the command reaches that device; every entry points back through
                // UnmanagedDoorParentId and reuses the door's SelectedPort as IndexOnPanel.
                foreach (var door in unmanagedDoors)
                {
                    if (door.InputDeviceMacAddresses is { Count: > 0 })
                        foreach (var inputDeviceMacAddress in door.InputDeviceMacAddresses)
                            collectedDoors.Add(new Door()
                            {
                                MacAddress = inputDeviceMacAddress,
                                Name = $"FakeDoor:{idx}",
                                Id = (int)(idx++ * -1),
                                UnmanagedDoorParentId = door.Id,
                                IndexOnPanel = door.SelectedPort,
                                ParentPanelId = door.ParentPanelId,
                                ParentPanel = door.ParentPanel,
                                ConcurrencyCheckVersion = 0
                            });
                    
                    // Output entries also copy LastKnownState from the unmanaged door, which the
                    // input entries do not.
                    if (door.OutputDeviceMacAddresses is { Count: > 0 })
                        foreach (var outputDeviceMacAddress in door.OutputDeviceMacAddresses)
                            collectedDoors.Add(new Door()
                            {
                                MacAddress = outputDeviceMacAddress,
                                Name = $"FakeDoor:{idx}",
                                Id = (int)(idx++ * -1),
                                UnmanagedDoorParentId = door.Id,
                                ParentPanelId = door.ParentPanelId,
                                ParentPanel = door.ParentPanel,
                                IndexOnPanel = door.SelectedPort,
                                ConcurrencyCheckVersion = 0,
                                LastKnownState = door.LastKnownState
                            });
                    
                }
                
                // Sent per panel with the original doors plus the synthetic device entries.
                _webLink.SetCrisisLevelOnDoor(adminSession.TenantId, adminSession, collectedDoors, securityLevel);
                // Activities are built for the synthetic entries too, and added to the context
                // explicitly here.
                var adminActivityFactories = _adminActivityFactory.CreateMulti<Door>(databaseContext,
                    collectedDoors,
                    ActivityType.CommandSentToDoor);

                foreach (var activity in adminActivityFactories)
                    databaseContext.Add(activity);
            }
            
            // One save covers the activities of all panels.
            await databaseContext.SaveChangesAsync();
            
            // Includes the synthetic entries, so a panel's list can repeat a SelectedPort once per
            // device MAC.
            return new OkObjectResult(new SetCrisisLevelOnDoorResponse(doorCollection.ToDictionary(
                a => a.Key, a => a.Value.Where(e => e.IndexOnPanel.HasValue).Select(b => b.IndexOnPanel!.Value).ToList()
            )));
        }
    }
}
