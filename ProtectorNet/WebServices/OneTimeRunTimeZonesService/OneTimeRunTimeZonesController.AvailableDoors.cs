/*
 * Builds one database query of the doors that support schedules for the signed-in administrator's
 * customer, and returns one page of it. The database context and admin session are fetched first.
 * The session supplies the customer id and the permission scope. The query is built up step by
 * step: sites to panels to doors, optional partition narrowing, permission filtering, projection,
 * then the request's filter. It only runs when the paging helper executes it.
 */
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static ProtectorNet.Db.DoorCapabilities;
using static ProtectorNet.Db.PermissionQueryableHelpers;

namespace ProtectorNet.WebServices.OneTimeRunTimeZonesService
{
    public partial class OneTimeRunTimeZonesController : SydeRo
    {
        /// <summary>
        /// The first route has no partitionId, so binding leaves it at the int default 0, which the
        /// check below treats as all partitions.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Add_Door_OneTimeRuns)]
        [HttpGet("/api/OneTimeRunTimeZones/Doors/Available")]
        [HttpGet("/api/OneTimeRunTimeZones/Doors/Available/{partitionId}")]
        public async Task<ActionResult<GenericPagedResponse<AvailableDoorInfo>>> GetOTRDoorsAvailable([FromRoute] int partitionId,
                                                                                                      [FromQuery] GenericPagedRequest<AvailableDoorInfo> request,
                                                                                                      CancellationToken ct = default)
        {
            // The context lives until the method ends, so it is still open when the deferred query
            // runs in the paging call.
            using var db = await GetDb();
            var session = await GetAdminSession();

            IQueryable<DoorBase> doors = db.Sites.BindCustomer(session.CustomerId).FilterSoftDeleted()
                        .SelectMany(site => site.Panels).FilterSoftDeleted()
                        .Where(panel => panel is DoorPanel)
                        .SelectMany(panel => panel.Doors)
                        .Where(SupportsDoorSchedules(true))
                        .FilterSoftDeleted();

            // For example, /Doors/Available/3 keeps only doors whose parent panel has PartitionId
            // 3.
            if (partitionId != 0)
                doors = doors.Where(e => e.ParentPanel.PartitionId == partitionId);

            doors = doors
                .FilterActorByPermission(session,
                                         e => e.ParentPanel.PartitionId,
                                         e => e.Id,
                                         Permissions.View_Doors,
                                         Permissions.Add_Door_OneTimeRuns)
                .Distinct()
                .OrderBy(a => a.Name);
            // Projecting first means the request's filter works on these four fields, not on the
            // door entity. PartitionId here comes from the panel's site, while the narrowing and
            // permission steps use the panel's own PartitionId.
            var dbq = doors.Select(b =>
                new AvailableDoorInfo
                {
                    Id = b.Id,

                    PartitionId = b.ParentPanel.Site.PartitionId,

                    Name = b.Name,

                    SiteName = b.ParentPanel.Site.Name
                })
                .OptionalFilter(request.Filter);

            // Paging gets a Name ascending default order and the cancellation token.
            var response = await DefaultPagedResponse(dbq,
                                                      request,
                                                      ct,
                                                      new OrderByDefinition(OrderByDirection.asc, nameof(AvailableDoorInfo.Name)));
            return Ok(response);
        }
    }
}
