    /*
     * Builds one paged door listing for the signed-in administrator's session. It starts from
     * every door with its tags, keeps doors allowed by the permission filter whose parent panel
     * and the door itself are not deleted, and applies the optional simple filter. Route and query
     * parameters then narrow the query further. A requested door type, or ordering by DoorType,
     * returns early. Otherwise the advanced filter expression is applied before the final page,
     * which defaults to ordering by Name ascending.
     */
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.EntityFrameworkCore;
    using ProtectorNet.Db;
    using LinqKit;
    using Microsoft.AspNetCore.Authorization;
    using ProtectorNet.WebAPI.Common.DTOs;
    using ProtectorNet.WebAPI.Common;
    using static ProtectorNet.WebAPI.Common.FilterExtensions;

    namespace ProtectorNet.WebServices.DoorsService
    {
        public partial class DoorsController : SydeRo
        {

            /// <summary>
            /// All five routes share this method; a segment absent from the matched route leaves
            /// panelId, partitionId or permission null, so that restriction is skipped.
            /// </summary>
            [HttpGet("/api/Doors")]
            [HttpGet("/api/Doors/ByPartition/{partitionId}")]
            [HttpGet("/api/Doors/ByPrivilege/{permission}")]
            [HttpGet("/api/Panels/{panelId}/Doors")]
            [HttpGet("/api/Panels/{panelId}/Doors/ByPrivilege/{permission}")]
            [ServiceReturnType(typeof(GenericPagedResponse<Door>))]
            public async Task<ActionResult<GenericPagedResponse<Door>>> QueryDoors([FromRoute] int? panelId, [FromRoute] int? partitionId, [FromRoute] Permissions? permission, [FromQuery] QueryDoors request)
            {
                // The context lives until the method returns, so every paged response below is
                // awaited while it is still open.
                using var db = await GetDb();
                var session = await GetAdminSession();

                // The permission filter gets the session, the combined ViewPanels and ViewLocks
                // flags and the optional route permission; tags are included because tag filtering
                // and the returned doors use them.
                var doorsQuery = db.AllDoors
                   .AsNoTracking()
                   .Include(a => a.Tags)
                   .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, ProtectorNet.Db.Permissions.View_Doors, permission)
                   .Where(a => a.ParentPanel.DeletedOn == null)
                   .FilterSoftDeleted()
                   .OptionalFilter(request.Filter);


                if (panelId != null)
                {
                    // The value is copied to a plain int so the predicate compares against a
                    // non-nullable local.
                    var val = panelId.Value;
                    doorsQuery = doorsQuery.Where(a => a.ParentPanelId == val);
                }

                // The query-string and route partitions are both applied and ANDed, so
                // PartitionId=2 with route partition 3 matches no door.
                if (request.PartitionId.HasValue)
                {
                    doorsQuery = doorsQuery.Where(e => e.ParentPanel.PartitionId == request.PartitionId);
                }
                if (partitionId.HasValue)
                {
                    doorsQuery = doorsQuery.Where(e => e.ParentPanel.PartitionId == partitionId);
                }

                // ToList runs the query built so far and loads the rows; from here on the tag
                // filter and every later step work on objects in memory, not in SQL.
                if (request.TagIds.Any())
                {
                    doorsQuery = doorsQuery.ToList().AsQueryable().TagFilter(request.TagIds, request.LogicalOperator);
                }


                if (request.SupportsDoorSchedules.HasValue)
                {
                    // The predicate comes from SupportsDoorSchedules for the requested true or
                    // false value.
                    doorsQuery = doorsQuery.Where(DoorCapabilities.SupportsDoorSchedules(request.SupportsDoorSchedules.Value));
                }

                // A requested door type returns early with only that subtype, ordered by Name
                // ascending, so the advanced filter below is not applied in these branches.
                if (request.DoorType == CommonActors.DoorType.Managed)
                {
                    return new OkObjectResult(await DefaultPagedResponse(doorsQuery.Where(t => t is Door).Select(a => (Door)a), request, new OrderByDefinition(OrderByDirection.Ascending, nameof(Door.Name))));
                }
                else if (request.DoorType == CommonActors.DoorType.Monitored)
                {
                    return new OkObjectResult(await DefaultPagedResponse(doorsQuery.Where(t => t is MonitoredDoor).Select(a => (MonitoredDoor)a), request, new OrderByDefinition(OrderByDirection.Ascending, nameof(Door.Name))));
                }
                else if (request.DoorType == CommonActors.DoorType.Unmanaged)
                {
                    return new OkObjectResult(await DefaultPagedResponse(doorsQuery.Where(t => t is UnmanagedDoor).Select(a => (UnmanagedDoor)a), request, new OrderByDefinition(OrderByDirection.Ascending, nameof(Door.Name))));
                }
                else if (request.OrderBy == "DoorType")
                {
                    // Door type is sorted in memory, and OrderBy is blanked so the paging helper
                    // is not handed the DoorType ordering string.
                    doorsQuery = doorsQuery.AsEnumerable().Select(e => e).OrderBy(e => e.DoorType).AsQueryable();
                    request.OrderBy = "";
                    return new OkObjectResult(await DefaultPagedResponse(doorsQuery, request, new OrderByDefinition(OrderByDirection.Ascending, nameof(Door.Name))));
                }
                else if (request.OrderBy == "DoorType Desc")
                {
                    doorsQuery = doorsQuery.AsEnumerable().Select(e => e).OrderByDescending(e => e.DoorType).AsQueryable();
                    request.OrderBy = "";
                    return new OkObjectResult(await DefaultPagedResponse(doorsQuery, request, new OrderByDefinition(OrderByDirection.Descending, nameof(Door.Name))));
                }

                if (request.AdvFilter?.Length > 0)
                {
                    // Maps each advanced-filter field name to a predicate builder that takes the
                    // starter, the condition, the operator and the raw string value.
                    var stringFilterMappers = new Dictionary<string, Func<ExpressionStarter<DoorBase>, FilterCondition, FilterOperator, string, System.Linq.Expressions.Expression<Func<DoorBase, bool>>>>
                        {
                            {"DoorType", (e, condition, op, val) =>
                                {
                                    // The value is matched against the lowercase type names to
                                    // test the door's runtime type; this predicate is joined onto
                                    // the starter e by Or or And, and any other condition throws
                                    // ArgumentException.
                                    var typePredicate = DynamicAnyType<DoorBase>(val, new Dictionary<string, Type>() { { "managed", typeof(Door) }, { "monitored", typeof(MonitoredDoor) }, { "unmanaged", typeof(UnmanagedDoor) }, { "schlagelock", typeof(SchlageLock) }, { "evosaffire", typeof(EvoSaffireLockset) } });
                                    return condition switch {
                                        FilterCondition.Or => e.Or(typePredicate),
                                        FilterCondition.And => e.And(typePredicate),
                                        _ => throw new ArgumentException("Unsupported FilterCondition for DoorType filter")
                                    };
                                }
                            },

                            {"PartitionId", (z, condition, op, val) => DynamicInt32<DoorBase>(e => e.ParentPanel.PartitionId, condition, op, val)},
                            {"SiteId", (z, condition, op, val) => DynamicInt32<DoorBase>(e => e.ParentPanel.SiteId, condition, op, val)},
                            {"DoorTimeZoneId", (z, condition, op, val) => DynamicInt32<DoorBase>(e => ((Door)e).DoorTimeZoneId, condition, op, val)},
                            {"HolidayTimeZoneGroupId", (z, condition, op, val) => DynamicInt32<DoorBase>(e => ((Door)e).HolidayTimeZoneGroupId, condition, op, val)},
                            {"ParentPanelId", (z, condition, op, val) => DynamicInt32<DoorBase>(e => e.ParentPanel.Id, condition, op, val)},
                            {"Tags", (z, condition, op, val) => DynamicTag<DoorBase>(e => e.Tags, e => e.Id, condition, op, val)}

                        };

                    // AsExpandable lets LinqKit expand the composed predicate expressions before
                    // the query runs.
                    doorsQuery = doorsQuery.AsExpandable().Where(request.AdvFilter.Filter<DoorBase>(stringFilterMappers));
                }

                // With no door type and no DoorType ordering, the filtered doors of every type are
                // paged with Name ascending as the default order.
                return new OkObjectResult(await DefaultPagedResponse(doorsQuery, request, new OrderByDefinition(OrderByDirection.Ascending, nameof(Door.Name))));
            }


        }
    }
