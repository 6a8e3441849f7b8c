/*
 * Checks that every requested entry and exit reader is one the administrator may use for
 * time-tracking reports, then collects the ids of the customer's users the administrator may see.
 * It passes the reader ids and user ids to the shared report queries and renders the rows as a
 * seven-column table. Any failed check returns null instead of a document.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Lang;

namespace ProtectorNet.Reports
{
    public partial class ReportGenerator : IReportGenerator
    {
        public async Task<byte[]> UserTimeTrackingPDF(MainDatabaseContext db, IAdminSession session, UserTimeTrackingReportBase request, List<int> inReaderIds, List<int> outReaderIds)
        {
            var validationResult = _reportQueries.ValidateTimeTrackingReaders(inReaderIds, outReaderIds);
            // A non-null validation result rejects the request with null, before any database work
            // is done.
            if (validationResult != null) return null;
            
            // Also ensure admin has permissions to the requested columns
            var inReaders = await db.Panels.FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_UserTimeTracking)
                                     .SelectMany(a => a.Readers)
                                     .FilterSoftDeleted()
                                     .Where(a => inReaderIds.Contains(a.Id))
                                     .ToListAsync();
            // Each requested entry reader id must appear among the readers the admin may access
            // that are not soft-deleted, otherwise the method returns null.
            if (inReaderIds.Where(id => !inReaders.Any(b => b.Id == id)).FirstOrDefault() != 0) return null;

            // Exit readers go through the same permission and soft-delete filter as entry readers,
            // so a reader the admin may not access fails either list.
            var outReaders = await db.Panels.FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_UserTimeTracking)
                                     .SelectMany(a => a.Readers)
                                     .FilterSoftDeleted()
                                     .Where(a => outReaderIds.Contains(a.Id))
                                     .ToListAsync();
            if (outReaderIds.Where(id => !outReaders.Any(b => b.Id == id)).FirstOrDefault() != 0) return null;

            // User ids come from partition memberships where neither the user nor the partition is
            // deleted and the user belongs to the session's customer. Distinct removes users who
            // sit in several partitions.
            var users = await db.Partitions
                .SelectMany(e => e.Users)
                .Where(e => e.User.DeletedOn == null && e.Partition.DeletedOn == null && e.User.CustomerId == session.CustomerId)
                .FilterActorByPermission(session, a => a.PartitionId, a => a.UserId, Permissions.View_Users, Permissions.Reporting_UserTimeTracking)
                .Select(e => e.User)
                .Distinct()
                .Select(e => e.Id)
                .ToListAsync();
            var sqlData = await _reportQueries.BuildUserTrackingQuery(session, db, request, inReaderIds, outReaderIds, users);

            var timezone = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // Header texts and cell selectors pair by position, so a new column needs an entry in
            // both lists in the same order. Null site codes, card numbers and times become empty
            // cells.
            return _reportQueries.GenerateTable<UserTimeTrackingSqlEntry>(
                Reporting.Title_UserTimeTracking,
                null,
                null,
                null,
                sqlData,
                [
                    Reporting.Column_SiteCode,
                    Reporting.Column_CardNumber,
                    Reporting.Column_FirstName,
                    Reporting.Column_LastName,
                    Reporting.Column_EntryTime,
                    Reporting.Column_ExitTime,
                    Reporting.Column_Total
                ],
                [ 
                    a => a.SiteCode != null ? a.SiteCode.ToString() : "",
                    a => a.CardNumber != null ? a.CardNumber.ToString() : "",
                    a => a.FirstName,
                    a => a.LastName,
                    a => a.InTime != null ? a.InTime.ToString() : "",
                    a => a.OutTime != null ? a.OutTime.ToString() : "",
                    a => a.Hours.ToString()
                ]
            );
        }
    }
}
