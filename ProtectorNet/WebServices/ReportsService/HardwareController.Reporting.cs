/*
 * Serves device-configuration reports for elevators and APG devices as CSV, HTML or JSON
 * downloads. Each action first narrows the requested partition ids to those the admin session may
 * report on and returns a validation error when none remain. Elevator reports then query
 * configuration rows for those partitions, keep only rows whose elevator the session may see, and
 * sort them before formatting. APG reports load their rows through
 * BuildAPGDeviceConfigurationQuery and either return them as JSON or flatten each access group
 * into one line per floor and per reader.
 */
using ProtectorNet.Reports;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Security.Claims;
using System.ComponentModel.DataAnnotations;
using System.IO;
using ProtectorNet.Database.SQL;
using Microsoft.Extensions.Options;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Database;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement.Mvc;

namespace ProtectorNet.WebServices.ReportsService
{
    // Enpoint that contains all Reporting Services
    public partial class ReportsController : SydeRo
    {
        #region Hardware Configuration Reports

        // Generate a CSV document representing the Elevator Configuration for the provided partition and floors
        [HttpGet("/api/Reports/DeviceConfiguration/Elevators/CSV")]
        [LiceningBlockedGetRequestFilter]
        [FeatureGate(VendorFeatureFlags.Elevators)]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public async Task<IActionResult> ElevatorConfigCSV( [FromQuery]ElevatorConfigurationReportCSV request, [FromQuery]int[] partitionIds) {
            MainDatabaseContext db = await GetDb();
            var session = await GetAdminSession();
            // Requested ids are intersected with the partitions the session holds
            // Reporting_Configuration for, so ids outside that set are dropped without an error;
            // for example, asking for 1, 2 and 5 with rights on 1, 2 and 3 leaves 1 and 2.
            var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permissions.Reporting_Configuration).Where(a=>partitionIds.Contains(a.Id)).ToListAsync();
            // An empty or missing partitionIds query value, or one with no permitted ids, ends
            // here with the PartitionRequired validation error.
            if(validPartitions == null || validPartitions.Count == 0) return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.PartitionRequired));            
            // The raw query runs on the context's own connection and returns rows for every
            // elevator in the chosen partitions, before any per-elevator permission check.
            var results = await _databaseOperations.QueryElevatorConfiguration(db.Database.GetDbConnection(), validPartitions.Select(a=>a.Id).ToArray());
            // Builds the set of elevator ids the session may see: soft-deleted elevators are
            // excluded, and FilterActorByPermission is given the parent panel's partition,
            // View_Elevators and Reporting_Configuration.
            var validElevators = await db.Elevators.FilterSoftDeleted().FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.Reporting_Configuration).Select(e=>e.Id).ToListAsync();
            // Rows for elevators outside that set are dropped, then sorted by site, elevator name
            // and floor number so rows for one cab stay together.
            var resultsOrdered = results.Where(e=>validElevators.Contains(e.ElevatorId)).OrderBy(a => a.SiteName).ThenBy(a => a.ElevatorName).ThenBy(a => a.FloorNumber).ToArray();
            // The header labels and the value selectors match by position, so adding or moving a
            // column means changing both lists; the floor cell joins number and name, giving "3 -
            // Lobby" for floor 3 named Lobby.
            var output = GenerateCSVContent(resultsOrdered,
            new string[] {
            Lang.Reporting.Column_Partition,
            Lang.Reporting.Column_Site,
            Lang.Reporting.Column_Elevator,
            Lang.Reporting.Column_Floor,
            Lang.Reporting.Column_TimeZone,
            Lang.Reporting.Column_HolidayGroup,
            Lang.Reporting.Column_Reader,
            Lang.Reporting.Column_AssociatedPanel
            },
            a => a.PartitionName,
            a => a.SiteName,
            a => a.ElevatorName,
            a => a.FloorNumber + " - " + a.FloorName,
            a => a.FloorTimeZone,
            a => a.FloorHolidayGroup,
            a => a.ReaderName,
            a => a.PanelName
            );
            // The download name comes from GenerateFileName with the localized elevator-config
            // label and a csv extension.
            return new FileContentResult(output, "application/csv") { 
                FileDownloadName = await GenerateFileName(ProtectorNet.Lang.Reporting.File_ElevatorConfig, "csv")
            };
        }
        
        // Generate a HTML document representing the Elevator Configuration for the provided partition and floors
        [HttpGet("/api/Reports/DeviceConfiguration/Elevators/HTML")]
        [LiceningBlockedGetRequestFilter]
        [FeatureGate(VendorFeatureFlags.Elevators)]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public async Task<IActionResult> ElevatorConfigHTML([FromQuery]ElevatorConfigurationReportHtml request, [FromQuery]int[] partitionIds)
        {
            MainDatabaseContext db = await GetDb();
            var session = await GetAdminSession();
            var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permissions.Reporting_Configuration).Where(a=>partitionIds.Contains(a.Id)).ToListAsync();
            if(validPartitions == null || validPartitions.Count == 0) return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.PartitionRequired)); 
            var results = await _databaseOperations.QueryElevatorConfiguration(db.Database.GetDbConnection(), validPartitions.Select(a=>a.Id).ToArray());           
            var validElevators = await db.Elevators.FilterSoftDeleted().FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.Reporting_Configuration).Select(e => e.Id).ToListAsync();
            // The site, elevator and floor sort is required by GenerateHtmlContent, which emits a
            // site or cab heading only when the name differs from the previous row's; unsorted
            // rows would repeat headings.
            var resultsOrdered = results.Where(e => validElevators.Contains(e.ElevatorId)).OrderBy(a => a.SiteName).ThenBy(a => a.ElevatorName).ThenBy(a => a.FloorNumber).ToArray();            
            var htmlContent = GenerateHtmlContent<ElevatorConfigurationEntry>( ProtectorNet.Lang.Reporting.Title_ElevatorReport, resultsOrdered);

            using MemoryStream ms = new MemoryStream();
            using StreamWriter writer = new StreamWriter(ms);
            {
                // AutoFlush pushes the written text into the MemoryStream at once, so ms.ToArray
                // on the next line sees the whole document while the writer is still open.
                writer.AutoFlush = true;
                writer.Write(htmlContent);
                return new FileContentResult(ms.ToArray(), "text/html")
                {
                    FileDownloadName = await GenerateFileName(ProtectorNet.Lang.Reporting.File_ElevatorConfig, "html")
                };
            }
        }
        
        // Quotes a CSV cell when it holds a comma, quote or line break, doubling any quotes inside
        private static string EscapeApgCsvCell(string cell)
        {
            // A null cell becomes an empty field rather than failing on the checks below.
            if (cell == null) return string.Empty;
            // Cells without a comma, quote, carriage return or line feed are written as they are.
            if (cell.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0) return cell;
            // For example, the cell a,"b" becomes "a,""b""" with the whole cell quoted and each
            // inner quote doubled.
            return "\"" + cell.Replace("\"", "\"\"") + "\"";
        }

        // Helper to generate HTML for Elevator Configuration
        private string GenerateHtmlContent<T>(string reportName, params ElevatorConfigurationEntry[] configItems)
        {
            // GetHTMLWrapper supplies the page shell, and its [[[CONTENT]]] placeholder is
            // replaced with the rows built below.
            var baseHtml = GetHTMLWrapper(reportName);
            var html = new StringBuilder();
            {
                // The header row has five columns, which is why the site and cab rows below span
                // five cells.
                html.Append("<tr class='header'>");
                html.Append("<th class='left'>" + ProtectorNet.Lang.Reporting.Column_Floor + "</th>");
                html.Append("<th class='left'>" + ProtectorNet.Lang.Reporting.Column_TimeZone + "</th>");
                html.Append("<th class='left'>" + ProtectorNet.Lang.Reporting.Column_HolidayGroup + "</th>");
                html.Append("<th class='left'>" + ProtectorNet.Lang.Reporting.Column_Reader + "</th>");
                html.Append("<th class='left'>" + ProtectorNet.Lang.Reporting.Column_AssociatedPanel + "</th>");
                html.Append("</tr>");

                // These hold the last site and elevator names written so a heading appears once
                // per run of equal names; both start null, so the first row always gets both
                // headings unless its names are themselves null.
                string previousSite = null, previousElevator = null;

                foreach(var item in configItems)
                {
                    // A site heading is emitted when the site name changes from the previous row,
                    // and its text is HTML-encoded.
                    if(item.SiteName != previousSite)
                    {
                        html.Append("<tr class='sub-header'>");
                        html.Append("<td colspan='5'>");
                        html.Append(WebUtility.HtmlEncode(item.SiteName));
                        html.Append("</td>");
                        html.Append("</tr>");
                        previousSite = item.SiteName;
                    }
                    // The cab heading is compared by elevator name alone, not together with the
                    // site.
                    if(item.ElevatorName != previousElevator)
                    {
                        html.Append("<tr>");
                        html.Append("<td colspan='5'>" + ProtectorNet.Lang.Reporting.Content_ElevatorCab + ": ");
                        html.Append(WebUtility.HtmlEncode(item.ElevatorName));
                        html.Append("</td>");
                        html.Append("</tr>");
                        previousElevator = item.ElevatorName;
                    }

                    html.Append("<tr>");
                    // Every data cell is HTML-encoded; the floor number is not shown in this
                    // table, only the floor name.
                    html.Append("<td>" + WebUtility.HtmlEncode(item.FloorName) + "</td>");
                    html.Append("<td>" + WebUtility.HtmlEncode(item.FloorTimeZone) + "</td>");
                    html.Append("<td>" + WebUtility.HtmlEncode(item.FloorHolidayGroup) + "</td>");
                    html.Append("<td>" + WebUtility.HtmlEncode(item.ReaderName) + "</td>");
                    html.Append("<td>" + WebUtility.HtmlEncode(item.PanelName) + "</td>");
                    html.Append("</tr>");
                }
            }

            // The placeholder match uses the current culture and ignores case.
            return baseHtml.Replace("[[[CONTENT]]]", html.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Returns the APG device configuration of the permitted partitions as a downloadable HTML
        /// page, built by the same helper as the elevator report.
        /// </summary>
        [HttpGet("/api/Reports/DeviceConfiguration/APGDevice/HTML")]
        [LiceningBlockedGetRequestFilter]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public async Task<IActionResult> APGDeviceReportHTML([FromQuery]APGDeviceConfigurationReportHtml request, [FromQuery(Name = "partitionIds")]int[] partitionIds)
        {
            MainDatabaseContext db = await GetDb();
            var session = await GetAdminSession();
            var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permissions.Reporting_Configuration).Where(a=>partitionIds.Contains(a.Id)).ToListAsync();
            if(validPartitions == null || validPartitions.Count == 0) return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.PartitionRequired));

            // Distinct keeps repeated ids out of the list handed to
            // BuildAPGDeviceConfigurationQuery.
            var resultsOrdered = await BuildAPGDeviceConfigurationQuery(db, validPartitions.Select(a=>a.Id).Distinct().ToList());
            var htmlContent = GenerateHtmlContent<APGDeviceConfigurationItem>(ProtectorNet.Lang.Reporting.Title_APGConfiguration, resultsOrdered.ToArray());

            using MemoryStream ms = new MemoryStream();
            using StreamWriter writer = new StreamWriter(ms);            
            {
                // As in the elevator HTML action, AutoFlush makes the content reach the
                // MemoryStream before ToArray copies it.
                writer.AutoFlush = true;
                writer.Write(htmlContent);
                return new FileContentResult(ms.ToArray(), "text/html")
                {
                    FileDownloadName = await GenerateFileName(ProtectorNet.Lang.Reporting.File_APGConfig, "html")
                };
            }
        }

        /// <summary>
        /// Returns the same APG configuration rows as the HTML and CSV actions, wrapped in a JSON
        /// response object.
        /// </summary>
        [HttpGet("/api/Reports/DeviceConfiguration/APGDevice")]
        [LiceningBlockedGetRequestFilter]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        public async Task<ActionResult<APGDeviceConfigurationReportResponse>> APGDeviceReport([FromQuery] APGDeviceConfigurationReport request, [FromQuery(Name = "partitionIds")]int[] partitionIds)
        {
            MainDatabaseContext db = await GetDb();
            var session = await GetAdminSession();
            var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permissions.Reporting_Configuration).Where(a=>partitionIds.Contains(a.Id)).ToListAsync();
            // Unlike the sibling actions, this one answers an empty permitted set with the
            // PartitionNotFound validation message.
            if(validPartitions == null || validPartitions.Count == 0) return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.PartitionNotFound));
            
            var validPartIds = validPartitions.Select(a=>a.Id).Distinct().ToList();
            var resultsList = await BuildAPGDeviceConfigurationQuery(db, validPartIds);
            return new OkObjectResult(new APGDeviceConfigurationReportResponse { Results = resultsList });
        }

        /// <summary>
        /// Writes the APG configuration as CSV with one line for each floor and each reader of each
        /// access group.
        /// </summary>
        [HttpGet("/api/Reports/DeviceConfiguration/APGDevice/CSV")]
        [LiceningBlockedGetRequestFilter]
        [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
        [Produces("application/csv", "application/json")]
        public async Task<IActionResult> APGDeviceReportCSV([FromQuery]APGDeviceConfigurationReportCSV request, [FromQuery(Name = "partitionIds")]int[] partitionIds)
        {
            MainDatabaseContext db = await GetDb();
            var session = await GetAdminSession();
            var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permissions.Reporting_Configuration).Where(a=>partitionIds.Contains(a.Id)).ToListAsync();            
            if(validPartitions == null || validPartitions.Count == 0) return await ReturnValidationError(request, new ValidationResult(ProtectorNet.Lang.Validation.PartitionRequired));

            var validPartIds = validPartitions.Select(a=>a.Id).Distinct().ToList();
            var resultsList = await BuildAPGDeviceConfigurationQuery(db, validPartIds);
            using MemoryStream ms = new MemoryStream();
            using StreamWriter writer = new StreamWriter(ms);            
            {
                //write CSV header
                writer.WriteLine(string.Join(",", new string[] {
                    ProtectorNet.Lang.Reporting.Column_Partition,
                    ProtectorNet.Lang.Reporting.Column_AccessGroup,
                    ProtectorNet.Lang.Reporting.Column_DeviceType,
                    ProtectorNet.Lang.Reporting.Column_DeviceName,
                    ProtectorNet.Lang.Reporting.Column_UserTimeZone                    
                }));
                //write CSV content
                foreach (var row in resultsList)
                {                    
                    // A partition row holds several access groups; a group with no floors and no
                    // readers writes no lines at all.
                    foreach (var apg in row.AccessGroups)
                    {
                        // Floor lines are written before reader lines within each access group;
                        // for instance, two floors and one reader give three lines in that order.
                        foreach (var floor in apg.Floors)
                        {
                            // Empty floor or elevator names are replaced in the result objects
                            // themselves with the localized Unknown text, so a floor without an
                            // elevator shows as "Lobby (Unknown)".
                            if(string.IsNullOrEmpty(floor.FloorName)) floor.FloorName = ProtectorNet.Lang.Generic.Unknown;
                            if(string.IsNullOrEmpty(floor.ElevatorName)) floor.ElevatorName = ProtectorNet.Lang.Generic.Unknown;
                            string[] rowData = new string[] {
                                row.PartitionName,
                                apg.Name,
                                ProtectorNet.Lang.Reporting.Column_Floor,
                                floor.FloorName + " (" + floor.ElevatorName + ")",
                                floor.TimeZoneName
                            };                            
                            // Each cell goes through EscapeApgCsvCell, so names holding commas or
                            // quotes stay in one column and a null time zone becomes an empty
                            // field.
                            writer.WriteLine(string.Join(",", rowData.Select(EscapeApgCsvCell)));
                        }
                        // Reader lines put the localized Reader label in the device-type column,
                        // and the reader and door names are filled in with Unknown the same way.
                        foreach (var reader in apg.Readers)
                        {
                            if(string.IsNullOrEmpty(reader.ReaderName)) reader.ReaderName = ProtectorNet.Lang.Generic.Unknown;
                            if(string.IsNullOrEmpty(reader.DoorName)) reader.DoorName = ProtectorNet.Lang.Generic.Unknown;
                            string[] rowData = new string[] {
                                row.PartitionName,
                                apg.Name,
                                ProtectorNet.Lang.SystemWide.Reader,
                                reader.ReaderName + " (" + reader.DoorName + ")",
                                reader.TimeZoneName
                            };                            
                            writer.WriteLine(string.Join(",", rowData.Select(EscapeApgCsvCell)));
                        }                        
                    }
                }
                // This writer has no AutoFlush, so this Flush is what moves the buffered lines
                // into the MemoryStream; without it ToArray could return a truncated or empty
                // file.
                writer.Flush();
                // The bytes are copied out before the writer and stream are disposed when the
                // method returns.
                return new FileContentResult(ms.ToArray(), "application/csv")
                {
                    FileDownloadName = await GenerateFileName(ProtectorNet.Lang.Reporting.File_APGConfig,"csv")
                };
            }
        }        
        #endregion     
    }
}
