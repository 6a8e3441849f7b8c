/*
 * A single action builds one administrator query from the request session and narrows it step by
 * step: session-based filters first, then optional removal of the caller, then a partition test.
 * The finished query goes to the shared paging helper with a fallback sort order. The session is
 * read before the query because its ids feed those filters.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Auth;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.CacheTools;
using ProtectorNet.ACE;
using ProtectorNet.WebAPI.Common.DTOs;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.Contracts;
using ProtectorNet.AdminActivity;
using System.Data;
using Microsoft.FeatureManagement;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using System.ComponentModel.Design;
using MigraDoc.DocumentObjectModel.Shapes;

namespace ProtectorNet.WebServices.AdministratorService
{
    [Microsoft.AspNetCore.Authorization.Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [ServiceDescription("Administrators Service", "Manage administrators and permissions")]
    public partial class AdministratorController : SydeRo
    {
        [HttpGet("/api/Administrators/ByPrivilege/{permission}")]
        [HttpGet("/api/Administrators/ByPrivilege/{permission}/{excludeSelf}")]
        public async Task<ActionResult<GenericPagedResponse<LimitedAdmin>>> QueryAdministratorsByPrivilege([FromRoute] Permissions? permission, [FromRoute] bool? excludeSelf, [FromQuery] GenericPagedRequest<Administrator> request, [FromQuery] int? partitionId)
        {
            using var db = await GetDb();
            HCCustomSession session = await GetAdminSession();

            var qry = db.Administrators.Include(a => a.Credentials)
                                        .BindCustomer(session.CustomerId)
                                        .FilterGlobalByPermission(session, Permissions.View_Administrators, permission)
                                        .FilterSoftDeleted()
                                        .OptionalFilter(request.Filter);

            // Only an explicit true removes the caller, so a null or false route value keeps them
            // in the list.
            if (excludeSelf == true) qry = qry.Where(e => e.Id != session.AdministratorId);

            List<int> partitions = new();
            // An explicit partitionId wins, and the request's partition scope is used only when
            // none is given.
            if (partitionId.HasValue) partitions.Add(partitionId!.Value);
            if (partitions.Count == 0 && Request.HasPartitionScope()) partitions = Request.GetPartitionsScoped().ToList();

            // An administrator stays if they are a system admin, or hold any allowed entry that
            // either has no partition or whose partition is in the list, whether directly or
            // through a security group that is not deleted. With partitions [3], an allowed entry
            // on partition 5 does not count, but an allowed entry with no partition does.
            if (partitions.Count > 0)
                qry = qry.Where(e => e.SystemAdmin ||
                            e.Permissions.Any(e => e.Allow && (!e.PartitionId.HasValue || partitions.Contains(e.PartitionId!.Value))) ||
                            e.SecurityGroups.Any(e => e.SecurityGroup.DeletedOn == null && e.SecurityGroup.Privileges.Any(e => e.Allow && (!e.PartitionId.HasValue || partitions.Contains(e.PartitionId!.Value))))
                );

            // A null ordering gives null from ?.Any(), which ?? turns into true, and an empty one
            // gives !false. Both fall back to first name, then last name.
            var response = await DefaultPagedResponse(qry, request, (!request.OrderByDefintion?.Any() ?? true) ?
            new OrderByDefinition[] {
                new OrderByDefinition(OrderByDirection.Ascending, nameof(Administrator.FirstName)),
                new OrderByDefinition(OrderByDirection.Ascending, nameof(Administrator.LastName))
            } : request.OrderByDefintion.ToArray());

            // The page is ordered and cut on the administrators, then only the id and name are
            // returned (Name is computed, so it is read from the loaded rows).
            return Ok(new GenericPagedResponse<LimitedAdmin>
            {
                TotalRecords = response.TotalRecords,
                OrderedBy = response.OrderedBy,
                Results = response.Results.Select(e => new LimitedAdmin() { Id = e.Id, Name = e.Name }).ToList()
            });
        }
    }
}
