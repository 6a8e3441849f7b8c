/*
 * Serves the time-zone configuration report as JSON, CSV or HTML through three GET endpoints, and
 * builds an access privilege group device configuration list for partitions. Each endpoint first
 * narrows the requested partition ids to those the admin session may report on. It rejects the
 * request with a partition-required validation error when none remain, then passes the ids to
 * BuildTimeZoneConfigurationQuery and formats what it returns. BuildAPGDeviceConfigurationQuery
 * loads permitted doors, groups and elevators, projects partitions with their groups' floors and
 * readers, then attaches door names to readers in memory. GenerateHtmlContent fills a wrapper's
 * content marker with one table row per reader and floor.
 */
using ProtectorNet.Reports;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Database;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.WebServices.ReportsService;

public partial class ReportsController // Time Zone
{  


    /// <summary>
    /// Returns one item per permitted partition, ordered by partition name. Each item holds its
    /// access privilege groups ordered by name, with floors ordered by elevator then floor name,
    /// and readers ordered by reader name. A reader is kept only when a permitted door uses it as
    /// its inside or outside reader.
    /// </summary>
    private async Task<List<APGDeviceConfigurationItem>> BuildAPGDeviceConfigurationQuery(MainDatabaseContext db, List<int> validPartIds)
    {
        var session = await GetAdminSession();

        // Doors are loaded into memory because the reader filtering and door lookup below run
        // after the main query, outside the database.
        var doors = await db.Doors
            .FilterSoftDeleted()
            .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Doors, Permissions.Reporting_Configuration)
            .Where(a => validPartIds.Contains(a.ParentPanel.PartitionId))
            .ToListAsync();
        // Only ids are kept, for the Contains checks inside the partition projection, so groups
        // the session cannot view drop out of the result.
        var validAPGs = await db.AccessPrivilegeGroups
            .FilterSoftDeleted()
            .FilterActorByPermission(session, e => e.PartitionId, e => e.Id, Permissions.View_Access_Privilege_Groups, Permissions.Reporting_Configuration)
            .Select(e => e.Id)
            .ToListAsync();
        var validElevators = await db.Elevators
            .FilterSoftDeleted()
            .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.View_Elevators, Permissions.Reporting_Configuration)
            .Select(e => e.Id)
            .ToListAsync();

        // This is still a query; nothing runs until ToListAsync below, so the nested groups,
        // floors and readers are produced as part of that call.
        var results = db.Partitions.FilterSoftDeleted()
            .Where(a => validPartIds.Contains(a.Id))
            .Select(a => new APGDeviceConfigurationItem()
            {
                PartitionId = a.Id,
                PartitionName = a.Name,
                AccessGroups = a.AccessGroups.Where(b => b.DeletedOn == null && validAPGs.Contains(b.Id)).Select(b => new APGDeviceConfigurationItem.APGInfo()
                {
                    Id = b.Id,
                    Name = b.Name,
                    Floors = b.FloorsAssigned.Where(c => c.Floor.DeletedOn == null && c.Floor.Parent.DeletedOn == null && validElevators.Contains(c.Floor.ParentlId))
                        .Select(c => new APGDeviceConfigurationItem.APGFloorInfo
                        {
                            ElevatorId = c.Floor.Parent.Id,
                            ElevatorName = c.Floor.Parent.Name,
                            FloorId = c.Floor.Id,
                            FloorName = c.Floor.Name,
                            TimeZoneId = c.UserTimeZone.Id,
                            TimeZoneName = c.UserTimeZone.Name
                        }).OrderBy(c => c.ElevatorName).ThenBy(c => c.FloorName).ToList(),
                    Readers = b.ReadersAssigned.Where(c => c.Reader.DeletedOn == null).Select(c => new APGDeviceConfigurationItem.APGReaderInfo()
                    {
                        ReaderId = c.Reader.Id,
                        ReaderName = c.Reader.Name,
                        TimeZoneId = c.UserTimeZone.Id,
                        TimeZoneName = c.UserTimeZone.Name
                    }).OrderBy(c => c.ReaderName).ToList(),
                }).OrderBy(b => b.Name).ToList()
            });

        var resultsList = await results.OrderBy(a => a.PartitionName).ToListAsync();

        foreach (var result in resultsList)
        {
            foreach (var apg in result.AccessGroups)
            {
                // Example: a group with readers 5 and 9, where only a permitted door with
                // InsideReaderId 5 exists, keeps only reader 5.
                apg.Readers = apg.Readers.Where(e => doors.Any(f => f.InsideReaderId == e.ReaderId || f.OutsideReaderId == e.ReaderId)).ToList();

                foreach (var reader in apg.Readers)
                {
                    // When several doors share a reader, the first door in the loaded list
                    // supplies DoorId and DoorName. After the filter above a match always exists,
                    // so the null check only guards the assignment.
                    var matchingDoor = doors.Where(a => a.InsideReaderId == reader.ReaderId || a.OutsideReaderId == reader.ReaderId).FirstOrDefault();
                    if (matchingDoor is not null)
                    {
                        reader.DoorId = matchingDoor.Id;
                        reader.DoorName = matchingDoor.Name;
                    }
                }
            }
        }

        return resultsList;
    }


    /// <summary>
    /// Rows are grouped by partition, then by group, and a group's readers are listed before its
    /// floors.
    /// </summary>
    private string GenerateHtmlContent<T>(string reportName, params APGDeviceConfigurationItem[] configItems)
    {
        var html = GetHTMLWrapper(reportName);

        StringBuilder rows = new StringBuilder();

        // Five columns; every data row below fills the same five, with the device type cell
        // holding the localized Reader or Floor label.
        rows.Append("<tr class='header'>");
        rows.Append("<th class='left'>" + Reporting.Column_Partition + "</th>");
        rows.Append("<th class='left'>" + Reporting.Column_AccessGroup + "</th>");
        rows.Append("<th class='left'>" + Reporting.Column_DeviceType + "</th>");
        rows.Append("<th class='left'>" + Reporting.Column_DeviceName + "</th>");
        rows.Append("<th class='left'>" + Reporting.Column_UserTimeZone + "</th>");
        rows.Append("</tr>");

        foreach (var configItem in configItems)
        {
            foreach (var apg in configItem.AccessGroups)
            {
                foreach (var reader in apg.Readers)
                {
                    rows.Append("<tr>");
                    rows.Append("<td>" + System.Net.WebUtility.HtmlEncode(configItem.PartitionName) + "</td>");
                    rows.Append("<td>" + System.Net.WebUtility.HtmlEncode(apg.Name) + "</td>");
                    rows.Append("<td>" + Reporting.Column_Reader + "</td>");
                    // The device cell reads as reader name followed by door name in parentheses,
                    // for example Lobby In (Main Entrance).
                    rows.Append("<td>" + System.Net.WebUtility.HtmlEncode(reader.ReaderName) + " (" + System.Net.WebUtility.HtmlEncode(reader.DoorName) + ")</td>");
                    rows.Append("<td>" + System.Net.WebUtility.HtmlEncode(reader.TimeZoneName) + "</td>");
                    rows.Append("</tr>");
                }
                foreach (var reader in apg.Floors)
                {
                    rows.Append("<tr>");
                    rows.Append("<td>" + System.Net.WebUtility.HtmlEncode(configItem.PartitionName) + "</td>");
                    rows.Append("<td>" + System.Net.WebUtility.HtmlEncode(apg.Name) + "</td>");
                    rows.Append("<td>" + Reporting.Column_Floor + "</td>");
                    // Floors render the same way, as floor name followed by elevator name in
                    // parentheses.
                    rows.Append("<td>" + System.Net.WebUtility.HtmlEncode(reader.FloorName) + " (" + System.Net.WebUtility.HtmlEncode(reader.ElevatorName) + ")</td>");
                    rows.Append("<td>" + System.Net.WebUtility.HtmlEncode(reader.TimeZoneName) + "</td>");
                    rows.Append("</tr>");
                }
            }
        }


        // The marker is matched ignoring case, so any casing of it in the wrapper is replaced, and
        // every occurrence receives the same rows.
        return html.Replace("[[[CONTENT]]]", rows.ToString(), StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// JSON form of the time-zone report; the CSV and HTML endpoints below repeat the same
    /// partition check and query and differ only in output.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
    [HttpGet("/api/Reports/DeviceConfiguration/TimeZone/{TimeZoneType}")]
    [LiceningBlockedGetRequestFilter]
    public async Task<ActionResult<TimeZoneConfigurationReportResponse>> TimeZoneReport([FromRoute] TimeZoneType timeZoneType, [FromQuery] TimeZoneConfigurationReport request, [FromQuery] int[] partitionIds)
    {
        var db = await GetDb();
        var session = await GetAdminSession();
        // Requested ids the session lacks Reporting_Configuration rights for, or that match no
        // partition, are dropped without error. The request fails only when none remain, which
        // includes an empty partitionIds.
        var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permissions.Reporting_Configuration).Where(a => partitionIds.Contains(a.Id)).ToListAsync();
        if (validPartitions is null || validPartitions.Count == 0)
            return await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));

        // Ids come from partition rows, so they are already unique; Distinct just guarantees it
        // for the query.
        var validPartIds = validPartitions.Select(a => a.Id).Distinct().ToList();

        var response = new TimeZoneConfigurationReportResponse();
        response.Results = await BuildTimeZoneConfigurationQuery(db, timeZoneType, session, validPartIds);

        return new OkObjectResult(response);
    }

    [ServiceReturnType(typeof(OkObjectResult))]
    [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
    [HttpGet("/api/Reports/DeviceConfiguration/TimeZone/{TimeZoneType}/CSV")]
    [LiceningBlockedGetRequestFilter()]
    public async Task<IActionResult> TimeZoneReportCSV([FromRoute] TimeZoneType timeZoneType, [FromQuery] TimeZoneConfigurationReportCSV request, [FromQuery] int[] partitionIds)
    {

        var db = await GetDb();
        var session = await GetAdminSession();

        var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permissions.Reporting_Configuration).Where(a=> partitionIds.Contains(a.Id)).ToListAsync();
        if (validPartitions is null || validPartitions.Count == 0)
            return await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));

        var validPartIds = validPartitions.Select(a => a.Id).Distinct().ToList();

        var results = await BuildTimeZoneConfigurationQuery(db, timeZoneType, session, validPartIds);


        using MemoryStream ms = new();
        using StreamWriter writer = new StreamWriter(ms);

        // The header order matches the order of the fields in each row array written below.
        string[] headers = new string[]
        {
            Reporting.Column_Partition,
            Reporting.Column_TimeZone,
            Reporting.Column_Day,
            Reporting.Column_Time,
            Reporting.Column_Mode,
        };

        writer.WriteLine(string.Join(",", headers));

        foreach (var row in results)
        {
            foreach (var ts in row.TimeSpans)
            {
                // User, Floor and Door schedules write the span's weekday in the Day column; every
                // other type writes the localized holiday label there instead. Times use 24-hour
                // HH:mm, for example 07:30 or 18:00.
                if (timeZoneType == TimeZoneType.User || timeZoneType == TimeZoneType.Floor || timeZoneType == TimeZoneType.Door)
                {
                    // These schedule types carry the weekday of every span.
                    string[] rowData = new string[] { row.PartitionName, row.Name, ts.DayOfWeek.ToString(), ts.StartTime.ToString("HH:mm"), ts.Mode };
                    writer.WriteLine(string.Join(",", rowData));
                }
                else
                {
                    string[] rowData = new string[] { row.PartitionName, row.Name, Reporting.Column_Holiday, ts.StartTime.ToString("HH:mm"), ts.Mode };
                    writer.WriteLine(string.Join(",", rowData));
                }
            }
        }
        // Flush pushes buffered text into the MemoryStream before ToArray copies it; without it
        // the file could come out truncated or empty.
        writer.Flush();
        return new FileContentResult(ms.ToArray(), "application/csv")
        {
            FileDownloadName = await GenerateFileName(GetReportName(timeZoneType), "csv")
        };
    }

    [RequiresAccessToAnyPartition(Permissions.Reporting_Configuration)]
    [HttpGet("/api/Reports/DeviceConfiguration/TimeZone/{TimeZoneType}/HTML")]
    [LiceningBlockedGetRequestFilter]
    public async Task<IActionResult> TimeZoneReportHTML([FromRoute] TimeZoneType timeZoneType, [FromQuery] TimeZoneConfigurationReportHTML request, [FromQuery] int[] partitionIds)
    {
        var db = await GetDb();
        var session = await GetAdminSession();

        var validPartitions = await db.Partitions.FilterPartitionByPermission(session, Permissions.Reporting_Configuration).Where(a => partitionIds.Contains(a.Id)).ToListAsync();
        if (validPartitions is null || validPartitions.Count == 0)
            return await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired));

        var validPartIds = validPartitions.Select(a => a.Id).Distinct().ToList();

        var results = await BuildTimeZoneConfigurationQuery(db, timeZoneType, session, validPartIds);
        var htmlContent = GenerateHtmlContent<TimeZoneConfigurationItem>(Reporting.Title_TimeZoneConfiguration, timeZoneType == TimeZoneType.Door || timeZoneType == TimeZoneType.Floor || timeZoneType == TimeZoneType.User, results.ToArray());

        using (MemoryStream ms = new MemoryStream())
        using (StreamWriter writer = new StreamWriter(ms))
        {

            // AutoFlush makes Write push the text straight into the stream, so ms.ToArray() sees
            // the whole document while the writer is still open.
            writer.AutoFlush = true;
            writer.Write(htmlContent);
            // Setting FileDownloadName sends the HTML as a file download, named from
            // GenerateFileName and the report name for the schedule type.
            return new FileContentResult(ms.ToArray(), "text/html")
            {
                FileDownloadName = await GenerateFileName(GetReportName(timeZoneType), "html")
            };
        }
    }


}
