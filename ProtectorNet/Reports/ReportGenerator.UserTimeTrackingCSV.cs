/*
 * Builds a time-tracking CSV export for one request. It validates the entry and exit reader id
 * lists, then loads each list's readers through a permission filter on panels and soft-delete
 * filtering. The method stops with null if any requested id is not among the loaded readers. It
 * then collects the ids of non-deleted users in non-deleted partitions of the session's customer,
 * and passes them with both reader lists to the tracking query. Each returned entry becomes one
 * CSV row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using PdfSharp.Pdf;
using MigraDoc.Rendering;
using MigraDoc.DocumentObjectModel.Shapes;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract; 
using ProtectorNet.MultiTenant.Abstract; 
using ProtectorNet.AdminActivity;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using System.Security.Cryptography.X509Certificates;
using ProtectorNet.Database.SQL;
using Microsoft.IdentityModel.Tokens;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.Reports
{
    public partial class ReportGenerator : IReportGenerator
    {
        /// <summary>
        /// Every failure path returns null instead of throwing, so callers must treat null as a
        /// rejected request.
        /// </summary>
        public async Task<byte[]> UserTimeTrackingCSV(
            MainDatabaseContext db,
            IAdminSession session,
            UserTimeTrackingReportBase request,
            List<int> inReaderIds,
            List<int> outReaderIds)
        {
            var validationResult = _reportQueries.ValidateTimeTrackingReaders(inReaderIds, outReaderIds);
            // Any non-null validation result aborts the export, and its content is not passed back
            // to the caller.
            if (validationResult != null) return null;

            // Readers are reached only through panels that pass the session's permission filter,
            // and then limited to the requested ids.
            var inReaders = await db.Panels.FilterActorByPermission
                    (
                        session,
                        Permissions.View_Panels,
                        Permissions.Reporting_UserTimeTracking
                    )
                .SelectMany(a => a.Readers)
                .FilterSoftDeleted()
                .Where(a => inReaderIds.Contains(a.Id)).ToListAsync();

            // Picks the first requested id with no loaded reader, or 0 if every id matched,
            // because 0 is the default for int. For example, with ids [3, 7] and only reader 3
            // loaded, the result is 7 and the method returns null.
            var notFoundInReaderId = inReaderIds.Where(inReaderId => inReaders.FirstOrDefault(a => a.Id == inReaderId) == null).FirstOrDefault();
            if (notFoundInReaderId != 0)
                return null;

            // Uses the same permission and soft-delete filtering as the entry readers.
            var outReaders = await db.Panels.FilterActorByPermission
                    (
                        session,
                        Permissions.View_Panels,
                        Permissions.Reporting_UserTimeTracking
                    )
                .SelectMany(a => a.Readers)
                .FilterSoftDeleted()
                .Where(a => outReaderIds.Contains(a.Id)).ToListAsync();

            // Uses the same 0-means-all-found check as the entry list.
            var notFoundOutReaderId = outReaderIds.Where(outReaderId => outReaders.FirstOrDefault(a => a.Id == outReaderId) == null).FirstOrDefault();
            if (notFoundOutReaderId != 0)
                return null;


            // Users in several partitions would appear more than once, so Distinct leaves each id
            // once before projecting to ids.
            var authorisedPartitionUsers = await db.Partitions.SelectMany(e => e.Users)
                .Where(e => e.User.DeletedOn == null && e.Partition.DeletedOn == null && e.User.CustomerId == session.CustomerId)
                .FilterActorByPermission(
                session,
                e => e.PartitionId,
                e => e.UserId,
                Permissions.View_Users,
                Permissions.Reporting_UserTimeTracking
                ).Select(e => e.User).Distinct().Select(e => e.Id).ToListAsync();//auth users in authorised partition

            var entries = await _reportQueries.BuildUserTrackingQuery(session, db, request, inReaderIds, outReaderIds, authorisedPartitionUsers);
            // The time zone is resolved from the request's standard name.
            var timezone = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // Column names and selectors pair up by position, so both arrays must change together.
            // A null site code or card number becomes an empty cell.
            return _reportQueries.GenerateCSVContent(entries,
                columns: new string[]
                {
                    Reporting.Column_SiteCode,
                    Reporting.Column_CardNumber,
                    Reporting.Column_FirstName,
                    Reporting.Column_LastName,
                    Reporting.Column_EntryTime,
                    Reporting.Column_ExitTime,
                    Reporting.Column_Total
                },
                rowData: new System.Linq.Expressions.Expression<Func<UserTimeTrackingSqlEntry, string>>[]
                {
                    a => a.SiteCode == null? "" : a.SiteCode.ToString(),
                    a => a.CardNumber == null? "" : a.CardNumber.ToString(),
                    a => a.FirstName,
                    a => a.LastName,
                    a => a.InTime != null ? a.InTime.ToString() : "",
                    a => a.OutTime != null ? a.OutTime.ToString() : "",
                    a => a.Hours.ToString()
                });
        }
    }
}
