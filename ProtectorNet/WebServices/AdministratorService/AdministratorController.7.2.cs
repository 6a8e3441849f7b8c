/*
 * Two POST endpoints list administrators for the session's customer as paged responses. Both pick
 * partitions the same way: an explicit partition id wins, and the request's partition scope is
 * used only when none is given. List narrows administrators by partition access when partitions
 * exist and sorts by name by default. ListLimitedAdmins requires an allowed permission, optionally
 * a specific one, and turns the page into LimitedAdmin objects. Both pass their query to
 * DefaultPagedResponse for paging.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE;
using ProtectorNet.Auth;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Services;
using System.Linq.Expressions;
using static ProtectorNet.Config.Permissions;
using static ProtectorNet.WebAPI.Services.ControllerUtil;
using Permissions = ProtectorNet.Db.Permissions;

namespace ProtectorNet.WebServices.AdministratorService
{
    /// <summary>
    /// Administrator Controller
    /// </summary>
    public partial class AdministratorController : SydeRo
    {
        /// <summary>
        /// List
        /// </summary>
        /// <param name="request">Filter</param>
        /// <returns></returns>
        [HttpPost]
        [Documentation("Get administrators", "Retrieve the administrators for the given customer", typeof(Administrator))]
        public async Task<ActionResult<GenericPagedResponse<Administrator>>> List(QueryAdministrators request)
        {
            var Db = await GetDb();
            var session = await GetAdminSession();
            // A partition id of 0 counts as no partition. For example, PartitionId 0 becomes null,
            // the list stays empty, and the scoped partitions are used instead.
            if (request.PartitionId == 0)
                request.PartitionId = null;

            var partitions = new List<int>();
            if (request.PartitionId.HasValue)
                partitions.Add(request.PartitionId.Value);
            // The scope is read only when the request named no partition, so an explicit id always
            // replaces the scoped list.
            if (partitions.Count == 0 && Request.HasPartitionScope())
                partitions = Request.GetPartitionsScoped();

            var mq = Db.Administrators
                .Include(a => a.Credentials)
                .BindCustomer(session.CustomerId)
                .FilterGlobalByPermission(session, Administrator.manage_all_permission)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            if (partitions.Count > 0)
            {
                // A system admin always passes. Any other administrator passes through an allowed
                // direct permission or through a privilege of a security group that is not
                // deleted, if that permission or privilege has no partition or has a listed one.
                // With partitions [3], an administrator allowed only on partition 5 is dropped.
                // When the list is empty, this filter is skipped and partition does not limit the
                // result.
                mq = mq.Where(e =>
                e.SystemAdmin ||
                e.Permissions.Any(e => e.Allow && (!e.PartitionId.HasValue || partitions.Contains(e.PartitionId.Value))) ||
                e.SecurityGroups.Any(e => e.SecurityGroup.DeletedOn == null && e.SecurityGroup.Privileges.Any(e => e.Allow && (!e.PartitionId.HasValue || partitions.Contains(e.PartitionId.Value)))));
            }

            // A null list and an empty list both fall back to sorting by FirstName and then
            // LastName, ascending.
            var orderBy = request.OrderByDefintion?.Count > 0
                ? request.OrderByDefintion.ToArray()
                : new List<OrderByDefinition>
                {
                    new OrderByDefinition(OrderByDirection.Ascending, "FirstName"),
                    new OrderByDefinition(OrderByDirection.Ascending, "LastName")
                }.ToArray();

            // The filtered query, the request and the sort order go to DefaultPagedResponse, which
            // returns the page.
            var rs = await DefaultPagedResponse(mq, request, orderBy);

            return Ok(rs);
        }

        /// <summary>
        /// List limited admins
        /// </summary>
        /// <param name="request"></param>
        /// <param name="permission"></param>
        /// <param name="partitionId"></param>
        /// <returns></returns>
        [HttpPost]
        [Documentation("List Limited Admins", "List a list of simplified admins with the given permission", typeof(LimitedAdmin[]))]
        public async Task<ActionResult<GenericPagedResponse<LimitedAdmin>>> ListLimitedAdmins(GenericPagedRequest<Administrator> request, [FromQuery] Permissions? permission, [FromQuery] int? partitionId)
        {
            var Db = await GetDb();
            var session = await GetAdminSession();

            var partitions = new List<int>();
            if (partitionId.HasValue)
                partitions.Add(partitionId.Value);
            // The partition choice matches List, but here an empty list is not skipped. It is
            // still applied in the filter below.
            if (partitions.Count == 0 && Request.HasPartitionScope())
                partitions = Request.GetPartitionsScoped();

            // Only administrators with at least one allowed permission, matching the given permission
            // when one is supplied, pass. If the partition list is empty, only permissions with no
            // partition count.
            var mq = Db.Administrators
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .Include(a => a.Permissions)
                .Include(a => a.Credentials)
                .Where(a => a.Permissions.Any(e =>
                e.Allow &&
                (!permission.HasValue || e.PermissionId == permission.ToString()) &&
                (!e.PartitionId.HasValue || partitions.Contains(e.PartitionId.Value))));

            var rs = await DefaultPagedResponse(mq, request);
            var ads = rs.Data;
            // Each administrator on the page becomes a LimitedAdmin. The Total from the
            // administrator result carries over unchanged.
            var LimitedAdmins = ads.Select(e => new LimitedAdmin(e)).AsQueryable();

            var response = new GenericPagedResponse<LimitedAdmin>(LimitedAdmins, rs.Total);

            return Ok(response);
        }
    }
}
