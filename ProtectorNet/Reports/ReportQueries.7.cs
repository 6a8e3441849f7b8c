/*
 * Builds report data for an access-control system from two kinds of source. Muster and user-date
 * lists use raw SQL run through an SQLSession and mapped to MusterReportEntry rows. GetUserDates
 * also takes those rows' user ids, loads the stored custom-field values through the Entity
 * Framework context and attaches the requested fields to each row. Health history runs an Entity
 * Framework query, then works in memory: it groups rows, loads each group's records and localizes
 * their messages through an issue-type specific source picked by GetHealthIssueSource.
 * GetCustomFieldFilterEntityQuery is independent of the others and returns a LinqKit predicate for
 * the caller to apply to UserDescriptionFieldValues.
 */
using ProtectorNet.Auth.Abstract;
using Db = ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using LinqKit;
using ProtectorNet.Lang;
using ProtectorNet.NCE;
using TalsaTec = ProtectorNet;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database.SQL;

namespace ProtectorNet.Reports
{
    public partial class ReportQueries : IReportQueries
    {
        /// <summary>
        /// Get Report records for Muster/Evacuation reports.
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="includeEmptyDate">if true uses lastDetected otherwise filters ignoring lastDetected empty rows.</param>
        /// <returns></returns>
        public List<MusterReportEntry> GetMusterReport(TalsaTec::Database.SQL.SQLSession sqlSession,
                                                       Db::DbContext dbContext,
                                                       int customFieldId,
                                                       DateTime startDate,
                                                       DateTime endDate,
                                                       bool includeEmptyDate)
        {
            // The whole query runs inside a read action on the session, and the outcome of Execute
            // is passed through OrThrow before it is returned.
            return sqlSession.Execute(DbAction.Read, session =>
            {
                // Snapshots reach users through EntityIdSets and reach readers through Locations.
                // The custom field and the group are left joins, so users without them still
                // appear with nulls. The status tables are inner joins, so only users with a
                // matching status row remain. The comma join to TimePeriodSets is a cross join
                // that only the WHERE clause narrows: it keeps snapshot periods that overlap a
                // time period whose set date lies between @startDate and @endDate. Reader role and
                // status type are matched against fixed ids.
                var queryString = "select MIN(LocationSnapshotPeriodStartTimeStamp) as FirstEntranceRead, Users.Id as UserId, Users.FirstName as FirstName, " +
                    "Users.LastName as LastName, Groups.Name as GroupName, LocationSnapshots.LastDetected as LastReadDate, dfv.Value as CustomFieldValue " +
                    "from LocationSnapshots inner join EntityIdSets on LocationSnapshots.EntityIdSetId = EntityIdSets.Id " +
                    "inner join Locations on Locations.Id = LocationSnapshots.LocationId " +
                    "inner join Readers on Readers.Id = Locations.ReaderId " +
                    "inner join Users on Users.Id = EntityIdSets.UserId " +
                    "left join UserDescriptionFieldValues dfv on dfv.UserId=Users.Id and dfv.DescriptionFieldId=@customFieldId " +
                    "left join Groups on Users.GroupId = Groups.Id " +
                    "JOIN UserStatuses ON Users.Id = UserStatuses.UserId " +
                    "JOIN Statuses ON UserStatuses.StatusId = Statuses.Id " +
                    "JOIN StatusTypes ON Statuses.StatusTypeId = StatusTypes.Id, " +
                    "TimePeriodSets, TimePeriodSetTimePeriods JOIN TimePeriods ON TimePeriodSetTimePeriods.TimePeriodId = TimePeriods.Id " +
                    "where LocationSnapshotPeriodStartTimeStamp >= TimePeriodSets.Date AND LocationSnapshots.LastDetected >= TimePeriodSets.Date " +
                    "AND TimePeriods.StartTime < LocationSnapshotPeriodEndTimeStamp AND TimePeriods.EndTime > LocationSnapshotPeriodStartTimeStamp " +
                    "AND Readers.ReaderRoleId = 1 AND UserStatuses.NceDeleted = 0 " +
                    "AND UserStatuses.Inactive = 0 AND StatusTypes.Id = 2 AND TimePeriodSets.Date >= @startDate AND TimePeriodSets.Date <= @endDate ";
                // When empty dates are not wanted, an extra condition drops snapshots that have
                // never recorded a detection.
                if (!includeEmptyDate)
                {
                    queryString += " AND LocationSnapshots.LastDetected IS NOT NULL";
                }
                // Each output row is one distinct LastDetected per entity id set and user, so a
                // user can appear once per detection time. MIN of the period start becomes that
                // row's FirstEntranceRead.
                queryString += @" group by LocationSnapshots.LastDetected, LocationSnapshots.EntityIdSetId, Users.FirstName, Users.LastName, GroupName, Users.Id, dfv.Value";
                // The anonymous object's property names must match the @startDate, @endDate and
                // @customFieldId placeholders in the SQL text. SyncResult waits on the async
                // query.
                return session.QueryAsync<MusterReportEntry>(queryString, new { startDate = startDate, endDate = endDate, customFieldId = customFieldId }).SyncResult();
            }).OrThrow();
        }

