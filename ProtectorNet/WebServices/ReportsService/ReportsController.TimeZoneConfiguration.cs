/*
 * Loads one kind of time-zone schedule (door, floor or user, weekly or holiday) from the database
 * and renders it as HTML table rows for a configuration report. The query method returns items
 * sorted by partition name and then by name, with their spans sorted. It also fills in the display
 * day and mode text after loading. The HTML method depends on that order: it starts a new
 * partition sub-header whenever the partition name changes, and for weekly schedules it walks
 * spans day by day into seven Sunday-first columns. The name lookup maps the same type value to a
 * localized report title.
 */
using ProtectorNet.Reports;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ProtectorNet.ACE;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.RealTime;
using ProtectorNet.STID.Server;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement;
using ProtectorNet.Email;
using System.IO.Compression;

namespace ProtectorNet.WebServices.ReportsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class ReportsController : SydeRo
    {
        /// <summary>
        /// Returns the schedules for the given type: rows that are not soft-deleted, that pass the
        /// permission filter and whose partition id is in validPartIds. An empty validPartIds gives
        /// an empty list. Each of the six cases builds the same projection, then converts the raw
        /// day and mode numbers on the loaded list. Any other type value throws.
        /// </summary>
        private async Task<List<TimeZoneConfigurationItem>> BuildTimeZoneConfigurationQuery(MainDatabaseContext db, TimeZoneType tzType, IAdminSession session, List<int> validPartIds)
        {
            switch (tzType)
            {
                // Weekly spans are ordered by day and then start time. The week layout in
                // GenerateHtmlContent relies on that order, because its column padding only moves
                // forward. Spans with a DeletedOn value are dropped, even inside a live time zone.
                case TimeZoneType.Door: var dtz = await db.DoorTimeZones.Include(a => a.TimeSpans).FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Door_TimeZones, Permissions.Reporting_Configuration).Where(a => validPartIds.Contains(a.PartitionId)).OrderBy(a => a.Partition.Name).ThenBy(a => a.Name).Select(b => new TimeZoneConfigurationItem
                {
                    PartitionName = b.Partition.Name,
                    PartitionId = b.PartitionId,
                    Name = b.Name,
                    TimeSpans = b.TimeSpans.Where(a => a.DeletedOn == null).OrderBy(a => a.DayOfWeekVal).ThenBy(a => a.StartTime).Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                    {
                        StartTime = c.StartTime,
                        EndTime = c.StopTime,
                        ModeRaw = c.TimeSpanStateVal,
                        DayOfWeekRaw = c.DayOfWeekVal
                    }).ToList()
                }).ToListAsync();
                    // This pass runs on the already materialized list, outside the database query.
                    // It fills the typed day and the readable mode text that the HTML renderer
                    // prints.
                    foreach (var ptz in dtz)
                    {
                        foreach (var ts in ptz.TimeSpans)
                        {
                            // The raw stored day number becomes the DayOfWeek whose numeric value
                            // the renderer uses as a column index. 0 lands under the Sunday
                            // header.
                            ts.DayOfWeek = (DayOfWeek) ts.DayOfWeekRaw;
                            // The mode number is cast to the door mode enum and replaced by that
                            // value's description text.
                            ts.Mode = DescriptiveEnumHelper.GetDescriptionForEnum<DoorTimeZoneMode>((DoorTimeZoneMode) ts.ModeRaw);
                        }
                    }
                        return dtz;
                // Holiday spans carry no day, so they are ordered by start time only and
                // DayOfWeekRaw is left unset.
                case TimeZoneType.DoorHoliday: var dhtz = await db.HolidayDoorGroupTimeZones.Include(a => a.TimeSpans).FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Door_Holiday_TimeZones, Permissions.Reporting_Configuration).Where(a => validPartIds.Contains(a.PartitionId)).OrderBy(a => a.Partition.Name).ThenBy(a => a.Name).Select(b => new TimeZoneConfigurationItem
                {
                    PartitionName = b.Partition.Name,
                    PartitionId = b.PartitionId,
                    Name = b.Name,
                    TimeSpans = b.TimeSpans.Where(a => a.DeletedOn == null).OrderBy(a => a.StartTime).Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                    {
                        StartTime = c.StartTime,
                        EndTime = c.StopTime,
                        ModeRaw = c.TimeSpanStateVal
                    }).ToList()
                }).ToListAsync();
                    // Only the mode text is filled here. Holiday items have no day to convert, and
                    // they use the same door mode enum as weekly door schedules.
                    foreach (var ptz in dhtz)
                    {
                        foreach (var ts in ptz.TimeSpans)
                            ts.Mode = DescriptiveEnumHelper.GetDescriptionForEnum<DoorTimeZoneMode>((DoorTimeZoneMode) ts.ModeRaw);

                    }
                        return dhtz;
                //floor time zones
                case TimeZoneType.Floor: var ftz = await db.FloorTimeZones.Include(a => a.TimeSpans).FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Floor_TimeZones, Permissions.Reporting_Configuration).Where(a => validPartIds.Contains(a.PartitionId)).OrderBy(a => a.Partition.Name).ThenBy(a => a.Name).Select(b => new TimeZoneConfigurationItem
                {
                    PartitionName = b.Partition.Name,
                    PartitionId = b.PartitionId,
                    Name = b.Name,
                    TimeSpans = b.TimeSpans.Where(a => a.DeletedOn == null).OrderBy(a => a.DayOfWeekVal).ThenBy(a => a.StartTime).Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                    {
                        StartTime = c.StartTime,
                        EndTime = c.StopTime,
                        ModeRaw = c.TimeSpanStateVal,
                        DayOfWeekRaw = c.DayOfWeekVal
                    }).ToList()
                }).ToListAsync();
                    // Same shape as the door case, but the mode description comes from the floor
                    // mode enum.
                    foreach (var ptz in ftz)
                    {
                        foreach (var ts in ptz.TimeSpans)
                        {
                            ts.DayOfWeek = (DayOfWeek) ts.DayOfWeekRaw;
                            ts.Mode = DescriptiveEnumHelper.GetDescriptionForEnum<FloorTimeZoneMode>((FloorTimeZoneMode) ts.ModeRaw);
                        }
                    }
                        return ftz;
                // Floor holiday schedules mirror the door holiday case: spans are ordered by start
                // time, with no day value.
                case TimeZoneType.FloorHoliday: var fhtz = await db.HolidayFloorGroupTimeZones.Include(a => a.TimeSpans).FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_Floor_Holiday_TimeZones, Permissions.Reporting_Configuration).Where(a => validPartIds.Contains(a.PartitionId)).OrderBy(a => a.Partition.Name).ThenBy(a => a.Name).Select(b => new TimeZoneConfigurationItem
                {
                    PartitionName = b.Partition.Name,
                    PartitionId = b.PartitionId,
                    Name = b.Name,
                    TimeSpans = b.TimeSpans.Where(a => a.DeletedOn == null).OrderBy(a => a.StartTime).Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                    {
                        StartTime = c.StartTime,
                        EndTime = c.StopTime,
                        ModeRaw = c.TimeSpanStateVal
                    }).ToList()
                }).ToListAsync();
                    // Holiday floor spans are described with the floor mode enum, matching the
                    // weekly floor case.
                    foreach (var ptz in fhtz)
                    {
                        foreach (var ts in ptz.TimeSpans)
                            ts.Mode = DescriptiveEnumHelper.GetDescriptionForEnum<FloorTimeZoneMode>((FloorTimeZoneMode) ts.ModeRaw);

                    }
                        return fhtz;
                //User time zones
                case TimeZoneType.User: var utz = await db.UserTimeZones.Include(a => a.TimeSpans).FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_User_TimeZones, Permissions.Reporting_Configuration).Where(a => validPartIds.Contains(a.PartitionId)).OrderBy(a => a.Partition.Name).ThenBy(a => a.Name).Select(b => new TimeZoneConfigurationItem
                {
                    PartitionName = b.Partition.Name,
                    PartitionId = b.PartitionId,
                    Name = b.Name,
                    TimeSpans = b.TimeSpans.Where(a => a.DeletedOn == null).OrderBy(a => a.DayOfWeekVal).ThenBy(a => a.StartTime).Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                    {
                        StartTime = c.StartTime,
                        EndTime = c.StopTime,
                        ModeRaw = c.TimeSpanStateVal,
                        DayOfWeekRaw = c.DayOfWeekVal
                    }).ToList()
                }).ToListAsync();
                        // User spans get both their day and their mode, with the mode text taken
                        // from the user mode enum.
                        foreach (var ptz in utz)
                        {
                            foreach (var ts in ptz.TimeSpans)
                            {
                                ts.DayOfWeek = (DayOfWeek) ts.DayOfWeekRaw;
                                ts.Mode = DescriptiveEnumHelper.GetDescriptionForEnum<UserTimeZoneMode>((UserTimeZoneMode) ts.ModeRaw);
                            }

                        }
                            return utz;
                // User holiday schedules follow the same holiday pattern, with spans ordered by
                // start time and no day.
                case TimeZoneType.UserHoliday: var uhtz = await db.HolidayUserGroupTimeZones.Include(a => a.TimeSpans).FilterSoftDeleted().FilterActorByPermission(session, Permissions.View_User_Holiday_TimeZones, Permissions.Reporting_Configuration).Where(a => validPartIds.Contains(a.PartitionId)).OrderBy(a => a.Partition.Name).ThenBy(a => a.Name).Select(b => new TimeZoneConfigurationItem
                {
                    PartitionName = b.Partition.Name,
                    PartitionId = b.PartitionId,
                    Name = b.Name,
                    TimeSpans = b.TimeSpans.Where(a => a.DeletedOn == null).OrderBy(a => a.StartTime).Select(c => new TimeZoneConfigurationItem.TimeZoneConfigurationItemSpan
                    {
                        StartTime = c.StartTime,
                        EndTime = c.StopTime,
                        ModeRaw = c.TimeSpanStateVal
                    }).ToList()
                }).ToListAsync();
                        // Only the mode is described here, using the user mode enum.
                        foreach (var ptz in uhtz)
                        {
                            foreach (var ts in ptz.TimeSpans)
                                ts.Mode = DescriptiveEnumHelper.GetDescriptionForEnum<UserTimeZoneMode>((UserTimeZoneMode) ts.ModeRaw);

                        }
                            return uhtz;
                // A type outside the six known values throws rather than returning an empty list.
                // This differs from GetReportName, which falls back to a generic title.
                default:
                    throw new InvalidOperationException("Invalid Time Zone Type Specified");
            }
        }
        /// <summary>
        /// Builds the table body and places it into the report wrapper. byWeek picks seven weekday
        /// columns or one holiday column. configItems must be grouped by partition name, as the
        /// query returns them; otherwise the same partition gets several sub-headers.
        /// </summary>
        private string GenerateHtmlContent<T>(string reportName, bool byWeek, params TimeZoneConfigurationItem[] configItems)
        {
            // The wrapper holds the [[[CONTENT]]] placeholder, which is replaced at the end with
            // the rows built here.
            var  reportBuilder = GetHTMLWrapper(reportName);
            
            var sb = new StringBuilder();
            sb.Append("<tr class='header'>");
            sb.Append("<th class='left'>" + Reporting.Column_TimeZone + "</td>");
            // The header order Sunday to Saturday matches the column index taken from each span's
            // numeric day value.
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
                // Holiday schedules have no weekdays, so all their spans go into this single
                // column.
                sb.Append("<th class='left'>" + Reporting.Content_HolidaySchedule + "</td>");
            }
            sb.Append("</tr>");

            // Starts as null, so the first item always writes a partition sub-header.
            string partName = null;
            foreach (var confItem in configItems)
            {
                // A sub-header row is written only when the partition name differs from the
                // previous item's. Partition and schedule names are HTML-encoded before output.
                if (confItem.PartitionName != partName)
                {
                    sb.Append("<tr class='sub-header'>");
                    sb.Append("<td colspan='10'>");
                    sb.Append(System.Net.WebUtility.HtmlEncode(confItem.PartitionName));
                    sb.Append("</td>");
                    sb.Append("</tr>");
                    partName = confItem.PartitionName;
                }


                // Each schedule gets one row: its name cell, then either seven day cells or one
                // holiday cell.
                sb.Append("<tr>");
                sb.Append("<td>" + System.Net.WebUtility.HtmlEncode(confItem.Name) + "</td>");
                if (byWeek)
                {
                    string lastDay = null;
                    StringBuilder thisDay = null;
                    // initDay stops the first day change from closing a cell that was never
                    // opened.
                    bool initDay = true;
                    // nextCol is the index of the next weekday column to be written.
                    int nextCol = 0;
                    foreach (var timeSpan in confItem.TimeSpans)
                    {
                        // A change of day closes the current cell and opens a new one. Spans on
                        // the same day stack in the same cell.
                        if (timeSpan.DayOfWeek.ToString() != lastDay)
                        {
                            lastDay = timeSpan.DayOfWeek.ToString();
                            if (!initDay)
                            {
                                thisDay.Append("</td>");
                                sb.Append(thisDay);
                            }

                            // Writes empty cells for the weekdays with no spans before this one.
                            // Example: spans on Monday (1) and Wednesday (3). Monday pads one
                            // empty Sunday cell and nextCol goes 0→2. Wednesday pads one empty
                            // Tuesday cell and nextCol goes 2→4. After the loop, columns 4 to 6
                            // get three empties, seven cells in total.
                            for (; nextCol < (int) timeSpan.DayOfWeek; nextCol++)
                                sb.Append("<td></td>");
                            // Counts the column that the new day cell occupies, so later padding
                            // starts after it.
                            nextCol++;
                            thisDay = new StringBuilder("<td>");
                            initDay = false;
                        }


                        // Each span shows its start and end in 24-hour HH:mm form, then the mode
                        // description on its own line.
                        thisDay.Append("<strong>" + timeSpan.StartTime.ToString("HH:mm") + "</strong>- <strong>" + timeSpan.EndTime.ToString("HH:mm") + "</strong><br/><span>" + timeSpan.Mode + "</span><br/>");
                    }
                    // thisDay stays null when the schedule has no spans, so only empty day cells
                    // are written for it. Otherwise this closes the last day cell, which the loop never
                    // closes.
                    if (thisDay != null)
                    {
                        thisDay.Append("</td>");
                        sb.Append(thisDay);
                    }
                    // Pads the remaining weekdays after the last day with spans, so every weekly
                    // row has exactly seven day cells. A schedule with no spans gets seven empty
                    // cells.
                    for (; nextCol < 7; nextCol++)
                        sb.Append("<td></td>");
                }
                else
                {
                    // Holiday spans are listed in start-time order inside one cell, with no
                    // grouping by day.
                    sb.Append("<td>");
                    foreach (var timeSpan in confItem.TimeSpans)
                        sb.Append("<strong>" + timeSpan.StartTime.ToString("HH:mm") + "</strong>- <strong>" + timeSpan.EndTime.ToString("HH:mm") + "</strong><br/><span>" + timeSpan.Mode + "</span><br/>");
                    sb.Append("</td>");
                }
                sb.Append("</tr>");
            }

            // The placeholder match ignores case under the current culture, so the wrapper's
            // marker may use any casing.
            return reportBuilder.Replace("[[[CONTENT]]]", sb.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }
        /// <summary>
        /// Maps a time-zone type to its localized report name. An unknown type gets the generic
        /// time-zone column label instead of an error.
        /// </summary>
        private string GetReportName(TimeZoneType type)
        {
            switch (type)
            {
                case TimeZoneType.Door: return Reporting.File_DoorTimeZoneConfig;
                case TimeZoneType.DoorHoliday: return Reporting.File_DoorHolidayTimeZoneConfig;
                case TimeZoneType.Floor: return Reporting.File_FloorTimeZoneConfig;
                case TimeZoneType.FloorHoliday: return Reporting.File_FloorHolidayTimeZoneConfig;
                case TimeZoneType.User: return Reporting.File_UserTimeZoneConfig;
                case TimeZoneType.UserHoliday: return Reporting.File_UserHolidayTimeZoneConfig;
                default: return Reporting.Column_TimeZone;
            }
        }
    }
}
