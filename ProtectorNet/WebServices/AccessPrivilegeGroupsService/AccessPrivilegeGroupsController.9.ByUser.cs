/*
 * One admin endpoint on a partial controller that shares the database context and admin session
 * from the base class. The query endpoint builds a read-only query of the access groups the admin
 * can read. It drops the groups the user already has and applies the route and PartitionId
 * filters. It then hands the remaining filters, sorting and paging to IndexQueryAsync. (Moved
 * from AccessPrivilegeGroupsController.UnassignReader.cs, where the delete endpoint stays.)
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.NCE.Expressions;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    public partial class AccessPrivilegeGroupsController : SydeRo
    {
        #region QueryAccessPrivilegeGroups
        /// <summary>
        /// Query the AccessPrivilegeGroups the user can access in the Database.
        /// 
        /// Pagination (if not included it will return every item):
        ///     Page - an integer indicating the number of returned pages.
        ///     PageSize - an integer indicating the size of the returned pages.
        /// 
        /// Filter (if not included it will return every item):
        ///     Filter - a string expression used to sieve through the items.
        /// 
        /// Sorting (if not included will be returned on random order):
        ///     SortBy - string identifying the field by which the elements shall be ordered.
        ///     Descending - boolean indicating if the sorting is in descending order.
        ///         
        /// Other:
        ///     PartitionId - If present, the tre group must be a descendant from the partition indicated.
        /// </summary>
        /// 
        /// <response code="200" type="ProtectorNet.WebAPI.Common.DTOs.GenericPagedResponse">
        /// </response>
        /// <response code="400" type="ProtectorNet.WebAPI.Common.DTOs.ErrorResponse" />
        /// <response code="404" type="ProtectorNet.WebAPI.Common.DTOs.ErrorResponse" />
        [HttpGet("/api/Users/{UserId}/AccessPrivilegeGroups")]
        [HttpGet("/api/Users/{UserId}/AccessPrivilegeGroups/{unselect}")]
        [HttpGet("/api/Users/{UserId}/AccessPrivilegeGroups/{unselect}/{partitions}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericPagedResponse<AccessPrivilegeGroup>>> QueryAccessPrivilegeGroupsByUser(
            [FromRoute] int userId,
            [FromRoute] string unselect,
            [FromQuery] GenericPagedRequest<AccessPrivilegeGroup> request,
            CancellationToken ct = default,
            [FromRoute] string partitions = null)
        {
            // Each call opens its own context, which is disposed when the using block ends, so
            // nothing loaded here outlives the request.
            using (var db = await GetDb().ConfigureAwait(false))
            {
                // The permission filters below take an IAdminSession, so the session is cast to
                // that form once and reused.
                var session = (IAdminSession)await GetAdminSession();

                // The query is only composed here and runs later inside IndexQueryAsync.
                // AsNoTracking fits because this endpoint never writes.
                var query = db.AccessPrivilegeGroups
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.View_Access_Privilege_Groups)
                    .Include(a => a.ReadersAssigned)
                    .ThenInclude(a => a.Reader)
                    .AsNoTracking();

                var user = await db.Users.AsNoTracking()
                    .FirstOrDefaultAsync(a => a.Id == userId, cancellationToken: ct);

                // A missing user gives 404 before any group filtering, because the exclusions
                // below depend on that user's data.
                if (user == null)
                {
                    return ReturnNotFoundError(nameof(userId), userId);
                }

                // SelectedReader.WithAccess and SelectedAPGType2.WithAccess are compared against
                // group ids, so each holds ids of groups the user already has.
                var RTUserData = await user.GetRTConfDataAsync(db, userId);

                // Filters application
                if (!string.IsNullOrWhiteSpace(unselect))
                {
                    // The unselect segment is a comma-separated list of prefix:number entries.
                    // Each entry must have a colon and an integer after it, or the indexing or
                    // int.Parse throws.
                    var splitted = unselect.Split(',');
                    // Select is deferred, so the numbers are parsed when the query expression is
                    // evaluated, not on this line.
                    var APGType2Ids = splitted.Select(a =>
                    {
                        return int.Parse(a.Split(':')[1]);
                    });

                    // Only the first entry's prefix chooses the branch, while the numbers from
                    // every entry are used.
                    switch (splitted[0].Split(':')[0])
                    {
                        case AccessPrivilegeGroup.ParseOn.ACCESSPOINT:
                            //SelectedReaderIds
                            query = query.Filter(a => !RTUserData.SelectedReader.WithAccess.Contains(a.Id));
                            // Drops any group that has at least one assigned reader whose
                            // CurrentId appears in the parsed list.
                            query = query.Filter(a => (a.ReadersAssigned.Any(a => APGType2Ids.Contains(a.Reader.CurrentId)) == false));
                            break;

                        default:

                            // In this branch the partition match (when a partitions segment is
                            // given) and the APGType2 exclusion apply, but the reader exclusion does not.
                            query = query.Filter(a => partitions == null || a.Partition.HierarchyCode!.Contains(partitions));

                            //SelectedAPGType2
                            query = query.Filter(a => !RTUserData.SelectedAPGType2.WithAccess.Contains(a.Id));
                            break;
                    }
                }
                else
                {

                    // With no unselect segment, both exclusions apply together, with the partition
                    // match when a partitions segment is given.
                    query = query.Filter(a => !RTUserData.SelectedAPGType2.WithAccess.Contains(a.Id));
                    query = query.Filter(a => !RTUserData.SelectedReader.WithAccess.Contains(a.Id));
                    query = query.Filter(a => partitions == null || a.Partition.HierarchyCode!.Contains(partitions));
                }

                // Partition filter
                if (request.Filters != null)
                {
                    // The loop indexes into the array so that a consumed entry can be nulled in
                    // place.
                    for (var i = 0; i < request.Filters.Length; i++)
                    {
                        if (request.Filters[i].Key.Equals("PartitionId", StringComparison.
                                    InvariantCultureIgnoreCase))
                        {
                            // The filter value must be an integer id, and an unknown id gives 404.
                            var partitionId = int.Parse(request.Filters[i].Value);
                            var partition = await db.Partitions.AsNoTracking().FirstOrDefaultAsync(a => a.Id == partitionId);

                            if (partition == null)
                            {
                                return ReturnNotFoundError(nameof(partitionId), partitionId);
                            }

                            // Any non-blank Comparer switches from the partition itself to its
                            // direct children. For example, with id 7 and an empty Comparer the
                            // match is PartitionId == 7; with any Comparer text it is
                            // Partition.ParentPartitionId == 7.
                            var IsSubpartition = !string.IsNullOrWhiteSpace(request.Filters[i].Comparer);
                            query = query.Filter(a => (!IsSubpartition ? a.PartitionId == partitionId :
                                                        a.Partition.ParentPartitionId == partitionId));

                            // The consumed entry is cleared so that IndexQueryAsync does not try
                            // to apply PartitionId as an ordinary field filter.
                            request.Filters[i] = null;
                        }
                    }

                    // Removes the cleared entries so that later code sees only the remaining
                    // filters.
                    request.Filters = request.Filters!.Where(a => a != null).ToArray();
                }

                // Applies the remaining filters, sorting and paging, and runs the query.
                return await IndexQueryAsync(request, query).ConfigureAwait(false);
            }
        }
        #endregion
    }
}