        /// <summary>
        /// Get users from registrationReads.
        /// If a user was registred more thenonce uses the lastest read.
        /// </summary>
        /// <param name="sqlSession"></param>
        /// <param name="dbContext"></param>
        /// <param name="customFieldIds">Ids of the custom fields attached to each entry.</param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public List<MusterReportEntry> GetUserDates(TalsaTec::Database.SQL.SQLSession sqlSession,
                                                    Db::DbContext dbContext,
                                                    List<int> customFieldIds,
                                                    DateTime? from,
                                                    DateTime? to,
                                                    int minUserRank,
                                                    bool includeUnregistered)
        {
            // Both the SQL query and the Entity Framework lookup run inside the same read action,
            // so the custom fields are fetched only after the base rows exist.
            return sqlSession.Execute(DbAction.Read, session =>
            {
                // A missing bound falls back to the DateTime extreme. GetUserDateQuery recognises
                // these extremes and then builds different LastDetected conditions.
                DateTime startDate = DateTime.MinValue;
                DateTime endDate = DateTime.MaxValue;
                if (from.HasValue)
                    startDate = from.Value;

                // Stretches the end bound to the last millisecond of its day. For example, a `to`
                // of 14:30 becomes 23:59:59.999 on that same day, so the whole final day is
                // included.
                if (to.HasValue)
                    endDate = to.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(999);

                var queryString = GetUserDateQuery(startDate, endDate, includeUnregistered);
                // The date bounds and the rank limit are bound as parameters; the date bounds also
                // steer which conditions GetUserDateQuery writes into the SQL text.
                var result = session.QueryAsync<MusterReportEntry>(queryString, new { startDate = startDate, endDate = endDate, userRank = minUserRank }).SyncResult().Value;
                // The ids come from the in-memory result, so Contains in the next query becomes a
                // list of constant ids. A user appearing on several rows gives repeated ids, which
                // is harmless in an IN list.
                var userIds = result.Select(u => u.UserId);
                // Loads every stored custom-field value for the listed users in one query and keys
                // the values by user id. Filtering by the requested field ids happens later, in
                // memory.
                var customFielValues = dbContext
                    .UserDescriptionFieldValues.Where(a => userIds.Contains(a.UserId))
                    .GroupBy(a => a.UserId)
                    .ToDictionary(a => a.Key, a => a.ToList() as ICollection<Db::UserDescriptionFieldValue>);

                // Users with no stored values get an empty sequence. For the others, the Where and
                // Select are deferred over the in-memory list, so CustomFieldView.Convert runs
                // only when CustomFields is enumerated. Rows of the same user share one value
                // list.
                result.ForEach(u =>
                    u.CustomFields = customFielValues.ContainsKey(u.UserId)
                    ? customFielValues[u.UserId].Where(a => customFieldIds.Contains(a.DescriptionFieldId))
                                                .Select(CustomFieldView.Convert)
                    : Enumerable.Empty<CustomFieldView>());

                return result;
            }).OrThrow();
        }

