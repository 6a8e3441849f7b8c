/*
 * Serves the camera status listing by building one database query and handing it to a shared
 * pager. The query walks partitions to their camera integrators and then to their cameras,
 * applying a soft-delete filter and a permission filter at each level. It then narrows by
 * partition scope, route and query arguments, the enabled flag, and health and online sets taken
 * from in-memory status data. The narrowed cameras are projected into CameraDevice rows, and
 * PaginateStatusAsync pages them with GetCameraStatusResponse.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.Db;
using System.Linq.Expressions;
using ProtectorNet.WebServices;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.CacheTools;
using ProtectorNet.Reports;
using System;
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.WebAPI.Controllers.StatusService
{
    public partial class StatusService : SydeRo
    {
        #region Cameras
        /// <summary>
        /// All four routes bind to this one method, so any route value that a route lacks stays
        /// null and its filter is skipped.
        /// </summary>
        [HttpGet("/api/Status/Cameras")]
        [HttpGet("/api/Status/Cameras/ByPartition/{PartitionId}")]
        [HttpGet("/api/Status/Cameras/ByIntegrator/{ParentId}")]
        [HttpGet("/api/Status/Cameras/ByIntegratorType/{IntegratorType}")]
        public async Task<IActionResult> QueryCameraStatus([FromRoute] int? partitionId,
                                                            [FromRoute] int? parentId,
                                                            [FromQuery] int? partitionQueryId,
                                                            [FromQuery] int? integratorId,
                                                            [FromRoute] int? integratorType,
                                                            [FromQuery] StatusPagedRequest<CameraStatusRecord> request,
                                                            [FromQuery] bool allCameras = false,
                                                            CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            // The context is disposed when the method returns, which is only after the pager has
            // been awaited and the query has run.
            using var db = await GetDb();
            // Cameras are reached only through partitions and integrators that passed their own
            // filters, so a camera under a filtered-out integrator never appears, whatever its own
            // permissions.
            IQueryable<Camera> camerasQuery = db.Partitions
                .FilterSoftDeleted()
                .SelectMany(a => a.CameraIntegrators)
                .FilterActorByPermission(session, Permissions.View_Camera_Systems, Permissions.View_Status)
                .FilterSoftDeleted()
                .SelectMany(e => e.Cameras)
                .FilterActorByPermission(session, Permissions.View_Cameras)
                .FilterSoftDeleted()
                .Include(v => v.PTZPresets)
                .Include(c => c.CameraIntegrator)
                .AsQueryable();

            // An empty partition scope adds no restriction; a scope of {2, 5} keeps only cameras
            // in partitions 2 and 5.
            if (session.PartitionScope.Count() > 0)
                camerasQuery = camerasQuery.Where(e => session.PartitionScope.Contains(e.PartitionId));
            // The route partition and the query-string partition are ANDed, so giving both as 3
            // and 4 returns nothing.
            if (partitionId.HasValue)
                camerasQuery = camerasQuery.Where(e => e.PartitionId == partitionId.Value);
            if (parentId.HasValue)
                camerasQuery = camerasQuery.Where(e => e.CameraIntegratorId == parentId.Value);
            if (partitionQueryId.HasValue)
                camerasQuery = camerasQuery.Where(e => e.PartitionId == partitionQueryId.Value);
            if (integratorId.HasValue)
                camerasQuery = camerasQuery.Where(e => e.CameraIntegratorId == integratorId.Value);
            if (integratorType.HasValue)
                camerasQuery = camerasQuery.Where(e => (int)e.CameraIntegrator.IntegratorType == integratorType);

            // By default only enabled cameras are listed; allCameras=true also keeps disabled
            // ones.
            if (!allCameras) camerasQuery = camerasQuery.Where(e => e.Enable);

            if (request.Health != null)
            {
                IEnumerable<int> healthyEntities = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.Camera, request.Health).Select(e => e.EntityId);
                // With Good, only cameras whose Id is in the returned set are kept. With any other
                // value, cameras whose Id is in that value's set are removed.
                if (request.Health == HealthStatus.Healthy)
                    camerasQuery = camerasQuery.Where(e => healthyEntities.Contains(e.Id));
                else
                    camerasQuery = camerasQuery.Where(e => !healthyEntities.Contains(e.Id));
            }
            if (request.Online != null)
            {
                // A camera counts as online only if its tracked "Connection" state equals the
                // Online name; cameras with no tracked entry or no such state count as offline.
                IEnumerable<int> onlineEntities = _statusTracker.GetEntitiesByCategory(session.TenantId, StatusEntityCategory.Camera)
                .Where(e => e.States.TryGetValue("Connection", out State? state) && state.Value == ConnectionStatus.Online.ToString())
                .Select(e => e.EntityId);
                if (request.Online.Value)
                    camerasQuery = camerasQuery.Where(e => onlineEntities.Contains(e.Id));
                else
                    camerasQuery = camerasQuery.Where(e => !onlineEntities.Contains(e.Id));
            }

            // Type joins manufacturer and model with one space, so "M" and "X1" give "M X1".
            // OptionalFilter runs on these projected rows, not on the Camera entities.
            var queryWithProjection = camerasQuery.Select(e => new CameraDevice
            {
                Id = e.Id,
                Identifier = e.Id.ToString(),
                Name = e.Name,
                Type = e.Manufacturer + " " + e.Model,
                Category = StatusEntityCategory.Camera,
                PartitionId = e.PartitionId,
                PartitionName = e.Partition.Name,

                ParentId = e.CameraIntegratorId,
                IpAddress = ((LocalCamera)e) != null ? ((LocalCamera)e).IpAddress : "",

                Enable = e.Enable,
                Abilities = e.Abilities,
                SupportPTZ = ((LocalCamera)e) != null ? ((LocalCamera)e).SupportPTZ : true,
                PTZPresets = e.PTZPresets != null ? e.PTZPresets.ToList() : new List<CameraPreset>(),
                PrimaryProfileId = ((LocalCamera)e) != null ? ((LocalCamera)e).PrimaryProfileId : default(int?),
                SecondaryProfileId = ((LocalCamera)e) != null ? ((LocalCamera)e).SecondaryProfileId : default(int?)
            })
                .OptionalFilter(request.Filter);

            // The pager receives GetCameraStatusResponse and uses it to build the response.
            return await PaginateStatusAsync(session, queryWithProjection, request, GetCameraStatusResponse, ct);
        }

        /// <summary>
        /// One camera row with its live state: online when its tracked Connection state is Online
        /// (as the online filter above counts it), its health and its states.
        /// </summary>
        private async Task<CameraStatusRecord> GetCameraStatusResponse(CameraDevice e)
        {
            var session = await GetAdminSession();
            var statusEntity = _statusTracker.Get(session.TenantId, StatusEntityCategory.Camera, e.Id);

            return new CameraStatusRecord
            {
                Id = e.Id,
                Name = e.Name,
                Description = e.Description,
                Category = e.Category,
                Type = e.Type,
                StatusId = $"Camera::{e.Id}",
                Online = statusEntity?.States.TryGetValue("Connection", out var connection) == true && connection.Value == ConnectionStatus.Online.ToString(),
                Health = statusEntity?.GetHealthSummary(true) ?? HealthStatus.Unknown,
                State = statusEntity?.States.ToDictionary(s => s.Key, s => s.Value.Value),
                ParentId = e.ParentId,
                PartitionId = e.PartitionId,
                IpAddress = e.IpAddress,
                Enable = e.Enable,
                SupportPTZ = e.SupportPTZ,
                Abilities = e.Abilities,
                PrimaryProfileId = e.PrimaryProfileId,
                SecondaryProfileId = e.SecondaryProfileId,
                PTZPresets = e.PTZPresets
            };
        }
        #endregion
    }
}
