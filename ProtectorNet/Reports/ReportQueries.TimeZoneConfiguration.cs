/*
 * Loads one kind of access schedule from the database and renders it as an HTML report table.
 * BuildTimeZoneConfigurationQuery picks the source table from the schedule kind, keeps only rows
 * the session may see in the allowed partitions, and projects them into TimeZoneConfigurationItem
 * objects whose spans carry readable day and mode values. Those items, sorted by partition name
 * and then schedule name, are passed to GenerateTimeZoneConfigurationItemHtmlContent, which
 * depends on that sort to group rows under partition sub-headers. GetReportName supplies the
 * matching localized title.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace ProtectorNet.Reports;
public partial class ReportQueries : IReportQueries
{
    /// <summary>
    /// Returns one item per schedule with its live spans, or an empty list when validPartIds is
    /// empty or nothing passes the filters. Any TimeZoneType value without a case here throws.
    /// </summary>
    public async Task<List<TimeZoneConfigurationItem>> BuildTimeZoneConfigurationQuery(MainDatabaseContext db, TimeZoneType tzType, IAdminSession? session,
                                                                                       List<int> validPartIds)
    {
        // All six cases run the same pipeline and differ in three ways: which set they read, which
        // permission the filter checks, and which mode enum turns the raw mode into text. Weekly
        // kinds carry a day of week on each span; holiday kinds do not.
        switch (tzType)
        {
            case TimeZoneType.Door:
                // Rows are soft-delete filtered, then permission filtered, then limited to the
                // allowed partitions. The partition-then-name order is required: the HTML builder
                // starts a new partition heading whenever the name changes. Spans are filtered for
                // DeletedOn separately, since the parent's soft-delete filter does not apply to
                // them. Ordering spans by day and then start time keeps each day's spans next to
                // each other for the weekly table.
                var dtz = await db.DoorTimeZones
                    .Include(i => i.TimeSpans)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.View_Door_TimeZones, Permissions.Reporting_Configuration)
                    .Where(a => validPartIds.Contains(a.PartitionId))
                    .OrderBy(a => a.Partition.Name).ThenBy(a => a.Name)
                    .Select(b => new TimeZoneConfigurationItem
                    {
                        PartitionName = b.Partition.Name,
                        PartitionId = b.PartitionId,
                        Name = b.Name,
                        TimeSpans = b.TimeSpans.Where(a => a.DeletedOn == null)
                                               .OrderBy(a => a.DayOfWeekVal).ThenBy(a => a.StartTime)
                                               .Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                                               {
                                                   StartTime = c.StartTime,
                                                   EndTime = c.StopTime,
                                                   ModeRaw = c.TimeSpanStateVal,
                                                   DayOfWeekRaw = c.DayOfWeekVal
                                               }).ToList()
                    }).ToListAsync();

                // Raw stored values are turned into display values here, on the loaded list in
                // memory. The projection only copies the raw integers.
                foreach (var ptz in dtz)
                    foreach (var ts in ptz.TimeSpans)
                    {
                        // System.DayOfWeek runs from 0 for Sunday to 6 for Saturday. A stored 1
                        // therefore becomes Monday, and that is the order the weekly header uses.
                        ts.DayOfWeek = (DayOfWeek)ts.DayOfWeekRaw;
                        // The stored integer is cast to the door mode enum, and its description
                        // text becomes the label shown under each time range.
                        ts.Mode = DescriptiveEnumHelper.GetDescriptionForEnum<DoorTimeZoneMode>((DoorTimeZoneMode)ts.ModeRaw);
                    }

                return dtz;

            // Holiday spans are sorted only by start time, and DayOfWeekRaw is not projected, so
            // DayOfWeek keeps its default value. The holiday layout never reads it.
            case TimeZoneType.DoorHoliday:
                var dhtz = await db.HolidayDoorGroupTimeZones
                    .Include(i => i.TimeSpans)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.View_Door_Holiday_TimeZones, Permissions.Reporting_Configuration)
                    .Where(a => validPartIds.Contains(a.PartitionId))
                    .OrderBy(a => a.Partition.Name).ThenBy(a => a.Name)
                    .Select(b => new TimeZoneConfigurationItem
                    {
                        PartitionName = b.Partition.Name,
                        PartitionId = b.PartitionId,
                        Name = b.Name,
                        TimeSpans = b.TimeSpans.Where(a => a.DeletedOn == null)
                                               .OrderBy(a => a.StartTime)
                                               .Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                                               {
                                                   StartTime = c.StartTime,
                                                   EndTime = c.StopTime,
                                                   ModeRaw = c.TimeSpanStateVal
                                               }).ToList()
                    }).ToListAsync();

                // Holiday spans need only the mode label. They share the door mode enum with
                // weekly door schedules.
                foreach (var ptz in dhtz)
                    foreach (var ts in ptz.TimeSpans)
                        ts.Mode = DescriptiveEnumHelper.GetDescriptionForEnum<DoorTimeZoneMode>((DoorTimeZoneMode)ts.ModeRaw);

                return dhtz;

            // Same shape as the door case, but it checks the floor permission and labels modes
            // with FloorTimeZoneMode.
            case TimeZoneType.Floor:
                var ftz = await db.FloorTimeZones
                    .Include(i => i.TimeSpans)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.View_Floor_TimeZones, Permissions.Reporting_Configuration)
                    .Where(a => validPartIds.Contains(a.PartitionId))
                    .OrderBy(a => a.Partition.Name).ThenBy(a => a.Name)
                    .Select(b => new TimeZoneConfigurationItem
                    {
                        PartitionName = b.Partition.Name,
                        PartitionId = b.PartitionId,
                        Name = b.Name,
                        TimeSpans = b.TimeSpans.Where(a => a.DeletedOn == null)
                                               .OrderBy(a => a.DayOfWeekVal).ThenBy(a => a.StartTime)
                                               .Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                                               {
                                                   StartTime = c.StartTime,
                                                   EndTime = c.StopTime,
                                                   ModeRaw = c.TimeSpanStateVal,
                                                   DayOfWeekRaw = c.DayOfWeekVal
                                               }).ToList()
                    }).ToListAsync();

                foreach (var ptz in ftz)
                    foreach (var ts in ptz.TimeSpans)
                    {
                        ts.DayOfWeek = (DayOfWeek)ts.DayOfWeekRaw;
                        ts.Mode = DescriptiveEnumHelper.GetDescriptionForEnum<FloorTimeZoneMode>((FloorTimeZoneMode)ts.ModeRaw);
                    }

                return ftz;

            // Floor holiday schedules are labelled with the same FloorTimeZoneMode values as
            // weekly floor schedules.
            case TimeZoneType.FloorHoliday:
                var fhtz = await db.HolidayFloorGroupTimeZones
                    .Include(i => i.TimeSpans)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.View_Floor_Holiday_TimeZones, Permissions.Reporting_Configuration)
                    .Where(a => validPartIds.Contains(a.PartitionId))
                    .OrderBy(a => a.Partition.Name).ThenBy(a => a.Name)
                    .Select(b => new TimeZoneConfigurationItem
                    {
                        PartitionName = b.Partition.Name,
                        PartitionId = b.PartitionId,
                        Name = b.Name,
                        TimeSpans = b.TimeSpans.Where(a => a.DeletedOn == null)
                                               .OrderBy(a => a.StartTime)
                                               .Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                                               {
                                                   StartTime = c.StartTime,
                                                   EndTime = c.StopTime,
                                                   ModeRaw = c.TimeSpanStateVal
                                               }).ToList()
                    }).ToListAsync();

                foreach (var ptz in fhtz)
                    foreach (var ts in ptz.TimeSpans)
                        ts.Mode = DescriptiveEnumHelper.GetDescriptionForEnum<FloorTimeZoneMode>((FloorTimeZoneMode)ts.ModeRaw);

                return fhtz;

            // User schedules follow the weekly pattern and are labelled with UserTimeZoneMode.
            case TimeZoneType.User:
                var utz = await db.UserTimeZones
                    .Include(i => i.TimeSpans)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.View_User_TimeZones, Permissions.Reporting_Configuration)
                    .Where(a => validPartIds.Contains(a.PartitionId))
                    .OrderBy(a => a.Partition.Name).ThenBy(a => a.Name)
                    .Select(b => new TimeZoneConfigurationItem
                    {
                        PartitionName = b.Partition.Name,
                        PartitionId = b.PartitionId,
                        Name = b.Name,
                        TimeSpans = b.TimeSpans.Where(a => a.DeletedOn == null)
                                               .OrderBy(a => a.DayOfWeekVal).ThenBy(a => a.StartTime)
                                               .Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                                               {
                                                   StartTime = c.StartTime,
                                                   EndTime = c.StopTime,
                                                   ModeRaw = c.TimeSpanStateVal,
                                                   DayOfWeekRaw = c.DayOfWeekVal
                                               }).ToList()
                    }).ToListAsync();

                foreach (var ptz in utz)
                    foreach (var ts in ptz.TimeSpans)
                    {
                        ts.DayOfWeek = (DayOfWeek)ts.DayOfWeekRaw;
                        ts.Mode = DescriptiveEnumHelper.GetDescriptionForEnum<UserTimeZoneMode>((UserTimeZoneMode)ts.ModeRaw);
                    }

                return utz;

            case TimeZoneType.UserHoliday:
                var uhtz = await db.HolidayUserGroupTimeZones
                    .Include(i => i.TimeSpans)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.View_User_Holiday_TimeZones, Permissions.Reporting_Configuration)
                    .Where(a => validPartIds.Contains(a.PartitionId))
                    .OrderBy(a => a.Partition.Name).ThenBy(a => a.Name)
                    .Select(b => new TimeZoneConfigurationItem
                    {
                        PartitionName = b.Partition.Name,
                        PartitionId = b.PartitionId,
                        Name = b.Name,
                        TimeSpans = b.TimeSpans.Where(a => a.DeletedOn == null)
                                               .OrderBy(a => a.StartTime)
                                               .Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                                               {
                                                   StartTime = c.StartTime,
                                                   EndTime = c.StopTime,
                                                   ModeRaw = c.TimeSpanStateVal
                                               }).ToList()
                    }).ToListAsync();

                foreach (var ptz in uhtz)
                    foreach (var ts in ptz.TimeSpans)
                        ts.Mode = DescriptiveEnumHelper.GetDescriptionForEnum<UserTimeZoneMode>((UserTimeZoneMode)ts.ModeRaw);

                return uhtz;

            default:
                // Reached only by a TimeZoneType value that no case above handles.
                throw new InvalidOperationException("Invalid Time Zone Type Specified");
        }
    }

    /// <summary>
    /// Builds the table rows as one string and puts them in place of the [[[CONTENT]]] marker in
    /// the page wrapper. byWeek selects the layout. With true, each schedule row gets one cell per
    /// run of same-day spans. With false, it gets a single cell listing every span. The items are
    /// expected to arrive grouped by partition.
    /// </summary>
    public string GenerateTimeZoneConfigurationItemHtmlContent<T>(string reportName, bool byWeek, params TimeZoneConfigurationItem[] configItems)
    {
        // The wrapper holds the page skeleton and the report name. The rows built below are
        // inserted into it only in the final Replace.
        string html = GetHTMLWrapper(reportName);

        var sb = new StringBuilder();
        sb.Append("<tr class='header'>");
        sb.Append("<th class='left'>" + Reporting.Column_TimeZone + "</td>");
        // The weekly header has eight columns, the schedule name plus Sunday to Saturday. The
        // holiday header has two.
        if (byWeek)
        {
            sb.Append("<th class='left'>" + Generic.Sunday + "</td>");
            sb.Append("<th class='left'>" + Generic.Monday + "</td>");
            sb.Append("<th class='left'>" + Generic.Tuesday + "</td>");
            sb.Append("<th class='left'>" + Generic.Wednesday + "</td>");
            sb.Append("<th class='left'>" + Generic.Thursday + "</td>");
            sb.Append("<th class='left'>" + Generic.Friday + "</td>");
            sb.Append("<th class='left'>" + Generic.Saturday + "</td>");
        }
        else
        {
            sb.Append("<th class='left'>" + Reporting.Content_HolidaySchedule + "</td>");
        }
        sb.Append("</tr>");

        // Because this starts as null, the first item with a partition name always opens a
        // sub-header row.
        string lastPartition = null;

        foreach (var timezone in configItems)
        {
            // A heading row is added only when the name differs from the previous item's. Input
            // that was not sorted by partition would repeat headings for the same partition.
            if (timezone.PartitionName != lastPartition)
            {
                sb.Append("<tr class='sub-header'>");
                // A colspan of 10 is wider than either layout, so the heading stretches across the
                // full row.
                sb.Append("<td colspan='10'>");
                sb.Append(WebUtility.HtmlEncode(timezone.PartitionName));
                sb.Append("</td>");
                sb.Append("</tr>");

                lastPartition = timezone.PartitionName;
            }

            sb.Append("<tr>");
            sb.Append("<td>" + WebUtility.HtmlEncode(timezone.Name) + "</td>");
            if (byWeek)
            {
                // These track the cell being built. first stops a cell from being closed before
                // any cell has been opened.
                string lastDayOfWeek = null;
                StringBuilder dynamicContent = null;
                bool first = true;
                int nextDay = 0;

                foreach (var zone in timezone.TimeSpans)
                {
                    // A change of day closes the current cell and opens a new one. For example,
                    // spans Monday 08:00-12:00, Monday 13:00-17:00 and Tuesday 09:00-10:00 produce
                    // two cells. The first lists two ranges and the second lists one.
                    if (zone.DayOfWeek.ToString() != lastDayOfWeek)
                    {
                        lastDayOfWeek = zone.DayOfWeek.ToString();

                        // The finished cell for the previous day is written to the row before a
                        // new one starts.
                        if (!first)
                        {
                            dynamicContent.Append("</td>");
                            sb.Append(dynamicContent);
                        }
                        for (; nextDay < (int)zone.DayOfWeek; nextDay++)
                            sb.Append("<td></td>");
                        nextDay = (int)zone.DayOfWeek + 1;
                        dynamicContent = new StringBuilder("<td>");
                        first = false;
                    }
                    // HH:mm gives 24-hour, zero-padded times, so 1:05 pm prints as 13:05. Each
                    // range is followed by its mode label on its own line.
                    dynamicContent.Append("<strong>" + zone.StartTime.ToString("HH:mm") + "</strong>- <strong>" + zone.EndTime.ToString("HH:mm") + "</strong><br/><span>" + zone.Mode + "</span><br/>");
                }
                // The last day's cell is still open after the loop and is flushed here. If a
                // schedule has no spans, dynamicContent stays null and the row holds the name
                // and seven empty cells.
                if (dynamicContent != null)
                {
                    dynamicContent.Append("</td>");
                    sb.Append(dynamicContent);
                }
                for (; nextDay < 7; nextDay++)
                    sb.Append("<td></td>");
            }
            else
            {
                // Holiday schedules put every span, already ordered by start time, into one cell.
                sb.Append("<td>");
                foreach (var zone in timezone.TimeSpans)
                    sb.Append("<strong>" + zone.StartTime.ToString("HH:mm") + "</strong>- <strong>" + zone.EndTime.ToString("HH:mm") + "</strong><br/><span>" + zone.Mode + "</span><br/>");
                sb.Append("</td>");
            }
            sb.Append("</tr>");
        }
        // The marker is matched case-insensitively under the current culture, so [[[content]]] in
        // the wrapper is replaced as well.
        return html.Replace("[[[CONTENT]]]", sb.ToString(), StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// Maps each schedule kind to its localized report title. Any value not listed falls back to
    /// the generic time zone column label instead of throwing.
    /// </summary>
    public string GetReportName(TimeZoneType type)
    {
        return type switch
        {
            TimeZoneType.Door => Reporting.File_DoorTimeZoneConfig,
            TimeZoneType.DoorHoliday => Reporting.File_DoorHolidayTimeZoneConfig,
            TimeZoneType.Floor => Reporting.File_FloorTimeZoneConfig,
            TimeZoneType.FloorHoliday => Reporting.File_FloorHolidayTimeZoneConfig,
            TimeZoneType.User => Reporting.File_UserTimeZoneConfig,
            TimeZoneType.UserHoliday => Reporting.File_UserHolidayTimeZoneConfig,
            _ => Reporting.Column_TimeZone
        };
    }
}
