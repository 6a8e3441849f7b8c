/*
 * Serves two dashboard endpoints for an authenticated admin session; each gets the session and a
 * tenant database from the base class and disposes the database in a finally block. QueryStatistic
 * returns one count chosen by the route value, with soft-delete and permission filters on each
 * entity set. SummaryReport reads numbered dataset query parameters and parses each with
 * SummaryDataset.Parse into partition, device and notification filters. It combines these filters
 * with LinqKit predicates over stored notifications from the admin's visible partitions within the
 * time window. Each dataset's matches are loaded, grouped in memory into time buckets and written
 * into a zero-filled SummaryReportResponse row, oldest bucket first.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.DashboardService;

/// <summary>
/// Any one of the three listed authentication schemes can authenticate a request.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class DashboardWidgetService : SydeRo
{
    /// <summary>
    /// Supplies the live connection state; it is used only for the online-panel count.
    /// </summary>
    private readonly IPanelStateManager _panelStateManager;

    public DashboardWidgetService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IPanelStateManager panelStateManager) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _panelStateManager = panelStateManager;
    }

    [HttpGet("/api/Dashboards/Statistics/{type}")]
    public async Task<IActionResult> QueryStatistic([FromRoute] StatisticType type)
    {
        // The session supplies the tenant and permissions that every count below is filtered by.
        var session = await GetAdminSession();
        var db = await GetDb();
        try
        {
            // A type not handled by the switch leaves the response at 0.
            var value = 0;
            switch (type)
            {
                case StatisticType.UserCount:
                    // Users are reached through partition membership links, so a user is counted
                    // only through a non-deleted partition link that the session may read or
                    // manage. Distinct counts a user in several partitions once, e.g. one user
                    // linked to partitions 1 and 2 counts as 1.
                    value =  await db.Partitions
                        .FilterSoftDeleted()
                        .SelectMany(e => e.Users)
                        .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Dashboards)
                        .Select(e => e.User)
                        .FilterSoftDeleted()
                        .Distinct()
                        .CountAsync();
                    break;
                case StatisticType.PartitionCount:
                    // Counts the session's own partition list instead of running a database query.
                    value =  (await session.GetPartitions()).Count();
                    break;
                case StatisticType.PanelCount:
                    value = await db.Panels
                        .FilterSoftDeleted()
                        .FilterActorByPermission(session, Permissions.View_Dashboards)
                        .CountAsync();
                    break;

                case StatisticType.DoorCount:
                    // Doors and elevators go through FilterDevicesByPermission with their panel
                    // type, not the actor-level filter used for panels, action plans and cameras.
                    value = await db.Doors
                        .FilterSoftDeleted()
                        .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Dashboards)
                        .CountAsync();
                    break;

                case StatisticType.ElevatorCount:
                    value = await db.Elevators
                        .FilterSoftDeleted()
                        .FilterDevicesByPermission<Elevator, ElevatorPanel>(session,
                            Permissions.View_Dashboards)
                        .CountAsync();
                    break;

                case StatisticType.ActionPlanCount:
                    value = await db.ActionPlans
                        .FilterSoftDeleted()
                        .FilterActorByPermission(session, Permissions.View_Dashboards)
                        .CountAsync();
                    break;

                case StatisticType.CameraCount:
                    value = await db.AllCameras
                        .FilterSoftDeleted()
                        .FilterActorByPermission(session, Permissions.View_Dashboards)
                        .CountAsync();
                    break;

                case StatisticType.OnlinePanels:
                    // Taken from the panel state manager for the session's tenant, not from the
                    // database, so the soft-delete and permission filters above do not apply.
                    value = (await _panelStateManager.Connected(session.TenantId)).Count();
                    break;
            }

            return Ok(new GenericFindResponse<int>(value));
        }
        finally
        {
            // Runs whether the count succeeds or throws; the null check covers a GetDb that
            // returned nothing.
            db?.Dispose();
        }
    }

    [HttpGet("/api/Reports/Summary")]
    public async Task<IActionResult> SummaryReport([FromQuery] SummaryTimescale timescale, [FromQuery] string timeZone)
    {
        var session = await GetAdminSession();
        var db = await GetDb();
        try
        {
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(timeZone);
            var zone = tzInfo ?? TimeZoneInfo.Utc;
            // now is fixed once and is the reference point for every bucket key below.
            var now = DateTime.UtcNow;
            var localToday = TimeZoneInfo.ConvertTimeFromUtc(now, zone).Date;
            // Start of the reporting window. Monthly and Yearly use calendar arithmetic, so a
            // month back can be 28 to 31 days. A timescale outside these five throws here, before
            // any query runs.
            var time = timescale switch
            {
                SummaryTimescale.Hourly => DateTime.UtcNow.AddHours(-1),
                SummaryTimescale.Daily => DateTime.UtcNow.AddHours(-24),
                SummaryTimescale.Weekly => DateTime.UtcNow.AddHours(-168),
                SummaryTimescale.Monthly => DateTime.UtcNow.AddMonths(-1),
                SummaryTimescale.Yearly => DateTime.UtcNow.AddYears(-1)
            };

            // IDs of non-deleted partitions the session may read, read access forms for or manage.
            // They are loaded first so the notification query can filter with Contains, which EF
            // Core translates into an IN list.
            var possiblePartitions = await db.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.View_Dashboards)
                .Select(e => e.Id)
                .ToListAsync();
            
            // Base query shared by all datasets: notifications of the session's customer, in
            // visible partitions, newer than the window start. Each dataset adds its own predicate
            // on top.
            var query = db.StoredNotifications
                .Include(e => e.DoorNotification)
                .Where(e => possiblePartitions.Contains(e.PartitionId) && e.CustomerId == session.CustomerId && e.UtcTime > time);

            // Datasets come from query keys starting with dataset, compared case-insensitively,
            // and are ordered by the integer after the seven-letter prefix, so dataset2 precedes
            // dataset10. A non-numeric suffix makes int.Parse throw. Only the first value of each
            // key is used, with its first and last characters removed before parsing.
            var datasets = Request.Query.Where(e => e.Key.ToLower().StartsWith("dataset"))
                .OrderBy(e => int.Parse(e.Key.Substring(7)))
                .Select(e => SummaryDataset.Parse(e.Value.First().Substring(1, e.Value.First().Length - 2))).ToList();
            // Number of buckets per timescale; it sets the length of each result row and maps
            // group keys to row positions.
            var scales = new Dictionary<SummaryTimescale, int>
            {
                { SummaryTimescale.Hourly, 60 },
                { SummaryTimescale.Daily, 24 },
                { SummaryTimescale.Weekly, 7 },
                { SummaryTimescale.Monthly, 30 },
                { SummaryTimescale.Yearly, 12 }
            };
            // One zero-filled row per dataset, so buckets with no notifications report 0.
            var result = new SummaryReportResponse(datasets.Count(), scales[timescale]);
            for (var i = 0; i < datasets.Count; i++)
            {
                var summary = datasets.ElementAt(i);
                // Starts as true, so a dataset with no filters matches every row of the base
                // query; e.g. an empty dataset counts all visible notifications in the window.
                var expression = PredicateBuilder.New<StoredNotification>(true);

                // Partitions section
                if (summary.Partitions.Count > 0)
                    expression = expression.And(e => summary.Partitions.Contains(e.PartitionId));

                // Devices section
                var devicePr = PredicateBuilder.New<StoredNotification>(false);
                // Device filters are ORed: a notification matches if it belongs to any listed
                // device of any listed type. Each case copies the IDs into a local array that the
                // lambda captures. Keys that match no case add nothing.
                foreach (var deviceType in summary.Devices.Keys)
                    switch (deviceType)
                    {
                        case "Door":
                            var doorIds = summary.Devices[deviceType].ToArray();
                            devicePr = devicePr.Or(e => e.DoorNotification != null && doorIds.Contains(e.DoorNotification.DoorId));
                            break;
                        case "User":
                            var userIds = summary.Devices[deviceType].ToArray();
                            devicePr = devicePr.Or(e => e.UserNotification != null && userIds.Contains(e.UserNotification.UserId));
                            break;
                        case "Panel":
                            var panelIds = summary.Devices[deviceType].ToArray();
                            devicePr = devicePr.Or(e => e.PanelNotification != null && panelIds.Contains(e.PanelNotification.PanelId));
                            break;
                        case "Elevator":
                            var elevatorIds = summary.Devices[deviceType].ToArray();
                            devicePr = devicePr.Or(e => e.ElevatorNotification != null && elevatorIds.Contains(e.ElevatorNotification.ElevatorId));
                            break;
                        case "Floor":
                            var floorIds = summary.Devices[deviceType].ToArray();
                            devicePr = devicePr.Or(e => e.FloorNotification != null && floorIds.Contains(e.FloorNotification.FloorId));
                            break;
                        case "Reader":
                            var readerIds = summary.Devices[deviceType].ToArray();
                            devicePr = devicePr.Or(e => e.ReaderNotification != null && readerIds.Contains(e.ReaderNotification.ReaderId));
                            break;
                        case "ActionPlan":
                            var actionPlanId = summary.Devices[deviceType].ToArray();
                            devicePr = devicePr.Or(e => e.ActionPlanNotification != null && actionPlanId.Contains(e.ActionPlanNotification.ActionPlanId));
                            break;
                        case "Input":
                            var inputIds = summary.Devices[deviceType].ToArray();
                            devicePr = devicePr.Or(e => e.InputNotification != null && inputIds.Contains(e.InputNotification.InputId));
                            break;
                        case "Output":
                            var outputIds = summary.Devices[deviceType].ToArray();
                            devicePr = devicePr.Or(e => e.OutputNotification != null && outputIds.Contains(e.OutputNotification.OutputId));
                            break;
                        case "AlarmPanel":
                            var alarmIds = summary.Devices[deviceType].ToArray();
                            devicePr = devicePr.Or(e => e.AlarmPanelNotification != null && alarmIds.Contains(e.AlarmPanelNotification.AlarmPanelId));
                            break;
                        case "AlarmPartition":
                            var alarmPartitionIds = summary.Devices[deviceType].ToArray();
                            devicePr = devicePr.Or(e => e.AlarmPartitionNotification != null && alarmPartitionIds.Contains(e.AlarmPartitionNotification.AlarmPartitionId));
                            break;
                        case "AlarmZone":
                            var alarmZoneIds = summary.Devices[deviceType].ToArray();
                            devicePr = devicePr.Or(e => e.AlarmZoneNotification != null && alarmZoneIds.Contains(e.AlarmZoneNotification.AlarmZoneId));
                            break;
                    }

                // The device predicate starts as false, so it is added only when device keys
                // exist. If every key is unrecognized, it stays false and the dataset matches
                // nothing.
                if (summary.Devices.Count > 0)
                    expression = expression.And(devicePr);

                // Notifications section
                var notPr = PredicateBuilder.New<StoredNotification>(false);
                // Notification filters are ORed across types. Within a type, each listed value
                // must match the start of StateVal, and a type with no values matches any state.
                // E.g. d with open and denied matches StateType d whose StateVal starts with open
                // or with denied.
                foreach (var notType in summary.Notifications.Keys)
                {
                    var stateVals = summary.Notifications[notType];
                    if (stateVals.Count > 0)
                        foreach (var value in stateVals)
                            notPr = notPr.Or(e => e.StateType == notType && e.StateVal.StartsWith(value));
                    else notPr = notPr.Or(e => e.StateType == notType);
                }

                // As with devices, an empty notification map must not add the starting false
                // condition.
                if (summary.Notifications.Count > 0)
                    expression = expression.And(notPr);

                // Each dataset runs its own query and loads its matches into memory; the grouping
                // by elapsed time below runs client-side.
                var final = await query.Where(expression).ToListAsync();

                // Keys are whole units elapsed before now: minutes for Hourly, hours for Daily,
                // days between dates for Weekly and Monthly, and 30-day blocks for Yearly. E.g. on
                // Daily an event 2.5 hours old has TotalHours 2.5 and key 2.
                IEnumerable<IGrouping<double, StoredNotification>> groupQuery;
                switch (timescale)
                {
                    case SummaryTimescale.Hourly:
                        groupQuery = final.GroupBy(e => Math.Floor((now - e.UtcTime).TotalMinutes));
                        break;
                    case SummaryTimescale.Daily:
                        groupQuery = final.GroupBy(e => Math.Floor((now - e.UtcTime).TotalHours));
                        break;
                    case SummaryTimescale.Weekly:
                        groupQuery = final.GroupBy(e => Math.Floor((localToday - TimeZoneInfo.ConvertTimeFromUtc(e.UtcTime, zone).Date).TotalDays));
                        break;
                    case SummaryTimescale.Monthly:
                        groupQuery = final.GroupBy(e => Math.Floor((localToday - TimeZoneInfo.ConvertTimeFromUtc(e.UtcTime, zone).Date).TotalDays));
                        break;
                    case SummaryTimescale.Yearly:
                        groupQuery = final.GroupBy(e => Math.Floor((localToday - TimeZoneInfo.ConvertTimeFromUtc(e.UtcTime, zone).Date).TotalDays / 30));
                        break;
                    default:
                        // Not reached for any value the window switch accepted, since that switch
                        // already throws on anything else.
                        throw new ArgumentOutOfRangeException(nameof(timescale));
                }

                // Maps each bucket key to the number of notifications in it.
                var datasetResult = groupQuery.Select(e => new { Key = e.Key, Count = e.Count() }).OrderBy(e => e.Key)
                    .ToDictionary(k => k.Key, k => k.Count);

                foreach (var data in datasetResult)
                {
                    // Row i of the response belongs to dataset i in query-key order.
                    var dataset = result.Results.ElementAt(i);
                    var key = (int) data.Key;
                    // On the hourly scale, a key of -60 or lower is raised by 60 before mapping,
                    // e.g. -60 becomes 0.
                    if (key <= -60 && timescale == SummaryTimescale.Hourly) key += 60;
                    // The newest bucket goes last: key 0 maps to row scale-1. E.g. Daily key 2
                    // gives row 24-2-1 = 21.
                    var row = scales[timescale] - key - 1;
                    // Keys outside the row range are dropped. On Weekly, key 7 gives row -1, and a
                    // key of -1 from a time after now gives row 7, past the end.
                    if (row >= 0 && row < dataset.Count)
                        dataset[row] = data.Value;
                }
            }

            return Ok(result);
        }
        finally
        {
            // Runs on every path, including a parse or query exception thrown inside the loop.
            db?.Dispose();
        }
    }
}

/// <summary>
/// Filter spec for one chart series: partition IDs, device IDs per type name, and notification
/// types with optional state-value prefixes. Every collection starts empty, which the report treats
/// as no filter.
/// </summary>
public class SummaryDataset
{
    public List<int> Partitions { get; set; } = new();

    public Dictionary<string, List<int>> Devices { get; set; } = new();

    public Dictionary<string, List<string>> Notifications { get; set; } = new();
    
    /// <summary>
    /// Parses comma-separated sections: P: lists partition IDs, N: gives a notification type
    /// followed by its state values, and any other section is a device type followed by its IDs,
    /// with | between items. E.g. P:1|2,Door:3|4,N:d|open yields partitions 1 and 2, doors 3 and 4,
    /// and type d with value open. A non-integer ID makes int.Parse throw.
    /// </summary>
    public static SummaryDataset Parse(string dataset)
    {
        var sections = dataset?.Split(",");
        var result = new SummaryDataset();

        // An empty string returns an empty dataset, which matches all notifications of the base
        // query.
        if (string.IsNullOrEmpty(dataset))
            return result;

        foreach (var section in sections)
            if (section.StartsWith("P:"))
            {
                // A later P: section replaces an earlier one instead of adding to it.
                result.Partitions = section.Substring(2).Split("|").Select(int.Parse).ToList();
            }
            else if (section.StartsWith("N:"))
            {
                //example: N:d|open|denied
                var notifications = section.Substring(2).Split("|").ToList();
                // Only the type name is trimmed; state values are kept as written. A repeated type
                // replaces its earlier values.
                var type = notifications[0].Trim();
                notifications.RemoveAt(0);
                result.Notifications[type] = notifications;
            }
            else
            {
                //example: Door:1|2|3|121
                var subSection = section.Split(":");
                // Dictionary.Add throws when a device type is given twice, and a section without a
                // colon throws when subSection[1] is read.
                result.Devices.Add(subSection[0], subSection[1].Split("|").Select(int.Parse).ToList());
            }

        return result;
    }
}

public class SummaryReportResponse
{
    /// <summary>
    /// Leaves Results as the empty list from its initializer.
    /// </summary>
    public SummaryReportResponse()
    {
        
    }
    /// <summary>
    /// Builds one row of scale zeros per dataset; e.g. 2 datasets on Daily give two lists of 24
    /// zeros.
    /// </summary>
    public SummaryReportResponse(int datasets, int scale)
    {
        Results = new List<List<int>>();
        for (var i = 0; i < datasets; i++) Results.Add(Enumerable.Repeat(0, scale).ToList());
    }
    public List<List<int>> Results { get; set; } = new();
}

public class StatisticData
{
    public int Value { get; set; }
}

/// <summary>
/// Both lists start empty rather than null.
/// </summary>
public class AccessData
{
    public List<int> AccessGranted { get; set; } = new();

    public List<int> AccessDenied { get; set; } = new();
}
