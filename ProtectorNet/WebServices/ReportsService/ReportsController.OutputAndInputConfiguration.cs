/*
 * Serves the device-configuration reports that list panel inputs and outputs for partitions the
 * admin session may report on. An endpoint first narrows the requested partition ids to permitted
 * partitions and rejects the request if none remain. A Build…Query method then loads rows through
 * `_databaseOperations` and drops panels that are soft-deleted or not viewable by the session. It
 * also turns stored numeric codes into enum descriptions chosen by the row's `PanelType`. The
 * input rows are either returned as JSON or rendered by a `GenerateHtmlContent` overload into the
 * `[[[CONTENT]]]` slot of the wrapper from `GetHTMLWrapper` and sent as an HTML file download.
 */
using ProtectorNet.Reports;
using ProtectorNet.Db;
using ProtectorNet.NCE;
using ProtectorNet.WebAPI.Attributes;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Controllers;
using System;
using ProtectorNet.Database.SQL;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.CommonActors;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.DateHelpers;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsController : SydeRo
    {
        private async Task<IEnumerable<OutputConfigurationEntry>> BuildOutputConfigurationQuery(IAdminSession session, MainDatabaseContext db, IEnumerable<Partition> validPartitions)
        {
            // Rows come from every requested partition before any panel permission check; the
            // panel filter is applied to the returned sequence at the end.
            var results = await _databaseOperations.QueryOutputConfiguration(
                    db.Database.GetDbConnection(),
                    validPartitions.Select(a => a.Id).ToArray());

            // Ids of panels that are not soft-deleted and that the session may see with both the
            // panel-view and configuration-reporting permissions; rows on any other panel are
            // dropped.
            var validPanels = await db.Panels
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_Configuration)
                .Select(e => e.Id)
                .ToListAsync();

            // Only rows whose `PanelType` is exactly "IORelayConfiguration" decode
            // `OutputUsageVal` with `IORelayUsage`; every other panel type falls back to
            // `IORelayUsageOld`.
            foreach (var item in results)
                item.OutputUsage = item.PanelType == "IORelayConfiguration" ?
                    ((IORelayUsage)item.OutputUsageVal).GetDescriptionForEnum() :
                    ((IORelayUsageOld)item.OutputUsageVal).GetDescriptionForEnum();

            // `validPanels` is a list, so each row costs a linear `Contains` scan.
            return results.Where(e => validPanels.Contains(e.PanelId));
        }
        private string GenerateHtmlContent<T>(string reportName, params OutputConfigurationEntry[] configItems)
        {
            string result = this.GetHTMLWrapper(reportName);
            var inner = new System.Text.StringBuilder();
            
            inner.Append("<tr class='header'>");
            inner.Append("<th class='left'>" + Reporting.Column_Panel + "</th>");
            inner.Append("<th class='left'>" + Reporting.Column_Output + "</th>");
            inner.Append("<th class='left'>" + Reporting.Column_Usage + "</th>");
            inner.Append("<th class='left'>" + Reporting.Column_TimeZone + "</th>");
            inner.Append("<th class='left'>" + Reporting.Column_HolidayGroup + "</th>");
            inner.Append("<th class='left'>" + Reporting.Column_Protected+ "</th>");
            inner.Append("</tr>");
            // A site sub-header row is written whenever `SiteName` differs from the previous
            // row's, so rows must arrive grouped by site. For sites A, A, B there are two
            // sub-headers; for A, B, A there are three.
            string lastSite = null;
            foreach (var row in configItems)
            {
                if (row.SiteName != lastSite)
                {
                    inner.Append("<tr class='sub-header'>");
                    // The colspan of 6 matches the six header columns above, so the site name
                    // spans the whole table.
                    inner.Append("<td colspan='6'>");
                    inner.Append(System.Net.WebUtility.HtmlEncode(row.SiteName));
                    inner.Append("</td>");
                    inner.Append("</tr>");
                    lastSite = row.SiteName;
                }

                inner.Append("<tr>");

                inner.Append("<td>" + System.Net.WebUtility.HtmlEncode(row.PanelName) + "</td>");
                inner.Append("<td>" + System.Net.WebUtility.HtmlEncode(row.OutputName) + "</td>");
                inner.Append("<td>" + System.Net.WebUtility.HtmlEncode(row.OutputUsage) + "</td>");
                // Time zone and holiday group are shown only for "IORelayConfiguration" rows;
                // every other panel type shows the localized not-applicable text.
                inner.Append("<td>" + System.Net.WebUtility.HtmlEncode(row.PanelType == "IORelayConfiguration" ? row.TimeZone : Generic.NotApplicable) + "</td>");
                inner.Append("<td>" + System.Net.WebUtility.HtmlEncode(row.PanelType == "IORelayConfiguration" ? row.HolidayGroup : Generic.NotApplicable) + "</td>");
                // `Protected` is nullable, and a null value is rendered as No.
                inner.Append("<td>" + (row.Protected != null && row.Protected == true ? Generic.Yes : Generic.No) + "</td>");

                inner.Append("</tr>");
            }

            // The placeholder is matched case-insensitively, so any casing of `[[[CONTENT]]]` in
            // the wrapper is replaced with the built rows.
            return result.Replace("[[[CONTENT]]]", inner.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }
        [RequiresAccessToAnyPartition(ProtectorNet.Db.Permissions.Reporting_Configuration)]
        [HttpGet("/api/Reports/DeviceConfiguration/Inputs")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<InputConfigurationResponse>> InputConfig([FromQuery] InputConfigurationReport request, [FromQuery] int[] partitionIds)
        {
            MainDatabaseContext db = await this.GetDb();
            HCCustomSession session = await this.GetAdminSession();

            int[] partIds = partitionIds;
            // Keeps only requested ids that name partitions the session may report on, so unknown
            // or forbidden ids are silently dropped rather than rejected one by one.
            var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Db.Permissions.Reporting_Configuration)
                .Where(a => partIds.Contains(a.Id)).ToListAsync();

            // If no requested partition survives the permission filter, the request fails
            // validation instead of returning an empty report.
            if (validPartitions == null || validPartitions.Count == 0)
            {
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.PartitionRequired));
            }

            var results = await BuildInputConfigurationQuery(session, db, validPartitions);
           
            // Rows are sorted by site, then panel, then input index.
            return new OkObjectResult(new InputConfigurationResponse
            {
                Results = results.OrderBy(a => a.SiteName).ThenBy(a => a.PanelName).ThenBy(a => a.InputIndex).ToList()
            });
        }
        [RequiresAccessToAnyPartition(ProtectorNet.Db.Permissions.Reporting_Configuration)]
        [HttpGet("/api/Reports/DeviceConfiguration/Inputs/CSV")]
        [LiceningBlockedGetRequestFilter]
        public async Task<IActionResult> InputConfigCSV([FromQuery] InputConfigurationReportCSV request, [FromQuery] int[] partitionIds)
        {
            using MainDatabaseContext db = await this.GetDb();
            HCCustomSession session = await this.GetAdminSession();

            int[] partIds = partitionIds;
            // Partition narrowing and the empty check below follow the same rules as the JSON
            // endpoint.
            var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Db.Permissions.Reporting_Configuration)
                .Where(a => partIds.Contains(a.Id)).ToListAsync();

            if (validPartitions == null || validPartitions.Count == 0)
            {
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.PartitionRequired));
            }

            var results = await BuildInputConfigurationQuery(session, db, validPartitions);

            var response = new InputConfigurationResponse
            {
                Results = results.OrderBy(a => a.SiteName).ThenBy(a => a.PanelName).ThenBy(a => a.InputIndex).ToList()
            };

            // The rows are ordered by site first because `GenerateHtmlContent` starts a new site
            // sub-header on every change of `SiteName`.
            var resultsOrdered = response.Results.OrderBy(a => a.SiteName).ThenBy(a => a.PanelName).ThenBy(a => a.InputIndex).ToArray();
            var htmlContent = this.GenerateHtmlContent<InputConfigurationEntry>(Reporting.Title_InputConfiguration, resultsOrdered);

            using (var ms = new System.IO.MemoryStream())
            {
                using (var writer = new System.IO.StreamWriter(ms))
                {
                    // AutoFlush pushes each write straight into the MemoryStream. Without it the
                    // text could still sit in the writer's buffer when `ms.ToArray()` is read, and
                    // the file would be truncated or empty.
                    writer.AutoFlush = true;
                    writer.Write(htmlContent);

                    // The returned bytes are the rendered HTML page, in the writer's default UTF-8
                    // encoding, offered as a download named by `GenerateFileName` with an "html"
                    // extension.
                    return new FileContentResult(ms.ToArray(), "text/html")
                    {
                        FileDownloadName = await GenerateFileName(Reporting.File_InputConfig, "html")
                    };
                }
            }            
        }
        [RequiresAccessToAnyPartition(ProtectorNet.Db.Permissions.Reporting_Configuration)]
        [HttpGet("/api/Reports/DeviceConfiguration/Inputs/HTML")]
        [LiceningBlockedGetRequestFilter]
        public async Task<IActionResult> InputConfigHTML([FromQuery] InputConfigurationReportHtml request, [FromQuery] int[] partitionIds)
        {
            MainDatabaseContext db = await this.GetDb();
            HCCustomSession session = await this.GetAdminSession();

            int[] partIds = partitionIds;
            var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Db.Permissions.Reporting_Configuration)
                .Where(a => partIds.Contains(a.Id)).ToListAsync();

            // An empty permitted partition set returns a validation error, as in the other input
            // endpoints.
            if (validPartitions == null || validPartitions.Count == 0)
                return await ReturnValidationError(request, new System.ComponentModel.DataAnnotations.ValidationResult(Validation.PartitionRequired));

            var results = await BuildInputConfigurationQuery(session, db, validPartitions);

            // The site-first ordering is required for the site sub-header grouping in the rendered
            // table.
            var resultsOrdered = results.OrderBy(a => a.SiteName).ThenBy(a => a.PanelName).ThenBy(a => a.InputIndex).ToArray();
            var htmlContent = this.GenerateHtmlContent<InputConfigurationEntry>(Reporting.Title_InputConfiguration, resultsOrdered);

            using (var ms = new System.IO.MemoryStream())
            {
                using (var writer = new System.IO.StreamWriter(ms))
                {
                    writer.AutoFlush = true;
                    writer.Write(htmlContent);

                    return new FileContentResult(ms.ToArray(), "text/html")
                    {
                        FileDownloadName = await GenerateFileName(Reporting.File_InputConfig, "html")
                    };
                }
            }
        }
        /// <summary>
        /// Works in two passes over the filtered rows. The first pass collects the distinct panel
        /// ids and output indexes that any input targets. One query then fetches the relay
        /// configuration items for them. The second pass fills in the action and usage descriptions
        /// and resolves each target index to an output name.
        /// </summary>
        private async Task<IEnumerable<InputConfigurationEntry>> BuildInputConfigurationQuery(IAdminSession session, MainDatabaseContext db, IEnumerable<Partition> validPartitions)
        {
            var results = await _databaseOperations.QueryInputConfiguration(
                    db.Database.GetDbConnection(),
                    validPartitions.Select(a => a.Id).ToArray());

            var panelIds = new List<int>();
            var indexes = new List<int>();

            // Used later to limit output lookups to sites in the permitted partitions.
            var validPartIds = validPartitions.Select(a => a.Id).ToList();

            var validPanels = await db.Panels
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View_Panels, Permissions.Reporting_Configuration)
                .Select(e => e.Id)
                .ToListAsync();

            // Filtering here, before both passes, means only permitted panels contribute panel ids
            // and target indexes to the output lookup.
            results = results.Where(e => validPanels.Contains(e.PanelId));

            foreach (var item in results)
            {
                // Rows without targets add nothing to the lookup sets.
                if (string.IsNullOrEmpty(item.Targets))
                    continue;

                if (!panelIds.Contains(item.PanelId))
                    panelIds.Add(item.PanelId);

                // PRS rows store targets as three pipe-separated integers. `int.Parse` throws on a
                // non-numeric part. Any count other than three, for example "7|1", yields no
                // indexes.
                if (item.PanelType == "PRSInputConfiguration")
                {
                    var split = item.Targets.Split('|', StringSplitOptions.RemoveEmptyEntries)
                        .Select(e => int.Parse(e)).ToList();
                    if (split.Count == 3)
                    {
                        int target = split[0];
                        int param1 = split[1];
                        int param2 = split[2];

                        // The action code is needed to interpret the three numbers, so a PRS row
                        // with no action code contributes no indexes.
                        var targets = item.InputActionCodeVal.HasValue ? PRSActionHelper.ParseOutputIndex((PanelActionCode)item.InputActionCodeVal.Value, target, param1, param2) : new List<int>();
                        foreach (var ind in targets)
                            if (!indexes.Contains(ind))
                                indexes.Add(ind);
                    }
                }
                else
                {
                    // Other panel types store a comma-separated index list. Non-numeric entries
                    // are skipped, so "3,5,x" contributes 3 and 5.
                    foreach (var ind in item.Targets.Split(','))
                        if (int.TryParse(ind, out var val))
                            if (!indexes.Contains(val))
                                indexes.Add(val);
                }
            }

            // The filter pairs every collected panel id with every collected index. With panels
            // {1, 2} and indexes {4, 9}, an item at index 9 on panel 1 is fetched even if only
            // panel 2 targets index 9. The exact panel and index match happens per target in the
            // second pass.
            var outputs = await db.Sites.Where(a => validPartIds.Contains(a.PartitionId))
                .SelectMany(a => a.Panels)
                .FilterSoftDeleted()
                .SelectMany(a => a.RelayConfigurationItems)
                .Where(a => panelIds.Contains(a.ParentPanelId) && indexes.Contains(a.IndexOnPanel))
                .ToListAsync();

            foreach (var item in results)
            {
                switch (item.PanelType)
                {
                    // The IO and ODM cases read `InputActionCodeVal.Value` directly, so they
                    // expect the code to be present and narrow it to a byte before decoding it.
                    case "IOInputConfiguration":
                        item.InputActionCode = ((InputActionCode)(byte)item.InputActionCodeVal.Value).GetDescriptionForEnum();
                        item.InputUsage = ((IOInputUsage)item.InputUsageVal).GetDescriptionForEnum();
                        break;
                    case "ODMInputConfiguration":
                        item.InputActionCode = ((InputActionCodeOld)(byte)item.InputActionCodeVal.Value).GetDescriptionForEnum();
                        item.InputUsage = ((IOInputUsageOld)item.InputUsageVal).GetDescriptionForEnum();
                        break;
                    case "PRSInputConfiguration":
                        // For PRS rows a missing action code is shown as the literal "No Action";
                        // otherwise the code is narrowed to a short and decoded as
                        // `PanelActionCode`.
                        item.InputActionCode  = !item.InputActionCodeVal.HasValue ? "No Action" : (((PanelActionCode)(short)item.InputActionCodeVal.Value).GetDescriptionForEnum());
                        item.InputUsage = ((IOInputUsage)item.InputUsageVal).GetDescriptionForEnum();
                        break;
                    // Rows of any other panel type keep their action and usage text unset.
                    default:
                        break;
                }

                if (string.IsNullOrEmpty(item.Targets))
                    continue;

                var targets = new List<int>();
                // The targets are parsed again with the same rules as the first pass, so every
                // index looked up here was already included in the output query.
                if (item.PanelType == "PRSInputConfiguration")
                {
                    var split = item.Targets.Split('|', StringSplitOptions.RemoveEmptyEntries)
                        .Select(e => int.Parse(e)).ToList();
                    if (split.Count == 3)
                    {
                        int target = split[0];
                        int param1 = split[1];
                        int param2 = split[2];

                        targets = item.InputActionCodeVal.HasValue ? PRSActionHelper.ParseOutputIndex((PanelActionCode)item.InputActionCodeVal.Value, target, param1, param2) : new List<int>();
                    }
                }                
                else
                {
                    foreach (var target in item.Targets.Split(','))
                        if (int.TryParse(target, out var result))
                            targets.Add(result);
                }

                foreach (var val in targets)
                {
                    // Matching both panel id and index removes the extra items that the
                    // cross-product query may return.
                    var output = outputs.Where(a => a.ParentPanelId == item.PanelId && a.IndexOnPanel == val).FirstOrDefault();
                    // A target with no matching relay item, such as a deleted output at index 4,
                    // is listed as "Unknown (4)".
                    if (output is null)
                        item.TargetNames.Add("Unknown (" + val.ToString() + ")");
                    else
                        item.TargetNames.Add(output.Name);
                }
            }

            return results;
        }
        /// <summary>
        /// Renders input rows the same way as the output table, with seven columns and site
        /// sub-headers on each change of `SiteName`.
        /// </summary>
        private string GenerateHtmlContent<T>(string reportName, params InputConfigurationEntry[] configItems)
        {
            string result = this.GetHTMLWrapper(reportName);
            var inner = new System.Text.StringBuilder();

            inner.Append("<tr class='header'>");
            inner.Append("<th class='left'>" + Reporting.Column_Panel + "</th>");
            inner.Append("<th class='left'>" + Reporting.Column_Input + "</th>");
            inner.Append("<th class='left'>" + Reporting.Column_Usage + "</th>");
            inner.Append("<th class='left'>" + Reporting.Column_TimeZone + "</th>");
            inner.Append("<th class='left'>" + Reporting.Column_HolidayGroup + "</th>");
            inner.Append("<th class='left'>" + Reporting.Column_Action + "</th>");
            inner.Append("<th class='left'>" + Reporting.Column_AffectedOutputs + "</th>");
            inner.Append("</tr>");
            string lastSite = null;
            foreach (var row in configItems)
            {
                if (row.SiteName != lastSite)
                {
                    inner.Append("<tr class='sub-header'>");
                    inner.Append("<td colspan='7'>");
                    inner.Append(System.Net.WebUtility.HtmlEncode(row.SiteName));
                    inner.Append("</td>");
                    inner.Append("</tr>");
                    lastSite = row.SiteName;
                }

                inner.Append("<tr>");

                inner.Append("<td>" + System.Net.WebUtility.HtmlEncode(row.PanelName) + "</td>");
                inner.Append("<td>" + System.Net.WebUtility.HtmlEncode(row.InputName) + "</td>");
                inner.Append("<td>" + System.Net.WebUtility.HtmlEncode(row.InputUsage) + "</td>");
                // Only "IOInputConfiguration" rows show their time zone and holiday group; other
                // panel types show the not-applicable text.
                inner.Append("<td>" + System.Net.WebUtility.HtmlEncode(row.PanelType == "IOInputConfiguration" ? row.TimeZone : Generic.NotApplicable) + "</td>");
                inner.Append("<td>" + System.Net.WebUtility.HtmlEncode(row.PanelType == "IOInputConfiguration" ? row.HolidayGroup : Generic.NotApplicable) + "</td>");
                inner.Append("<td>" + System.Net.WebUtility.HtmlEncode(row.InputActionCode) + "</td>");
                // Each target name is HTML-encoded separately and the names are joined with
                // commas; a row with no targets leaves the cell empty.
                inner.Append("<td>" + string.Join(",", row.TargetNames.Select(n => System.Net.WebUtility.HtmlEncode(n))) + "</td>");                

                inner.Append("</tr>");
            }
            return result.Replace("[[[CONTENT]]]", inner.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
