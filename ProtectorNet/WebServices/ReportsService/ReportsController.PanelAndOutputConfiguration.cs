/*
 * Serves two device-configuration reports, one on panel network settings and one on outputs, each
 * as JSON, as a CSV download and as an HTML download. Every endpoint follows the same path. It
 * opens the database, reads the admin session and keeps only the requested partitions that the
 * session may report on. When none remain, it stops with a partition-required validation error.
 * Panel rows come from the report queries service through BuildPanelNetworkConfigurationQuery;
 * output rows come from BuildOutputConfigurationQuery and are then sorted by site, panel and
 * output index. CSV files pair header names with value selectors by position, and HTML files fill
 * a wrapper page with table rows.
 */
using ProtectorNet.Reports;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using Permission = ProtectorNet.Db.Permissions;
using ProtectorNet.MultiTenant.Abstract;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsController : SydeRo
    {
        /// <summary>
        /// Returns the panel network rows as JSON after the same partition check every endpoint
        /// here uses.
        /// </summary>
        [RequiresAccessToAnyPartition(Permission.Reporting_Configuration)]
        [HttpGet("/api/Reports/DeviceConfiguration/Panels")]
        [LiceningBlockedGetRequestFilterAttribute]
        public async Task<ActionResult<PanelNetworkConfigurationReportResponse>> PanelNetworkConfig([FromQuery] PanelNetworkConfigurationReport request, [FromQuery] int[] partitionIds)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Both the permission filter and the id match run in the database query, so requested
            // ids without Reporting_Configuration access are dropped silently. For example, asking
            // for partitions 1, 2 and 5 when only 1 and 2 are permitted reports on 1 and 2.
            var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permission.Reporting_Configuration)
                .Where(a => partitionIds.Contains(a.Id)).ToListAsync();
            // An empty match gives the partition-required validation error instead of an empty
            // report. That happens with no ids at all, with unknown ids, or with only ids lacking
            // permission, such as asking for partition 5 alone in the example above.
            if (validPartitions == null || validPartitions.Count == 0)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.PartitionRequired) });

            // Only the ids go to the query, each listed once.
            var validPartIds = validPartitions.Select(a => a.Id).Distinct().ToList();
            var results = await BuildPanelNetworkConfigurationQuery(session, db, validPartIds);
            // The query runs here asynchronously and keeps the order it was built with.
            return new OkObjectResult(new PanelNetworkConfigurationReportResponse {
                Results = await results.ToListAsync()
            });
        }

        /// <summary>
        /// Runs the same partition check and panel query as PanelNetworkConfig, then writes the
        /// rows as a CSV download.
        /// </summary>
        [RequiresAccessToAnyPartition(Permission.Reporting_Configuration)]
        [HttpGet("/api/Reports/DeviceConfiguration/Panels/CSV")]
        [LiceningBlockedGetRequestFilterAttribute]
        public async Task<IActionResult> PanelNetworkConfigCSV([FromQuery] PanelNetworkConfigurationReportCSV request, [FromQuery] int[] partitionIds)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            
            var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permission.Reporting_Configuration)
                .Where(a => partitionIds.Contains(a.Id)).ToListAsync();
            if (validPartitions == null || validPartitions.Count == 0)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.PartitionRequired) });

            var validPartIds = validPartitions.Select(a => a.Id).Distinct().ToList();
            var results = await BuildPanelNetworkConfigurationQuery(session, db, validPartIds);
            
            // The nine headers pair with the nine selectors by position, so adding a column means
            // adding both at the same index. The four address columns print the Auto label only
            // when the mode is DHCP. Every other mode prints the stored value, whereas the HTML
            // report keys on Static.
            var output = GenerateCSVContent<PanelNetworkConfigurationItem>(
                results,
                new[] {Reporting.Column_Partition, Reporting.Column_Site, Reporting.Column_Panel, Reporting.Column_PanelModel, Reporting.Column_ConnectionMode, Reporting.Column_IPAddress, Reporting.Column_Subnet, Reporting.Column_Gateway, Reporting.Column_DNS},
                a => a.PartitionName, a => a.SiteName, a => a.PanelName, a => a.PanelModel, 
                a => a.ConnectionMode.ToString(), a => a.ConnectionMode == TCPConnectionMode.DHCP ? Generic.Auto : a.IPAddress, a => a.ConnectionMode == TCPConnectionMode.DHCP ? Generic.Auto : a.SubnetMask, 
                a => a.ConnectionMode == TCPConnectionMode.DHCP ? Generic.Auto : a.Gateway, a => a.ConnectionMode == TCPConnectionMode.DHCP ? Generic.Auto : a.DNSServer);
            // The download name is built from the panel network file name resource with a csv
            // extension.
            return new FileContentResult(output, "application/csv") {
                FileDownloadName = await GenerateFileName(Reporting.File_PanelNetworkConfig, "csv")
            };
        }
        
        /// <summary>
        /// Runs the same partition check and panel query, then renders the rows as an HTML page
        /// download.
        /// </summary>
        [RequiresAccessToAnyPartition(Permission.Reporting_Configuration)]
        [HttpGet("/api/Reports/DeviceConfiguration/Panels/HTML")]
        [LiceningBlockedGetRequestFilterAttribute]
        public async Task<IActionResult> PanelNetworkConfigHTML([FromQuery] PanelNetworkConfigurationReportHTML request, [FromQuery] int[] partitionIds)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            
            var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permission.Reporting_Configuration)
                .Where(a => partitionIds.Contains(a.Id)).ToListAsync();
            if (validPartitions == null || validPartitions.Count == 0)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.PartitionRequired) });

            var validPartIds = validPartitions.Select(a => a.Id).Distinct().ToList();
            var results = await BuildPanelNetworkConfigurationQuery(session, db, validPartIds);
            // ThenBy adds partition name as a tie-break after the query's existing sort keys.
            // ToArray then runs the query synchronously, before the rows are turned into HTML.
            var htmlContent = GenerateHtmlContent<PanelNetworkConfigurationItem>(Reporting.Title_PanelNetworkConfiguration, results.ThenBy(a => a.PartitionName).ToArray());
            using (var ms = new MemoryStream())
            {
                using (var writer = new StreamWriter(ms))
                {
                    // AutoFlush pushes each write into the memory stream at once. Without it, text
                    // could still sit in the writer's buffer when ToArray copies the stream, and
                    // the file would come out short or empty.
                    writer.AutoFlush = true;
                    writer.Write(htmlContent);
                    // ToArray copies the bytes before the writer and stream are disposed at the
                    // end of the using blocks, so the response does not depend on them.
                    return new FileContentResult(ms.ToArray(), "text/html") {
                        FileDownloadName = await GenerateFileName(Reporting.File_PanelNetworkConfig, "html")
                    };
                }
            }
        }

        /// <summary>
        /// Returning an ordered query lets callers either run it as is with ToListAsync or add
        /// further ThenBy keys, as the HTML endpoint does.
        /// </summary>
        private async Task<IOrderedQueryable<PanelNetworkConfigurationItem>> BuildPanelNetworkConfigurationQuery(IAdminSession session, MainDatabaseContext db, List<int> validPartIds)
        {
            // The door controllers of these partitions, sorted by site: the report queries' copy of
            // this query, over the panels of this data model.
            return await _reportQueries.BuildPanelNetworkConfigurationQuery(session, db, validPartIds);
        }

        /// <summary>
        /// Builds a seven-column table of panel rows and places it into the wrapper page for the
        /// given title. Because a sub-header is written only when the site or partition changes,
        /// items must arrive grouped by site and partition for each pair to get a single heading.
        /// </summary>
        private string GenerateHtmlContent<T>(string reportName, params PanelNetworkConfigurationItem[] configItems)
        {
            var originalReport = GetHTMLWrapper(reportName);
            var resultantRows = new StringBuilder();

            //Set the Header
            resultantRows.Append("<tr class='header'>");
            // Partition and site get no column here because they appear in the sub-header rows
            // instead, which is why those rows span seven columns.
            resultantRows.Append("<th class='left'>" + Reporting.Column_Panel + "</td>");
            resultantRows.Append("<th class='left'>" + Reporting.Column_PanelModel + "</td>");
            resultantRows.Append("<th class='left'>" + Reporting.Column_ConnectionMode + "</td>");
            resultantRows.Append("<th class='left'>" + Reporting.Column_IPAddress + "</td>");
            resultantRows.Append("<th class='left'>" + Reporting.Column_Subnet + "</td>");
            resultantRows.Append("<th class='left'>" + Reporting.Column_Gateway + "</td>");
            resultantRows.Append("<th class='left'>" + Reporting.Column_DNS + "</td>");
            resultantRows.Append("</tr>");
            
            // Starting both at null makes the first item open a sub-header, unless its site and
            // partition names are both null.
            string currentSite = null;
            string currentPartition = null;
            foreach (var panel in configItems)
            {
                // A sub-header is written each time the site or partition name differs from the previous row.
                // For example, sites A, A, B give two sub-headers. If the same site appeared again
                // after B, it would get a second heading.
                if (panel.SiteName != currentSite || panel.PartitionName != currentPartition)
                {
                    resultantRows.Append("<tr class='sub-header'>");
                    resultantRows.Append("<td colspan='7'>");
                    // Data values are HTML-encoded so characters such as < or & show as text
                    // instead of being read as markup.
                    resultantRows.Append(WebUtility.HtmlEncode(panel.SiteName) + " - " + WebUtility.HtmlEncode(panel.PartitionName));
                    resultantRows.Append("</td>");
                    resultantRows.Append("</tr>");
                    currentSite = panel.SiteName;
                    currentPartition = panel.PartitionName;
                }
                resultantRows.Append("<tr>");
                resultantRows.Append("<td>" + WebUtility.HtmlEncode(panel.PanelName) + "</td>");
                resultantRows.Append("<td>" + WebUtility.HtmlEncode(panel.PanelModel) + "</td>");
                resultantRows.Append("<td>" + WebUtility.HtmlEncode(panel.ConnectionMode.ToString()) + "</td>");
                // In the HTML, address columns show stored values only for Static mode. Every
                // other mode shows the Auto label.
                resultantRows.Append("<td>" + WebUtility.HtmlEncode(panel.ConnectionMode == TCPConnectionMode.Static ? panel.IPAddress : Generic.Auto) + "</td>");
                resultantRows.Append("<td>" + WebUtility.HtmlEncode(panel.ConnectionMode == TCPConnectionMode.Static ? panel.SubnetMask : Generic.Auto) + "</td>");
                resultantRows.Append("<td>" + WebUtility.HtmlEncode(panel.ConnectionMode == TCPConnectionMode.Static ? panel.Gateway : Generic.Auto) + "</td>");
                resultantRows.Append("<td>" + WebUtility.HtmlEncode(panel.ConnectionMode == TCPConnectionMode.Static ? panel.DNSServer : Generic.Auto) + "</td>");
                resultantRows.Append("</tr>");
            }

            // Every occurrence of the placeholder is replaced, matched without regard to case
            // under the current culture. If the wrapper holds no placeholder, the page comes back
            // without any rows.
            return originalReport.Replace("[[[CONTENT]]]", resultantRows.ToString(), System.StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Returns output configuration rows as JSON. Unlike the panel endpoints, the partition
        /// entities themselves go to the query, and sorting is applied here after the query is
        /// built.
        /// </summary>
        [RequiresAccessToAnyPartition(Permission.Reporting_Configuration)]
        [HttpGet("/api/Reports/DeviceConfiguration/Outputs")]
        [LiceningBlockedGetRequestFilterAttribute]
        public async Task<ActionResult<OutputConfigurationResponse>> OutputConfig([FromQuery] OutputConfigurationReport request, [FromQuery] int[] partitionIds)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permission.Reporting_Configuration)
                .Where(a => partitionIds.Contains(a.Id)).ToListAsync();

            if (validPartitions == null || validPartitions.Count == 0)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.PartitionRequired) });

            var results = await BuildOutputConfigurationQuery(session, db, validPartitions);
            
            // Rows are sorted by site name, then panel name, then output index, so each panel's
            // outputs appear in index order.
            return new OkObjectResult(new OutputConfigurationResponse {
                Results = results.OrderBy(a => a.SiteName).ThenBy(a => a.PanelName).ThenBy(a => a.OutputIndex).ToList()
            });
        }

        /// <summary>
        /// Runs the same partition check and output query as OutputConfig, then writes the rows as
        /// a CSV download.
        /// </summary>
        [ServiceReturnType(typeof(OkObjectResult))]
        [RequiresAccessToAnyPartition(Permission.Reporting_Configuration)]
        [HttpGet("/api/Reports/DeviceConfiguration/Outputs/CSV")]
        [LiceningBlockedGetRequestFilterAttribute]
        public async Task<IActionResult> OutputConfigCSV([FromQuery] OutputConfigurationReportCSV request, [FromQuery] int[] partitionIds)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permission.Reporting_Configuration)
                .Where(a => partitionIds.Contains(a.Id)).ToListAsync();
            if (validPartitions == null || validPartitions.Count == 0)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.PartitionRequired) });

            var results = await BuildOutputConfigurationQuery(session, db, validPartitions);
            // Applies the same three-key sort as the JSON endpoint and collects the rows into an
            // array before writing.
            var resultsOrdered = results.OrderBy(a => a.SiteName).ThenBy(a => a.PanelName).ThenBy(a => a.OutputIndex).ToArray();

            // The eight headers pair with the eight selectors by position. Time zone and holiday
            // group are printed only for rows whose PanelType is the IORelayConfiguration string;
            // other rows show the not-applicable label. Protected prints Yes only for true, and No
            // for both null and false, so a missing value reads as unprotected.
            var output = GenerateCSVContent<OutputConfigurationEntry>(
                resultsOrdered,
                new[] {Reporting.Column_Partition, Reporting.Column_Site, Reporting.Column_Panel, Reporting.Column_Output, Reporting.Column_Usage, Reporting.Column_TimeZone, Reporting.Column_HolidayGroup, Reporting.Column_Protected},
                a => a.PartitionName,
                a => a.SiteName,
                a => a.PanelName,
                a => a.OutputName,
                a => a.OutputUsage,
                a => a.PanelType == "IORelayConfiguration" ? a.TimeZone : Generic.NotApplicable,
                a => a.PanelType == "IORelayConfiguration" ? a.HolidayGroup : Generic.NotApplicable,
                a => a.Protected == null || a.Protected == false ? Generic.No : Generic.Yes);

            // The download name is built from the output file name resource with a csv extension.
            return new FileContentResult(output, "application/csv") {
                FileDownloadName = await GenerateFileName(Reporting.File_OutputConfig, "csv")
            };
        }

        /// <summary>
        /// Runs the same partition check and three-key sort as OutputConfigCSV, then passes the
        /// sorted entries and the output title to GenerateHtmlContent and returns the page as an
        /// HTML download.
        /// </summary>
        [RequiresAccessToAnyPartition(Permission.Reporting_Configuration)]
        [HttpGet("/api/Reports/DeviceConfiguration/Outputs/HTML")]
        [LiceningBlockedGetRequestFilterAttribute]
        public async Task<IActionResult> OutputConfigHTML([FromQuery] OutputConfigurationReportHtml request, [FromQuery] int[] partitionIds)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permission.Reporting_Configuration)
                .Where(a => partitionIds.Contains(a.Id)).ToListAsync();
            if (validPartitions == null || validPartitions.Count == 0)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.PartitionRequired) });

            var results = await BuildOutputConfigurationQuery(session, db, validPartitions);
            var resultsOrdered = results.OrderBy(a => a.SiteName).ThenBy(a => a.PanelName).ThenBy(a => a.OutputIndex).ToArray();
            var htmlContent = GenerateHtmlContent<OutputConfigurationEntry>(Reporting.Title_OutputConfiguration, resultsOrdered);
            using (var ms = new MemoryStream())
            {
                using (var writer = new StreamWriter(ms))
                {
                    // As in PanelNetworkConfigHTML, AutoFlush makes sure the whole page is in the
                    // stream before ToArray copies it. The writer's default UTF-8 encoding sets
                    // the file's bytes.
                    writer.AutoFlush = true;
                    writer.Write(htmlContent);
                    return new FileContentResult(ms.ToArray(), "text/html") {
                        FileDownloadName = await GenerateFileName(Reporting.File_OutputConfig, "html")
                    };
                }
            }
        }
    }
}
