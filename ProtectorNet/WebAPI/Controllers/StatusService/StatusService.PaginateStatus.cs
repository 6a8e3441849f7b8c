/*
 * Returns one page of status devices from a query. It counts all matches, sorts and pages the
 * query, turns each entity into a record with an async mapper the caller supplies, and wraps the
 * records in a paged response. When a grouping category is requested, records are nested under
 * group nodes and the group's name is sorted first; otherwise they form a flat list.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using Microsoft.AspNetCore.Mvc;
using IActionResult = Microsoft.AspNetCore.Mvc.IActionResult;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Email;
using ProtectorNet.StatusManager.Abstract;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.WebAPI.Common;
using System.Threading;
using Microsoft.AspNetCore.Http;
using System.Linq;
using System.Collections.Generic;

namespace ProtectorNet.WebAPI.Controllers.StatusService
{
    public partial class StatusService : WebServices.SydeRo
    {
        /// <summary>
        /// Q is the stored device entity and T the record sent back; createDevice is awaited once
        /// per device on the page, in page order.
        /// </summary>
        private async Task<IActionResult> PaginateStatusAsync<Q, T>(IAdminSession session, IQueryable<Q> query, StatusPagedRequest<T> request, Func<Q, Task<T>> createDevice, CancellationToken ct) where Q : ProtectorNet.Db.StatusDevice where T : BaseStatusRecord
        {
            // Counted before paging, so TotalRecords is the full match count, not the size of the
            // page.
            var totalRecords = await query.CountAsync(ct);

            // Only one of these two responses is built, chosen by whether GroupBy is set.
            GenericPagedResponse<StatusNode<T>> groupResponse = null;
            GenericPagedResponse<T> nullGroupResponse = null;

            var defaultOrderByDefs = new List<OrderByDefinition>()
            {
                new OrderByDefinition(OrderByDirection.Ascending, nameof(ProtectorNet.Db.StatusDevice.Name))
            };

            if (request.GroupBy != null)
            {
                groupResponse = new GenericPagedResponse<StatusNode<T>>()
                {
                    TotalRecords = totalRecords
                };

                // The sort key is the category name plus "Name", so Site gives "SiteName" and
                // devices of one site sort together before the name sort.
                defaultOrderByDefs.Insert(0, new OrderByDefinition(OrderByDirection.Ascending, request.GroupBy + nameof(ProtectorNet.Db.StatusDevice.Name)));
            }
            else
            {
                nullGroupResponse = new GenericPagedResponse<T>()
                {
                    TotalRecords = totalRecords
                };
            }

            // A null or empty request ordering makes this comparison false, so the defaults are
            // used.
            query = query.HandlePagination(request.PageNumber, request.PerPage, request.OrderByDefintion?.Count > 0 ? request.OrderByDefintion : defaultOrderByDefs);

            var deviceList = await query.ToListAsync();

            foreach (var device in deviceList)
            {
                var statusDevice = await createDevice(device);

                if (request.GroupBy != null)
                {
                    var groupObjectType = request.GroupBy.Value;

                    var groupId = groupObjectType == StatusEntityCategory.Site ? device.SiteId : device.PartitionId;
                    var group = groupResponse.Results.FirstOrDefault(x => x.Type == groupObjectType && x.Id == groupId);

                    if (group == null)
                    {
                        // A Site category takes the device's site id and name; any other category
                        // takes its partition id and name.
                        group = new StatusNode<T>()
                        {
                            Type = groupObjectType,
                            Id = groupId,
                            Name = groupObjectType == StatusEntityCategory.Site ? device.SiteName : device.PartitionName
                        };
                        groupResponse.Results.Add(group);
                    }

                    group.Nodes.Add(statusDevice);
                }
                else
                {
                    nullGroupResponse.Results.Add(statusDevice);
                }
            }

            return Ok(request.GroupBy != null ? groupResponse : nullGroupResponse);
        }
    }
}