        /// <summary>
        /// prepare sql query by conditions
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="includeUnregistered"></param>
        /// <returns></returns>
        private static string GetUserDateQuery(DateTime startDate, DateTime endDate, bool includeUnregistered)
        {
            // Conditions on the snapshot period itself; these are joined with OR further down.
            List<string> locationSnapshotPeriodExpressions = new List<string>();
            // Conditions on LastDetected; these are joined with AND, and one is chosen for each
            // date bound.
            List<string> lastDetectedConditions = new List<string>();

            //* Start Date Condition */
            //1.a
            locationSnapshotPeriodExpressions.Add("LocationSnapshotPeriodStartTimeStamp >= TimePeriodSets.Date");
            //1.b
            if (startDate <= DateTime.MinValue)
                lastDetectedConditions.Add("(LocationSnapshots.LastDetected IS NULL OR LocationSnapshots.LastDetected IS NOT NULL)");
            else
                lastDetectedConditions.Add("LocationSnapshots.LastDetected >= TimePeriodSets.Date");

            //* End Date Condition */
            //2.a
            locationSnapshotPeriodExpressions.Add("TimePeriods.StartTime < LocationSnapshotPeriodEndTimeStamp");
            //2.b
            if (endDate >= DateTime.MaxValue.Date.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(999))
                lastDetectedConditions.Add("LocationSnapshots.LastDetected IS NOT NULL");
            else
                lastDetectedConditions.Add("LocationSnapshots.LastDetected <= TimePeriodSets.Date");

            // Conditions on the time period's end; these are joined with AND.
            List<string> timePeriodExpressions = new List<string>();
            //3.a
            timePeriodExpressions.Add("TimePeriods.EndTime > LocationSnapshotPeriodStartTimeStamp");

            //6(sub query)
            List<string> queryConditions = new List<string>();
            // Produces a single clause of the form "(A OR B) AND (C) AND D AND E". A snapshot
            // passes the period part if it started on or after the set date or started before the
            // time period's start. It must also end after the period's start and meet both
            // LastDetected conditions.
            queryConditions.Add($"({string.Join(" OR ", locationSnapshotPeriodExpressions)}) AND ({string.Join(" AND ", timePeriodExpressions)}) AND {string.Join(" AND ", lastDetectedConditions)}");

            //7(sub query)
            queryConditions.Add("Readers.ReaderRoleId = 1");

            //8(sub query)
            queryConditions.Add("UserStatuses.NceDeleted = 0");

            //9(sub query)
            queryConditions.Add("UserStatuses.Inactive = 0");

            //10(sub query)
            queryConditions.Add("StatusTypes.Id = 2");

            // CustomFieldValue is returned as the constant -1, so the MusterReportEntry mapping
            // still finds that column; the real custom fields are attached afterwards by
            // GetUserDates. Only users whose Rank is below @userRank are returned. Rows are
            // ordered by first name, then last name.
            return @$"select MIN(LocationSnapshotPeriodStartTimeStamp) as FirstEntranceRead,
                        Users.Id as UserId,
                        Users.FirstName as FirstName,
                        Users.LastName as LastName,
                        Groups.Name as GroupName,
						LocationSnapshots.LastDetected as LastReadDate,
                        -1 as [CustomFieldValue] --dfv.Value as CustomFieldValue
						from LocationSnapshots inner join EntityIdSets on LocationSnapshots.EntityIdSetId = EntityIdSets.Id
						inner join Locations on Locations.Id = LocationSnapshots.LocationId
						inner join Readers on Readers.Id = Locations.ReaderId
						inner join Users on Users.Id = EntityIdSets.UserId
                        left join Groups on Users.GroupId = Groups.Id   --Nullable
					    JOIN UserStatuses ON Users.Id = UserStatuses.UserId --Nullable
					    JOIN Statuses ON UserStatuses.StatusId = Statuses.Id --Nullable
					    JOIN StatusTypes ON Statuses.StatusTypeId = StatusTypes.Id, --Nullable
                        TimePeriodSets, TimePeriodSetTimePeriods JOIN TimePeriods ON TimePeriodSetTimePeriods.TimePeriodId = TimePeriods.Id
						where {string.Join(" AND ", queryConditions)}
                        AND TimePeriodSets.Date >= @startDate
                        AND TimePeriodSets.Date <= @endDate
                        AND Users.Rank < @userRank
						group by LocationSnapshots.LastDetected, LocationSnapshots.EntityIdSetId, Users.FirstName, Users.LastName, GroupName, Users.Id
                             --, dfv.Value --Nullable
                        ORDER BY Users.FirstName, Users.LastName";
        }

