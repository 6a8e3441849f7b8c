/*
 * Turns report options into paged, filtered event rows. BuildRawQuery queries stored notifications
 * directly through their navigation properties and eager-loads related entities. BuildQuery reads
 * a flat report source, maps each entry to a stored notification and fills panel site names in
 * bulk through FillPanelSitesAsync. Both apply the same chain: date ranges, partitions, state
 * types, device kind, deletion status, the caller's filter and unique ids, then HandleOrderBy, a
 * count and Skip/Take paging. Rows are then loaded, optionally given metadata for the session's
 * administrator, projected in memory with the caller's selector, optionally post-processed and
 * wrapped in a ReportResponse.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.NCE;
using ProtectorNet.WebAPI.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.EntityFrameworkCore;
namespace ProtectorNet.Reports
{
    /// <summary>
    /// Stateless helpers; every method takes its database context and options as arguments, so
    /// calls share no state.
    /// </summary>
    public static class ReportHelpers
    {
        /// <summary>
        /// Builds one page of rows straight from StoredNotifications. Every filter is composed onto
        /// a single IQueryable, so nothing reaches the database until CountAsync and ToListAsync.
        /// The selector then runs over the loaded entities, after any metadata has been attached.
        /// </summary>
        public static async Task<ReportResponse<T>> BuildRawQuery<T>(IAdminSession adminSession, INotificationMetadataProcessor notificationMetadataProcessor,
        IRuleMetadataManager ruleMetadataManager, int[] partitionIds, MainDatabaseContext db, OldReportOptions options, Expression<Func<StoredNotification, T>> selector)
        {
            // An unresolvable zone name stops the call with InvalidOperationException before any
            // query is built or run.
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(options.TimeZone);
            if (tzInfo == null) throw new InvalidOperationException($"Timezone {options.TimeZone} is invalid");
            var query = db.StoredNotifications.Where(e => e.Id > 0);
            // A null StartAndEndDates uses the single inclusive StartDate to EndDate window;
            // otherwise the list of ranges is used instead.
            if (options.StartAndEndDates == null)
                query = db.StoredNotifications.Where(a => a.UtcTime >= options.StartDate && a.UtcTime <= options.EndDate);
            else
            {
                // Ranges are ORed, so a row matching any one of them passes: with ranges covering
                // days 1–2 and 10–11, a row from day 10 is kept and one from day 5 is not.
                var pred = PredicateBuilder.New<StoredNotification>();
                foreach (var range in options.StartAndEndDates)
                {
                    // Each loop iteration captures its own range variable, so every OR term keeps
                    // its own bounds.
                    pred = pred.Or(e => e.UtcTime >= range.StartDate && e.UtcTime <= range.EndDate);
                }
                query = query.Where(pred);
            }
            // An explicit partitionIds argument with at least one id wins over
            // options.PartitionIds. If neither is given, the query may still run with no partition
            // filter, but only when AffectedIds is non-empty; otherwise it throws.
            if (partitionIds != null && partitionIds.Count() > 0) query = query.Where(e => partitionIds.Contains(e.PartitionId));
            else if (options.PartitionIds != null) query = query.Where(e => options.PartitionIds.Contains(e.PartitionId));
            else if (options.AffectedIds.Count() == 0)
                throw new InvalidOperationException("At least one partition must be specified to run the query");
            // Each state type entry has the form "type|prefix|prefix...". Entries are ORed
            // together, so a row passes if it matches any one of them.
            if (options.StateTypes != null && options.StateTypes.Any())
            {
                var stateTypesClean = options.StateTypes.Select(a => a).ToList();
                var pr = PredicateBuilder.New<StoredNotification>();
                foreach (var stateType in options.StateTypes)
                {
                    // The text before the first '|' is the state type and is trimmed; each later
                    // piece is a StateVal prefix and is used as written, without trimming.
                    var split = stateType.Split('|').ToList();
                    string stateTypeClean = split[0].Trim();
                    split.RemoveAt(0);
                    // Example: "A|x|y" adds (StateType == "A" and StateVal starting with "x") OR
                    // (the same with "y"). A plain "A" matches every value of state type A.
                    if (split.Count > 0)
                    {
                        foreach (var value in split)
                        {
                            pr = pr.Or(e => e.StateType == stateTypeClean && e.StateVal.StartsWith(value));
                        }
                    } else
                    {
                        pr = pr.Or(e => e.StateType == stateTypeClean);
                    }
                }
                query = query.Where(pr);
            }
            // Unless deleted records are wanted, a row is dropped when its partition or any linked
            // entity on it has a DeletedOn value. A link that is null counts as not deleted.
            if (!options.IncludeDeletedRecords)
                query = query.Where(e => e.Partition.DeletedOn == null
                        && (e.ActionPlanNotification == null || e.ActionPlanNotification.ActionPlan.DeletedOn == null)
                        && (e.DoorNotification == null || e.DoorNotification.Door.DeletedOn == null)
                        && (e.ElevatorNotification == null || e.ElevatorNotification.Elevator.DeletedOn == null)
                        && (e.FloorNotification == null || e.FloorNotification.Floor.DeletedOn == null)
                        && (e.ReaderNotification == null || e.ReaderNotification.Reader.DeletedOn == null)
                        && (e.UserNotification == null || e.UserNotification.User.DeletedOn == null)
                        && (e.CardNotification == null || e.CardNotification.Card.DeletedOn == null)
                        && (e.PanelNotification == null || e.PanelNotification.Panel.DeletedOn == null)
                        && (e.AreaNotification == null || e.AreaNotification.Area.DeletedOn == null)
                        && (e.AlarmPartitionNotification == null || e.AlarmPartitionNotification.Partition.DeletedOn == null)
                        && (e.AlarmZoneNotification == null || e.AlarmZoneNotification.Zone.DeletedOn == null)
                        && (e.IntercomNotification == null || e.IntercomNotification.Intercom.DeletedOn == null)
                        && (e.ApartmentNotification == null || e.ApartmentNotification.Apartment.DeletedOn == null)
                        && (e.AdministratorNotification == null || e.AdministratorNotification.Administrator.DeletedOn == null));
            if (options.DeviceType != null)
            {
                // Of the device types, only Alerts narrows this query; any other value leaves it
                // as it is.
                switch (options.DeviceType)
                {
                    case ReportDeviceType.Alerts:
                        query = query.Where(a => a.AlertNotification != null);
                        // With AffectedIds, only alerts acknowledged by at least one of those
                        // administrator ids are kept.
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => a.AlertNotification.Acknowledgements.Any(e => options.AffectedIds.Contains(e.AdministratorId)));
                        break;
                }
            }
            // Loads these navigations together with the rows. Everything after ToListAsync,
            // including the metadata processor and the selector, works on the loaded objects
            // rather than on the database.
            query = query.Include(a => a.AlertNotification)
                .Include(a => a.AlertNotification.AlertRule)
                .Include(a => a.AlertNotification.Requirements)
                .ThenInclude(a => a.Administrator)
                .Include(a => a.AlertNotification.Requirements)
                .ThenInclude(a => a.RuleGroup)
                .Include(a => a.AlertNotification.Acknowledgements)
                .ThenInclude(a => a.Administrator)
                .Include(a => a.CameraNotificationAssociation)
                .Include(a => a.PanelNotification)
                .Include(a => a.PanelNotification.Panel)
                .Include(a => a.PanelNotification.Panel.Site)
                .Include(a => a.UserNotification)
                .Include(a => a.ReaderNotification)
                .Include(a => a.ReaderNotification.Reader)
                .Include(a => a.DoorNotification)
                .Include(a => a.DoorNotification.Door)
                .Include(a => a.CardNotification)
                .Include(a => a.CardNotification.Card)
                .Include(a => a.ElevatorNotification)
                .Include(a => a.ElevatorNotification.Elevator)
                .Include(a => a.FloorNotification)
                .Include(a => a.FloorNotification.Floor)
                .Include(a => a.InputNotification)
                .Include(a => a.InputNotification.Input)
                .Include(a => a.OutputNotification)
                .Include(a => a.OutputNotification.Output)
                .Include(a => a.MessageNotification)
                .Include(a => a.ActionPlanNotification)
                .Include(a => a.AreaNotification)
                .Include(a => a.IntercomNotification)
                .Include(a => a.ApartmentNotification)
                .Include(a => a.AdministratorNotification);
            // The caller's Filter runs after the built-in filters and before ordering, so whatever
            // it narrows is still counted and paged.
            if (options.Filter != null)
                query = options.Filter(query);
            // Once a UniqueIdFilter is set, rows without a UniqueId are excluded, and an empty
            // filter collection matches no rows.
            if (options.UniqueIdFilter != null)
                query = query.Where(e => e.UniqueId.HasValue
                && options.UniqueIdFilter.Contains(e.UniqueId.Value));
            // Ordering is applied before Skip and Take so that pages follow a defined order.
            query = HandleOrderBy(query, options.OrderBy);
            int totalRecords = 0;
            // The count covers every matching row, not just the page, because paging hasn't been
            // applied yet. With SkipCount it stays 0, and so does totalPages.
            if (!options.SkipCount)
                totalRecords = await query.CountAsync();
            int totalPages = 0;
            // Example: 45 rows with PageSize 20 gives ceil(2.25) = 3 pages. A null, zero or
            // negative PageSize with any rows reports a single page.
            if (totalRecords > 0)
                totalPages = options.PageSize > 0 ? (int)Math.Ceiling((double)totalRecords / options.PageSize.Value) : 1;
            // Pages are 1-based: CurrentPage 2 with PageSize 20 skips 20 rows and takes 20. A null
            // PageSize compares as false here, so the whole ordered set is loaded.
            if (options.PageSize > 0)
                query = query.Skip((options.CurrentPage - 1) * options.PageSize.Value).Take(options.PageSize.Value);
            if (options.ApplyMetaData)
            {
                var results = await query.ToListAsync();
                // Rules are fetched once for the tenant and reused for every row on the page.
                var rules = await ruleMetadataManager.GetRules(adminSession.TenantId);
                foreach (var item in results)
                {
                    var metadataResult = notificationMetadataProcessor.Process(adminSession.TenantId, rules, item);
                    // Only results keyed "_system" or by this administrator's id string are kept.
                    // Their values are flattened and deduplicated before being appended to the
                    // row's Metadata.
                    item.Metadata.AddRange(
                        metadataResult.Results.Where(e => e.Key == "_system" || e.Key == adminSession.AdministratorId.ToString()).SelectMany(e => e.Value).Distinct()
                    );
                }
                // Metadata is attached before projection so the selector can read it. The selector
                // runs through LINQ to Objects on the loaded list, not as SQL.
                var finalResult = results.AsQueryable().Select(selector).ToList();
                // PostProcess runs only when T derives from AccessHistory; T equal to
                // AccessHistory itself doesn't qualify. Rows are cast up, processed, then cast
                // back to T, so the returned list must hold T instances.
                if (options.PostProcess != null && typeof(T).IsSubclassOf(typeof(AccessHistory)))
                {
                    var processed = await options.PostProcess(finalResult.Cast<AccessHistory>().ToList());
                    finalResult = processed.Cast<T>().ToList();
                }
                // A missing PageSize is reported as -1.
                return new ReportResponse<T>(totalPages, options.CurrentPage, options.PageSize ?? -1, finalResult);
            }
            // Without metadata, the loaded rows go through the same projection and
            // post-processing.
            var data = await query.ToListAsync();
            var final = data.AsQueryable().Select(selector).ToList();
            if (options.PostProcess != null && typeof(T).IsSubclassOf(typeof(AccessHistory)))
            {
                var processed = await options.PostProcess(final.Cast<AccessHistory>().ToList());
                final = processed.Cast<T>().ToList();
            }
            return new ReportResponse<T>(totalPages, options.CurrentPage, options.PageSize ?? -1, final);
        }
        /// <summary>
        /// Maps request column names to sortable member names and chains the orderings in request
        /// order. The first recognized column starts the ordering, and later ones become
        /// tie-breakers through ThenBy or ThenByDescending.
        /// </summary>
        public static IQueryable<T> HandleOrderBy<T>(IQueryable<T> baseQuery, IEnumerable<OrderBy> orderBy)
        {
            bool first = true;
            IOrderedQueryable<T> orderedQuery = null;
            IQueryable<T> finalQuery;
            // When no ordering is requested, a constant key still yields an ordered query for Skip
            // and Take to work on; the order among rows is then left to the database.
            if (orderBy == null)
                finalQuery = baseQuery.OrderBy(e => 0);
            else
            {
                // Only these keys can be sorted on. Some map to another member: UserName sorts by
                // UserFirstName, and AlertPriority by the nested AlertRule.AlertPriority.
                var mapping = new Dictionary<string, string>
                {
                    { "DoorName", "DoorName" },
                    { "ReaderName", "ReaderName" },
                    { "ElevatorName", "ElevatorName" },
                    { "FloorName", "FloorName" },
                    { "UserName", "UserFirstName" },
                    { "SiteCode", "CardSiteCode" },
                    { "CardNumber", "CardNumber" },
                    { "InputName", "InputName" },
                    { "OutputName", "OutputName" },
                    { "ActionPlanName", "ActionPlanName" },
                    { "AlertPriority", "AlertRule.AlertPriority" },
                    { "AlertExpiry", "AlertNotification.ExpiresOn" },
                    { "ChangedOn", "ChangedOn" },
                    { "Administrator", "Administrator" },
                    { "LocalTime", "LocalTime" },
                    { "Date", "Date" },
                    { "UtcTime", "UtcTime" },
                };
                foreach (var e in orderBy)
                {
                    // Unknown columns are skipped, and first stays true until a mapped column is
                    // seen, so orderedQuery is never used while it is still null. Example: [Foo,
                    // UserName descending, Date] gives
                    // OrderByDescending("UserFirstName").ThenBy("Date").
                    if (!mapping.ContainsKey(e.Column)) continue;
                    var column = mapping[e.Column];
                    orderedQuery = e.Descending
                        ? (first ? baseQuery.OrderByDescending(column) : orderedQuery.ThenByDescending(column))
                        : (first ? baseQuery.OrderBy(column) : orderedQuery.ThenBy(column));
                    first = false;
                }
                // If every requested column was unknown, the constant-key fallback applies.
                if (orderedQuery == null)
                    finalQuery = baseQuery.OrderBy(e => 0);
                else
                    finalQuery = orderedQuery;
            }
            return finalQuery;
        }


        /// <summary>
        /// Runs the same pipeline as BuildRawQuery, but over a flat report source whose entries
        /// carry ids and DeletedOn values as columns. Loaded entries are mapped to
        /// StoredNotification, given panel site names and passed to PreProcess before metadata and
        /// projection.
        /// </summary>
        public static async Task<ReportResponse<T>> BuildQuery<T>(IAdminSession adminSession, INotificationMetadataProcessor notificationMetadataProcessor,
        IRuleMetadataManager ruleMetadataManager, int[] partitionIds, MainDatabaseContext db, ReportOptions options, Expression<Func<StoredNotification, T>> selector)
        {
            TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(options.TimeZone);
            if (tzInfo == null) throw new InvalidOperationException($"Timezone {options.TimeZone} is invalid");
            // When deleted records are excluded, rows come from Report; when they are included,
            // rows come from ReportDeleted.
            IQueryable<IReportEntry> query = !options.IncludeDeletedRecords ? db.Report.AsQueryable() : db.ReportDeleted;
            if (options.StartAndEndDates == null)
                query = query.Where(a => a.UtcTime >= options.StartDate && a.UtcTime <= options.EndDate);
            else
            {
                var pred = PredicateBuilder.New<IReportEntry>();
                foreach (var range in options.StartAndEndDates)
                {
                    pred = pred.Or(e => e.UtcTime >= range.StartDate && e.UtcTime <= range.EndDate);
                }
                query = query.Where(pred);
            }
            // Same precedence as in BuildRawQuery: the argument first, then options.PartitionIds,
            // and otherwise AffectedIds must be non-empty.
            if (partitionIds != null && partitionIds.Count() > 0) query = query.Where(e => partitionIds.Contains(e.PartitionId));
            else if (options.PartitionIds != null) query = query.Where(e => options.PartitionIds.Contains(e.PartitionId));
            else if (options.AffectedIds.Count() == 0)
                throw new InvalidOperationException("At least one partition must be specified to run the query");
            if (options.StateTypes != null && options.StateTypes.Any())
            {
                var stateTypesClean = options.StateTypes.Select(a => a).ToList();
                var pr = PredicateBuilder.New<IReportEntry>();
                foreach (var stateType in options.StateTypes)
                {
                    // Same format as in BuildRawQuery: the trimmed type comes before the first '|'
                    // and untrimmed StateVal prefixes follow it.
                    var split = stateType.Split('|').ToList();
                    string stateTypeClean = split[0].Trim();
                    split.RemoveAt(0);
                    if (split.Count > 0)
                    {
                        foreach (var value in split)
                        {
                            pr = pr.Or(e => e.StateType == stateTypeClean && e.StateVal.StartsWith(value));
                        }
                    }
                    else
                    {
                        pr = pr.Or(e => e.StateType == stateTypeClean);
                    }
                }
                query = query.Where(pr);
            }
       
            // Each device type keeps rows whose matching id column is set and, when AffectedIds is
            // given, narrows the result to those ids.
            if (options.DeviceType != null)
            {
                switch (options.DeviceType)
                {
                    case ReportDeviceType.ActionPlans:
                        query = query.Where(a => a.ActionPlanId != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.ActionPlanId!.Value));
                        break;
                    case ReportDeviceType.Users:
                        query = query.Where(a => a.UserId != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.UserId!.Value));
                        break;
                    case ReportDeviceType.Doors:
                        query = query.Where(a => a.DoorId != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.DoorId!.Value));
                        break;
                    case ReportDeviceType.Floors:
                        query = query.Where(a => a.FloorId != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.FloorId!.Value));
                        break;
                    case ReportDeviceType.Inputs:
                        query = query.Where(a => a.InputId != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.InputId!.Value));
                        break;
                    case ReportDeviceType.Outputs:
                        query = query.Where(a => a.OutputId != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.OutputId!.Value));
                        break;
                    case ReportDeviceType.Elevators:
                        query = query.Where(a => a.ElevatorId != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.ElevatorId!.Value));
                        break;
                    // RENBELIXAlarm keeps rows tied to either an alarm partition or an alarm zone.
                    case ReportDeviceType.RENBELIXAlarm:
                        query = query.Where(a => a.AlarmPartitionId != null || a.AlarmZoneId != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.AlarmPartitionId!.Value));
                        break;
                    case ReportDeviceType.Camera:
                        // Two queries run immediately to turn the cameras' associations into
                        // device keys such as "Door::12" and "Elevator::7". The main query then
                        // matches these keys against CameraAssociationDevice.
                        var devices = await db.CameraAssociations.Where(a => options.AffectedIds.Contains(a.CameraId! ) && a.Door != null).Select(e => "Door::" + e.DoorId).ToListAsync();
                        devices.AddRange(await db.CameraAssociations.Where(a => options.AffectedIds.Contains(a.CameraId!) && a.ElevatorId != null).Select(e => "Elevator::" + e.ElevatorId).ToListAsync());
                        // A row passes if it names one of the cameras directly or belongs to a
                        // device associated with one of them.
                        query = query.Where(e => (e.CameraId.HasValue && options.AffectedIds.Contains(e.CameraId.Value)) ||
                        (e.CameraAssociationDevice != null && devices.Contains(e.CameraAssociationDevice!)));
                        break;
                }
            }
            // Deletion is checked here through flat DeletedOn columns, and a row is kept only when
            // all of them are null.
            if (!options.IncludeDeletedRecords)
                query = query.Where(e => e.PartitionDeletedOn == null
                && (e.ActionPlanDeletedOn == null) && (e.DoorDeletedOn == null) && (e.ElevatorDeletedOn == null) && (e.FloorDeletedOn == null)
                && (e.ReaderDeletedOn == null) && (e.UserDeletedOn == null) && (e.CardDeletedOn == null) && (e.PanelDeletedOn == null)
                && (e.AreaDeletedOn == null) && (e.AlarmPartitionDeletedOn == null) && (e.AlarmZoneDeletedOn == null) && (e.IntercomDeletedOn == null)
                && (e.ApartmentDeletedOn == null) && (e.AdministratorDeletedOn == null));
            if (options.Filter != null)
                query = options.Filter(query);
            if (options.UniqueIdFilter != null)
                query = query.Where(e => e.UniqueId.HasValue
                && options.UniqueIdFilter.Contains(e.UniqueId.Value));
            query = HandleOrderBy(query, options.OrderBy);
            int totalRecords = 0;
            if (!options.SkipCount)
                totalRecords = await query.CountAsync();
            int totalPages = 0;
            if (totalRecords > 0)
                totalPages = options.PageSize > 0 ? (int)Math.Ceiling((double)totalRecords / options.PageSize.Value) : 1;
            if (options.PageSize > 0)
                query = query.Skip((options.CurrentPage - 1) * options.PageSize.Value).Take(options.PageSize.Value);
            if (options.ApplyMetaData)
            {
                List<IReportEntry> results = await query.ToListAsync();

                // Entries are turned into StoredNotification objects so that the metadata
                // processor, PreProcess and the selector work on the same type as in
                // BuildRawQuery.
                var data = results.Select(e => ReportMapper.ToStoredNotification(e)).ToList();
                // Site names are filled in before PreProcess and the selector, so both see them.
                await FillPanelSitesAsync(db, data);
                // PreProcess is synchronous and receives the mapped list itself before metadata is
                // applied and rows are projected.
                options.PreProcess?.Invoke(data);
                var rules = await ruleMetadataManager.GetRules(adminSession.TenantId);
                foreach (var item in data)
                {
                    // Uses the same tenant rules fetched once above; results are then kept only
                    // for "_system" or this administrator.
                    var metadataResult = notificationMetadataProcessor.Process(adminSession.TenantId, rules, item);
                    item.Metadata.AddRange(
                        metadataResult?.Results.Where(e => e.Key == "_system" || e.Key == adminSession.AdministratorId.ToString()).SelectMany(e => e.Value).Distinct()
                    );
                }
                // Projection runs in memory over the mapped objects, after metadata and
                // pre-processing.
                var finalResult = data.AsQueryable().Select(selector).ToList();
                if (options.PostProcess != null && typeof(T).IsSubclassOf(typeof(AccessHistory)))
                {
                    var processed = await options.PostProcess(finalResult.Cast<AccessHistory>().ToList());
                    finalResult = processed.Cast<T>().ToList();
                }
                return new ReportResponse<T>(totalPages, options.CurrentPage, options.PageSize ?? -1, finalResult);
            }
            // Even without metadata, entries are still mapped, given site names and pre-processed
            // before projection.
            var entries = await query.ToListAsync();

            var final = entries.Select(e => ReportMapper.ToStoredNotification(e)).ToList();
            await FillPanelSitesAsync(db, final);
            options.PreProcess?.Invoke(final);
            var result = final.AsQueryable().Select(selector).ToList();
            if (options.PostProcess != null && typeof(T).IsSubclassOf(typeof(AccessHistory)))
            {
                var processed = await options.PostProcess(result.Cast<AccessHistory>().ToList());
                result = processed.Cast<T>().ToList();
            }
            return new ReportResponse<T>(totalPages, options.CurrentPage, options.PageSize ?? -1, result);
        }

        // Batch lookups to avoid per-row subqueries (N+1) for panel site names.
        // Collect unique panel & alarm-panel IDs on the page, run 2 Dictionary-keyed queries,
        // and attach in memory.
        private static async Task FillPanelSitesAsync(MainDatabaseContext db, List<StoredNotification> rows)
        {
            // Only rows whose panel navigation is loaded contribute ids, and Distinct keeps each
            // id once in the lookup list.
            var doorPanels = rows
                .Where(e => e.PanelNotification?.Panel != null)
                .Select(e => e.PanelNotification!.PanelId)
                .Distinct()
                .ToList();
            var alarmPanels = rows
                .Where(e => e.AlarmPanelNotification?.Panel != null)
                .Select(e => e.AlarmPanelNotification!.AlarmPanelId)
                .Distinct()
                .ToList();

            // An empty id list skips the database round trip and uses an empty dictionary instead.
            var doorSites = doorPanels.Count == 0
                ? new Dictionary<int, string?>()
                : await db.Panels
                    .Where(e => doorPanels.Contains(e.Id))
                    .Select(e => new { e.Id, Site = (string?)e.Site.Name })
                    .ToDictionaryAsync(e => e.Id, e => e.Site);

            var alarmSites = alarmPanels.Count == 0
                ? new Dictionary<int, string?>()
                : await db.AlarmPanels
                    .Where(e => alarmPanels.Contains(e.Id))
                    .Select(e => new { e.Id, Site = (string?)e.Site.Name })
                    .ToDictionaryAsync(e => e.Id, e => e.Site);

            // A panel's Site is replaced only when its id was found with a non-null name;
            // otherwise the Site it was loaded with stays. Example: a panel whose lookup returns a
            // name gets a new Site built from it, while a panel whose site name is null keeps what
            // it had.
            foreach (var row in rows)
            {
                var door = row.PanelNotification?.Panel;
                if (door != null && doorSites.TryGetValue(row.PanelNotification!.PanelId, out var ds) && ds != null)
                    door.Site = new Site(ds, null, null);

                // Alarm panels follow the same rule, using the separate alarm-panel lookup keyed
                // by AlarmPanelId.
                var alarm = row.AlarmPanelNotification?.Panel;
                if (alarm != null && alarmSites.TryGetValue(row.AlarmPanelNotification!.AlarmPanelId, out var asite) && asite != null)
                    alarm.Site = new Site(asite, null, null);
            }
        }
    }
}
