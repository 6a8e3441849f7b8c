/*
 * Returns one page of administrators for the current admin session. A base query, with credentials
 * included, is narrowed by the session's customer, permission and soft-delete helpers and by the
 * optional request filter. If a partition set can be found, either from the request or from the
 * request's partition scope, the query keeps only admins with a grant relevant to those
 * partitions. The query and the chosen ordering then go to DefaultPagedResponse.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.RealTime;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices.AdministratorService;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;

namespace ProtectorNet.WebServices.AdministratorService {
    public partial class AdministratorController : SydeRo {

        [RequiresAccessToAnyPartition(Permissions.View_Administrators)]
        [HttpGet("/api/Administrators")]
        public async Task<ActionResult<GenericPagedResponse<Administrator>>> QueryAdministrators([FromQuery] QueryAdministrators request)
        {
            using (var dc = await GetDb())
            {
                var adminSession = await GetAdminSession();
                // A PartitionId of 0 is treated like no value, so it can never end up in the
                // partition list.
                if (request.PartitionId == 0)
                    request.PartitionId = null;
                var query = dc.Administrators
                    .Include(a => a.Credentials)
                    .BindCustomer(adminSession.CustomerId)
                    .FilterGlobalByPermission(
                        session: adminSession,
                        primaryPermission: Permissions.View_Administrators
                    )
                    .FilterSoftDeleted()
                    .OptionalFilter(request.Filter);

                var partitions = new List<int>();
                if (request.PartitionId.HasValue) partitions.Add(request.PartitionId.Value);
                // The request's partition scope is used only when no explicit PartitionId was
                // given, so an explicit partition overrides the scope.
                if (partitions.Count == 0 && Request.HasPartitionScope()) partitions = Request.GetPartitionsScoped().ToList();

                // The global permissions are turned into strings so they can be compared with
                // PermissionId inside the query.
                var globalPerms = Db.PermissionConstants.GlobalPermissions.Select(e => e.ToString()).ToList();

                if (partitions.Count > 0)
                {
                    // An admin is kept if they are a system admin, or hold an allowed non-global
                    // permission directly or through a non-deleted security group, where the
                    // permission has no partition or one in the list. For partitions [3], an admin
                    // whose only grant is on partition 5 is dropped.
                    query = query.Where(e =>
                        e.SystemAdmin ||
                        e.Permissions.Any(e =>
                            (!globalPerms.Contains(e.PermissionId) && e.Allow) &&
                            (e.PartitionId.HasValue == false || partitions.Contains(e.PartitionId.Value))
                        ) ||
                        e.SecurityGroups.Any(e =>
                            (e.SecurityGroup.DeletedOn == null) &&
                            (e.SecurityGroup.Privileges.Any(e =>
                                (!globalPerms.Contains(e.PermissionId) && e.Allow) &&
                                (e.PartitionId.HasValue == false || partitions.Contains(e.PartitionId.Value))
                            ))
                        )
                    );
                }

                // FirstName, then LastName, both ascending, are used when the ordering list is
                // null or empty.
                return new OkObjectResult(await DefaultPagedResponse(query, request,
                    request.OrderByDefintion?.Count > 0 ? request.OrderByDefintion.ToArray() : new[] { new OrderByDefinition(OrderByDirection.Ascending, "FirstName"), new OrderByDefinition(OrderByDirection.Ascending, "LastName") }
                ));
            }
        }
    }
}