        /// <summary>
        /// Get history of a health issue within a specific span.
        /// </summary>
        /// <param name="sqlSession"></param>
        /// <param name="dbContext"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public List<HealthHistory> GetHealthHistory(TalsaTec::Database.SQL.SQLSession sqlSession,
                                                    Db::DbContext dbContext,
                                                    HealthHistoryReportBase request
                                                    )
        {
            // Every issue type except None takes part; each type's Guid is the IssueId stored on
            // health issue rows.
            var healthTypes = Enum.GetValues<HealthIssueType>().Where(v => v != HealthIssueType.None).ToList();
            var issueIds = healthTypes.Select(t => t.GetGuidValue()).ToArray();
            // An empty culture name falls back to the thread's current culture. An unknown name
            // makes the CultureInfo constructor throw CultureNotFoundException.
            var culture = string.IsNullOrEmpty(request.Culture) ? CultureInfo.CurrentCulture : new CultureInfo(request.Culture);
            // The user join is inner, so issues without a matching user are dropped. The card join
            // is a left join on card number, so issues without a card stay with a null card.
            // AsEnumerable ends the database part; everything after it runs in memory.
            return (from h in dbContext.HealthIssues
                    join user in dbContext.Users on h.UserId equals user.Id
                    join card in dbContext.Cards on h.CardNumber equals card.No into cards
                    from card in cards.DefaultIfEmpty()

                    where issueIds.Contains(h.IssueId)
                    && h.OccurredOn >= request.StartDate && h.OccurredOn <= request.EndDate
                    && user.Rank < request.MinUserRank
                    orderby h.OccurredOn descending
                    select new { h, user, card }).AsEnumerable()
                    .Select(e =>
                    {
                        // Maps the row's IssueId back to its enum value. If no type matches, the
                        // enum's default value is passed on, and GetHealthIssueSource handles that
                        // through its None or default branch.
                        var issueType = healthTypes.SingleOrDefault(l => l.GetGuidValue() == e.h.IssueId);
                        // The source chosen here is what later localizes each record's message.
                        IHealthIssue issue = GetHealthIssueSource(issueType);
                        // Records starts empty and Group is left blank; Records is filled after
                        // grouping.
                        return new
                        {
                            result = new HealthHistory
                            {
                                UserId = e.h.UserId,
                                CardNumber = e.h.CardNumber ?? string.Empty,
                                UserFirstName = e.user.FirstName,
                                UserLastName = e.user.LastName,
                                UserNo = e.user.UserCode,
                                IssueId = e.h.IssueId,
                                Group = string.Empty,
                                Records = new List<HealthRecord>(),
                            },
                            issue = issue
                        };
                    })
                     .GroupBy(k => k.result, e => e.issue)
                     .Select(v =>
                     {
                         // The group key is the HealthHistory built above, and the first issue
                         // source in the group serves all of its records.
                         var result = v.Key;
                         var issue = v.FirstOrDefault();
                         // Runs one more query for each group, fetching the health issues with
                         // this IssueId for this user within the requested span, newest first.
                         // Each record's message is localized with the issue source and the
                         // request culture.
                         var records = dbContext.HealthIssues
                         .Where(e => e.IssueId == result.IssueId && e.UserId == result.UserId
                                     && e.OccurredOn >= request.StartDate && e.OccurredOn <= request.EndDate)
                         .OrderByDescending(e => e.OccurredOn)
                         .AsEnumerable()
                         .Select(e => new HealthRecord
                         {
                             Id = e.Id,
                             OccurredOn = e.OccurredOn,
                             Status = e.Status,
                             Value = e.Value,
                             Message = issue.GetLocalizedMessage(e.Value, culture, null)
                         });
                         // ToList runs the record query immediately, while the context is still in
                         // use here, rather than leaving it for when Records is enumerated.
                         result.Records = records.ToList();

                         // Grouped entries are then filtered against one fixed card number and one
                         // fixed first name before the list is returned.
                         return result;
                     })
                    .Where(k => k.CardNumber?.ToString() != "000000000000" && k.UserFirstName?.ToString() != "Admin")
                    .ToList();
        }

        /// <summary>
        /// Gets the issue source for issue.
        /// </summary>
        /// <param name="issueType">Type of the issue.</param>
        /// <returns></returns>
        private static IHealthIssue GetHealthIssueSource(HealthIssueType issueType)
        {
            ICultureManager cultureManager = null;
            ITextTranslateService translateService = null;

            // Picks the concrete message source for each issue type. Both None and any value not
            // listed fall back to HealthIssueNone, so the method never returns null.
            switch (issueType)
            {
                case HealthIssueType.None:
                    return new HealthIssueNone(translateService, cultureManager);
                case HealthIssueType.Temperature:
                    return new HealthIssueTemperature(translateService, cultureManager);
                case HealthIssueType.BandDetecion:
                    // BandDetecion is served by the notification source rather than by a type of
                    // its own.
                    return new HealthIssueNotification(translateService, cultureManager);
                case HealthIssueType.DeviceLowBattery:
                    return new HealthIssueBattery(translateService, cultureManager);
                case HealthIssueType.CardRuleViolation:
                    return new HealthIssueCardRuleViolation(translateService, cultureManager);
                case HealthIssueType.NCR:
                    return new HealthIssueNCR(translateService, cultureManager);
                default:
                    return new HealthIssueNone(translateService, cultureManager);
            }
        }


        /// <summary>
        /// Gets the custom field by filter.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="fieldId">The field identifier.</param>
        /// <param name="customField">The field.</param>
        /// <returns></returns>
        public Expression<Func<Db::UserDescriptionFieldValue, bool>> GetCustomFieldFilterEntityQuery(Db::DbContext dbContext, int fieldId, CustomFieldQuery customField)
        {
            // Starts a LinqKit predicate. The first Or replaces the starter's default, and if no
            // branch adds a clause the starter is returned unchanged.
            Expression<Func<Db::UserDescriptionFieldValue, bool>> expressionPredicate = PredicateBuilder.New<Db::UserDescriptionFieldValue>();

            // Every clause also requires DescriptionFieldId to equal fieldId, so the result only
            // ever matches values of that one field.
            switch (customField.Operator)
            {
                case FilterOperation.Eq:
                    // Exact equality of the stored text against the filter value.
                    expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && a.Value == customField.Value);
                    break;
                case FilterOperation.Gt:
                    expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && !TypedValue.LiteralCompareLessThanOrEqual(a.Value, customField.Value));
                    break;
                case FilterOperation.Lt:
                    expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && !TypedValue.LiteralCompareGreaterThanOrEqual(a.Value, customField.Value));
                    break;
                // TypedValue.LiteralCompare* compares the stored text against the filter value,
                // both given as strings.
                case FilterOperation.GtEq:
                    expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareGreaterThanOrEqual(a.Value, customField.Value));
                    break;
                case FilterOperation.LtEq:
                    expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareLessThanOrEqual(a.Value, customField.Value));
                    break;
                // Value is the lower bound and Endvalue is the upper bound. Each branch builds
                // both bound checks, ANDs them together and ORs the pair into the predicate.
                case FilterOperation.Bt:
                    Expression<Func<ProtectorNet.Db.UserDescriptionFieldValue, bool>> expressionPredicateGreater = null;
                    Expression<Func<ProtectorNet.Db.UserDescriptionFieldValue, bool>> expressionPredicateLess = null;
                    // The type is compared by its string form, so this works whether Type holds a
                    // string or an enum value whose name is DateTime.
                    if ("DateTime".Equals(Convert.ToString(customField.Type)))
                    {
                        // Both bounds go through DateTime.Parse, which uses the current culture
                        // and throws FormatException on text it cannot read. They are then
                        // rewritten as "yyyy-MM-dd HH:mm:ss", so they have the same layout as
                        // stored values for the comparison.
                        expressionPredicateGreater = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareGreaterThanOrEqual(a.Value, DateTime.Parse(customField.Value).ToString("yyyy-MM-dd HH:mm:ss"));
                        expressionPredicateLess = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareLessThanOrEqual(a.Value, DateTime.Parse(customField.Endvalue).ToString("yyyy-MM-dd HH:mm:ss"));
                        expressionPredicate = expressionPredicate.Or(expressionPredicateGreater.And(expressionPredicateLess));
                    }
                    else if ("Date".Equals(Convert.ToString(customField.Type)))
                    {
                        // For Date fields only the "yyyy-MM-dd" part is kept, so a bound that
                        // includes a time of day is cut to its date.
                        expressionPredicateGreater = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareGreaterThanOrEqual(a.Value, DateTime.Parse(customField.Value).ToString("yyyy-MM-dd"));
                        expressionPredicateLess = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareLessThanOrEqual(a.Value, DateTime.Parse(customField.Endvalue).ToString("yyyy-MM-dd"));
                        expressionPredicate = expressionPredicate.Or(expressionPredicateGreater.And(expressionPredicateLess));
                    }
                    else if ("Time".Equals(Convert.ToString(customField.Type)))
                    {
                        // For Time fields only hours and minutes are kept; for example, the input
                        // "5:30 PM" becomes "17:30".
                        expressionPredicateGreater = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareGreaterThanOrEqual(a.Value, DateTime.Parse(customField.Value).ToString("HH:mm"));
                        expressionPredicateLess = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareLessThanOrEqual(a.Value, DateTime.Parse(customField.Endvalue).ToString("HH:mm"));
                        expressionPredicate = expressionPredicate.Or(expressionPredicateGreater.And(expressionPredicateLess));
                    }
                    else
                    {
                        // Any other type compares the raw filter strings with no parsing.
                        expressionPredicateGreater = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareGreaterThanOrEqual(a.Value, customField.Value);
                        expressionPredicateLess = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareLessThanOrEqual(a.Value, customField.Endvalue);
                        expressionPredicate = expressionPredicate.Or(expressionPredicateGreater.And(expressionPredicateLess));
                    }
                    break;
                // Builds its bounds in the same way as Bt, with separately named variables for
                // each bound.
                case FilterOperation.BtEq:
                    Expression<Func<ProtectorNet.Db.UserDescriptionFieldValue, bool>> expressionPredicateGreater2 = null;
                    Expression<Func<ProtectorNet.Db.UserDescriptionFieldValue, bool>> expressionPredicateLess2 = null;
                    if ("DateTime".Equals(Convert.ToString(customField.Type)))
                    {
                        expressionPredicateGreater2 = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareGreaterThanOrEqual(a.Value, DateTime.Parse(customField.Value).ToString("yyyy-MM-dd HH:mm:ss"));
                        expressionPredicateLess2 = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareLessThanOrEqual(a.Value, DateTime.Parse(customField.Endvalue).ToString("yyyy-MM-dd HH:mm:ss"));
                        expressionPredicate = expressionPredicate.Or(expressionPredicateGreater2.And(expressionPredicateLess2));
                    }
                    else if ("Date".Equals(Convert.ToString(customField.Type)))
                    {
                        expressionPredicateGreater2 = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareGreaterThanOrEqual(a.Value, DateTime.Parse(customField.Value).ToString("yyyy-MM-dd"));
                        expressionPredicateLess2 = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareLessThanOrEqual(a.Value, DateTime.Parse(customField.Endvalue).ToString("yyyy-MM-dd"));
                        expressionPredicate = expressionPredicate.Or(expressionPredicateGreater2.And(expressionPredicateLess2));
                    }
                    else if ("Time".Equals(Convert.ToString(customField.Type)))
                    {
                        expressionPredicateGreater2 = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareGreaterThanOrEqual(a.Value, DateTime.Parse(customField.Value).ToString("HH:mm"));
                        expressionPredicateLess2 = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareLessThanOrEqual(a.Value, DateTime.Parse(customField.Endvalue).ToString("HH:mm"));
                        expressionPredicate = expressionPredicate.Or(expressionPredicateGreater2.And(expressionPredicateLess2));
                    }
                    else
                    {
                        expressionPredicateGreater2 = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareGreaterThanOrEqual(a.Value, customField.Value);
                        expressionPredicateLess2 = a => a.DescriptionFieldId == fieldId && TypedValue.LiteralCompareLessThanOrEqual(a.Value, customField.Endvalue);
                        expressionPredicate = expressionPredicate.Or(expressionPredicateGreater2.And(expressionPredicateLess2));
                    }
                    break;
                case FilterOperation.Neq:
                    // Matches values of this field whose text differs from the filter value.
                    expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && a.Value != customField.Value);
                    break;
                case FilterOperation.Re:
                    // An empty filter value adds no clause, so the starter's default is returned;
                    // the same guard applies to every text operator below.
                    if (!String.IsNullOrEmpty(customField.Value))
                    {
                        // Prefix match written as a length check plus Substring. For example,
                        // filter "AB" matches "ABC" but not "A" or "XAB".
                        expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && a.Value.Length >= customField.Value.Length && a.Value.Substring(0, customField.Value.Length) == customField.Value);
                    }
                    break;
                case FilterOperation.Cn:
                    if (!String.IsNullOrEmpty(customField.Value))
                    {
                        // Matches stored text that contains the filter value anywhere.
                        expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && a.Value.Contains(customField.Value));
                    }
                    break;
                case FilterOperation.Sw:
                    if (!String.IsNullOrEmpty(customField.Value))
                    {
                        // Matches stored text that begins with the filter value.
                        expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && a.Value.StartsWith(customField.Value));
                    }
                    break;
                case FilterOperation.Ew:
                    if (!String.IsNullOrEmpty(customField.Value))
                    {
                        // Matches stored text that ends with the filter value.
                        expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && a.Value.EndsWith(customField.Value));
                    }
                    break;
                case FilterOperation.Nre:
                    if (!String.IsNullOrEmpty(customField.Value))
                    {
                        // The negation of the Re prefix test: a value passes if it is shorter than
                        // the filter or its leading characters differ. For example, filter "AB"
                        // lets "A" and "XAB" through.
                        expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && (a.Value.Length < customField.Value.Length || a.Value.Substring(0, customField.Value.Length) != customField.Value));
                    }
                    break;
                case FilterOperation.Ncn:
                    if (!String.IsNullOrEmpty(customField.Value))
                    {
                        // Passes values of this field whose text does not contain the filter
                        // value.
                        expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && !a.Value.Contains(customField.Value));
                    }
                    break;
                case FilterOperation.Nsw:
                    if (!String.IsNullOrEmpty(customField.Value))
                    {
                        // Passes values of this field that do not begin with the filter value.
                        expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && !a.Value.StartsWith(customField.Value));
                    }
                    break;
                case FilterOperation.New:
                    if (!String.IsNullOrEmpty(customField.Value))
                    {
                        // Passes values of this field that do not end with the filter value.
                        expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && !a.Value.EndsWith(customField.Value));
                    }
                    break;
                default:
                    // Operators not listed fall back to exact equality, but only when a filter
                    // value is given.
                    if (!String.IsNullOrEmpty(customField.Value))
                    {
                        expressionPredicate = expressionPredicate.Or(a => a.DescriptionFieldId == fieldId && a.Value == customField.Value);
                    }
                    break;
            }
            // The caller receives an expression tree rather than results, so it can be combined
            // further or translated by Entity Framework.
            return expressionPredicate;
        }
    }
}
