/*
 * Builds the muster report as an HTML string. It first finds the areas this session may view, then
 * fetches the people present in them. Each column title is paired with an expression that reads
 * that column's text from a report entry, and both lists grow in step so a header and its value
 * share an index. If no permitted area remains, it returns null instead of an empty report.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualStudio.Threading;
using MimeKit;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Reports
{
    public partial class ReportGenerator : IReportGenerator
    {
        public async Task<string> MusterHTML(MainDatabaseContext db, MusterReportBase request, List<int> areaIds, IAdminSession session)
        {
            // Both calls change the request before BuildMusterQuery reads it, so they must stay
            // ahead of that query.
            request.CustomFieldQuery = CustomFieldQuery.Parse(request.CustomField);
            _reportQueries.CorrectParamaterDates(request);
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            var groupsQuery = db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .SelectMany(a => a.Sites).FilterActorByPermission(session, Permissions.View_Sites, Permissions.Reporting_UserList);
            if (request.SiteId != null)
                groupsQuery = groupsQuery.Where(e => e.Id == request.SiteId.Value);
            var regionsQuery = groupsQuery.SelectMany(a => a.Areas);
            // A null or empty areaIds means every area in the permitted sites. Otherwise the
            // caller's IDs are narrowed to areas the session can reach.
            if (areaIds != null && areaIds.Count > 0)
                regionsQuery = regionsQuery.Where(a => areaIds.Contains(a.Id));
            // areaIds is replaced by the permitted set. For example, a request for areas 3 and 9
            // where only 3 is visible goes on with just [3].
            areaIds = regionsQuery.Select(a => a.Id).ToList();
            if (areaIds.Count == 0)
                return null;

            var cols = new List<string>() { Reporting.Column_Area, Reporting.Column_FirstName, Reporting.Column_LastName, Reporting.Column_Reader, Reporting.Column_LastActivity };
            var liProps = new List<Expression<Func<MusterReportEntry, string>>>();
            liProps.Add(a => a.AreaName);
            liProps.Add(a => a.FirstName);
            liProps.Add(a => a.LastName);
            liProps.Add(a => a.ReaderName);
            // LastActivity is taken as UTC whatever its stored kind. It is then shifted into the
            // requested zone and formatted with the admin's settings.
            liProps.Add(a => ProtectorNet.Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.LastActivity, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session));
            var reportData = await _reportQueries.BuildMusterQuery(request, session, db, areaIds);

            if (request.IncludeCustomFields)
            {
                var cusFQueryBase = db.UserDescriptionFields
                .FilterSoftDeleted()
                .FilterCustomFieldsByPartition(session, Permissions.View_CustomFields, Permissions.View_Users);

                if (request.SiteId != null)
                    cusFQueryBase = cusFQueryBase.Include(a => a.Partition).ThenInclude(a => a.Sites).Where(a => a.PartitionId == null || a.Partition.Sites.Any(x => x.Id == request.SiteId));

                var customFields = await cusFQueryBase
                    .Include(e => e.FieldOptions)
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .ToListAsync();
                foreach (var cf in customFields)
                {
                    cols.Add(cf.Name);
                    // Each lambda captures that loop's cf. A person with no value for the field
                    // gets null in the cell, and fields sharing a name all show the first match.
                    liProps.Add(a => a.CustomFields.Where(b => b.Name == cf.Name).Select(b => b.Value).FirstOrDefault());
                }
            }

            // StartDate must have a value here, or .Value throws. It is displayed in the requested
            // zone.
            return _reportQueries.GenerateHtmlContent(
                Reporting.Title_MusterReport,
                TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo),
                null, 
                tzInfo, 
                reportData.Results,
                cols.ToArray(),
                liProps.ToArray());
        }
    }
}
