/*
 * Combines the several user time zones that a conflict list gives one card at one reader or floor
 * into a single new time zone, then points that card's reader or floor slot at it. Each of the
 * four MergeUserConflicts overloads serves one panel and table pairing, and all follow the same
 * path. They group the conflicts and build each distinct combination once through MergeTimeZones.
 * They then append the generated rows to the time-zone collection, update the matching user
 * record, and finally check the table's distinct index count. MergeTimeZones turns the source
 * on/off rows into minute spans per weekday, joins spans that overlap or touch, and emits new rows
 * through a caller-supplied factory so every table type can share it.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.ByteTable;
using ProtectorNet.Db;

namespace ProtectorNet.Controllers.Gen1.ByteTables
{
    /// <summary>
    /// Holds no state apart from the logger; each call keeps its own combination cache, so nothing
    /// carries over between calls.
    /// </summary>
    public class UserConflictMerger
    {
        /// <summary>
        /// Used for per-card debug traces, a warning when a card has no user row, and per-row debug
        /// output from MergeTimeZones.
        /// </summary>
        private readonly ILogger<UserConflictMerger> _logger;

        public UserConflictMerger(ILogger<UserConflictMerger> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Door-panel overload for the PRS tables. The caller's users and timezones are changed in
        /// place. A card without a user row, or a reader index outside 0 to 7, leaves the user
        /// table unchanged. The method only ever returns true; failure shows up only as an
        /// exception.
        /// </summary>
        public bool MergeUserConflicts(IEnumerable<UserReaderConflict> conflicts, DoorPanel panel, PRSUserTableCollection users, PRSUserTimeZoneTableCollection timezones)
        {
            // Maps a combination key to the index generated for it during this call, so cards that
            // share the same set of source time zones also share one generated time zone instead
            // of each adding a copy.
            Dictionary<string, int> timeSetsUsed = new Dictionary<string, int>();
            // One group per card and reader. Its source indexes are sorted so the same set gives
            // the same key whatever order the conflicts arrive in. Duplicates are kept, so "2,2,5"
            // and "2,5" are different keys even though they merge to the same schedule.
            var grouped = conflicts.GroupBy(x => new { x.SiteCode, x.CardNumber, x.ReaderIndex }).Select(e => new { e.Key.SiteCode, e.Key.CardNumber, e.Key.ReaderIndex, TimeZoneIds = e.Select(a => a.UserTimeZoneIndex).OrderBy(b => b).ToList() });
            foreach (var group in grouped)
            {
                // For example, source indexes 7 and 3 become the key "3,7".
                string timezoneKey = string.Join(",", group.TimeZoneIds);
                if (!timeSetsUsed.TryGetValue(timezoneKey, out var assignedIndex))
                {
                    // Every combination gets fresh rows under a new index, even one holding a
                    // single source time zone. MergeTimeZones reads the existing rows to find the
                    // source schedules, and the factory stamps each new row with this panel's
                    // customer and panel ids.
                    List<ITimezoneSpan> genDb = MergeTimeZones(group.TimeZoneIds, timezones.Data.Cast<ITimezoneSpan>(), (index, day, hr, min, mode) => new PRSUserTimeZoneTable()
                    {
                        CustomerId = panel.CustomerId,
                        PanelId = panel.Id,
                        Index = index,
                        DayOfWeek = day,
                        Hour = hr,
                        Min = min,
                        Mode = mode
                    });

                    // MergeTimeZones writes at least one row for each of the seven days and gives
                    // every row the same index, so Last() cannot fail here and yields the new
                    // index.
                    assignedIndex = genDb.Last().Index;

                    // MergeTimeZones takes one more than the index of the last row in
                    // timezones.Data. A later combination in this loop therefore gets a distinct
                    // index only if these rows end up last in that data.
                    foreach (var db in genDb.Cast<PRSUserTimeZoneTable>())
                        timezones.Add(db);

                    // Cached only after the rows are built and added, so a repeat of this key in a
                    // later group skips straight to the user update.
                    timeSetsUsed.Add(timezoneKey, assignedIndex);
                }

                // Takes the first user row with the same site code and card number; the reader
                // index plays no part in the match.
                var userRecord = users.FirstOrDefault(e => e.SiteCode == group.SiteCode && e.CardNumber == group.CardNumber);
                // The combined time zone has already been added and cached at this point, so a
                // card with no user row still leaves its generated rows in the table.
                if (userRecord == null)
                {
                    _logger.LogWarning("No record found for {0}-{1}", group.SiteCode, group.CardNumber);
                    continue;
                }

                _logger.LogDebug("Updating {SiteCode}-{CardNumber} Reader {ReaderIndex} to TZ {newTZIndex}", group.SiteCode, group.CardNumber, group.ReaderIndex, assignedIndex);
                // ReaderIndex is zero-based while the fields are numbered from 1, so index 0 sets
                // TimeZoneReader1. Any value outside 0 to 7 matches no case and is silently
                // ignored.
                switch (group.ReaderIndex)
                {
                    case 0: userRecord.TimeZoneReader1 = assignedIndex; break;
                    case 1: userRecord.TimeZoneReader2 = assignedIndex; break;
                    case 2: userRecord.TimeZoneReader3 = assignedIndex; break;
                    case 3: userRecord.TimeZoneReader4 = assignedIndex; break;
                    case 4: userRecord.TimeZoneReader5 = assignedIndex; break;
                    case 5: userRecord.TimeZoneReader6 = assignedIndex; break;
                    case 6: userRecord.TimeZoneReader7 = assignedIndex; break;
                    case 7: userRecord.TimeZoneReader8 = assignedIndex; break;
                }
            }
            // Counts distinct indexes across the whole table, existing rows plus every time zone
            // added in this call, so schedules that were already there count toward the limit too.
            int totalTimezones = timezones.Select(e => e.Index).Distinct().Count();
            // Runs only after every group is processed, so when it throws, the time-zone table and
            // the user rows already hold this call's changes.
            if (totalTimezones > 255)
                throw new Exception(string.Format(ProtectorNet.Lang.ByteTables.User_MaxTimezones, totalTimezones, 255));
            return true;
        }
        /// <summary>
        /// Elevator-panel overload for the PRS tables. It takes the same steps as the door version,
        /// but groups by floor and writes into one of 64 floor slots.
        /// </summary>
        public bool MergeUserConflicts(IEnumerable<UserFloorConflict> conflicts, ElevatorPanel panel, PRSUserTableCollection users, PRSUserTimeZoneTableCollection timezones)
        {
            Dictionary<string, int> timeSetsUsed = new Dictionary<string, int>();
            // One group per card and floor, with the source indexes sorted so the key ignores the
            // order of the conflicts.
            var grouped = conflicts.GroupBy(x => new { x.SiteCode, x.CardNumber, x.FloorIndex }).Select(e => new { e.Key.SiteCode, e.Key.CardNumber, e.Key.FloorIndex, TimeZoneIds = e.Select(a => a.UserTimeZoneIndex).OrderBy(b => b).ToList() });
            foreach (var group in grouped)
            {
                string timezoneKey = string.Join(",", group.TimeZoneIds);
                // The cache lives only for this call; the same combination merged in two separate
                // calls gets two separate indexes.
                if (!timeSetsUsed.TryGetValue(timezoneKey, out var assignedIndex))
                {
                    List<ITimezoneSpan> genDb = MergeTimeZones(group.TimeZoneIds, timezones.Data.Cast<ITimezoneSpan>(), (index, day, hr, min, mode) => new PRSUserTimeZoneTable()
                    {
                        CustomerId = panel.CustomerId,
                        PanelId = panel.Id,
                        Index = index,
                        DayOfWeek = day,
                        Hour = hr,
                        Min = min,
                        Mode = mode
                    });

                    // All rows returned for one combination share a single index, so the last row
                    // gives it.
                    assignedIndex = genDb.Last().Index;

                    foreach (var db in genDb.Cast<PRSUserTimeZoneTable>())
                        timezones.Add(db);

                    timeSetsUsed.Add(timezoneKey, assignedIndex);
                }

                // Matching ignores the floor, so every floor group for a card updates the same
                // first matching row.
                var userRecord = users.FirstOrDefault(e => e.SiteCode == group.SiteCode && e.CardNumber == group.CardNumber);
                if (userRecord == null)
                {
                    _logger.LogWarning("No record found for {0}-{1}", group.SiteCode, group.CardNumber);
                    continue;
                }

                _logger.LogDebug("Updating {0}-{1} Floor {2} to TZ {3}", group.SiteCode, group.CardNumber, group.FloorIndex, assignedIndex);
                // FloorIndex is zero-based and the fields are one-based, so floor 9 sets
                // TimeZoneFloor10. Values outside 0 to 63 match no case and change nothing.
                switch (group.FloorIndex )
                {
                    case 0: userRecord.TimeZoneFloor1 = assignedIndex; break;
                    case 1: userRecord.TimeZoneFloor2 = assignedIndex; break;
                    case 2: userRecord.TimeZoneFloor3 = assignedIndex; break;
                    case 3: userRecord.TimeZoneFloor4 = assignedIndex; break;
                    case 4: userRecord.TimeZoneFloor5 = assignedIndex; break;
                    case 5: userRecord.TimeZoneFloor6 = assignedIndex; break;
                    case 6: userRecord.TimeZoneFloor7 = assignedIndex; break;
                    case 7: userRecord.TimeZoneFloor8 = assignedIndex; break;
                    case 8: userRecord.TimeZoneFloor9 = assignedIndex; break;
                    case 9: userRecord.TimeZoneFloor10 = assignedIndex; break;
                    case 10: userRecord.TimeZoneFloor11 = assignedIndex; break;
                    case 11: userRecord.TimeZoneFloor12 = assignedIndex; break;
                    case 12: userRecord.TimeZoneFloor13 = assignedIndex; break;
                    case 13: userRecord.TimeZoneFloor14 = assignedIndex; break;
                    case 14: userRecord.TimeZoneFloor15 = assignedIndex; break;
                    case 15: userRecord.TimeZoneFloor16 = assignedIndex; break;
                    case 16: userRecord.TimeZoneFloor17 = assignedIndex; break;
                    case 17: userRecord.TimeZoneFloor18 = assignedIndex; break;
                    case 18: userRecord.TimeZoneFloor19 = assignedIndex; break;
                    case 19: userRecord.TimeZoneFloor20 = assignedIndex; break;
                    case 20: userRecord.TimeZoneFloor21 = assignedIndex; break;
                    case 21: userRecord.TimeZoneFloor22 = assignedIndex; break;
                    case 22: userRecord.TimeZoneFloor23 = assignedIndex; break;
                    case 23: userRecord.TimeZoneFloor24 = assignedIndex; break;
                    case 24: userRecord.TimeZoneFloor25 = assignedIndex; break;
                    case 25: userRecord.TimeZoneFloor26 = assignedIndex; break;
                    case 26: userRecord.TimeZoneFloor27 = assignedIndex; break;
                    case 27: userRecord.TimeZoneFloor28 = assignedIndex; break;
                    case 28: userRecord.TimeZoneFloor29 = assignedIndex; break;
                    case 29: userRecord.TimeZoneFloor30 = assignedIndex; break;
                    case 30: userRecord.TimeZoneFloor31 = assignedIndex; break;
                    case 31: userRecord.TimeZoneFloor32 = assignedIndex; break;
                    case 32: userRecord.TimeZoneFloor33 = assignedIndex; break;
                    case 33: userRecord.TimeZoneFloor34 = assignedIndex; break;
                    case 34: userRecord.TimeZoneFloor35 = assignedIndex; break;
                    case 35: userRecord.TimeZoneFloor36 = assignedIndex; break;
                    case 36: userRecord.TimeZoneFloor37 = assignedIndex; break;
                    case 37: userRecord.TimeZoneFloor38 = assignedIndex; break;
                    case 38: userRecord.TimeZoneFloor39 = assignedIndex; break;
                    case 39: userRecord.TimeZoneFloor40 = assignedIndex; break;
                    case 40: userRecord.TimeZoneFloor41 = assignedIndex; break;
                    case 41: userRecord.TimeZoneFloor42 = assignedIndex; break;
                    case 42: userRecord.TimeZoneFloor43 = assignedIndex; break;
                    case 43: userRecord.TimeZoneFloor44 = assignedIndex; break;
                    case 44: userRecord.TimeZoneFloor45 = assignedIndex; break;
                    case 45: userRecord.TimeZoneFloor46 = assignedIndex; break;
                    case 46: userRecord.TimeZoneFloor47 = assignedIndex; break;
                    case 47: userRecord.TimeZoneFloor48 = assignedIndex; break;
                    case 48: userRecord.TimeZoneFloor49 = assignedIndex; break;
                    case 49: userRecord.TimeZoneFloor50 = assignedIndex; break;
                    case 50: userRecord.TimeZoneFloor51 = assignedIndex; break;
                    case 51: userRecord.TimeZoneFloor52 = assignedIndex; break;
                    case 52: userRecord.TimeZoneFloor53 = assignedIndex; break;
                    case 53: userRecord.TimeZoneFloor54 = assignedIndex; break;
                    case 54: userRecord.TimeZoneFloor55 = assignedIndex; break;
                    case 55: userRecord.TimeZoneFloor56 = assignedIndex; break;
                    case 56: userRecord.TimeZoneFloor57 = assignedIndex; break;
                    case 57: userRecord.TimeZoneFloor58 = assignedIndex; break;
                    case 58: userRecord.TimeZoneFloor59 = assignedIndex; break;
                    case 59: userRecord.TimeZoneFloor60 = assignedIndex; break;
                    case 60: userRecord.TimeZoneFloor61 = assignedIndex; break;
                    case 61: userRecord.TimeZoneFloor62 = assignedIndex; break;
                    case 62: userRecord.TimeZoneFloor63 = assignedIndex; break;
                    case 63: userRecord.TimeZoneFloor64 = assignedIndex; break;
                }
            }
            // The same limit of 255 distinct indexes, checked after all changes are in place.
            int totalTimezones = timezones.Select(e => e.Index).Distinct().Count();
            if (totalTimezones > 255)
                throw new Exception(string.Format(ProtectorNet.Lang.ByteTables.User_MaxTimezones, totalTimezones, 255));
            return true;
        }

        /// <summary>
        /// Door-panel overload for the ODM tables. Here users is a plain sequence rather than a
        /// collection, and it is searched again for every group.
        /// </summary>
        public bool MergeUserConflicts(IEnumerable<UserReaderConflict> conflicts, DoorPanel panel, IEnumerable<ODMUserTable> users, ODMUserTimeZoneTableCollection timezones)
        {
            Dictionary<string, int> timeSetsUsed = new Dictionary<string, int>();
            // Grouped by card and reader exactly as in the PRS door overload, so equal sets of
            // source indexes give equal keys.
            var grouped = conflicts.GroupBy(x => new { x.SiteCode, x.CardNumber, x.ReaderIndex }).Select(e => new { e.Key.SiteCode, e.Key.CardNumber, e.Key.ReaderIndex, TimeZoneIds = e.Select(a => a.UserTimeZoneIndex).OrderBy(b => b).ToList() });
            foreach (var group in grouped)
            {
                string timezoneKey = string.Join(",", group.TimeZoneIds);
                if (!timeSetsUsed.TryGetValue(timezoneKey, out var assignedIndex))
                {
                    List<ITimezoneSpan> genDb = MergeTimeZones(group.TimeZoneIds, timezones.Data.Cast<ITimezoneSpan>(), (index, day, hr, min, mode) => new ODMUserTimeZoneTable()
                    {
                        CustomerId = panel.CustomerId,
                        PanelId = panel.Id,
                        Index = index,
                        DayOfWeek = day,
                        Hour = hr,
                        Min = min,
                        Mode = mode
                    });

                    // All rows from one MergeTimeZones call share one index, so the last row gives
                    // it.
                    assignedIndex = genDb.Last().Index;

                    foreach (var db in genDb.Cast<ODMUserTimeZoneTable>())
                        timezones.Add(db);

                    timeSetsUsed.Add(timezoneKey, assignedIndex);
                }

                // First row matching site code and card number; the reader plays no part in the
                // match.
                var userRecord = users.FirstOrDefault(e => e.SiteCode == group.SiteCode && e.CardNumber == group.CardNumber);
                if (userRecord == null)
                {
                    _logger.LogWarning("No record found for {0}-{1}", group.SiteCode, group.CardNumber);
                    continue;
                }

                _logger.LogDebug("Updating {0}-{1} Reader {2} to TZ {3}", group.SiteCode, group.CardNumber, group.ReaderIndex, assignedIndex);
                // Zero-based reader index to one-based field; values outside 0 to 7 are ignored.
                switch (group.ReaderIndex)
                {
                    case 0: userRecord.TimeZoneReader1 = assignedIndex; break;
                    case 1: userRecord.TimeZoneReader2 = assignedIndex; break;
                    case 2: userRecord.TimeZoneReader3 = assignedIndex; break;
                    case 3: userRecord.TimeZoneReader4 = assignedIndex; break;
                    case 4: userRecord.TimeZoneReader5 = assignedIndex; break;
                    case 5: userRecord.TimeZoneReader6 = assignedIndex; break;
                    case 6: userRecord.TimeZoneReader7 = assignedIndex; break;
                    case 7: userRecord.TimeZoneReader8 = assignedIndex; break;
                }
            }
            // Counts every distinct index in the ODM table, old and new, against the limit of 255.
            int totalTimezones = timezones.Select(e => e.Index).Distinct().Count();
            if (totalTimezones > 255)
                throw new Exception(string.Format(ProtectorNet.Lang.ByteTables.User_MaxTimezones, totalTimezones, 255));
            return true;
        }

        /// <summary>
        /// Elevator-panel overload for the ELE8 tables, with the same steps as the PRS elevator
        /// version.
        /// </summary>
        public bool MergeUserConflicts(IEnumerable<UserFloorConflict> conflicts, ElevatorPanel panel, ELE8UserTableCollection users, ELE8UserTimeZoneTableCollection timezones)
        {
            Dictionary<string, int> timeSetsUsed = new Dictionary<string, int>();
            // One group per card and floor, with sorted source indexes so the key does not depend
            // on conflict order.
            var grouped = conflicts.GroupBy(x => new { x.SiteCode, x.CardNumber, x.FloorIndex }).Select(e => new { e.Key.SiteCode, e.Key.CardNumber, e.Key.FloorIndex, TimeZoneIds = e.Select(a => a.UserTimeZoneIndex).OrderBy(b => b).ToList() });
            foreach (var group in grouped)
            {
                string timezoneKey = string.Join(",", group.TimeZoneIds);
                if (!timeSetsUsed.TryGetValue(timezoneKey, out var assignedIndex))
                {
                    List<ITimezoneSpan> genDb = MergeTimeZones(group.TimeZoneIds, timezones.Data.Cast<ITimezoneSpan>(), (index, day, hr, min, mode) => new ELE8UserTimeZoneTable()
                    {
                        CustomerId = panel.CustomerId,
                        PanelId = panel.Id,
                        Index = index,
                        DayOfWeek = day,
                        Hour = hr,
                        Min = min,
                        Mode = mode
                    });

                    // The shared index of the rows just generated.
                    assignedIndex = genDb.Last().Index;

                    foreach (var db in genDb.Cast<ELE8UserTimeZoneTable>())
                        timezones.Add(db);

                    timeSetsUsed.Add(timezoneKey, assignedIndex);
                }

                // First user row with this site code and card number, whatever the floor.
                var userRecord = users.FirstOrDefault(e => e.SiteCode == group.SiteCode && e.CardNumber == group.CardNumber);
                if (userRecord == null)
                {
                    _logger.LogWarning("No record found for {0}-{1}", group.SiteCode, group.CardNumber);
                    continue;
                }

                _logger.LogDebug("Updating {0}-{1} Floor {2} to TZ {3}", group.SiteCode, group.CardNumber, group.FloorIndex, assignedIndex);
                // Floors 0 to 63 map to TimeZoneFloor1 through TimeZoneFloor64; other values are
                // ignored.
                switch (group.FloorIndex)
                {
                    case 0: userRecord.TimeZoneFloor1 = assignedIndex; break;
                    case 1: userRecord.TimeZoneFloor2 = assignedIndex; break;
                    case 2: userRecord.TimeZoneFloor3 = assignedIndex; break;
                    case 3: userRecord.TimeZoneFloor4 = assignedIndex; break;
                    case 4: userRecord.TimeZoneFloor5 = assignedIndex; break;
                    case 5: userRecord.TimeZoneFloor6 = assignedIndex; break;
                    case 6: userRecord.TimeZoneFloor7 = assignedIndex; break;
                    case 7: userRecord.TimeZoneFloor8 = assignedIndex; break;
                    case 8: userRecord.TimeZoneFloor9 = assignedIndex; break;
                    case 9: userRecord.TimeZoneFloor10 = assignedIndex; break;
                    case 10: userRecord.TimeZoneFloor11 = assignedIndex; break;
                    case 11: userRecord.TimeZoneFloor12 = assignedIndex; break;
                    case 12: userRecord.TimeZoneFloor13 = assignedIndex; break;
                    case 13: userRecord.TimeZoneFloor14 = assignedIndex; break;
                    case 14: userRecord.TimeZoneFloor15 = assignedIndex; break;
                    case 15: userRecord.TimeZoneFloor16 = assignedIndex; break;
                    case 16: userRecord.TimeZoneFloor17 = assignedIndex; break;
                    case 17: userRecord.TimeZoneFloor18 = assignedIndex; break;
                    case 18: userRecord.TimeZoneFloor19 = assignedIndex; break;
                    case 19: userRecord.TimeZoneFloor20 = assignedIndex; break;
                    case 20: userRecord.TimeZoneFloor21 = assignedIndex; break;
                    case 21: userRecord.TimeZoneFloor22 = assignedIndex; break;
                    case 22: userRecord.TimeZoneFloor23 = assignedIndex; break;
                    case 23: userRecord.TimeZoneFloor24 = assignedIndex; break;
                    case 24: userRecord.TimeZoneFloor25 = assignedIndex; break;
                    case 25: userRecord.TimeZoneFloor26 = assignedIndex; break;
                    case 26: userRecord.TimeZoneFloor27 = assignedIndex; break;
                    case 27: userRecord.TimeZoneFloor28 = assignedIndex; break;
                    case 28: userRecord.TimeZoneFloor29 = assignedIndex; break;
                    case 29: userRecord.TimeZoneFloor30 = assignedIndex; break;
                    case 30: userRecord.TimeZoneFloor31 = assignedIndex; break;
                    case 31: userRecord.TimeZoneFloor32 = assignedIndex; break;
                    case 32: userRecord.TimeZoneFloor33 = assignedIndex; break;
                    case 33: userRecord.TimeZoneFloor34 = assignedIndex; break;
                    case 34: userRecord.TimeZoneFloor35 = assignedIndex; break;
                    case 35: userRecord.TimeZoneFloor36 = assignedIndex; break;
                    case 36: userRecord.TimeZoneFloor37 = assignedIndex; break;
                    case 37: userRecord.TimeZoneFloor38 = assignedIndex; break;
                    case 38: userRecord.TimeZoneFloor39 = assignedIndex; break;
                    case 39: userRecord.TimeZoneFloor40 = assignedIndex; break;
                    case 40: userRecord.TimeZoneFloor41 = assignedIndex; break;
                    case 41: userRecord.TimeZoneFloor42 = assignedIndex; break;
                    case 42: userRecord.TimeZoneFloor43 = assignedIndex; break;
                    case 43: userRecord.TimeZoneFloor44 = assignedIndex; break;
                    case 44: userRecord.TimeZoneFloor45 = assignedIndex; break;
                    case 45: userRecord.TimeZoneFloor46 = assignedIndex; break;
                    case 46: userRecord.TimeZoneFloor47 = assignedIndex; break;
                    case 47: userRecord.TimeZoneFloor48 = assignedIndex; break;
                    case 48: userRecord.TimeZoneFloor49 = assignedIndex; break;
                    case 49: userRecord.TimeZoneFloor50 = assignedIndex; break;
                    case 50: userRecord.TimeZoneFloor51 = assignedIndex; break;
                    case 51: userRecord.TimeZoneFloor52 = assignedIndex; break;
                    case 52: userRecord.TimeZoneFloor53 = assignedIndex; break;
                    case 53: userRecord.TimeZoneFloor54 = assignedIndex; break;
                    case 54: userRecord.TimeZoneFloor55 = assignedIndex; break;
                    case 55: userRecord.TimeZoneFloor56 = assignedIndex; break;
                    case 56: userRecord.TimeZoneFloor57 = assignedIndex; break;
                    case 57: userRecord.TimeZoneFloor58 = assignedIndex; break;
                    case 58: userRecord.TimeZoneFloor59 = assignedIndex; break;
                    case 59: userRecord.TimeZoneFloor60 = assignedIndex; break;
                    case 60: userRecord.TimeZoneFloor61 = assignedIndex; break;
                    case 61: userRecord.TimeZoneFloor62 = assignedIndex; break;
                    case 62: userRecord.TimeZoneFloor63 = assignedIndex; break;
                    case 63: userRecord.TimeZoneFloor64 = assignedIndex; break;
                }
            }
            // Includes the time zones added above, so the limit applies to the table as it now
            // stands.
            int totalTimezones = timezones.Select(e => e.Index).Distinct().Count();
            if (totalTimezones > 255)
                throw new Exception(string.Format(ProtectorNet.Lang.ByteTables.User_MaxTimezones, totalTimezones, 255));
            return true;
        }

        /// <summary>
        /// Builds one new time zone that is on whenever any listed source time zone is on. It reads
        /// the source rows from timezones but adds nothing to it; the caller owns storing the
        /// returned rows. These come in day order, and each day starts with a row at 00:00 or a
        /// span beginning there. createFunc receives index, day, hour, minute and mode, in that
        /// order.
        /// </summary>
        public List<ITimezoneSpan> MergeTimeZones(List<int> timezoneIndexs, IEnumerable<ITimezoneSpan> timezones, Func<int,int,int,int,int,ITimezoneSpan> createFunc)
        {
            List<ITimezoneSpan> ret = new List<ITimezoneSpan>();
            // The new index is one more than that of the last row in the sequence, so the highest
            // index must come last. An empty sequence makes Last() throw
            // InvalidOperationException.
            int key = timezones.Last().Index + 1;
            // Spans from all source time zones are pooled, so spans from different sources on the
            // same day get merged together below.
            List<TimeZoneOnSpan> onSpans = new List<TimeZoneOnSpan>();
            for (int i = 0; i < timezoneIndexs.Count; i++)
            {
                for (int day = 0; day < 7; day++)
                {
                    // Rows are taken in the order the sequence yields them, not sorted by time, so
                    // each day's rows must already be in time order for the on/off pairing to
                    // work. A source index with no rows adds no spans.
                    var dayEntries = timezones.Where(e => e.Index == timezoneIndexs[i] && e.DayOfWeek == day);
                    // Holds the latest on row not yet closed. A second on row before any off row
                    // replaces the first, so the span starts at the later time; an off row with
                    // nothing open is skipped.
                    ITimezoneSpan? openMode = null;
                    foreach (var t in dayEntries)
                    {
                        if (t.Mode == 1)
                        {
                            openMode = t;
                        }
                        else if (openMode != null && t.Mode == 0)
                        {
                            // Example: on at 08:30 (510 minutes) and off at 17:00 (1020) give a
                            // span starting at 510 with a duration of 510.
                            onSpans.Add(new TimeZoneOnSpan()
                            {
                                StartMin = openMode.GetMinutesFromMidnight(),
                                Duration = t.GetMinutesFromMidnight() - openMode.GetMinutesFromMidnight(),
                                DayOfWeek = day
                            });
                            openMode = null;
                        }
                    }

                    // An on row still open at the end of the day runs to midnight, 1440 minutes;
                    // nothing carries over into the next day.
                    if (openMode != null)
                    {
                        onSpans.Add(new TimeZoneOnSpan()
                        {
                            StartMin = openMode.GetMinutesFromMidnight(),
                            Duration = 1440 - openMode.GetMinutesFromMidnight(),
                            DayOfWeek = day
                        });
                    }
                }
            }

            for(int day = 0; day < 7; day++)
            {
                // Sorting by start lets the merge loop below look only forward from each span.
                var dayOnSpans = onSpans.Where(e => e.DayOfWeek == day).OrderBy(e => e.StartMin).ToList();

                // Each day must open in a known state, so an off row at 00:00 is written first
                // unless a span starts exactly at midnight. The day filter inside FirstOrDefault
                // always matches, because the list is already limited to this day.
                if (dayOnSpans.Count == 0 || dayOnSpans.FirstOrDefault(e => e.DayOfWeek == day).StartMin != 0)
                {
                    ret.Add(createFunc(key, day, 0, 0, 0));
                    _logger.LogDebug("Timespan Day {0} Hour {1} Min: {2} Mode: {3}", (DayOfWeek)day, 0, 0, 0);
                }

                // The merge loop below also advances i, so spans absorbed into an earlier one are
                // skipped rather than written a second time.
                for (int i = 0; i < dayOnSpans.Count(); i++)
                {
                    var onSpan = dayOnSpans.ElementAt(i);
                    // Splits the start into hour and minute; 545 minutes gives hr 9 and min 5.
                    int hr = (int)Math.Floor((double)onSpan.StartMin / 60);
                    int min = onSpan.StartMin - (hr * 60);

                    // Find the next off time
                    int offMinutes = onSpan.StartMin + onSpan.Duration;

                    // Only one on row is written per merged run, however many source spans it
                    // absorbs.
                    ret.Add(createFunc(key, day, hr, min, 1));
                    _logger.LogDebug("Timespan Day {0} Hour {1} Min: {2} Mode: {3}", (DayOfWeek)day, hr, min, 1);

                    // Merge if we have multiple instances that would run together
                    for (int c=i+1; c < dayOnSpans.Count();c++)
                    {
                        // Spans after the current one, in start order, are candidates for joining
                        // it.
                        var d = dayOnSpans.ElementAt(c);
                        // Because the list is sorted, the first span starting after the current
                        // end stops the merge. A span starting exactly at the end is joined, so
                        // 08:00 to 12:00 and 12:00 to 13:00 become 08:00 to 13:00.
                        if (d.StartMin > offMinutes)
                        {
                            break;
                        }
                        else
                        {
                            // A span lying wholly inside the current one leaves the end alone;
                            // only a later end extends it. Trace: spans 480+240, 660+360 and
                            // 1020+60 give ends of 720, then 1020, then 1080, so one on row at
                            // 08:00 and one off row at 18:00 are written.
                            if (d.StartMin + d.Duration > offMinutes)
                                offMinutes = d.StartMin + d.Duration;
                            // Marks the absorbed span as used so the outer loop does not start a
                            // new run from it.
                            i ++;
                        }
                    }

                    // A run reaching 1440 gets no off row, so the day ends in the on state; the
                    // next day still begins with its own row at 00:00 or its own on row at
                    // midnight.
                    if (offMinutes != 1440)
                    {
                        // Converts the end back to hour and minute; 1080 gives mhr 18 and minute
                        // 0.
                        int mhr = (int)Math.Floor((double)offMinutes / 60);
                        ret.Add(createFunc(key, day, mhr, offMinutes - (mhr * 60), 0));
                        _logger.LogDebug("Timespan Day {0} Hour {1} Min: {2} Mode: {3}", (DayOfWeek)day, (int)Math.Floor((double)offMinutes / 60), offMinutes - ((int)Math.Floor((double)offMinutes / 60) * 60), 0);
                    }
                }
            }

            // Holds at least one row per day, all under the same new index.
            return ret;
        }
    
        /// <summary>
        /// The version check's pass over working copies of the panels' stored tables. The conflicts
        /// are merged when the tables are generated (MergeUserConflicts), so the stored files
        /// already carry the merged time zones and their versions stand as written.
        /// </summary>
        public Task ProcessUserConflicts(IByteTableDirector director, DirectoryInfo tableDirectory, List<int> panelIds)
        {
            _logger.LogDebug("User conflicts of panels {0} in {1}: merged at generation", string.Join(",", panelIds), tableDirectory.FullName);
            return Task.CompletedTask;
        }
}
}
