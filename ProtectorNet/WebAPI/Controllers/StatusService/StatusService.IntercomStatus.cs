/*
 * Answers three GET routes with one page of intercom status records. One EF query walks from
 * partitions to camera integrators, keeps only those the admin may view or edit, narrows them to
 * recording servers, then follows their intercom integrations to their intercoms, with
 * FilterSoftDeleted applied at each level. Optional filters follow for the session's partition
 * scope, the route's partition or recording server, and health and online state taken from
 * in-memory status. Matching intercoms are projected to IntercomDevice rows, the request's filter
 * is applied, and PaginateStatusAsync pages the result into IntercomStatusRecord values.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Controllers.StatusService;
using ProtectorNet.WebServices;
using System.Linq.Expressions;

namespace ProtectorNet.WebAPI.Controllers.StatusService
{
    /// <summary>
    /// Status service: Provides queries to get the in-memory state of entities.
    /// </summary>
    public partial class StatusService : SydeRo
    {
        /// <summary>
        /// Intercoms
        /// </summary>
        [HttpGet("/api/Status/Intercoms")]
        [HttpGet("/api/Status/Intercoms/ByPartition/{partitionId}")]
        [HttpGet("/api/Status/Intercoms/ByIntegrator/{parentId}")]
        public async Task<IActionResult> QueryIntercomStatus([FromRoute] int? partitionId, [FromRoute] int? parentId, [FromQuery] ProtectorNet.WebAPI.Controllers.StatusService.StatusPagedRequest<IntercomStatusRecord> request, CancellationToken ct = default)
        {
            // The session is needed first because its permissions, partition scope and tenant
            // drive every filter below.
            var session = await GetAdminSession();
            // The context stays open until PaginateStatusAsync has run the query, since it is
            // created inside this using block.
            using (var db = await GetDb())
            {
                // The permission check is applied to the integrators, so an intercom under a
                // recording server the admin can neither view nor edit is dropped along with that
                // server.
                IQueryable<Intercom> queryable
                    = db.Partitions.FilterSoftDeleted()
                    .SelectMany(a => a.CameraIntegrators).FilterActorByPermission(session, Permissions.View_Camera_Systems, Permissions.Edit_Camera_Systems)
                    .FilterSoftDeleted().OfType<RecordingServer>().SelectMany(e => e.IntercomIntegrations).FilterSoftDeleted()
                    .SelectMany(e => e.Intercoms)
                    .Include(e => e.Integration)
                    .ThenInclude(e => e.RecordingServer)
                    .ThenInclude(e => e.Partition)
                    .Include(e => e.Site)
                    .FilterSoftDeleted()
                    .AsQueryable();

                // An empty scope adds no restriction. A scope of {2, 5} keeps only intercoms whose
                // recording server is in partition 2 or 5.
                if (session.PartitionScope.Count() > 0)
                    queryable = queryable.Where(e => session.PartitionScope.Contains(e.Integration.RecordingServer!.PartitionId));

                // Each of the three routes supplies at most one of partitionId and parentId.
                if (partitionId.HasValue)
                    queryable = queryable.Where(e => e.Integration!.RecordingServer!.PartitionId == partitionId.Value);

                if (parentId.HasValue)
                    queryable = queryable.Where(e => e.Integration!.RecordingServerId == parentId.Value);

                // The id set is fetched with the requested health value. Healthy keeps intercoms
                // in that set, and any other value keeps those outside it.
                if (request.Health != null)
                {
                    var healthyEntities = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.Intercom, request.Health).Select(e => e.EntityId); // Get healthy entities.

                    if (request.Health == HealthStatus.Healthy)
                        queryable = queryable.Where(e => healthyEntities.Contains(e.Id));
                    else
                        queryable = queryable.Where(e => !healthyEntities.Contains(e.Id));
                }

                // An intercom counts as online only when its tracker entry has a "Connection"
                // state equal to the Online enum name. Intercoms with no entry or no such state
                // fall on the offline side.
                if (request.Online != null)
                {
                    var onlineEntities = _statusTracker.GetEntitiesByCategory(session.TenantId, StatusEntityCategory.Intercom)
                        .Where(e => e.States.TryGetValue("Connection", out var state) && state.Value == ProtectorNet.Cameras.Recording.Status.IntercomConnectionStatus.Online.ToString())
                        .Select(e => e.EntityId); // Get online entities.

                    if (request.Online.Value)
                        queryable = queryable.Where(e => onlineEntities.Contains(e.Id));
                    else
                        queryable = queryable.Where(e => !onlineEntities.Contains(e.Id));
                }

                // Apply filter to query.
                IQueryable<IntercomDevice> intercomDevices = queryable
                   .Select(e => new IntercomDevice
                   {
                       Id = e.Id,
                       Identifier = e.Id.ToString(),
                       Name = e.Name,
                       Description = e.Description,
                       Type = e.Integration.IntegrationType.ToString(),
                       Category = StatusEntityCategory.Intercom,
                       PartitionId = e.Integration.RecordingServer.PartitionId,
                       PartitionName = e.Integration.RecordingServer.Partition.Name,
                       SiteId = e.SiteId,
                       SiteName = e.Site.Name,    // The site the intercom is connected to.

                       ParentId = e.Integration.RecordingServerId,
                       Model = e.Model,
                       Extension = e.Extension,
                   })
                   .OptionalFilter(request.Filter);

                // Paging runs on the projected query, and the lambda wraps each device in an
                // IntercomStatusRecord.
                return await PaginateStatusAsync(session, intercomDevices, request, async e => new IntercomStatusRecord(e), ct);
            }
        }
    }
}
