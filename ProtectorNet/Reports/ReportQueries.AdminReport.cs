/*
 * Builds an unexecuted query of administrator activity entries by stacking filters onto one query
 * in turn: date range, source, permitted administrators, permitted partitions, then the optional
 * user, partition and text filters, and finally sorting. The permitted administrator and partition
 * ids are loaded into lists first, so those two checks compare each entry against fixed id lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Db;
using ProtectorNet.Auth.Abstract;
using Microsoft.EntityFrameworkCore;
using MigraDoc.DocumentObjectModel;

namespace ProtectorNet.Reports
{
    public partial class ReportQueries : IReportQueries
    {
        public async Task<IQueryable<AdministrativeActivity>> BuildAdminReportQuery(
            MainDatabaseContext db, 
            AdministrativeReportBase request, 
            IAdminSession session,
            List<int> selectedAdministrators,
            List<int> selectedUsers,
            List<int> partitionIds,
            string filter,
            List<OrderBy> orderBy)
        {

            CorrectParameterDates(request);

            var query = db.AdministrativeActivity.Include(e => e.Administrator).Where(a => a.ChangedOn >= request.StartDate && a.ChangedOn <= request.StopDate);

            switch (request.Source)
            {
                case null:
                    break;
                // The default source also matches entries whose source is null, so entries with no
                // recorded source are counted as default-source entries.
                case default(ProtectorNet.CommonActors.AdminLogSourceType):
                    query = query.Where(a => a.Source == null || a.Source == default(ProtectorNet.CommonActors.AdminLogSourceType));
                    break;
                default:
                    query = query.Where(a => a.Source == request.Source.Value);
                    break;
            }

            // An empty selection keeps every permitted administrator. If no administrator is
            // permitted, the list is empty and the query returns no rows.
            var possibleAdmins = db.Administrators.FilterSoftDeleted().FilterGlobalByPermission(session, Permissions.View_Administrators, Permissions.Reporting_AdministrativeLog).Where(e => selectedAdministrators.Count == 0 || selectedAdministrators.Contains(e.Id)).Select(e => e.Id).ToList();

            query = query.Where( a => possibleAdmins.Contains(a.AdministratorId));
               
            var possiblePartitions = await db.Partitions.FilterPartitionByPermission(session, Permissions.Reporting_AdministrativeLog).Select(a => a.Id).ToListAsync(); ;

            // Entries with no partition always pass this check and the later one on the chosen
            // partitions.
            query = query.Where( e => !e.PartitionId.HasValue || possiblePartitions.Contains(e.PartitionId.Value));

            // Choosing any user also drops every entry whose target type is not "User".
            if (selectedUsers?.Count > 0)
                query = query.Where( e => e.TargetType == "User" && selectedUsers.Contains(e.TargetId));

            if (partitionIds?.Count > 0)
                query = query.Where( e => !e.PartitionId.HasValue || partitionIds.Contains(e.PartitionId.Value));
      
            if (!String.IsNullOrEmpty(filter))
                query = query.Where(a => a.TargetName.Contains(filter));

            // With no sort entries, rows come back in whatever order the database returns them.
            if (orderBy?.Count > 0)
                query = ReportHelpers.HandleOrderBy(query, orderBy);

            return query;
        }
    }
}
