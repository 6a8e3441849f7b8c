/*
 * Produces the muster report as CSV bytes, with one row per person and area from the muster query.
 * It narrows sites to those the session may view, narrows areas to the requested ones, and returns
 * null when no area remains. The headers and the value expressions are built in matching order.
 * Custom profile fields can add columns. Finally, both lists go to the CSV generator along with
 * the query rows.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Notifications.Abstract;
using System.Linq.Expressions;
using ProtectorNet.Database.SQL;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.IdentityModel.Tokens;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Data.Helpers;
using MigraDoc.Rendering;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.DocumentObjectModel.Shapes;
using System.Net.Mail;
using PdfSharp.Drawing;
using ProtectorNet.CommonActors;
using LinqKit;
using PdfSharp.Pdf;
using Microsoft.VisualStudio.Threading;
using MailKit.Net.Smtp;
using MailKit;
using MimeKit;

namespace ProtectorNet.Reports
{
    public partial class ReportGenerator : IReportGenerator
    {
        public async Task<byte[]> MusterCSV(MainDatabaseContext db, MusterReportBase request, List<int> areaIds, IAdminSession session)
        {
            // The parsed query is stored on the request, so later steps that receive the request
            // can see it.
            request.CustomFieldQuery = CustomFieldQuery.Parse(request.CustomField);

            _reportQueries.CorrectParamaterDates(request);

            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);

            // Sites come from the customer's partitions that are not soft-deleted, then are
            // filtered by the session's View permission for muster reporting or user tracking.
            var sites = PermissionQueryableHelpers.FilterActorByPermission(db.Partitions.FilterSoftDeleted().BindCustomer(session.CustomerId).SelectMany(a => a.Sites), session, Permissions.View_Sites, Permissions.Reporting_UserList);

            if (request.SiteId != null)
                sites = sites.Where(e => e.Id == request.SiteId.Value);

            var areas = sites.SelectMany(a => a.Areas);

            // A null or empty list means every area of the permitted sites. Otherwise, requested
            // ids outside the permitted sites are dropped.
            if (areaIds != null && areaIds.Count > 0)
                areas = areas.Where(a => areaIds.Contains(a.Id));

            // The parameter is replaced by the resolved ids, and the muster query uses only these.
            areaIds = await areas.Select(a => a.Id).ToListAsync();

            if (areaIds.Count == 0)
                return null;

            // Columns and properties are parallel lists: header i labels expression i, so any
            // addition must go to both at the same index.
            var columns = new List<string>() { Reporting.Column_Area, Reporting.Column_FirstName, Reporting.Column_LastName, Reporting.Column_Reader, Reporting.Column_LastActivity };
            // LastActivity is treated as UTC regardless of its stored Kind, then shown in the
            // requested zone using the admin's format.
            var properties = new List<Expression<Func<MusterReportEntry, string>>>()
            {
                a => a.AreaName,
                a => a.FirstName,
                a => a.LastName,
                a => a.ReaderName,
                a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.LastActivity, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session)
            };

            var results = await _reportQueries.BuildMusterQuery(request, session, db, areaIds);

            if (request.IncludeCustomFields)
            {
                var query = db.UserDescriptionFields.FilterSoftDeleted();

                query = PermissionQueryableHelpers.FilterCustomFieldsByPartition(query, session, Permissions.View_CustomFields, Permissions.View_Users);

                // With a site chosen, this keeps fields with no partition plus fields whose
                // partition contains that site.
                if (request.SiteId != null)
                    query = query.Include(e => e.Partition!.Sites).Where(a => a.PartitionId == null || a.Partition!.Sites.Any(x => x.Id == request.SiteId));

                var customFields = await query.Include(e => e.FieldOptions).BindCustomer(session.CustomerId).FilterSoftDeleted().ToListAsync();

                foreach (var cf in customFields)
                {
                    columns.Add(cf.Name);
                    // Each field contributes the first value whose name matches, or null when the
                    // person has no such field.
                    properties.Add(a => a.CustomFields.Where(b => b.Name == cf.Name).Select(b => b.Value).FirstOrDefault());
                }
            }

            return _reportQueries.GenerateCSVContent(results.Results, columns.ToArray(), properties.ToArray());
        }
    }
}
