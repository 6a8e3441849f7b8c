/*
 * Serves one page of camera-integration devices visible to the signed-in administrator.
 * Non-deleted integrators of non-deleted partitions are first cut down by the session's
 * permissions, then by its partition scope and an optional route partition. Health and online
 * filters come from status data outside the database: each becomes a set of entity ids, and the
 * query tests device ids against that set. The rows are projected to a device shape and passed to
 * the pager, which turns each row into a status record.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.WebServices;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.NCE;
using System.Linq.Expressions;
using ProtectorNet.CacheTools;
using System.ComponentModel.Design;
using System;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Lockset.Schlage.Common;
using System.Runtime.ConstrainedExecution;
using System.Net.NetworkInformation;
using ProtectorNet.MultiTenant.Abstract;
using Microsoft.FeatureManagement;
using ProtectorNet.Assa.Session.Abstract;

namespace ProtectorNet.WebAPI.Controllers.StatusService
{
    public partial class StatusService : SydeRo
    {
        [HttpGet("/api/Status/CameraIntegrators")]
        [HttpGet("/api/Status/CameraIntegrators/ByPartition/{PartitionId}")]
        public async Task<IActionResult> QueryCameraIntegratorStatus([FromRoute] int? partitionId, [FromQuery]StatusPagedRequest<CameraIntegratorStatusRecord> request, CancellationToken ct = default)
        {
            // The session drives every later step: the permission filter, the partition scope and
            // the tenant id used for status lookups.
            var session = await GetAdminSession();

            using var db = await GetDb();
            var query = db.Partitions.FilterSoftDeleted().SelectMany(a => a.CameraIntegrators).FilterSoftDeleted()
                                            .FilterActorByPermission(session, ProtectorNet.Db.Permissions.View_Camera_Systems, ProtectorNet.Db.Permissions.View_Status);
            //if partitionscope is defined
            if (session.PartitionScope.Count() > 0)
                query = query.Where(e => session.PartitionScope.Contains(e.PartitionId));
            //if partitionId is select partition id
            if (partitionId != null)
                query = query.Where(e => e.PartitionId == partitionId.Value);

            // A null Health or Online value means that filter is skipped entirely.
            if (request.Health != null)
            {
                var healthyEntities = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.CameraIntegrator, request.Health).Select(e => e.EntityId);
                // Only a Healthy request keeps devices found in the returned set; any other value
                // keeps the devices that are absent from it.
                if (request.Health == HealthStatus.Healthy)
                    query = query.Where(e => healthyEntities.Contains(e.Id));
                else
                    query = query.Where(e => !healthyEntities.Contains(e.Id));
            }
            if (request.Online != null)
            {
                //get a list of online ids
                var onlineEntities = _statusTracker.GetEntitiesByCategory(session.TenantId, StatusEntityCategory.CameraIntegrator).Where(e => e.States.TryGetValue("Connection", out var val) && val.Value == ConnectionStatus.Online.ToString()).Select(e => e.EntityId);
                if (request.Online.Value)
                    query = query.Where(e => onlineEntities.Contains(e.Id));
                else
                    query = query.Where(e => !onlineEntities.Contains(e.Id));
            }

            // The free-text filter is applied after projection, so it works on the device fields
            // such as Name, Type and PartitionName.
            var devices = query.Select(e => new CameraIntegratorDevice()
            {
                Id = e.Id,
                Identifier = e.Id.ToString(),
                Name = e.Name,
                Type = e.IntegratorType.ToString(),
                Category = StatusEntityCategory.CameraIntegrator,
                PartitionId = e.PartitionId,
                PartitionName = e.Partition.Name
            }).OptionalFilter(request.Filter);

            // The pager runs this callback on each row of the page it returns, and the token lets
            // the caller cancel the request.
            return await PaginateStatusAsync(session, devices, request, async (e) =>
            {
                //create a new status report
                return new CameraIntegratorStatusRecord
                {
                    Id = e.Id,
                    Name = e.Name,
                    Category = StatusEntityCategory.CameraIntegrator,
                    Type = e.Type,
                    PartitionName = e.PartitionName,
                    PartitionId = e.PartitionId,
                    Online = false
                };
            }, ct);
        }
    }
}
