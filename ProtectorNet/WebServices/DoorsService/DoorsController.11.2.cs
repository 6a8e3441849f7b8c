/*
 * Builds one page of doors visible to the current admin session, narrowed by optional panel,
 * partition and door type and ordered by name. The query is composed as a non-tracking IQueryable
 * and runs only inside the awaited paging helper, before the database context is disposed.
 */
using ProtectorNet;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.WebServices.DoorsService
{
    public partial class DoorsController : SydeRo
    {
        private async Task<ActionResult<GenericPagedResponse<Door>>> GetDoorsPaged(int? panelId, Permissions? permission, QueryDoors request)
        {
            // The context is disposed when the method returns, and each paging call is awaited
            // first so the query runs while it is still open.
            using var db = await this.GetDb();
            var session = await this.GetAdminSession();
            var query = db.AllDoors.AsNoTracking()
                .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.Doors, permission)
                .Where(a => a.ParentPanel.DeletedOn == null)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            if (panelId.HasValue)
            {
                // The value is copied into a local so the lambda captures a plain int rather than
                // the nullable.
                var val = panelId.Value;
                query = query.Where(a => a.ParentPanelId == val);
            }

            if (request.PartitionId.HasValue)
                query = query.Where(e => e.ParentPanel.PartitionId == request.PartitionId);

            // Each recognised door type narrows the query with a type test and cast, so paging
            // applies to that subtype only; any other value falls through to all doors.
            if (request.DoorType == DoorType.Door)
                return Ok(await this.DefaultPagedResponse<Door, DoorBase>(
                    query.Where(t => t is Door).Select(a => (Door)a),
                    request,
                    new[] { new OrderByDefinition(OrderByDirection.Ascending, "Name") }));

            if (request.DoorType == DoorType.Monitored)
                return Ok(await this.DefaultPagedResponse<MonitoredDoor, DoorBase>(
                    query.Where(t => t is MonitoredDoor).Select(a => (MonitoredDoor)a),
                    request,
                    new[] { new OrderByDefinition(OrderByDirection.Ascending, "Name") }));

            if (request.DoorType == DoorType.Unmanaged)
                return Ok(await this.DefaultPagedResponse<UnmanagedDoor, DoorBase>(
                    query.Where(t => t is UnmanagedDoor).Select(a => (UnmanagedDoor)a),
                    request,
                    new[] { new OrderByDefinition(OrderByDirection.Ascending, "Name") }));

            return Ok(await this.DefaultPagedResponse<DoorBase>(
                query,
                request,
                new[] { new OrderByDefinition(OrderByDirection.Ascending, "Name") }));
        }
    }
}
