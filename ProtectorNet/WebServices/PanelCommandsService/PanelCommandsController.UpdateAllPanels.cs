/*
 * Regenerates and pushes configuration tables to the panels the administrator may set, for one
 * site, for chosen partitions or for everything they may manage. It loads the session and
 * customer. For a tenant whose licence status is not None, it rejects the request when the
 * configured doors, elevators or IO expanders exceed the licence. Selected panels get new tables
 * and one activity each. Schlage gateways then have locks removed in Engage cleaned up and lock
 * database updates queued, with progress pushed to SignalR groups; other lockset integration
 * gateways get configuration started. A summary activity is saved and Kaba doors are updated last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Controllers.SchlageServerService;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public partial class PanelCommandsController : SydeRo
    {
        /// <summary>
        /// siteId is absent on the first route. forceSend is passed to table generation as its
        /// force flag.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Update_Panel)]
        [HttpPost("/api/PanelCommands/UpdateAll")]
        [HttpPost("/api/PanelCommands/{siteId}/UpdateAll")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<UpdatePanelsResponse>> UpdateAllPanels([FromRoute] int? siteId, [FromQuery] List<int> partitionIds, [FromQuery] bool forceSend = false)
        {
            // The context is disposed when the method ends, so every query, each activity Create
            // and the final SaveLinked share it and must run before the return.
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The query stays deferred until a branch below adds its own filter. Site and
            // Partition are included because the summary activity reads them from the first
            // selected panel.
            var panelsQuery = db.Panels
                .FilterActorByPermission(session, Permissions.Update_Panel)
                .FilterSoftDeleted()
                .Include(e => e.Site)
                .Include("Partition");

            Customer customer =
                await db.Customers
                    .Where(a => a.Id == session.CustomerId)
                    .FirstOrDefaultAsync();

            // A missing customer ends the request before any licence lookup or panel work.
            if (customer == null)
            {
                return await BaseController.ReturnValidationError(new ValidationResult(Validation.CustomerNotFound));
            }

            var customerLicense = await _licenseDirector.GetLicense(session.TenantId, customer);

            // Limits are enforced only when the licence status is not Error. With Error, no counts
            // are taken and every permitted panel is updated.
            if (customerLicense.Status != LicenseStatus.Error)
            {
                int configuredDoors = await this._licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Doors);
                int configuredPartitions = await this._licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Partitions);
                int configuredElevators = await this._licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Elevators);
                // Sums NumberOfIO8Expanders over non-deleted panels of the two named models. For
                // example, panels with 3 and 2 expanders give 5, which is rejected if the licence
                // allows 4.
                int configuredExpanders = await db.Panels
                    .FilterSoftDeleted()
                    .Where(e => (e.PanelModel == "POE-IO-64" || e.PanelModel == "PRS-IO-Master") && e.NumberOfIO8Expanders > 0)
                    .SumAsync(a => a.NumberOfIO8Expanders);

                // Checks run in the order doors, elevators, expanders, and the first one exceeded
                // returns, so at most one limit is reported. configuredPartitions is fetched but
                // not compared here.
                if (configuredDoors > customerLicense.NumberOfDoorsSupported)
                {
                    return await ReturnValidationError(partitionIds,new ValidationResult(string.Format(Validation.MaxItemsWhenUpdating, customerLicense.NumberOfDoorsSupported, SystemWide.Doors, SystemWide.Doors)));
                }

                if (configuredElevators > customerLicense.NumberOfElevators)
                {
                    return await ReturnValidationError(partitionIds, new ValidationResult(string.Format(Validation.MaxItemsWhenUpdating, customerLicense.NumberOfElevators, SystemWide.Elevators, SystemWide.Elevators)));
                }

                if (configuredExpanders > customerLicense.NumberOfIOExpanders)
                {
                    return await ReturnValidationError(partitionIds, new ValidationResult(string.Format(Validation.MaxItemsWhenUpdating, customerLicense.NumberOfIOExpanders, SystemWide.IOExpanders, SystemWide.IOExpanders)));
                }
            }

            List<HardwarePanel> allPanels;
            // siteId takes precedence: when it is given, partitionIds is ignored.
            if (siteId.HasValue)
            {
                allPanels = await panelsQuery.Where(a => a.SiteId == siteId).ToListAsync();
            }
            else if (partitionIds is not null)
            {
                // An empty list applies no filter, so all permitted panels are used. For example,
                // [3, 7] keeps only panels whose PartitionId is 3 or 7.
                var filteredPanelsQuery = partitionIds?.Count > 0 ?
                    panelsQuery.Where(a => partitionIds.Contains(a.PartitionId)) :
                    panelsQuery;

                allPanels = await filteredPanelsQuery.ToListAsync();
            }
            else
            {
                allPanels = await panelsQuery.ToListAsync();
            }

            // The response starts with every selected panel's MAC address. Schlage failures are
            // added to FailedPanels later without removing the gateway's address from this list.
            UpdatePanelsResponse updatePanelsResponse = new UpdatePanelsResponse(allPanels.Select(a => a.PanelMacAddress));

            if (allPanels.Count > 0)
            {
                // Generates tables in a single call for all selected panels and sends them. The call is skipped when nothing was selected.
                await _byteTableDirector.GenerateTablesForPanel(session.TenantId, true, forceSend, allPanels.ToArray());

                foreach (var hardwarePanel in allPanels)
                {
                    _adminActivityFactory.Create(db, hardwarePanel, ActivityType.Updated);
                }
            }

            // Clean deleted Schlage locks first
            // Send a command to each of the Schlage Gateways to update the database
            var schlageGateways = allPanels.OfType<SchlageGateway>().ToList();
            // Each gateway is checked for a link, cleaned up, has its removals reported, and then
            // has its lock databases queued, in that order.
            foreach (var schlageGateway in schlageGateways)
            {
                // find locks that may have been deleted in the gateway.
                if (_engageLink.Gateway == null)
                {
                    // Server could be offline.
                    updatePanelsResponse.FailedPanels.Add(new UpdatePanelsResponse.FailedPanelResponse
                    {
                        MacAddress = schlageGateway.PanelMacAddress,
                        PanelId = schlageGateway.Id,
                        PanelName = schlageGateway.Name,
                        ValidationResults = new List<ValidationResult>
                                    {
                                        new ValidationResult("Schlage Server is Offline.")
                                    }
                    });
                    // With no Engage gateway link, every Schlage gateway gets this failure entry
                    // and skips cleanup and queuing.
                    continue;
                }

                // Returns the locks removed locally. Their count decides the missing-lockset
                // activity, and each one is reported below.
                var localDeletedSchlageLocks = await SchlageLocksetCleanup.RemoveLocksetsDeletedInEngageAsync(db, _engageLink, _engageCloudService,
                _credentialConverter, _logger, session.TenantId, schlageGateway);

                if (localDeletedSchlageLocks.Count > 0)
                {
                    _adminActivityFactory.Create(db, schlageGateway, ActivityType.Updated);
                }

                foreach (var deletedLock in localDeletedSchlageLocks)
                {
                    // Each removal goes to both the partition group and the customer group, keyed
                    // as the lock id followed by ":0".
                    await _realtimeContext.Clients
                        .Groups(new List<string> {
                            $"tenant::{session.TenantId}::partition::{schlageGateway.PartitionId}",
                            $"tenant::{session.TenantId}::customer::{schlageGateway.CustomerId}"
                        })
                        .SendAsync("tableUpdateStatus", $"{deletedLock.Id}:0", Validation.SchlageLockDeletedInEngage, true);
                }

                // Results are keyed by lock id. Each result carries Errors, UpdateId and Queue.
                var results = await _engageLink.UpdateLocksetsDatabase(session.TenantId, schlageGateway);
                if (results.Count == 0)
                {
                    // When no locksets come back, only the gateway's upper-cased MAC is reported,
                    // and nothing is added to the response.
                    await _realtimeContext.Clients
                         .Groups(new List<string> {
                                $"tenant::{session.TenantId}::partition::{schlageGateway.PartitionId}",
                                $"tenant::{session.TenantId}::customer::{schlageGateway.CustomerId}"
                         })
                         .SendAsync("tableUpdateStatus", schlageGateway.PanelMacAddress.ToUpper(), Validation.SchlageGatewayNoLocksets, false, true);
                    continue;
                }

                foreach (var result in results)
                {
                    if (result.Value.Errors.Count > 0)
                    {
                        // A lock with errors is listed as failed under "gatewayMac:lockId". The
                        // continue keeps it out of MacAddresses and sends no queue message for it.
                        updatePanelsResponse.FailedPanels.Add(new UpdatePanelsResponse.FailedPanelResponse
                        {
                            MacAddress = schlageGateway.PanelMacAddress + ":" + result.Key,
                            PanelId = result.Key,
                            ValidationResults = result.Value.Errors.Select(e => new ValidationResult(e))
                        });
                        continue;
                    }

                    // For example, gateway MAC "00AB", key 12, UpdateId 501 and Queue 3 add
                    // "00AB:12:501:3".
                    updatePanelsResponse.MacAddresses.Add(schlageGateway.PanelMacAddress + ":" + result.Key + ":" + result.Value.UpdateId + ":" + result.Value.Queue);

                    await _realtimeContext.Clients
                       .Groups(new List<string>{
                               $"tenant::{session.TenantId}::partition::{schlageGateway.PartitionId}",
                               $"tenant::{session.TenantId}::customer::{schlageGateway.CustomerId}"
                       })
                        .SendAsync("tableUpdateStatus",
                            result.Key + ":" + result.Value.UpdateId,
                            $"Database In Queue (Position={result.Value.Queue})",
                            false);
                }
            }

            var locksetGateways = allPanels.OfType<LocksetIntegrationGateway>().ToList();
            if (locksetGateways.Any())
            {
                // Distinct config ids let one query fetch every integration key, however many
                // gateways share a config.
                var configIds = locksetGateways
                    .Where(g => g.IntegrationConfigId.HasValue)
                    .Select(g => g.IntegrationConfigId.Value)
                    .Distinct()
                    .ToList();

                var configsLookup = await db.LocksetIntegrationConfigs
                    .Where(c => configIds.Contains(c.Id))
                    .Select(c => new { c.Id, c.IntegrationKey })
                    .ToDictionaryAsync(c => c.Id, c => c.IntegrationKey);

                foreach (var gateway in locksetGateways)
                {
                    // A gateway with no config id, or whose config is not found, is skipped
                    // without any failure entry in the response.
                    if (gateway.IntegrationConfigId.HasValue &&
                        configsLookup.TryGetValue(gateway.IntegrationConfigId.Value, out var integrationKey))
                    {
                        await _integarationUpdateStarter.StartConfigureGatewayAsync(
                            session.TenantId,
                            Lockset.Abstract.IntegrationKey.From(integrationKey),
                            gateway.IntegrationConfigId.Value,
                            gateway.ExternalDeviceId,
                            session.UserName,
                            CancellationToken.None);
                    }
                }
            }

            var customer1 = await db.Customers.SingleOrDefaultAsync(e => e.Id == session.CustomerId);

            // The summary activity defaults to the customer. It narrows to a site or a single
            // partition only when at least one panel was selected.
            IActor actorForActivity = customer1;
            if (siteId.HasValue)
            {
                // Every selected panel has this siteId, so the first panel's Site is the requested
                // site.
                actorForActivity = allPanels.FirstOrDefault()?.Site ?? actorForActivity;
            }
            else if (partitionIds is not null && partitionIds.Count == 1)
            {
                // With exactly one partition id, every selected panel is in that partition, so the
                // first panel's Partition is the requested one.
                actorForActivity = allPanels.FirstOrDefault()?.Partition ?? actorForActivity;
            }

            // Saves one summary activity linked to the chosen actor, after the per-panel
            // activities.
            await _adminActivityFactory.SaveLinked(db, actorForActivity, ActivityType.UpdatedAll);

            // Runs on every successful request, even when no panels were selected, and is not
            // awaited.
            _kabaEventServer.CommandUpdateKabaEvoDoors(session.TenantId, session);

            // Returns 200 even when some gateways or locks failed, because failures are reported
            // inside the response body.
            return new OkObjectResult(updatePanelsResponse);
        }
    }
}
