/*
 * Builds the user list report as a downloadable HTML file. It runs the shared user list query,
 * then hides each row's PIN unless the admin's permissions allow it for that user. It then builds
 * two parallel lists, column headers and per-row value expressions, extending both when the
 * request's include flags ask for permissions, access groups or custom fields. The rendered HTML
 * is written into memory and returned as a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE.Expressions;
namespace ProtectorNet.WebServices.ReportsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class ReportsController : SydeRo
    {
        [HttpGet("v1/UserListReport/Html")]
        [ModelBinder(typeof(UserListReportHTMLModelBinder))]
        public async Task<IActionResult> UserListReportHTML(UserListReportHTML request, [FromQuery] List<OrderBy> orderBy)
        {
            MainDatabaseContext db = await GetDb();
            var session = await GetAdminSession();

            // Both parsed values go onto the request so that BuildUserListQuery and the
            // optional-column checks below can read them.
            request.IncludeFlags = UserListIncludes.Parse(request?.Include);
            request.CustomFieldQuery = CustomFieldQuery.Parse(request?.CustomField);

            var query = await BuildUserListQuery(db, request, session, orderBy);
            // The query is run before masking, so PIN rules work on loaded rows rather than in
            // SQL.
            var result = await query.ToListAsync();

            var authResult = new PermissionResult(session, Permissions.ViewPIN);

            // A deny on the row's site code or user id always hides the PIN, even when an allow
            // also applies. Otherwise the PIN stays only if some allow applies: global, the site
            // code, or the user id. For example, with no global allow and site 5 in
            // PartitionAllow, a site 5 user missing from ActorDeny keeps the PIN.
            foreach (var res in result)
            {
                if (authResult.PartitionDeny.Any(x => x == res.SiteCode)
                    || authResult.ActorDeny.Contains(res.UserId))
                {
                    res.PinNumber = Generic.Unavailable;
                }

                else if (!authResult.GlobalAllow
                    && !authResult.PartitionAllow.Any(x => x == res.SiteCode)
                    && !authResult.ActorAllow.Contains(res.UserId))
                {
                    res.PinNumber = Generic.Unavailable;
                }
            }

            // Custom field definitions are bound to the session's customer and exclude
            // soft-deleted ones. Their options are included so Select values can be shown by name.
            var userFields = await db.UserDescriptionFields
                .Include(e => e.FieldOptions)
                .BindCustomer(session.CustomerId)
                .FilterSoftDeleted()
                .ToListAsync();

            // Headers and value expressions are matched by position. Each Add to one list must
            // have a matching Add to the other at the same point, or values land under the wrong
            // header.
            var includedColumns = new List<string>()
            {
                Reporting.Column_FirstName,
                Reporting.Column_LastName,
                Reporting.Column_Classification,
                Reporting.Column_SiteCode,
                Reporting.Column_CardNumber,
                Reporting.Column_PIN,
                Reporting.Column_CrisisLevel,
                Reporting.Column_StartDate,
                Reporting.Column_ExpiresOn,
                Reporting.Column_UserDisabled,
                Reporting.Column_CardDisabled
            };

            var includedColumnsFunctions = new List<System.Linq.Expressions.Expression<Func<UserListView, string>>>()
            {
                a => a.FirstName,
                a => a.LastName,
                a => GetUserListClassification(a),
                a => a.SiteCode.ToString(),
                a => a.CardNumber.ToString(),
                a => a.PinNumber,
                a => a.CrisisLevel,
                a => a.StartWorkingDate != null ? a.StartWorkingDate.Value.ToLocalTime().ToString() : null,
                a => a.LastWorkingDate != null ? a.LastWorkingDate.Value.ToLocalTime().ToString() : null,
                a => a.UserDisabled.ToString(),
                a => a.CardDisabled.ToString()
            };

            if (request.IncludeFlags.IncludePermissions)
            {
                includedColumns.Add(Reporting.Column_TripleSwipe);
                includedColumnsFunctions.Add(a => a.CanTripleSwipe.ToString());

                includedColumns.Add(Reporting.Column_AutoOpener);
                includedColumnsFunctions.Add(a => a.AutoOpenerEnabled.ToString());

                includedColumns.Add(Reporting.Column_FirstCardIn);
                includedColumnsFunctions.Add(a => a.FirstCardInEnabled.ToString());

                includedColumns.Add(Reporting.Column_DisengageEmergencyAlarm);
                includedColumnsFunctions.Add(a => a.CanDisengageEmergencyAlarm.ToString());
            }

            if (request.IncludeFlags.IncludeAccessGroups)
            {
                includedColumns.Add(Reporting.Column_AccessGroups);
                // The joined group names are wrapped in double quotes, so the commas between them
                // stay inside one value.
                includedColumnsFunctions.Add(a => "\"" + string.Join(",", a.AccessGroups) + "\"");
            }

            if (request.IncludeFlags.IncludeCustomFields)
            {
                foreach (var cf in userFields)
                {
                    includedColumns.Add(cf.Name);

                    if (cf.Type == UserDescriptionType.Select)
                    {
                        // The stored value of a Select field holds an option id as text, which is
                        // mapped to the option's name. If the user has no value, or the id matches
                        // no option, the cell is null.
                        includedColumnsFunctions.Add(a => a.CustomFields.Where(b => b.Name == cf.Name).Select(b => cf.FieldOptions.Where(e => e.Id.ToString() == b.Value).Select(e => e.Name).FirstOrDefault()).FirstOrDefault());
                    }
                    else
                    {
                        includedColumnsFunctions.Add(a => a.CustomFields.Where(b => b.Name == cf.Name).Select(b => b.Value).FirstOrDefault());
                    }
                }
            }

            var reportString = GenerateHtmlContent<UserListView>(Reporting.Title_UserList, null, null, null, result, includedColumns.ToArray(), includedColumnsFunctions.ToArray());

            using MemoryStream memoryStream = new MemoryStream();
            using (StreamWriter writer = new StreamWriter(memoryStream))
            {
                // AutoFlush pushes the text into the stream right away. Without it, ToArray below
                // could run before the writer flushes and return a cut-off or empty file.
                writer.AutoFlush = true;
                writer.Write(reportString);

                return new FileContentResult(memoryStream.ToArray(), "text/html")
                {
                    FileDownloadName = await GenerateFileName(Reporting.File_UserList, @"html")
                };
            }
        }
    }
}
