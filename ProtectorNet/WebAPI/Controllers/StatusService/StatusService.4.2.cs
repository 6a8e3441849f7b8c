/*
 * Serves a POST endpoint that reports alarm partition status in pages. It filters alarm partitions
 * and non-listener alarm devices by optional site, panel and partition ids, then passes both
 * queries through EnforceSiteScopeFilter. A generic helper counts the query and applies paging and
 * ordering. It turns each row into a status record through a supplied callback, and returns a flat
 * list or, when GroupBy is set, records nested under site or partition nodes. The callback
 * converts partition alarm text and panel keypad and zone states into integer codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.WebServices;
using ProtectorNet.Net;
using ProtectorNet.WebAPI.Controllers.Entities.Devices;
using ProtectorNet.Auth.Abstract;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.NCE;
using ProtectorNet.Database.SQL.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Db.Lockset.Schlage;
using ProtectorNet.Db.Lockset;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using ProtectorNet.WebAPI.Filters;

namespace ProtectorNet.WebAPI.Controllers.StatusService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class StatusService : SydeRo
    {
        /// <summary>
        /// Alarm Device State
        /// </summary>
        /// <param name="siteId"></param>
        /// <param name="partitionId"></param>
        /// <param name="panelId"></param>
        /// <param name="request"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IActionResult> FetchAlarmPartitionStatusPaginated(int? siteId,
            int? partitionId,
            int? panelId,
            [FromBody][ModelBinder(BinderType = typeof(SwaggerFriendlyModelBinder))] StatusPagedRequest<AlarmPartitionStatusRecord> request,
            CancellationToken ct)
        {
            // The context is disposed only when this method returns, so it stays open while the
            // awaited pagination and the callback, which also uses db, run.
            using var db = await session.CreateReadOnlyContext(ct);

            var partitionQuery = db.CreateQueryOn<AlarmPartition>();
            // Devices whose partition is a listener device are dropped before any other filter.
            var deviceQuery = db.CreateQueryOn<AlarmDevice>()
                .Where(x => x.Partition.IsListenerDevice == false);

            // A null, zero or negative id means no filter. Each filter is applied to both queries
            // so partitions and devices stay narrowed the same way.
            if (siteId.HasValue && siteId.Value > 0)
            {
                partitionQuery = partitionQuery.Where(x => x.Panel.SiteId == siteId.Value);
                deviceQuery = deviceQuery.Where(x => x.Panel.SiteId == siteId.Value);
            }

            if (panelId.HasValue && panelId.Value > 0)
            {
                partitionQuery = partitionQuery.Where(x => x.PanelId == panelId.Value);
                deviceQuery = deviceQuery.Where(x => x.PanelId == panelId.Value);
            }

            if (partitionId.HasValue && partitionId.Value > 0)
            {
                // Partitions match on their own Id, while devices match on PartitionId.
                partitionQuery = partitionQuery.Where(x => x.Id == partitionId.Value);
                deviceQuery = deviceQuery.Where(x => x.PartitionId == partitionId.Value);
            }

            // The scope filter runs after the id filters, and both queries key it on Panel.SiteId.
            partitionQuery = partitionQuery.EnforceSiteScopeFilter(db, session, AuthResource.AlarmClockingPartitionView, x => x.Panel.SiteId);
            deviceQuery = deviceQuery.EnforceSiteScopeFilter(db, session, AuthResource.AlarmClockingPartitionView, x => x.Panel.SiteId);

            return await HandlePaginatedStatusService(partitionQuery, deviceQuery, request, ct, async _ =>
            {
                int partitionStatus, alarmKeyStatus, alarmZoneStatus;
                // "ok" gives 2 and "_unknown" gives 4. Any other value, null included, falls to
                // default and gives 3.
                switch (_.AlarmStatus)
                {
                    case "ok":
                        partitionStatus = 2;
                        break;
                    case "_unknown":
                        partitionStatus = 4;
                        break;
                    default:
                        partitionStatus = 3;
                        break;
                }

                // An offline panel sets both keypad and zone codes to 4 and skips the refresh
                // calls.
                switch (_.Panel.ConnectionStatusString)
                {
                    case "offline":
                        alarmKeyStatus = 4;
                        alarmZoneStatus = 4;
                        break;
                    default:
                        // The three refresh calls are made before PanelKeypadStatus and
                        // PanelZoneStatus are read below.
                        _.RefreshKeypadStatus(db);
                        _.RefreshZonesStatus(db);
                        _.RefreshOverallAlarmStatus(db);

                        // "Normal" gives 2, "Trouble" gives 3, and any other text gives 4. The
                        // zone code below follows the same mapping.
                        alarmKeyStatus = _.PanelKeypadStatus == "Normal" ? 2 :
                                    _.PanelKeypadStatus == "Trouble" ? 3 : 4;

                        alarmZoneStatus = _.PanelZoneStatus == "Normal" ? 2 :
                                    _.PanelZoneStatus == "Trouble" ? 3 : 4;
                        break;
                }

                // AlarmState is always 2, whatever the partition or panel state.
                return new AlarmPartitionStatusRecord
                {
                    PartitionStatus = partitionStatus,
                    AlarmKeypadState = alarmKeyStatus,
                    AlarmZoneState = alarmZoneStatus,
                    AlarmState = 2,
                    PartitionId = _.Id
                };
            });
        }

        /// <summary>
        /// Paginated status service request.
        /// </summary>
        /// <typeparam name="Q"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="session"></param>
        /// <param name="query"></param>
        /// <param name="request"></param>
        /// <param name="createDevice"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        private async Task<IActionResult> HandlePaginatedStatusService<Q, T>(IAdminSession session,
            IQueryable<Q> query, 
            StatusPagedRequest<T> request,
            Func<Q, Task<T>> createDevice,
            CancellationToken ct = default(CancellationToken))
            where Q: StatusDevice where T : BaseStatusRecord
        {
            // The count is taken before paging, so TotalRecords covers every matching row, not
            // just one page.
            var count = await query.CountAsync(ct);

            GenericPagedResponse<T>? response = null;
            GenericPagedResponse<StatusNode<T>>? groupedResponse = null;
            // Name ascending is the default sort. With GroupBy set to SITE, "SITEName" is inserted
            // ahead of it, so rows of one group sit together on a page. These defaults apply only
            // when the request supplies no ordering.
            List<OrderByDefinition> orderList = new List<OrderByDefinition>() { new OrderByDefinition(OrderByDirection.ASC, "Name") };
            if (request.GroupBy is not null)
            {
                groupedResponse = new GenericPagedResponse<StatusNode<T>>
                {
                    TotalRecords = count,
                };

                orderList.Insert(0, new OrderByDefinition(OrderByDirection.ASC, request.GroupBy.Value.ToString() + "Name"));
            }
            else
                response = new GenericPagedResponse<T>
                {
                    TotalRecords = count,
                };

            // A null or empty OrderByDefintion falls back to orderList.
            query = query.HandlePagination(request.PageNumber, request.PerPage, request.OrderByDefintion?.Count > 0 ? request.OrderByDefintion : orderList);

            // Rows are processed one at a time, in query order, and each callback is awaited
            // before the next row.
            foreach (var device in query)
            {
                var statusRecord = await createDevice(device);
                if (request.GroupBy is not null)
                {
                    // Existing groups are searched linearly by type, matching SiteId for SITE and
                    // PartitionId otherwise. The first device of a group creates its node, so
                    // nodes keep first-seen order.
                    var output = groupedResponse.Results.FirstOrDefault(x => request.GroupBy == x.Type
                    && (request.GroupBy == StatusEntityCategory.SITE ? x.Id == device.SiteId : x.Id == device.PartitionId));
                    if(output is null)
                    {
                        output = new StatusNode<T>
                        {
                            Type = request.GroupBy.Value,
                            Id = request.GroupBy.Value == StatusEntityCategory.SITE ? device.SiteId : device.PartitionId,
                            Name = request.GroupBy.Value == StatusEntityCategory.SITE ? device.SiteName : device.PartitionName,
                        };
                        groupedResponse.Results.Add(output);
                    }
                    output.Nodes.Add(statusRecord);
                }
                else
                {
                    response.Results.Add(statusRecord);
                }
            }

            // Exactly one of the two responses was created, and GroupBy decides which one is
            // returned.
            return Ok(request.GroupBy is null ? response : groupedResponse);
        }
    }
}
