/*
 * Produces the bytes of a muster PDF by resolving which areas the session may view, building the
 * muster rows through the report queries and rendering them as a table. Headers in cols and value
 * expressions in colExpressions are parallel lists: entry i of one always pairs with entry i of
 * the other, so custom fields are appended to both together. The requested area ids are narrowed
 * to permitted ones and written back to the request before the muster query runs.
 */
using LinqKit;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using MigraDoc.DocumentObjectModel;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using System.Linq.Expressions;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Database.SQL;
using System.Data;
using System.Text.Encodings.Web;

namespace ProtectorNet.Reports
{
    public partial class ReportGenerator : IReportGenerator
    {
        public async Task<byte[]> MusterPDF(
            MainDatabaseContext db, 
            MusterReportBase request, 
            List<int> areaIds, 
            IAdminSession session)
        {
            // The request is parsed and its dates corrected first, because the muster query below
            // receives this same request.
            request.CustomFieldQuery = CustomFieldQuery.Parse(request.CustomField);
            this._reportQueries.CorrectParamaterDates(request);
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            var sites = db.Partitions
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .SelectMany(a => a.Sites)
                .FilterActorByPermission(session, Permissions.View_Sites, Permissions.Reporting_UserList);
            
            // Without a site id, every permitted site in the customer's partitions stays in scope.
            if (request.SiteId != null)
            {
                sites = sites.Where(e => e.Id == request.SiteId.Value);
            }
            
            var areas = sites.SelectMany(a => a.Areas);
            // A null or empty list means all areas of the permitted sites, and requested ids
            // outside those sites are dropped rather than rejected.
            if (areaIds is { Count: > 0 })
            {
                areas = areas.Where(a => areaIds.Contains(a.Id));
            }
            
            areaIds = await areas.Select(a => a.Id).ToListAsync();
            request.AreaIds = areaIds;
            // When no area is reachable, the method returns null instead of an empty PDF.
            if (areaIds.Count == 0) return null;
            
            var cols = new List<string>() 
            {
                Lang.Reporting.Column_Area,
                Lang.Reporting.Column_FirstName,
                Lang.Reporting.Column_LastName,
                Lang.Reporting.Column_Reader,
                Lang.Reporting.Column_LastActivity
            };
            
            // LastActivity is treated as UTC and shown in the requester's zone. For example, 14:00
            // UTC in a zone fixed at UTC-5 prints as 09:00, formatted for the session.
            var colExpressions = new List<Expression<Func<MusterReportEntry, string>>>()
            {
                a => a.AreaName,
                a => a.FirstName,
                a => a.LastName,
                a => a.ReaderName,
                a => Data.Helpers.DateHelpers.ToAdminDateTimeFormat(TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.LastActivity, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo), session),
            };
            
            var musterQuery = await this._reportQueries.BuildMusterQuery(request, session, db, areaIds);
            
            if (request.IncludeCustomFields)
            {
                var custFieldQuery = db.UserDescriptionFields
                    .FilterSoftDeleted()
                    .FilterCustomFieldsByPartition(session, Permissions.View_CustomFields, Permissions.View_Users);

                // Fields with no partition are kept for every site, while partitioned fields are
                // kept only when their partition contains the chosen site.
                if (request.SiteId != null)
                {
                    custFieldQuery = custFieldQuery
                        .Include(a => a.Partition)
                        .ThenInclude(a => a.Sites)
                        .Where(a => a.PartitionId == null || a.Partition.Sites.Any(x => x.Id == request.SiteId));
                }

                var custFields = await custFieldQuery
                    .Include(e => e.FieldOptions)
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .ToListAsync();
                
                // Each field adds a column whose value is found by name, and a person without that
                // field gets null.
                foreach (var cf in custFields)
                {
                    cols.Add(cf.Name);
                    colExpressions.Add(a => a.CustomFields.Where(b => b.Name == cf.Name).Select(b => b.Value).FirstOrDefault());
                }
            }
            
            // The start date is converted from UTC into the requester's zone, the same way the row
            // times are.
            return this._reportQueries.GenerateTable<MusterReportEntry>(Lang.Reporting.Title_MusterReport, TimeZoneInfo.ConvertTime(request.StartDate.Value, TimeZoneInfo.Utc, tzInfo), null, tzInfo, musterQuery.Results, cols.ToArray(), colExpressions.ToArray());
        }
    }
}
