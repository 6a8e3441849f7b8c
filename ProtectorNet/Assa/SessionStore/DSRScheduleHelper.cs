/*
 * Pushes local user and door time zones, one-time runs, holidays and holiday groups to the remote
 * service through the `ac` client, and records each created remote id in `OdysseyDSRLink`, keyed
 * by panel, source id and source type. For recurring time zones, each time span becomes a day
 * period. Spans with the same start and stop hour and minute share one period, whose `weekDays`
 * list grows, and the collected period ids then feed `CreateSchedule` or `ModifySchedule`.
 * One-time runs and holidays become dated day exceptions built by `CreateDayException`. Holiday
 * groups collect the exceptions already linked for their holidays on the same panel, so
 * `AddHolidays` must run for a panel before the group methods can find anything. The delete
 * methods walk the link rows, remove each remote item and then its row, and the public `Add`
 * methods return false when any exception escapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;


namespace ProtectorNet.Assa.SessionStore
{
    /// <summary>
    /// Holds no state besides the logger. Every method takes the database context and the remote
    /// client as arguments, so the caller owns their lifetime and decides when the two are paired.
    /// Link rows queued by one method can be saved by another method's `SaveChangesAsync` call.
    /// </summary>
    public class DSRScheduleHelper : IDSRScheduleHelper
    {
        /// <summary>
        /// Used only by the delete methods, to record a remote failure on one link row while the
        /// loop carries on with the rest.
        /// </summary>
        private readonly ILogger<DSRScheduleHelper> _logger;

        public DSRScheduleHelper(ILogger<DSRScheduleHelper> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Builds remote day periods and one schedule per user time zone. When `byPartition` is
        /// true, `id` is a partition id and every time zone in that partition is processed;
        /// otherwise `id` is a single time zone id. The `modify` flag makes the method rewrite
        /// existing linked schedules instead of adding new ones. Returns true even when no time
        /// zone matches, and false on the first exception, leaving behind any remote items and
        /// saved link rows created before it.
        /// </summary>
        public async Task<bool> AddUserTimeZoneSchedule(MainDatabaseContext db, AccessControlInterfaceClient ac, int dsrId, int id,bool byPartition, bool modify = false)
        {
            try
            {
                // Soft-deleted time zones are filtered out, and `TimeSpans` is loaded eagerly
                // because the loop below reads it for every time zone.
                var timezones = byPartition ? await db.UserTimeZones.FilterSoftDeleted().Where(e => e.PartitionId == id).Include(e => e.TimeSpans).ToListAsync() : await db.UserTimeZones.FilterSoftDeleted().Where(e => e.Id == id).Include(e => e.TimeSpans).ToListAsync();

                // Removes every remote schedule linked as `UserTimeZone` under `SourceId` equal to
                // `id`, on all panels, along with those link rows. This runs before anything is
                // rebuilt, and it runs with whatever `id` was passed, including a partition id
                // when `byPartition` is true.
                await DeleteTimeZone(db, ac, id, DSRSourceType.UserTimeZone);

                foreach (var timeZone in timezones)
                {
                    // Remote ids of the day periods created for this time zone, in creation order.
                    // This becomes the schedule's `dayPeriodIds`. An id is added only when its
                    // period is first created, never when a period is later extended with another
                    // weekday.
                    var dayPeriodIds = new List<string>();
                    var timePeriods = new List<TimePeriod>();
                    var weekDayList = new List<WeekDay>();
                    // A local mirror of the periods created for this time zone, holding their
                    // remote ids and current `weekDays`. Later spans are matched against it
                    // without querying the remote service.
                    var dayPeriods = new List<DayPeriod>();
                    foreach (var timeSpan in timeZone.TimeSpans)
                    {
                        // Only `Allowed` spans produce day periods; spans in any other state are
                        // skipped without a remote call.
                        if (timeSpan.TimeSpanState == UserTimeZoneMode.Allowed)
                        {
                            // Matches on start and stop hour and minute only, ignoring seconds and
                            // milliseconds. Example: a span of 08:00 to 17:00 on Monday creates a
                            // period, and a later span of 08:00 to 17:00 on Tuesday finds that
                            // period here, so `isSameTime` is true.
                            var isSameTime = dayPeriods.Where(e => e.timePeriods.Any(x => x.start.hour == timeSpan.StartTime.Hour 
                            && x.start.minute == timeSpan.StartTime.Minute && x.end.hour == timeSpan.StopTime.Hour && x.end.minute == timeSpan.StopTime.Minute)).Any();

                            // Picks the first mirrored period with matching times. It is null
                            // exactly when `isSameTime` is false, which is why the extend branch
                            // can read `sameDayPeriod.id` safely.
                            var sameDayPeriod = dayPeriods.Where(e => e.timePeriods.Any(x => x.start.hour == timeSpan.StartTime.Hour
                            && x.start.minute == timeSpan.StartTime.Minute && x.end.hour == timeSpan.StopTime.Hour && x.end.minute == timeSpan.StopTime.Minute)).FirstOrDefault();

                            // True when the matched period already covers this span's weekday. A
                            // repeated span with the same times and day then falls through both
                            // branches, and nothing is sent.
                            var isSameTimeAndDay = sameDayPeriod != null && sameDayPeriod.weekDays.Contains(ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek));

                            // Extend branch: the times already exist in a period, but this weekday
                            // does not. Continuing the example, Tuesday is appended, and the
                            // Monday period becomes Monday plus Tuesday instead of a second period
                            // being created.
                            if (!isSameTimeAndDay && isSameTime)
                            {
                                // Reads the current remote copy so that the modify request carries
                                // all of the period's fields, with only `weekDays` changed.
                                var dsrDayPeriods = await ac.findDayPeriodsAsync(new[] { sameDayPeriod.id });
                                var dayPeriod = dsrDayPeriods.dayPeriods.FirstOrDefault();
                                var weeksArr = dayPeriod.weekDays.ToList();
                                weeksArr.Add(ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek));

                                dayPeriod.weekDays = weeksArr.ToArray();
                                var response = await ac.modifyDayPeriodAsync(dayPeriod, new DsrUUID { requestId = Guid.Empty.ToString() });

                                // Keeps the local mirror in step with the remote one. Without
                                // this, a second Tuesday span with the same times would still fail
                                // the `Contains` test and append Tuesday again.
                                sameDayPeriod.weekDays = weeksArr.ToArray();
                            }
                            else if (!isSameTimeAndDay && !isSameTime)
                            {
                                // Copies all four time parts from the span, even though matching
                                // above compares only hours and minutes.
                                var startTime = new LocalTime
                                {
                                    hour = timeSpan.StartTime.Hour,
                                    minute = timeSpan.StartTime.Minute,
                                    second = timeSpan.StartTime.Second,
                                    millisecond = timeSpan.StartTime.Millisecond
                                };

                                var endTime = new LocalTime
                                {
                                    hour = timeSpan.StopTime.Hour,
                                    minute = timeSpan.StopTime.Minute,
                                    second = timeSpan.StopTime.Second,
                                    millisecond = timeSpan.StopTime.Millisecond
                                };

                                var timePeriod = new TimePeriod
                                {
                                    start = startTime,
                                    end = endTime,
                                };

                                // A new period always starts with exactly one time period and one
                                // weekday. Further weekdays arrive only through the extend branch.
                                var dayPeriod = new DayPeriod
                                {
                                    timePeriods = new[] { timePeriod },
                                    weekDays = new[] { ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek) },                        
                                };

                                // Each add request carries a fresh GUID as its `requestId`.
                                var addDayResponse = await ac.addDayPeriodAsync(dayPeriod, new DsrUUID { requestId = Guid.NewGuid().ToString() });

                                // Stores the remote id on the mirrored period so the extend branch
                                // can fetch it by id later.
                                dayPeriod.id = addDayResponse.@return;

                                dayPeriods.Add(dayPeriod);
                                dayPeriodIds.Add(addDayResponse.@return);
                            }
                        }
                    }
                    // A time zone with no `Allowed` spans gets no schedule and no link row.
                    if(dayPeriodIds.Count > 0)
                    {
                        // `ModifySchedule` rewrites the period list of the schedules already
                        // linked for this time zone and panel. `CreateSchedule` adds a new remote
                        // schedule and queues its link row.
                        if (modify)
                            await ModifySchedule(dayPeriodIds, dsrId, timeZone.Id, ac, db, DSRSourceType.UserTimeZone);
                        else
                            await CreateSchedule(dayPeriodIds, dsrId, timeZone.Id, ac, db, DSRSourceType.UserTimeZone);
                    }
                        
                    // Persists the link row that `CreateSchedule` queued, once per time zone. Rows
                    // for earlier time zones therefore survive a failure on a later one.
                    await db.SaveChangesAsync();
                }
                // Reached when every time zone has been processed, including the case where none
                // matched.
                return true;
            }
            catch (Exception e)
            {
                // Any remote or database error ends processing for the remaining time zones and
                // reports false. The exception is not logged here.
                return false;
            }
        }

        /// <summary>
        /// Splits each door time zone's spans into four schedule kinds by `TimeSpanState`.
        /// `CardOrPin`, `CardAndPin`, `UnlockWithFirstCardIn` and `DualCard` go to `DoorTimeZoneCardDay`,
        /// `Card` to `DoorTimeZoneCardAndPIN`, `Lockdown` to `DoorTimeZoneFCI` and
        /// `Unlock` to `DoorTimeZoneUnlock`. A null `dtztype` builds every kind; a value limits
        /// which kinds get a schedule. Within each kind, periods are merged exactly as in the user
        /// time zone method. `id` and `byPartition` have the same meaning there.
        /// </summary>
        public async Task<bool> AddDoorTimeZoneSchedule(MainDatabaseContext db, AccessControlInterfaceClient ac, int dsrId, int id, bool byPartition, DSRSourceType? dtztype = default, bool modify = false)
        {
            try
            {
                var doorTimeZones = byPartition ? await db.DoorTimeZones.FilterSoftDeleted().Where(e => e.PartitionId == id).Include(e => e.TimeSpans).ToListAsync() : await db.DoorTimeZones.FilterSoftDeleted().Where(e => e.Id == id).Include(e => e.TimeSpans).ToListAsync();

                // All four link types for `id` are removed before rebuilding, whatever `dtztype`
                // is.
                await DeleteTimeZone(db, ac, id, DSRSourceType.DoorTimeZoneCardDay);
                await DeleteTimeZone(db, ac, id, DSRSourceType.DoorTimeZoneCardAndPIN);
                await DeleteTimeZone(db, ac, id, DSRSourceType.DoorTimeZoneFCI);
                await DeleteTimeZone(db, ac, id, DSRSourceType.DoorTimeZoneUnlock);

                foreach (var timeZone in doorTimeZones)
                {
                    // Each kind has its own id list and mirror, so periods are shared only within
                    // a kind. Example: 08:00 to 17:00 as both a card span and an unlock span
                    // produces two separate remote periods.
                    var cardDayPeriodIds = new List<string>();
                    var unlockDayPeriodIds = new List<string>();
                    var fciDayPeriodIds = new List<string>();
                    var cardAndPinDayPeriodIds = new List<string>();

                    var cardDayPeriods = new List<DayPeriod>();
                    var unlockDayPeriods = new List<DayPeriod>();
                    var fciDayPeriods = new List<DayPeriod>();
                    var cardAndPinDayPeriods = new List<DayPeriod>();

                    var timePeriods = new List<TimePeriod>();
                    var cardAndPinTimePeriods = new List<TimePeriod>();
                    var unlockTimePeriods = new List<TimePeriod>();
                    var fciTimePeriods = new List<TimePeriod>();

                    var weekDayList = new List<WeekDay>();
                    var cardAndPinWeekDayList = new List<WeekDay>();
                    var unlocknWeekDayList = new List<WeekDay>();
                    var fciPinWeekDayList = new List<WeekDay>();
                    foreach (var timeSpan in timeZone.TimeSpans)
                    {
                        // The card-access states feed the `cardDayPeriods` mirror and the
                        // `DoorTimeZoneCardDay` schedule.
                        if (
                           timeSpan.TimeSpanState == DoorTimeZoneMode.CardOrPin
                           || timeSpan.TimeSpanState == DoorTimeZoneMode.CardAndPin
                           || timeSpan.TimeSpanState == DoorTimeZoneMode.UnlockWithFirstCardIn
                           || timeSpan.TimeSpanState == DoorTimeZoneMode.DualCard && (!dtztype.HasValue || dtztype.Value == DSRSourceType.DoorTimeZoneCardDay))
                        {
                            // Same hour-and-minute match as in the user method, but searched only
                            // among card periods.
                            var isSameTime = cardDayPeriods.Where(e => e.timePeriods.Any(x => x.start.hour == timeSpan.StartTime.Hour
                            && x.start.minute == timeSpan.StartTime.Minute && x.end.hour == timeSpan.StopTime.Hour && x.end.minute == timeSpan.StopTime.Minute)).Any();

                            var sameDayPeriod = cardDayPeriods.Where(e => e.timePeriods.Any(x => x.start.hour == timeSpan.StartTime.Hour
                            && x.start.minute == timeSpan.StartTime.Minute && x.end.hour == timeSpan.StopTime.Hour && x.end.minute == timeSpan.StopTime.Minute)).FirstOrDefault();

                            var isSameTimeAndDay = sameDayPeriod != null && sameDayPeriod.weekDays.Contains(ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek));

                            // Extend branch: appends the weekday to the remote card period and to
                            // its mirror, without adding a new id.
                            if (!isSameTimeAndDay && isSameTime)
                            {
                                // Reads the remote period so the modify request sends its full
                                // content with only `weekDays` changed.
                                var dsrDayPeriods = await ac.findDayPeriodsAsync(new[] { sameDayPeriod.id });
                                var dayPeriod = dsrDayPeriods.dayPeriods.FirstOrDefault();
                                var weeksArr = dayPeriod.weekDays.ToList();
                                weeksArr.Add(ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek));

                                dayPeriod.weekDays = weeksArr.ToArray();
                                var response = await ac.modifyDayPeriodAsync(dayPeriod, new DsrUUID { requestId = Guid.Empty.ToString() });

                                // Keeps the mirror in step so that a repeat of this time and day
                                // is seen as already covered.
                                sameDayPeriod.weekDays = weeksArr.ToArray();
                            }
                            else if (!isSameTimeAndDay && !isSameTime)
                            {
                                // New card period: one time period and one weekday, built from all
                                // four time parts of the span.
                                var startTime = new LocalTime
                                {
                                    hour = timeSpan.StartTime.Hour,
                                    minute = timeSpan.StartTime.Minute,
                                    second = timeSpan.StartTime.Second,
                                    millisecond = timeSpan.StartTime.Millisecond
                                };

                                var endTime = new LocalTime
                                {
                                    hour = timeSpan.StopTime.Hour,
                                    minute = timeSpan.StopTime.Minute,
                                    second = timeSpan.StopTime.Second,
                                    millisecond = timeSpan.StopTime.Millisecond
                                };

                                var timePeriod = new TimePeriod
                                {
                                    start = startTime,
                                    end = endTime,
                                };

                                var dayPeriod = new DayPeriod
                                {
                                    timePeriods = new[] { timePeriod },
                                    weekDays = new[] { ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek) },
                                };

                                // The remote id returned here is stored on the mirror and in the
                                // id list, which is what makes later merges possible.
                                var addDayResponse = await ac.addDayPeriodAsync(dayPeriod, new DsrUUID { requestId = Guid.NewGuid().ToString() });

                                dayPeriod.id = addDayResponse.@return;

                                cardDayPeriods.Add(dayPeriod);
                                cardDayPeriodIds.Add(addDayResponse.@return);
                            }
                        }
                        else if (timeSpan.TimeSpanState == DoorTimeZoneMode.Card && (!dtztype.HasValue || dtztype.Value == DSRSourceType.DoorTimeZoneCardAndPIN))
                        {
                            // Searched only among login periods, so a card period with the same
                            // times is not reused.
                            var isSameTime = cardAndPinDayPeriods.Where(e => e.timePeriods.Any(x => x.start.hour == timeSpan.StartTime.Hour
                            && x.start.minute == timeSpan.StartTime.Minute && x.end.hour == timeSpan.StopTime.Hour && x.end.minute == timeSpan.StopTime.Minute)).Any();

                            var sameDayPeriod = cardAndPinDayPeriods.Where(e => e.timePeriods.Any(x => x.start.hour == timeSpan.StartTime.Hour
                            && x.start.minute == timeSpan.StartTime.Minute && x.end.hour == timeSpan.StopTime.Hour && x.end.minute == timeSpan.StopTime.Minute)).FirstOrDefault();

                            var isSameTimeAndDay = sameDayPeriod != null && sameDayPeriod.weekDays.Contains(ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek));

                            // Extend branch for login periods; the remote and local `weekDays` are
                            // both updated.
                            if (!isSameTimeAndDay && isSameTime)
                            {
                                var dsrDayPeriods = await ac.findDayPeriodsAsync(new[] { sameDayPeriod.id });
                                var dayPeriod = dsrDayPeriods.dayPeriods.FirstOrDefault();
                                var weeksArr = dayPeriod.weekDays.ToList();
                                weeksArr.Add(ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek));

                                dayPeriod.weekDays = weeksArr.ToArray();
                                var response = await ac.modifyDayPeriodAsync(dayPeriod, new DsrUUID { requestId = Guid.Empty.ToString() });

                                sameDayPeriod.weekDays = weeksArr.ToArray();
                            }
                            else if (!isSameTimeAndDay && !isSameTime)
                            {
                                // New login period with one time period and one weekday.
                                var startTime = new LocalTime
                                {
                                    hour = timeSpan.StartTime.Hour,
                                    minute = timeSpan.StartTime.Minute,
                                    second = timeSpan.StartTime.Second,
                                    millisecond = timeSpan.StartTime.Millisecond
                                };

                                var endTime = new LocalTime
                                {
                                    hour = timeSpan.StopTime.Hour,
                                    minute = timeSpan.StopTime.Minute,
                                    second = timeSpan.StopTime.Second,
                                    millisecond = timeSpan.StopTime.Millisecond
                                };

                                var timePeriod = new TimePeriod
                                {
                                    start = startTime,
                                    end = endTime,
                                };

                                var dayPeriod = new DayPeriod
                                {
                                    timePeriods = new[] { timePeriod },
                                    weekDays = new[] { ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek) },
                                };

                                // The new id goes into `cardAndPinDayPeriodIds`, which becomes the
                                // `DoorTimeZoneCardAndPIN` schedule.
                                var addDayResponse = await ac.addDayPeriodAsync(dayPeriod, new DsrUUID { requestId = Guid.NewGuid().ToString() });

                                dayPeriod.id = addDayResponse.@return;

                                cardAndPinDayPeriods.Add(dayPeriod);
                                cardAndPinDayPeriodIds.Add(addDayResponse.@return);
                            }
                        }
                        else if (timeSpan.TimeSpanState == DoorTimeZoneMode.Lockdown && (!dtztype.HasValue ||dtztype.Value == DSRSourceType.DoorTimeZoneFCI))
                        {
                            // Searched only among the FCI periods of this time zone.
                            var isSameTime = fciDayPeriods.Where(e => e.timePeriods.Any(x => x.start.hour == timeSpan.StartTime.Hour
                            && x.start.minute == timeSpan.StartTime.Minute && x.end.hour == timeSpan.StopTime.Hour && x.end.minute == timeSpan.StopTime.Minute)).Any();

                            var sameDayPeriod = fciDayPeriods.Where(e => e.timePeriods.Any(x => x.start.hour == timeSpan.StartTime.Hour
                            && x.start.minute == timeSpan.StartTime.Minute && x.end.hour == timeSpan.StopTime.Hour && x.end.minute == timeSpan.StopTime.Minute)).FirstOrDefault();

                            var isSameTimeAndDay = sameDayPeriod != null && sameDayPeriod.weekDays.Contains(ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek));

                            // Extend branch for FCI periods; the period's id is already in the
                            // list and is not added again.
                            if (!isSameTimeAndDay && isSameTime)
                            {
                                var dsrDayPeriods = await ac.findDayPeriodsAsync(new[] { sameDayPeriod.id });
                                var dayPeriod = dsrDayPeriods.dayPeriods.FirstOrDefault();
                                var weeksArr = dayPeriod.weekDays.ToList();
                                weeksArr.Add(ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek));

                                dayPeriod.weekDays = weeksArr.ToArray();
                                var response = await ac.modifyDayPeriodAsync(dayPeriod, new DsrUUID { requestId = Guid.Empty.ToString() });

                                sameDayPeriod.weekDays = weeksArr.ToArray();
                            }
                            else if (!isSameTimeAndDay && !isSameTime)
                            {
                                // New FCI period with one time period and one weekday.
                                var startTime = new LocalTime
                                {
                                    hour = timeSpan.StartTime.Hour,
                                    minute = timeSpan.StartTime.Minute,
                                    second = timeSpan.StartTime.Second,
                                    millisecond = timeSpan.StartTime.Millisecond
                                };

                                var endTime = new LocalTime
                                {
                                    hour = timeSpan.StopTime.Hour,
                                    minute = timeSpan.StopTime.Minute,
                                    second = timeSpan.StopTime.Second,
                                    millisecond = timeSpan.StopTime.Millisecond
                                };

                                var timePeriod = new TimePeriod
                                {
                                    start = startTime,
                                    end = endTime,
                                };

                                var dayPeriod = new DayPeriod
                                {
                                    timePeriods = new[] { timePeriod },
                                    weekDays = new[] { ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek) },
                                };

                                // Each add request carries a fresh GUID as its `requestId`.
                                var addDayResponse = await ac.addDayPeriodAsync(dayPeriod, new DsrUUID { requestId = Guid.NewGuid().ToString() });

                                dayPeriod.id = addDayResponse.@return;

                                fciDayPeriods.Add(dayPeriod);
                                fciDayPeriodIds.Add(addDayResponse.@return);
                            }
                        }
                        else if (timeSpan.TimeSpanState == DoorTimeZoneMode.Unlock && (!dtztype.HasValue || dtztype.Value == DSRSourceType.DoorTimeZoneUnlock))
                        {
                            // Searched only among the unlock periods of this time zone.
                            var isSameTime = unlockDayPeriods.Where(e => e.timePeriods.Any(x => x.start.hour == timeSpan.StartTime.Hour
                            && x.start.minute == timeSpan.StartTime.Minute && x.end.hour == timeSpan.StopTime.Hour && x.end.minute == timeSpan.StopTime.Minute)).Any();

                            var sameDayPeriod = unlockDayPeriods.Where(e => e.timePeriods.Any(x => x.start.hour == timeSpan.StartTime.Hour
                            && x.start.minute == timeSpan.StartTime.Minute && x.end.hour == timeSpan.StopTime.Hour && x.end.minute == timeSpan.StopTime.Minute)).FirstOrDefault();

                            var isSameTimeAndDay = sameDayPeriod != null && sameDayPeriod.weekDays.Contains(ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek));

                            

                            // Extend branch for unlock periods; the remote and local `weekDays`
                            // are both updated.
                            if (!isSameTimeAndDay && isSameTime)
                            {
                                var dsrDayPeriods = await ac.findDayPeriodsAsync(new[] { sameDayPeriod.id });
                                var dayPeriod = dsrDayPeriods.dayPeriods.FirstOrDefault();
                                var weeksArr = dayPeriod.weekDays.ToList();
                                weeksArr.Add(ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek));

                                dayPeriod.weekDays = weeksArr.ToArray();
                                var response = await ac.modifyDayPeriodAsync(dayPeriod, new DsrUUID { requestId = Guid.Empty.ToString() });

                                sameDayPeriod.weekDays = weeksArr.ToArray();
                            }
                            else if (!isSameTimeAndDay && !isSameTime)
                            {
                                // New unlock period with one time period and one weekday.
                                var startTime = new LocalTime
                                {
                                    hour = timeSpan.StartTime.Hour,
                                    minute = timeSpan.StartTime.Minute,
                                    second = timeSpan.StartTime.Second,
                                    millisecond = timeSpan.StartTime.Millisecond
                                };

                                var endTime = new LocalTime
                                {
                                    hour = timeSpan.StopTime.Hour,
                                    minute = timeSpan.StopTime.Minute,
                                    second = timeSpan.StopTime.Second,
                                    millisecond = timeSpan.StopTime.Millisecond
                                };

                                var timePeriod = new TimePeriod
                                {
                                    start = startTime,
                                    end = endTime,
                                };

                                var dayPeriod = new DayPeriod
                                {
                                    timePeriods = new[] { timePeriod },
                                    weekDays = new[] { ConvertOdysseyWeekEnumToDSR(timeSpan.DayOfWeek) },
                                };

                                // The returned id feeds `unlockDayPeriodIds` and the unlock
                                // mirror.
                                var addDayResponse = await ac.addDayPeriodAsync(dayPeriod, new DsrUUID { requestId = Guid.NewGuid().ToString() });

                                dayPeriod.id = addDayResponse.@return;

                                unlockDayPeriods.Add(dayPeriod);
                                unlockDayPeriodIds.Add(addDayResponse.@return);
                            }
                        }
                    }
                    // A kind gets a schedule only if it has at least one period id and `dtztype`
                    // allows it. The same test is repeated for each of the four kinds.
                    if (cardDayPeriodIds.Count > 0 && (!dtztype.HasValue || dtztype.Value == DSRSourceType.DoorTimeZoneCardDay))
                    {
                        if (modify)
                            await ModifySchedule(cardDayPeriodIds, dsrId, timeZone.Id, ac, db, DSRSourceType.DoorTimeZoneCardDay);
                        else
                            await CreateSchedule(cardDayPeriodIds, dsrId, timeZone.Id, ac, db, DSRSourceType.DoorTimeZoneCardDay);
                    }
                    // Login schedule, stored under `DoorTimeZoneCardAndPIN` with the door time zone's
                    // id as `SourceId`.
                    if (cardAndPinDayPeriodIds.Count > 0 && (!dtztype.HasValue || dtztype.Value == DSRSourceType.DoorTimeZoneCardAndPIN))
                    {
                        if (modify)
                            await ModifySchedule(cardAndPinDayPeriodIds, dsrId, timeZone.Id, ac, db, DSRSourceType.DoorTimeZoneCardAndPIN);
                        else
                            await CreateSchedule(cardAndPinDayPeriodIds, dsrId, timeZone.Id, ac, db, DSRSourceType.DoorTimeZoneCardAndPIN);
                    }
                    // FCI schedule, stored under `DoorTimeZoneFCI`.
                    if (fciDayPeriodIds.Count > 0 && (!dtztype.HasValue || dtztype.Value == DSRSourceType.DoorTimeZoneFCI))
                    {
                        if (modify)
                            await ModifySchedule(fciDayPeriodIds, dsrId, timeZone.Id, ac, db, DSRSourceType.DoorTimeZoneFCI);
                        else
                            await CreateSchedule(fciDayPeriodIds, dsrId, timeZone.Id, ac, db, DSRSourceType.DoorTimeZoneFCI);

                    }
                    // Unlock schedule, stored under `DoorTimeZoneUnlock`.
                    if(unlockDayPeriodIds.Count > 0 && (!dtztype.HasValue || dtztype.Value == DSRSourceType.DoorTimeZoneUnlock))
                    {
                        if (modify)
                            await ModifySchedule(unlockDayPeriodIds, dsrId, timeZone.Id, ac, db, DSRSourceType.DoorTimeZoneUnlock);
                        else
                            await CreateSchedule(unlockDayPeriodIds, dsrId, timeZone.Id, ac, db, DSRSourceType.DoorTimeZoneUnlock);
                    }
                  
                    // One save per door time zone persists the up to four link rows that
                    // `CreateSchedule` queued.
                    await db.SaveChangesAsync();
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure stops the remaining door time zones and reports false, without
                // logging.
                return false;
            }
        }

        /// <summary>
        /// Turns each one-time run into remote day exceptions, one per calendar day it touches, and
        /// links each one under `OneTimeRunTimeZone`. No schedule is created. Only the five listed
        /// states are sent, so `Lockdown` and `Unlock` runs are skipped. Unlike the
        /// time zone methods, this method deletes nothing first.
        /// </summary>
        public async Task<bool> AddOTRTimeZoneSchedule(MainDatabaseContext db, AccessControlInterfaceClient ac, int dsrId, int id, bool byPartition)
        {
            try
            {
                // One-time runs carry their own start and stop times, so no span collection is
                // loaded.
                var otrTimeZones = byPartition ? await db.DoorOneTimeRunTimeZones.FilterSoftDeleted().Where(e => e.PartitionId == id).ToListAsync() : await db.DoorOneTimeRunTimeZones.FilterSoftDeleted().Where(e => e.Id == id).ToListAsync();
            

                foreach (var item in otrTimeZones)
                {
                    // Runs in states outside this list produce no exception and no link row.
                    if (item.TimeSpanState == DoorTimeZoneMode.CardOrPin
                           || item.TimeSpanState == DoorTimeZoneMode.CardAndPin
                           || item.TimeSpanState == DoorTimeZoneMode.UnlockWithFirstCardIn
                           || item.TimeSpanState == DoorTimeZoneMode.DualCard
                           || item.TimeSpanState == DoorTimeZoneMode.Card)
                    {
                        // `Days` counts whole 24-hour blocks of the difference, not calendar
                        // dates. Example: 09:00 on a Monday to 17:00 on the Wednesday is 2 days 8
                        // hours, so `Days` is 2 and the multi-day path runs.
                        var days = (item.StopTime - item.StartTime).Days;
                        if (days > 0)
                        {
                            // Walks the calendar dates from the start date to the stop date
                            // inclusive. In the example this yields Monday 09:00 to 23:59:59,
                            // Tuesday 00:00 to 23:59:59, and Wednesday 00:00 to 17:00.
                            for (var day = item.StartTime.Date; day.Date <= item.StopTime.Date; day = day.AddDays(1))
                            {

                                // First day: runs from the actual start time to the last second of
                                // that day.
                                if (item.StartTime.Date == day)
                                {
                                    var startDate = item.StartTime;

                                    // Midnight of the next day minus one second gives 23:59:59,
                                    // the closing time for a full or first day.
                                    var endDate = day.AddDays(1).AddSeconds(-1);

                                    // The third argument sets the exception's date, here the run's
                                    // first day.
                                    DayException dayexception = CreateDayException(startDate, endDate, item.StartTime);
                                      

                                    var addDayExceptionResponse =  await ac.addDayExceptionAsync(dayexception, new DsrUUID { requestId = Guid.NewGuid().ToString() });

                                    var odysseyDSR = new OdysseyDSRLink
                                    {
                                        DSRDestId = addDayExceptionResponse.@return,
                                        PanelId = dsrId,
                                        SourceId = item.Id,
                                        SourceType = DSRSourceType.DoorOTR
                                    };
                                    db.OdysseyDSRLink.Add(odysseyDSR);
                                    // Each exception's link row is saved right away, so exceptions
                                    // created before a later failure remain linked.
                                    await db.SaveChangesAsync();
                                }
                                else if (item.StopTime.Date == day)
                                {
                                    var startDate = day;

                                    var endDate = item.StopTime;

                                    // Dated by `StopTime`, which falls on this last day.
                                    DayException dayexception = CreateDayException(startDate, endDate, item.StopTime);

                                    var addDayExceptionResponse = await ac.addDayExceptionAsync(dayexception, new DsrUUID { requestId = Guid.NewGuid().ToString() });

                                    var odysseyDSR = new OdysseyDSRLink
                                    {
                                        DSRDestId = addDayExceptionResponse.@return,
                                        PanelId = dsrId,
                                        SourceId = item.Id,
                                        SourceType = DSRSourceType.DoorOTR
                                    };
                                    db.OdysseyDSRLink.Add(odysseyDSR);
                                    await db.SaveChangesAsync();
                                }
                                else
                                {
                                    var startDate = day;

                                    var endDate = day.AddDays(1).AddSeconds(-1);

                                    // Dated by the loop's own day.
                                    DayException dayexception = CreateDayException(startDate, endDate, day);

                                    var addDayExceptionResponse = await ac.addDayExceptionAsync(dayexception, new DsrUUID { requestId = Guid.NewGuid().ToString() });

                                    var odysseyDSR = new OdysseyDSRLink
                                    {
                                        DSRDestId = addDayExceptionResponse.@return,
                                        PanelId = dsrId,
                                        SourceId = item.Id,
                                        SourceType = DSRSourceType.DoorOTR
                                    };
                                    db.OdysseyDSRLink.Add(odysseyDSR);
                                    await db.SaveChangesAsync();
                                }
                            }
                        }
                        else
                        {

                            // With `Days` at 0, a single exception dated at `StartTime` is sent,
                            // using the start and stop times of day. `CreateDayException` takes
                            // only the time of day from `StopTime`, not its date.
                            DayException dayexception = CreateDayException(item.StartTime, item.StopTime, item.StartTime);


                            var addDayExceptionResponse =  await ac.addDayExceptionAsync(dayexception, new DsrUUID { requestId = Guid.NewGuid().ToString() });

                            var odysseyDSR = new OdysseyDSRLink
                            {
                                DSRDestId = addDayExceptionResponse.@return,
                                PanelId = dsrId,
                                SourceId = item.Id,
                                SourceType = DSRSourceType.DoorOTR
                            };
                            db.OdysseyDSRLink.Add(odysseyDSR);
                            // Saved per run, as in the multi-day path.
                            await db.SaveChangesAsync();
                        }  
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure stops the remaining runs and reports false. Exceptions already sent
                // stay linked.
                return false;
            }
           
        }

        /// <summary>
        /// Sends each holiday as one all-day exception on its next occurrence of the same month and
        /// day, and links it under `Holiday` for this panel. The year stored in `InitialDate` is
        /// not used. `id` means a partition id or a holiday id, depending on `byPartition`.
        /// </summary>
        public async Task<bool> AddHolidays(MainDatabaseContext db, AccessControlInterfaceClient ac, int dsrId, int id, bool byPartition)
        {
            try
            {
                var holidays = byPartition ? await db.Holidays.FilterSoftDeleted().Include(e => e.HolidayDoorGroups).Include(e => e.HolidayUserGroups).Where(e => e.PartitionId == id).ToListAsync() : await db.Holidays.FilterSoftDeleted().Include(e => e.HolidayDoorGroups).Include(e => e.HolidayUserGroups).Where(e => e.Id == id).ToListAsync();

                foreach (var item in holidays)
                {
                    var date = item.InitialDate;
                    // This year's occurrence at midnight, used only to decide whether the holiday
                    // has already passed.
                    var currentYearHoliday = new DateTime(DateTime.Now.Year, date.Month, date.Day, 0, 0, 0);
                    // Passed means this year's midnight occurrence is earlier than the current
                    // local time. Example: a holiday whose month and day fell earlier this year is
                    // placed in next year instead.
                    var isHolidayPassed = currentYearHoliday.CompareTo(DateTime.Now) < 0;

                    // The chosen year combined with the holiday's month and day, starting at
                    // 00:00:00.
                    var newDate = new DateTime(isHolidayPassed ? DateTime.Now.Year + 1 : DateTime.Now.Year, date.Month, date.Day); 

                    // The same day at 23:59:59, so the exception covers the whole day.
                    var newEndDate = new DateTime(isHolidayPassed ? DateTime.Now.Year + 1 : DateTime.Now.Year, date.Month, date.Day, 23, 59, 59);

                    // `newDate` serves as both the start time and the date of the exception.
                    DayException dayException = CreateDayException(newDate, newEndDate, newDate);


                    var responseDayException = await ac.addDayExceptionAsync(dayException, new DsrUUID { requestId = Guid.NewGuid().ToString() });

                    var odysseyDSR = new OdysseyDSRLink
                    {
                        DSRDestId = responseDayException.@return,
                        PanelId = dsrId,
                        SourceId = item.Id,
                        SourceType = DSRSourceType.Holiday
                    };
                    db.OdysseyDSRLink.Add(odysseyDSR);
                    // Each holiday's link row is saved before the next holiday is sent.
                    await db.SaveChangesAsync();
                }             
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// For each door holiday group, collects the remote exception ids already linked for its
        /// holidays on this panel and sends them as one day-exception group, linked under
        /// `DoorHolidayGroup`. With `modify`, an existing linked group is rewritten in place.
        /// Holidays must already have `Holiday` link rows for `dsrId`, or the group is skipped.
        /// </summary>
        public async Task<bool> AddDoorHolidayGroups(MainDatabaseContext db, AccessControlInterfaceClient ac, int dsrId, int id, bool byPartition, bool modify = false)
        {
            try
            {
                var doorGroups = byPartition ? await db.HolidayDoorGroups.FilterSoftDeleted().Include(e => e.HolidayDoorGroupAssignments).ThenInclude(e => e.TimeZone).Where(e => e.PartitionId == id).ToListAsync() : await db.HolidayDoorGroups.FilterSoftDeleted().Include(e => e.HolidayDoorGroupAssignments).ThenInclude(e => e.TimeZone).Where(e => e.Id == id).ToListAsync();
                // This query is deferred and not run here. It is composed with the holiday ids at
                // each use below, and always restricted to `Holiday` links on this panel.
                var dayExceptionsSourceIds = db.OdysseyDSRLink.Where(e => (int)e.SourceType == (int)DSRSourceType.Holiday && e.PanelId == dsrId);
                foreach (var doorGroup in doorGroups)
                {
                    // Keeps the group's own assignments, which give the holiday ids for this
                    // group.
                    var doorGroupAssignments = doorGroup.HolidayDoorGroupAssignments.Where(e => e.DoorGroupId == doorGroup.Id);

                    // Soft-deleted holidays drop out here, so their exceptions are not included in
                    // the group.
                    var holidays = await db.Holidays.FilterSoftDeleted().Where(e => doorGroupAssignments.Select(f => f.HolidayId).Contains(e.Id)).ToListAsync();

                    // Only the remote exception ids linked for these holidays on this panel are
                    // collected.
                    var filterItems = dayExceptionsSourceIds.Where(e => holidays.Select(f => f.Id).Contains(e.SourceId)).Select(e => e.DSRDestId).ToList();

                    // A group with no linked exceptions is skipped. No remote group is sent, no
                    // link row is written, and in modify mode an existing remote group is left
                    // unchanged.
                    if (filterItems.Count == 0) continue;
                    
                    // The group is built from the ids that the remote service returns for these
                    // links, not directly from the link rows.
                    var dsrHolidayIds =  await ac.findDayExceptionsAsync(filterItems.ToArray());


                 var dayExceptionGroup = new DayExceptionGroup
                    {
                        dayExceptionIds = dsrHolidayIds.dayExceptions.Select(e => e.id).ToArray()
                 };

                    // In modify mode, the group link for this panel decides the outcome: no link
                    // row means the group is skipped, a link to a group the remote still returns
                    // is modified, and otherwise a new remote group is added.
                    if (modify)
                    {
                        var odysseyDsrLink = await db.OdysseyDSRLink.Where(e => e.SourceId == doorGroup.Id && e.SourceType == DSRSourceType.DoorHolidayGroup && e.PanelId == dsrId).FirstOrDefaultAsync();

                        // Without a link row there is nothing to update, and modify mode does not
                        // create one.
                        if (odysseyDsrLink == null) continue;

                        var isDayExceptionGroupInDSR = await ac.findDayExceptionGroupsAsync(new[] { odysseyDsrLink.DSRDestId });

                        // The remote group counts as present only when the response holds at least
                        // one group.
                        if (isDayExceptionGroupInDSR != null && isDayExceptionGroupInDSR.dayExceptionGroups.Length > 0 && odysseyDsrLink != null)
                        {
                            // Reusing the linked id makes the modify request target the existing
                            // remote group.
                            dayExceptionGroup.id = odysseyDsrLink.DSRDestId;

                            await ac.modifyDayExceptionGroupAsync(dayExceptionGroup, new DsrUUID { requestId = Guid.Empty.ToString() });
                        }
                        else
                        {
                            var response = await ac.addDayExceptionGroupAsync(dayExceptionGroup, new DsrUUID { requestId = Guid.Empty.ToString() });
                            // The existing link row is repointed to the new remote group rather
                            // than a second row being added, so each group keeps one link per
                            // panel.
                            odysseyDsrLink.DSRDestId = response.@return;
                            await db.SaveChangesAsync();
                        }
                           
                    }
                    else
                    {
                        // Create mode always adds a new remote group and a new link row, even if
                        // one already exists for this group and panel.
                        var response = await ac.addDayExceptionGroupAsync(dayExceptionGroup, new DsrUUID { requestId = Guid.Empty.ToString() });
                        var odysseyDSR = new OdysseyDSRLink
                        {
                            DSRDestId = response.@return,
                            PanelId = dsrId,
                            SourceId = doorGroup.Id,
                            SourceType = DSRSourceType.DoorHolidayGroup
                        };
                        db.OdysseyDSRLink.Add(odysseyDSR);
                        await db.SaveChangesAsync();
                    }
                        
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure stops the remaining groups and reports false.
                return false;
            }
        }

        /// <summary>
        /// Makes sure the holiday has a linked exception on this panel, then refreshes holiday
        /// groups in modify mode. Without `delete`, it refreshes only the door and user groups the
        /// holiday is assigned to. With `delete`, it refreshes every door and user holiday group in
        /// the holiday's partition. It removes nothing itself.
        /// </summary>
        public async Task<bool> AddOrModifyHolidayAndModifyExceptionGroup(MainDatabaseContext db, AccessControlInterfaceClient ac, int dsrId, Holiday holiday, bool delete = false)
        {
            try
            {
                // Looks for this holiday's exception link on this panel specifically.
                var dsrLink = await db.OdysseyDSRLink.Where(e => e.SourceId == holiday.Id && e.SourceType == DSRSourceType.Holiday && e.PanelId == dsrId).FirstOrDefaultAsync();

                // Sends the holiday only when it has no link on this panel. The result of that
                // call is not checked. This also runs when `delete` is true.
                if (dsrLink == null)
                    await AddHolidays(db, ac, dsrId, holiday.Id, false);

                if (!delete)
                {
                    // Assignments are read without a soft-delete filter. The group method applies
                    // its own filter when it loads each group.
                    var doorGroupAssignments = await db.HolidayDoorGroupAssignments.Where(e => e.HolidayId == holiday.Id).ToListAsync();

                    foreach(var assignment in doorGroupAssignments)
                    {
                        // Called per assigned group id with `byPartition` false and `modify` true,
                        // so only groups that already have a link row on this panel are updated.
                        await AddDoorHolidayGroups(db, ac, dsrId, assignment.DoorGroupId, false, true);
                    }             

                    var userGroupAssignments = await db.HolidayUserGroupAssignments.Where(e => e.HolidayId == holiday.Id).ToListAsync();

                    foreach (var assignment in userGroupAssignments)
                    {
                        // The same per-group refresh for user holiday groups.
                        await AddUserHolidayGroups(db, ac, dsrId, assignment.UserGroupId, false, true);
                    }
                }
                else
                {
                    // With `byPartition` true, the partition id selects every door holiday group
                    // in the holiday's partition.
                    await AddDoorHolidayGroups(db, ac, dsrId, holiday.PartitionId, true, true);
                    await AddUserHolidayGroups(db, ac, dsrId, holiday.PartitionId, true, true);
                }

                return true;
            }
            catch (Exception e)
            {
                // Any failure reports false. Group refreshes already done remain.
                return false;
            }
        }

        /// <summary>
        /// Mirrors the door group method for user holiday groups. It reads `HolidayAssignments` and
        /// links groups under `UserHolidayGroup`; `id`, `byPartition` and `modify` have the same
        /// meaning.
        /// </summary>
        public async Task<bool> AddUserHolidayGroups(MainDatabaseContext db, AccessControlInterfaceClient ac, int dsrId, int id, bool byPartition, bool modify = false)
        {
            try
            {
                var userGroups = byPartition ? await db.HolidayUserGroups.FilterSoftDeleted().Include(e => e.HolidayAssignments).ThenInclude(e => e.TimeZone).Where(e => e.PartitionId == id).ToListAsync() : await db.HolidayUserGroups.FilterSoftDeleted().Include(e => e.HolidayAssignments).ThenInclude(e => e.TimeZone).Where(e => e.Id == id).ToListAsync();
                // Deferred query over `Holiday` links on this panel, composed with the holiday ids
                // for each group below.
                var dayExceptionsSourceIds = db.OdysseyDSRLink.Where(e => (int)e.SourceType == (int)DSRSourceType.Holiday && e.PanelId == dsrId);
                foreach (var userGroup in userGroups)
                {
                    var holidayAssignment = userGroup.HolidayAssignments.Where(e => e.UserGroupId == userGroup.Id);

                    // Soft-deleted holidays are excluded from the group.
                    var holidays = await db.Holidays.FilterSoftDeleted().Where(e => holidayAssignment.Select(f => f.HolidayId).Contains(e.Id)).ToListAsync();

                    var filterItems = dayExceptionsSourceIds.Where(e => holidays.Select(f => f.Id).Contains(e.SourceId)).Select(e => e.DSRDestId).ToList();

                    // A group with no linked exceptions is skipped entirely, in both create and
                    // modify mode.
                    if (filterItems.Count == 0) continue;

                    // The group is built from the exception ids the remote service returns.
                    var dsrHolidayIds = await ac.findDayExceptionsAsync(filterItems.ToArray());

                    var dayExceptionGroup = new DayExceptionGroup
                    {
                        dayExceptionIds = dsrHolidayIds.dayExceptions.Select(e => e.id).ToArray()
                    };

                    if (modify)
                    {
                        // In modify mode, only a group already linked on this panel is updated; a
                        // group without a link row is skipped.
                        var odysseyDsrLink = await db.OdysseyDSRLink.Where(e => e.SourceId == userGroup.Id && e.SourceType == DSRSourceType.UserHolidayGroup && e.PanelId == dsrId).FirstOrDefaultAsync();

                        if (odysseyDsrLink == null) continue;

                        var isDayExceptionGroupInDSR = await ac.findDayExceptionGroupsAsync(new[] { odysseyDsrLink.DSRDestId });

                        // The modify path is taken whenever the response and its group array are
                        // non-null.
                        if (isDayExceptionGroupInDSR != null && isDayExceptionGroupInDSR.dayExceptionGroups != null && odysseyDsrLink != null)
                        {
                            dayExceptionGroup.id = odysseyDsrLink.DSRDestId;

                            await ac.modifyDayExceptionGroupAsync(dayExceptionGroup, new DsrUUID { requestId = Guid.Empty.ToString() });
                        }
                        else
                        {
                            var response = await ac.addDayExceptionGroupAsync(dayExceptionGroup, new DsrUUID { requestId = Guid.Empty.ToString() });
                            // Repoints the existing link row to the newly added remote group,
                            // keeping one row per group and panel.
                            odysseyDsrLink.DSRDestId = response.@return;
                            await db.SaveChangesAsync();
                        }
                    }
                    else
                    {
                        // Create mode adds a new remote group and its link row unconditionally.
                        var response = await ac.addDayExceptionGroupAsync(dayExceptionGroup, new DsrUUID { requestId = Guid.Empty.ToString() });
                        var odysseyDSR = new OdysseyDSRLink
                        {
                            DSRDestId = response.@return,
                            PanelId = dsrId,
                            SourceId = userGroup.Id,
                            SourceType = DSRSourceType.UserHolidayGroup
                        };
                        db.OdysseyDSRLink.Add(odysseyDSR);
                        await db.SaveChangesAsync();
                    }

                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure stops the remaining groups and reports false.
                return false;
            }
        }

        /// <summary>
        /// Removes every remote schedule linked to `timeZoneId` with the given source type, on all
        /// panels, and then its link row. A remote failure is logged, and that row is kept so a
        /// later call tries it again. All removals are saved once after the loop, and the method
        /// returns true even if some items failed.
        /// </summary>
        public async Task<bool> DeleteTimeZone(MainDatabaseContext db, AccessControlInterfaceClient ac, int timeZoneId, DSRSourceType timeZoneType)
        {
            try
            {
                var timezones = await db.OdysseyDSRLink.Where(e => e.SourceId == timeZoneId && e.SourceType == timeZoneType).ToListAsync();

                foreach(var timezone in timezones)
                {
                    try
                    {
                        // The link row is marked for removal only after the remote remove returns
                        // without an exception.
                        var resp = await ac.removeScheduleAsync(timezone.DSRDestId, new DsrUUID { requestId = Guid.Empty.ToString() });
                        db.OdysseyDSRLink.Remove(timezone);
                    }
                    catch(Exception ex)
                    {
                        _logger.LogError(ex.Message, ex);
                    }      
                }
                // A single save covers every row removed in the loop.
                await db.SaveChangesAsync();

                return true;
            }
            catch (Exception e)
            {
                // Reached only when the lookup or the final save fails.
                return false;
            }
        }

        /// <summary>
        /// Removes each remote exception linked to the holiday under `Holiday`, on all panels, and
        /// then its link row. Rows are removed only when the remote service still returns the
        /// exception; when it returns none, both the remote side and the link row are left as they
        /// are.
        /// </summary>
        public async Task<bool> DeleteHoliday(MainDatabaseContext db, AccessControlInterfaceClient ac,int holidayId)
        {
               
            try
            {
                var exceptions = await db.OdysseyDSRLink.Where(e => e.SourceId == holidayId && e.SourceType == DSRSourceType.Holiday).ToListAsync();

                foreach (var exception in exceptions)
                {
                    try
                    {
                        // The existence check comes first, so the remove call is sent only for
                        // exceptions the remote service still reports.
                        var isHolidayExists = await ac.findDayExceptionsAsync(new string[] { exception.DSRDestId });
                        if (isHolidayExists.dayExceptions.Length > 0)
                        {
                            var resp = await ac.removeDayExceptionAsync(exception.DSRDestId, new DsrUUID { requestId = Guid.Empty.ToString() });
                            db.OdysseyDSRLink.Remove(exception);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one exception is logged, and the loop moves on to the next.
                        _logger.LogError(ex.Message, ex);
                    }
                }
                // One save persists all the row removals from the loop.
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }

        }

        /// <summary>
        /// Removes every remote day-exception group linked to `holidayGroupId` with the given group
        /// type (door or user), and then each link row. Each removal is saved immediately, so
        /// earlier removals persist even when a later one fails.
        /// </summary>
        public async Task<bool> DeleteHolidayGroup(MainDatabaseContext db, AccessControlInterfaceClient ac ,int holidayGroupId,DSRSourceType holidayGroupType)
        {

            try
            {
                var exceptionGroups = await db.OdysseyDSRLink.Where(e => e.SourceId == holidayGroupId && e.SourceType == holidayGroupType).ToListAsync();

                foreach (var exceptionGroup in exceptionGroups)
                {
                    try
                    {

                        // The link row is removed and saved only after the remote remove succeeds;
                        // on failure, the row stays for a later attempt.
                        var resp = await ac.removeDayExceptionGroupAsync(exceptionGroup.DSRDestId, new DsrUUID { requestId = Guid.Empty.ToString() });
                        db.OdysseyDSRLink.Remove(exceptionGroup);
                        await db.SaveChangesAsync();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex.Message, ex);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Reached only when the link lookup fails. Per-item failures are logged in the
                // loop instead.
                return false;
            }  

        }

        /// <summary>
        /// Maps `System.DayOfWeek` one to one onto the remote `WeekDay`. An out-of-range value cast
        /// to `DayOfWeek` falls to the default case and yields `SUNDAY`.
        /// </summary>
        public WeekDay ConvertOdysseyWeekEnumToDSR(DayOfWeek dayOfWeek)
        {        
                switch (dayOfWeek)
                {
                case DayOfWeek.Sunday:
                    return WeekDay.SUNDAY;
                case DayOfWeek.Monday:
                    return WeekDay.MONDAY;
                case DayOfWeek.Tuesday:
                    return WeekDay.TUESDAY;
                case DayOfWeek.Wednesday:
                    return WeekDay.WEDNESDAY;
                case DayOfWeek.Thursday:
                    return WeekDay.THURSDAY;
                case DayOfWeek.Friday:
                    return WeekDay.FRIDAY;
                case DayOfWeek.Saturday:
                    return WeekDay.SATURDAY;
                default:
                    return WeekDay.SUNDAY;
                }               
        }


        /// <summary>
        /// Adds one remote schedule whose day periods are `dayPeriods`, in list order, and queues a
        /// link row for this time zone, panel and source type. The row is only queued, not saved;
        /// both time zone methods call `SaveChangesAsync` afterwards.
        /// </summary>
        public async Task CreateSchedule(List<string> dayPeriods, int dsrId, int timeZoneId, AccessControlInterfaceClient accessControlInterfaceClient, MainDatabaseContext db, DSRSourceType sourceType)
        {
            var schedule = new Schedule
            {
                dayPeriodIds = dayPeriods.ToArray()
            };

            // Each add request carries a fresh GUID as its `requestId`.
            var addScheduleResponse = await accessControlInterfaceClient.addScheduleAsync(schedule, new DsrUUID { requestId = Guid.NewGuid().ToString() });          
            
            var odysseyDSR = new OdysseyDSRLink
            {
                DSRDestId = addScheduleResponse.@return,
                PanelId = dsrId,
                SourceId = timeZoneId,
                SourceType = sourceType
            };
            db.OdysseyDSRLink.Add(odysseyDSR);
        }

        /// <summary>
        /// For every link row of this source type, time zone and panel, fetches the remote schedule
        /// and replaces its `dayPeriodIds` with `dayPeriods`. With no matching row, nothing is sent
        /// and no schedule is created. The database is not written.
        /// </summary>
        public async Task ModifySchedule(List<string> dayPeriods, int dsrId, int timeZoneId, AccessControlInterfaceClient accessControlInterfaceClient, MainDatabaseContext db, DSRSourceType sourceType)
        {
            var tempSchedules = await db.OdysseyDSRLink.Where(e => e.SourceType == sourceType && e.SourceId == timeZoneId && e.PanelId == dsrId).ToListAsync();
            foreach (var tempSchedule in tempSchedules)
            {
                var getSchedule = await accessControlInterfaceClient.findSchedulesAsync(new string[] { tempSchedule.DSRDestId });
                // Takes the first schedule the remote service returns for the linked id.
                var sendSchedule = getSchedule.schedules[0];
                // The whole period list is replaced, not merged, so the previous periods are
                // dropped from the schedule.
                sendSchedule.dayPeriodIds = dayPeriods.ToArray();

                var dsrSchduleResponse = await accessControlInterfaceClient.modifyScheduleAsync(sendSchedule, new DsrUUID { requestId = Guid.Empty.ToString() });
            }
        }

        /// <summary>
        /// Builds a day exception with one time period. Hours, minutes and seconds come from
        /// `StartTime` and `EndTime`; milliseconds are not set. The calendar date comes from `date`
        /// alone. Example: a 09:00 start, a 23:59:59 end and a Monday `date` give one period from
        /// 09:00:00 to 23:59:59 on that Monday.
        /// </summary>
        public DayException CreateDayException(DateTime StartTime, DateTime EndTime, DateTime date)
        {
            var startTime = new LocalTime
            {
                hour = StartTime.Hour,
                minute = StartTime.Minute,
                second = StartTime.Second,
            };

            var endTime = new LocalTime
            {
                hour = EndTime.Hour,
                minute = EndTime.Minute,
                second = EndTime.Second,
            };

            var timePeriod = new TimePeriod
            {
                start = startTime,
                end = endTime,
            };

            // Only the calendar part of `date` is used, so any time of day it carries does not
            // matter.
            var localDate = new LocalDate
            {
                dayOfMonth =  date.Date.Day,
                month = date.Month,
                year = date.Year
            };


            // A single time period is sent; multi-day ranges are split into one exception per day
            // by the caller.
            var dayException = new DayException()
            {
                localDate = localDate,
                timePeriods = new[] { timePeriod },
            };
            return dayException;
        }

    }

   
        

}
