/*
 * Builds paged report data over stored notifications for an admin session. BuildQuery narrows the
 * notification table by UTC date range, partitions, state filters, soft-deletion and device type.
 * It then eager-loads related entities through BuildIncludes, applies the caller's extra filter
 * and sorts through HandleOrderBy before counting and paging. When metadata is requested, the page
 * is loaded into memory, each row gets its notification text lines from the metadata processor,
 * and only then is the selector projected. Otherwise the selector runs as part of the database
 * query.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.NCE;
using ProtectorNet.WebAPI.Common;
using System.Linq.Expressions;
using static ProtectorNet.WebServices.ReportsService;

namespace ProtectorNet.WebServices
{
    public static class ReportHelpers
    {
        /// <summary>
        /// Returns one page of projected rows plus the page count. The filters are applied in a
        /// fixed order, and the count is taken after the caller's Filter and before Skip/Take. That
        /// way totalPages reflects every filter but not the paging. The selector is applied last,
        /// so it can read navigation properties loaded by BuildIncludes and, with ApplyMetaData,
        /// the Metadata added in memory.
        /// </summary>
        public static async Task<ReportResponse<T>> BuildQuery<T>(IAdminSession adminSession,
            INotificationMetadataProcessor notificationMetadataProcessor, IRuleMetadataManager ruleMetadataManager,
            int[] partitionIds, MainDatabaseContext db, ReportOptions options, Expression<Func<StoredNotification, T>> selector)
        {
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(options.TimeZone);
            // The name must resolve to a known time zone, or the call fails before any query is
            // built.
            if (tzInfo == null) throw new InvalidOperationException($"Timezone {options.TimeZone} is invalid");

            // StartDate and EndDate are both inclusive and are compared directly against UtcTime.
            var query = db.StoredNotifications.Where(a => a.UtcTime >= options.StartDate && a.UtcTime <= options.EndDate);

            // Both partition lists can apply at once; each adds its own Where, so a row must be in
            // both lists (an intersection), not in either one.
            if ((options.PartitionIds?.Count ?? 0) > 0) query = query.Where(e => options.PartitionIds.Contains(e.PartitionId));
            if (partitionIds != null && partitionIds.Any()) query = query.Where(e => partitionIds.Contains(e.PartitionId));

            // Each entry has the form "StateType|value|value". For example, "Door|Open|Closed"
            // matches rows with StateType "Door" whose StateVal starts with "Open" or "Closed". A
            // bare "Door" matches every state of that type. All entries are OR-ed together into a
            // single predicate.
            if (options.StateTypes != null && options.StateTypes.Any())
            {
                // The LinqKit predicate starter gains one Or clause per entry or value. The list
                // is known to be non-empty here, so at least one clause is always added before the
                // Where below.
                var pr = PredicateBuilder.New<StoredNotification>();

                foreach (var stateType in options.StateTypes)
                {
                    var split = stateType.Split('|').ToList();
                    // Only this first segment is trimmed; the later values are used exactly as
                    // split, spaces included, as StartsWith prefixes.
                    var stateTypeClean = split[0].Trim(); // First value is the stateType in all cases
                    split.RemoveAt(0);

                    // Any remaining values are the set of valid states this stateType can be set to
                    if (split.Count > 0)
                    {
                        // stateTypeClean and value are fresh variables each iteration, so each Or
                        // clause captures its own pair rather than the last one.
                        foreach (var value in split) pr = pr.Or(e => e.StateType == stateTypeClean && e.StateVal.StartsWith(value));
                    }
                    else pr = pr.Or(e => e.StateType == stateTypeClean);
                }

                query = query.Where(pr);
            }

            if (!options.IncludeDeletedRecords)
            {
                // Keeps a row only if its partition is not soft-deleted and, for each linked
                // entity kind, either there is no link of that kind or the linked entity is not
                // soft-deleted. A row with no links at all passes as long as its partition is
                // live.
                query = query.Where(e => e.Partition.DeletedOn == null && (e.ActionPlanNotification == null || e.ActionPlanNotification.ActionPlan.DeletedOn == null)
                    && (e.DoorNotification == null || e.DoorNotification.Door.DeletedOn == null) && (e.ElevatorNotification == null || e.ElevatorNotification.Elevator.DeletedOn == null) && (e.FloorNotification == null || e.FloorNotification.Floor.DeletedOn == null) && (e.ReaderNotification == null || e.ReaderNotification.Reader.DeletedOn == null) && (e.UserNotification == null || e.UserNotification.User.DeletedOn == null) && (e.CardNotification == null || e.CardNotification.Card.DeletedOn == null) && (e.PanelNotification == null || e.PanelNotification.Panel.DeletedOn == null) && (e.AreaNotification == null || e.AreaNotification.Area.DeletedOn == null) && (e.AlarmPartitionNotification == null || e.AlarmPartitionNotification.Partition.DeletedOn == null)
                    && (e.AlarmZoneNotification == null || e.AlarmZoneNotification.Zone.DeletedOn == null));
            }

            if (options.DeviceType != null)
            {
                // Each case keeps only notifications that carry the matching link. When
                // AffectedIds is given, it further restricts rows to those whose linked entity id
                // is in the list. Device types without a case here add no filter.
                switch (options.DeviceType)
                {
                    case ReportDeviceType.ActionPlans:
                        query = query.Where(a => a.ActionPlanNotification != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.ActionPlanNotification.ActionPlanId));
                        break;
                    case ReportDeviceType.Users:
                        query = query.Where(a => a.UserNotification != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.UserNotification.UserId));
                        break;
                    case ReportDeviceType.Doors:
                        query = query.Where(a => a.DoorNotification != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.DoorNotification.DoorId));
                        break;
                    case ReportDeviceType.Floors:
                        query = query.Where(a => a.FloorNotification != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.FloorNotification.FloorId));
                        break;
                    case ReportDeviceType.Inputs:
                        query = query.Where(a => a.InputNotification != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.InputNotification.InputId));
                        break;
                    case ReportDeviceType.Outputs:
                        query = query.Where(a => a.OutputNotification != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.OutputNotification.OutputId));
                        break;
                    case ReportDeviceType.Elevators:
                        query = query.Where(a => a.ElevatorNotification != null);
                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => options.AffectedIds.Contains(a.ElevatorNotification.ElevatorId));
                        break;
                    case ReportDeviceType.Alerts:
                        query = query.Where(a => a.AlertNotification != null);

                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => a.AlertNotification.Acknowledgements.Any(e => options.AffectedIds.Contains(e.AdministratorId)));
                        break;
                    case ReportDeviceType.RENBELIXAlarm:
                        // Rows linked either to an alarm partition or to an alarm zone qualify for
                        // this type.
                        query = query.Where(a => a.AlarmPartitionNotification != null || a.AlarmZoneNotification != null);

                        if (options.AffectedIds != null && options.AffectedIds.Any())
                            query = query.Where(a => a.AlarmPartitionNotification != null && options.AffectedIds.Contains(a.AlarmPartitionNotification.AlarmPartitionId));

                        break;
                }
            }

            // Includes are added after filtering; they only control which related entities are
            // loaded with each row and do not change which rows match.
            query = BuildIncludes(options.DeviceType, query);

            // The caller's filter runs after all built-in filters and before ordering, so it can
            // narrow further and its result is what gets counted.
            if (options.Filter != null) query = options.Filter(query);
            // Ordering is always applied, even without sort columns, so that the Skip/Take below
            // run on an ordered query.
            query = HandleOrderBy(query, options.OrderBy);

            var totalRecords = query.Count();

            // totalPages stays 0 when nothing matches. With rows but no positive PageSize,
            // everything is one page. Example: 45 rows with PageSize 20 gives ceil(45/20) = 3
            // pages.
            var totalPages = 0;
            if (totalRecords > 0)
            {
                if (options.PageSize != null && options.PageSize > 0)
                    totalPages = (int)Math.Ceiling((double)totalRecords / (double)options.PageSize);
                else
                    totalPages = 1;
            }

            if (options.PageSize != null && options.PageSize > 0)
            {
                // CurrentPage is 1-based. Page 2 with PageSize 20 skips 20 rows and takes the next
                // 20.
                query = query.Skip((options.CurrentPage - 1) * (int)options.PageSize).Take((int)options.PageSize);
            }

            // Build the notification strings using the metadata processor
            if (options.ApplyMetaData)
            {
                // The page is materialised first, because the metadata processor works on loaded
                // entities rather than on the SQL query.
                var results = await query.ToListAsync();
                // Rules are fetched once per call for the tenant and shared by every row on the
                // page.
                var rules = await ruleMetadataManager.GetRules(adminSession.TenantId);

                foreach (var item in results)
                {
                    var metadataResult =
                        notificationMetadataProcessor.Process(adminSession.TenantId, rules, item);

                    // From the processor's results keyed by recipient, only the "_system" entries
                    // and those keyed by this administrator's id string are kept. The lists are
                    // flattened and de-duplicated, then appended to the row's Metadata.
                    item.Metadata.AddRange(metadataResult.Results.Where(e => e.Key == "_system" || e.Key == adminSession.AdministratorId.ToString()).SelectMany(e => e.Value).Distinct());
                }

                // The response reports PageSize as -1 when none was given. Here the selector runs
                // in memory over the already-enriched rows.
                return new ReportResponse<T>(
                     totalPages,
                     options.CurrentPage,
                     options.PageSize == null ? -1 : (int)options.PageSize,
                     results.AsQueryable().Select(selector).ToList());
            }

            // Without metadata, the selector is part of the database query, so it must be
            // translatable by Entity Framework Core.
            return new ReportResponse<T>(
                totalPages,
                options.CurrentPage,
                options.PageSize == null ? -1 : (int)options.PageSize,
                await query.Select(selector).ToListAsync());
        }

        /// <summary>
        /// Chooses which navigation properties to eager-load for the report's device type. Each
        /// case loads the link rows and the entities a report of that kind reads, such as panel
        /// sites or cards. With no device type, only the direct link rows are loaded, not the
        /// entities behind them.
        /// </summary>
        private static IQueryable<StoredNotification> BuildIncludes(ReportDeviceType? deviceType, IQueryable<StoredNotification> query)
        {
            if (deviceType != null)
            {
                switch (deviceType)
                {
                    case ReportDeviceType.ActionPlans:
                        query = query.Include(a => a.ActionPlanNotification).Include(a => a.ActionPlanNotification.ActionPlan).Include(a => a.MessageNotification);
                        break;
                    case ReportDeviceType.Users:
                        query = query
                            .Include(a => a.PanelNotification.Panel.Site)
                            .Include(a => a.UserNotification).Include(a => a.UserNotification.User).Include(a => a.DoorNotification).Include(a => a.DoorNotification.Door)
                            .Include(a => a.ReaderNotification.Reader).Include(a => a.CardNotification).Include(a => a.CardNotification.Card)
                            .Include(a => a.ElevatorNotification.Elevator).Include(a => a.FloorNotification.Floor).Include(a => a.CameraNotificationAssociation);

                        break;
                    case ReportDeviceType.Doors:
                        query = query.Include(a => a.DoorNotification.Door).Include(a => a.CardNotification.Card)
                            .Include(a => a.CardNotification).Include(a => a.UserNotification.User).Include(a => a.UserNotification)
                            .Include(a => a.ReaderNotification.Reader).Include(a => a.ReaderNotification).Include(a => a.PanelNotification.Panel.Site)
                            .Include(a => a.PanelNotification.Panel).Include(a => a.PanelNotification).Include(a => a.CameraNotificationAssociation);

                        break;
                    case ReportDeviceType.Floors:
                        query = query.Include(a => a.FloorNotification.Floor).Include(a => a.FloorNotification).Include(a => a.ElevatorNotification.Elevator)
                            .Include(a => a.ElevatorNotification).Include(a => a.CardNotification.Card).Include(a => a.CardNotification)
                            .Include(a => a.ReaderNotification.Reader).Include(a => a.ReaderNotification).Include(a => a.UserNotification)
                            .Include(a => a.PanelNotification.Panel.Site).Include(a => a.PanelNotification.Panel).Include(a => a.PanelNotification)
                            .Include(a => a.CameraNotificationAssociation);
                        break;
                    case ReportDeviceType.Inputs:
                        query = query.Include(a => a.InputNotification.Input).Include(a => a.InputNotification)
                            .Include(a => a.PanelNotification.Panel.Site).Include(a => a.PanelNotification.Panel).Include(a => a.PanelNotification);
                        break;
                    case ReportDeviceType.Outputs:
                        query = query.Include(a => a.OutputNotification.Output).Include(a => a.OutputNotification).Include(a => a.PanelNotification)
                            .Include(a => a.PanelNotification.Panel).Include(a => a.PanelNotification.Panel.Site);
                        break;
                    case ReportDeviceType.Elevators:
                        query = query.Include(a => a.FloorNotification.Floor).Include(a => a.FloorNotification).Include(a => a.ElevatorNotification.Elevator)
                            .Include(a => a.ElevatorNotification).Include(a => a.CardNotification.Card).Include(a => a.CardNotification)
                            .Include(a => a.ReaderNotification.Reader).Include(a => a.ReaderNotification).Include(a => a.UserNotification)
                            .Include(a => a.PanelNotification.Panel.Site).Include(a => a.PanelNotification.Panel).Include(a => a.PanelNotification)
                            .Include(a => a.CameraNotificationAssociation);
                        break;
                    case ReportDeviceType.Alerts:
                        // Requirements is included twice so that ThenInclude can load both its
                        // Administrator and its RuleGroup. Each ThenInclude continues only the
                        // Include chain it follows.
                        query = query.Include(a => a.AlertNotification).Include(a => a.AlertNotification.AlertRule)
                            .Include(a => a.AlertNotification.Requirements).ThenInclude(e => e.Administrator)
                            .Include(a => a.AlertNotification.Requirements).ThenInclude(e => e.RuleGroup)
                            .Include(a => a.AlertNotification.Acknowledgements).ThenInclude(e => e.Administrator)
                            .Include(a => a.CameraNotificationAssociation).Include(a => a.PanelNotification).Include(a => a.PanelNotification.Panel.Site)
                            .Include(a => a.UserNotification).Include(a => a.ReaderNotification).Include(a => a.ReaderNotification.Reader).Include(a => a.DoorNotification.Door).Include(a => a.DoorNotification)
                            .Include(a => a.CardNotification).Include(a => a.CardNotification.Card).Include(a => a.ElevatorNotification)
                            .Include(a => a.ElevatorNotification.Elevator).Include(a => a.FloorNotification).Include(a => a.FloorNotification.Floor)
                            .Include(a => a.InputNotification).Include(a => a.InputNotification.Input).Include(a => a.OutputNotification)
                            .Include(a => a.OutputNotification.Output).Include(a => a.MessageNotification).Include(a => a.ActionPlanNotification)
                            .Include(a => a.AreaNotification);
                        break;
                    case ReportDeviceType.RENBELIXAlarm:
                        query = query.Include(a => a.AlarmPanelNotification.Panel).Include(a => a.AlarmPanelNotification)
                            .Include(a => a.AlarmPartitionNotification.Partition).Include(a => a.AlarmPartitionNotification)
                            .Include(a => a.AlarmZoneNotification.Zone).Include(a => a.AlarmZoneNotification);
                        break;
                }
            }
            else
            {
                // With no device type chosen, the notification link rows of every kind listed here
                // are loaded so a mixed report can show whichever link a row has.
                query = query
                    .Include(a => a.MessageNotification)
                    .Include(a => a.CameraNotificationAssociation).Include(a => a.PanelNotification).Include(a => a.UserNotification)
                    .Include(a => a.ReaderNotification).Include(a => a.CardNotification).Include(a => a.DoorNotification)
                    .Include(a => a.ElevatorNotification).Include(a => a.FloorNotification).Include(a => a.InputNotification).Include(a => a.OutputNotification)
                    .Include(a => a.MessageNotification).Include(a => a.ActionPlanNotification).Include(a => a.AreaNotification);
            }

            return query;
        }

        /// <summary>
        /// Applies the requested sort columns in order, the first as the primary sort and the rest
        /// as tie-breakers. Column names are mapped through a fixed table to property paths, and
        /// these are passed to the string-based OrderBy/ThenBy overloads. The method always returns
        /// an ordered query.
        /// </summary>
        public static IQueryable<T> HandleOrderBy<T>(IQueryable<T> baseQuery, IEnumerable<OrderBy> orderBy)
        {
            var first = true;
            IOrderedQueryable<T> query = null;

            // Without any sort request, a constant key gives an ordered query with no meaningful
            // order, which keeps later Skip/Take on an ordered source.
            if (orderBy == null) return baseQuery.OrderBy(e => 0);

            // Maps the public column names accepted from clients to property paths on the queried
            // type. Keys use the default case-sensitive comparison, and only names in this table
            // can be sorted on.
            var columns = new Dictionary<string, string>() {
                { "DoorName", "DoorNotification.Door.Name" },
                { "ReaderName", "ReaderNotification.Reader.Name" },
                { "ElevatorName", "ElevatorNotification.Elevator.Name" },
                { "FloorName", "FloorNotification.Floor.Name" },
                { "UserName", "UserNotification.User.FirstName" },
                { "SiteCode", "CardNotification.Card.SiteCode" },
                { "CardNumber", "CardNotification.Card.CardNumber" },
                { "InputName", "InputNotification.Input.Name" },
                { "OutputName", "OutputNotification.Output.Name" },
                { "ActionPlanName", "ActionPlanNotification.ActionPlan.Name" },
                { "AlertPriority", "AlertNotification.AlertRule.AlertPriority" },
                { "AlertExpiry", "AlertNotification.ExpiresOn" },
                { "ChangedOn", "ChangedOn" },
                { "Administrator", "Administrator" },
                { "LocalTime", "LocalTime" },
                { "Date", "Date" }
            };

            foreach (var column in orderBy)
            {
                // Unknown column names are skipped and do not consume the primary sort slot, so
                // the first known column still becomes the OrderBy.
                if (!columns.ContainsKey(column.Column)) continue;
                var clean = columns[column.Column];

                // Example: [DoorName ascending, Date descending] becomes
                // OrderBy("DoorNotification.Door.Name") followed by ThenByDescending("Date").
                if (!column.Descending) query = first ? baseQuery.OrderBy(clean) : query.ThenBy(clean);
                else query = first ? baseQuery.OrderByDescending(clean) : query.ThenByDescending(clean);
                first = false;
            }

            // If every requested column was unknown, or the list was empty, query is still null
            // and the constant-key ordering is used.
            return query ?? baseQuery.OrderBy(e => 0);
        }
    }
}
