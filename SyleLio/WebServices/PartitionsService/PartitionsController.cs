/*
 * Answers a POST with a paged list of the calling admin's partitions, each carrying its sites. Two
 * no-tracking queries are composed, one over partitions and one over sites, both bound to the
 * admin's customer and soft-delete filtered. Non-sysadmins are narrowed to the partition ids their
 * account returns, and the session's partition scope can narrow partitions further. The site query
 * is nested into the partition projection, and the whole query runs only inside
 * DefaultPagedResponse.
 */
using ProtectorNet.Auth;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using static ProtectorNet.ServiceExtensionHelpers;
using System.Linq.Expressions;
using ProtectorNet.Lang;
using LinqKit;
using ProtectorNet.Db.Cached;
using ProtectorNet.Email;
using ProtectorNet.StatusManager;
using ProtectorNet.Notifications.MessageGenerator;
using ProtectorNet.Controllers.Abstract;
using Microsoft.Extensions.Logging;
using ProtectorNet.TaskManager;

namespace ProtectorNet.WebServices.PartitionsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Partitions Service", "Manage partitions within your system")]
    public partial class PartitionsController : SydeRo
    {
        public async Task<ActionResult<GenericPagedResponse<Partition>>> Post(QueryPartitions request)
        {
            // The using declaration disposes the context when the method returns, after paging has
            // executed the query.
            using var db = await GetDb();
            var adminAccount = await GetAdminSession();
            var queryFilter = 
        db.Partitions
        .AsNoTracking()
        .BindCustomer(adminAccount.CustomerId)
        .OptionalFilter(request.Filter)
        .FilterSoftDeleted();

            // Not executed here; it is composed into the projection below, so these filters shape
            // each partition's nested site list.
            var sites =
                db.Sites
                    .AsNoTracking()
                    .BindCustomer(adminAccount.CustomerId)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(adminAccount, Permissions.Manage_Integrations, Permissions.View_Integrations);

            //restrict the query to exclude partitions that the user doesnt have permissions on
            if (!adminAccount.IsSysAdmin)
            {
                //we need to limit this so admins only see partitions of interest to them
                var partitionIds = await adminAccount.GetPartitions();

                // Both queries get the same id list, so sites are limited to partitions the admin
                // may see.
                queryFilter = queryFilter.Where(e => partitionIds.Contains(e.Id));
                sites = sites.Where(e => partitionIds.Contains(e.PartitionId));
            }

            // An empty scope adds no restriction, and SkipScope lets the caller ignore the scope
            // entirely.
            if (!request.SkipScope && adminAccount.PartitionScope.Count() > 0)
            {
                var scoped = adminAccount.PartitionScope;
                queryFilter = queryFilter.Where(a => scoped.Contains(a.Id));
            }


            // Each partition's sites become a correlated subquery, sorted by name.
            var dbQuery = queryFilter
                .Select(a => new PartitionWrapper
                {
                    Id = a.Id,
                    Name = a.Name,
                    Description = a.Description,
                    Sites = sites.Where(e => e.PartitionId == a.Id).Select(b => new PartitionSiteWrapper
                    {
                        Id = b.Id,
                        Name = b.Name,
                        Description = b.Description
                    }).OrderBy(d => d.Name).ToList()
                });

            // Name ascending is passed as the default ordering for paging.
            return Ok(await DefaultPagedResponse(dbQuery, request , new OrderByDefinition (OrderByDirection.Ascending, "Name")));
        }
    }
}
