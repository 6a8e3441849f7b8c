/*
 * Turns a stored report email schedule into concrete report time windows and a next send time, and
 * renders notification history as a page, CSV or HTML. EmailHelper resolves the tenant database
 * and administrator and reads the JSON config. It converts NextDate into the schedule's time zone
 * and gets windows from GetTimes, which hands weekday schedules to GetDaysOfWeekTimes. The windows
 * then go to the Send method chosen by report type. SetNextTimeForEmail reads the same NextDate
 * and time zone and overwrites NextDate, so calling it first would build windows for the following
 * send. The notification methods always call CorrectParameterDates before BuildNotificationQuery.
 */
using System.Linq;
using System.Linq.Expressions;

namespace ProtectorNet.Reports;

using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using AdminActivity;
using CommonActors;
using Controllers.Gen1.Abstract;
using Database;
using Db;
using DateHelpers;
using EmailConfig;
using Health.Abstract;
using Lang;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Auth.Abstract;
using MultiTenant.Database;
using WebAPI.Common;
using Data.Helpers;

/// <summary>
/// Report Generator used for pre-defined reports that are emailed.
/// </summary>
public partial class ReportGenerator : IReportGenerator
    {
        /// <summary>
        /// Runs the date correction, the notification query and the CSV/HTML rendering for the
        /// notification report methods below.
        /// </summary>
        private readonly IReportQueries _reportQueries;
        private readonly IEmailConfigManager _emailConfigManager;
        private readonly IAdminActivityMessageGenerator _adminActivityMessageGenerator;
        /// <summary>
        /// Resolves a tenant's database context in EmailHelper; a null result ends the send with
        /// false.
        /// </summary>
        private readonly ITenantDatabaseLocator _databaseLocator;
        /// <summary>
        /// Only handed on to each ReportAdminSession built in EmailHelper.
        /// </summary>
        private readonly IPrivilegeCache _privilegeCache;
        private readonly IDateString _dateFormat;

        /// <summary>
        /// ReportGenerator constructor
        /// </summary>
        /// <param name="reportQueries">An instance of the query repository class</param>
        /// <param name="dateFormat">An instance of a date string</param>
        /// <param name="emailConfigManager">Defines the email configuration</param>
        public ReportGenerator(IReportQueries reportQueries, IDateString dateFormat, IEmailConfigManager emailConfigManager, IAdminActivityMessageGenerator adminActivityMessageGenerator, ITenantDatabaseLocator databaseLocator, IPrivilegeCache privilegeCache)
        {
            _reportQueries = reportQueries;
            _emailConfigManager = emailConfigManager;
            _adminActivityMessageGenerator = adminActivityMessageGenerator;
            _databaseLocator = databaseLocator;
            _privilegeCache = privilegeCache;
            _dateFormat = dateFormat;
        }

        /// <summary>
        /// Builds one window per scheduled weekday per week, counting back from endTime's weekday;
        /// a day equal to endTime's weekday is taken a full week back, never as the same day.
        /// DayTime StartTime and StopTime are minutes after midnight of the date found. With
        /// inclusive set, only DayTimes[0] is used, and each week gets one window running from its
        /// Day to its EndDay.
        /// </summary>
        private List<StartAndEndDate> GetDaysOfWeekTimes(List<DayTime> DayTimes, bool inclusive, int weeks, DateTime endTime)
        {
            var Times = new List<StartAndEndDate>();

            var dayOfWeek = endTime.DayOfWeek;

            // With no DayTimes configured, one plain window ends at endTime: four weeks means one
            // calendar month back, e.g. 15 March back to 15 February, otherwise 7 × weeks days.
            if (DayTimes.Count == 0)
            {
                Times.Add(new StartAndEndDate() { StartDate = weeks == 4 ? endTime.AddMonths(-1) : endTime.AddDays(-7 * weeks), EndDate = endTime } );
                return Times;
            }

            if (!inclusive)
            {
                foreach (var day in DayTimes)
                {

                    var todayDay = day.Day;

                    for (var w = 0; w < weeks; w++)
                    {
                        // Example: endTime on Wednesday (3) and Day Monday (1) give 2, the Monday
                        // just before; Day Wednesday gives 0, raised to 7. Week w then adds 7w, so
                        // w = 1 for Monday gives 9.
                        var daysToBack = (int) dayOfWeek - (int) todayDay;
                        if (daysToBack < 1) daysToBack += 7;


                        daysToBack += (7 * w);

                        // .Date drops endTime's time of day so the minute offsets count from
                        // midnight of the found day.
                        var date = endTime.AddDays(-1 * daysToBack).Date;

                        Times.Add(new StartAndEndDate() { StartDate = date.AddMinutes(day.StartTime), EndDate = date.AddMinutes(day.StopTime) } );
                    }

                }

            }
            else
            {
                var dayTimeStart = DayTimes[0];
                var todayDayStart = dayTimeStart.Day;
                // Without EndDay the window ends on endTime's weekday, which counts back a full 7
                // days.
                var todayDayEnd = dayTimeStart.EndDay ?? dayOfWeek;

                for (var w = 0; w < weeks; w++)
                {
                    var daysToBackStart = (int)dayOfWeek - (int)todayDayStart;
                    if (daysToBackStart < 1) daysToBackStart += 7;
                    daysToBackStart += (w * 7);

                    var daysToBackEnd = (int)dayOfWeek - (int)todayDayEnd;
                    if (daysToBackEnd < 1) daysToBackEnd += 7;
                    daysToBackEnd += (w * 7);

                    // If the end lies further back than the start, the start moves a week earlier
                    // so it precedes the end. Example with endTime Wednesday: Day Monday and
                    // EndDay Friday give start 2 and end 5, so start becomes 9, the Monday before
                    // last through last Friday; Day Friday and EndDay Monday give start 5 and end
                    // 2, kept as is.
                    if (daysToBackEnd > daysToBackStart)
                        daysToBackStart += 7;

                    var dateStart = endTime.AddDays(-1 * daysToBackStart).Date;
                    var dateEnd = endTime.AddDays(-1 * daysToBackEnd).Date;

                    // StartTime applies to the start date and StopTime to the end date, so the
                    // window spans the whole days in between.
                    Times.Add(new StartAndEndDate() { StartDate = dateStart.AddMinutes(dayTimeStart.StartTime), EndDate = dateEnd.AddMinutes(dayTimeStart.StopTime) } );
                }
            }

            return Times;
        }

        /// <summary>
        /// Maps the report length to local windows placed relative to endTime, the scheduled send
        /// time. Config StartTime and StopTime are minutes after midnight, defaulting to 0 and 1440
        /// so a window covers the whole day. A length matched by no case leaves the list empty.
        /// </summary>
        private List<StartAndEndDate> GetTimes(ReportEmailSetting settings, ReportConfigItems config, DateTime endTime)
        {
            var Times = new List<StartAndEndDate>();

        switch (settings.ReportLength)
        {
            // Yesterday is the calendar day before endTime, e.g. a send at 06:00 on 10 May gives 9
            // May 00:00 to 10 May 00:00 with the defaults.
            case ReportLength.Yesterday :
                Times.Add(new StartAndEndDate()
                {
                    StartDate = endTime.Date.AddDays(-1).AddMinutes(config.StartTime ?? 0),
                    EndDate = endTime.Date.AddDays(-1).AddMinutes(config.StopTime ?? 24 * 60)
                });
                break;

            // Today is endTime's own calendar day, including the hours after the send time.
            case ReportLength.Today:
                Times.Add(new StartAndEndDate()
                {
                    StartDate = endTime.Date.AddMinutes(config.StartTime ?? 0),
                    EndDate = endTime.Date.AddMinutes(config.StopTime ?? 24 * 60)
                });
                break;

            case ReportLength.LastXDays:

                // Defaults to 5 days; this value is what the inclusive branch below counts back.
                var lastXDays = config.LastXDays ?? 5;

                // Only an explicit false gives one window per day; null takes the single inclusive
                // window. Example, X = 3 and a send on Thursday: separate Wednesday, Tuesday and
                // Monday windows, versus one window from Monday StartTime to Wednesday StopTime.
                if (settings.InclusiveCustomDates is false)
                {
                    for (var x = 1; x < lastXDays + 1; x++)
                    {
                        Times.Add(new StartAndEndDate()
                        {
                            StartDate = endTime.Date.AddDays(-1 * x).AddMinutes(config.StartTime ?? 0),
                            EndDate = endTime.Date.AddDays(-1 * x).AddMinutes(config.StopTime ?? 24 * 60)
                        });
                    }
                }
                else
                {
                    Times.Add(new StartAndEndDate()
                    {
                        StartDate = endTime.Date.AddDays(-1 * lastXDays).AddMinutes(config.StartTime ?? 0),
                        EndDate = endTime.Date.AddDays(-1).AddMinutes(config.StopTime ?? 24 * 60)
                    });
                }

                break;

            case ReportLength.LastWeek:

                var dayTimesW1 = config.DayTimes ?? new List<DayTime>();

                // A null InclusiveCustomDates counts as inclusive for the weekday lengths; weeks
                // is 1, 2 or 4, and 4 with no DayTimes becomes one calendar month.
                var timesW1 = GetDaysOfWeekTimes(dayTimesW1, settings.InclusiveCustomDates ?? true, 1, endTime);
                Times.AddRange(timesW1);
                break;

            case ReportLength.LastTwoWeeks:

                var dayTimesW2 = config.DayTimes ?? new List<DayTime>();


                var timesW2 = GetDaysOfWeekTimes(dayTimesW2, settings.InclusiveCustomDates ?? true, 2, endTime);
                Times.AddRange(timesW2);
                break;

            case ReportLength.LastMonth:
                var dayTimesW4 = config.DayTimes ?? new List<DayTime>();

                var timesW4 = GetDaysOfWeekTimes(dayTimesW4, settings.InclusiveCustomDates ?? true, 4, endTime);
                Times.AddRange(timesW4);
                break;
        }

        // Newest window first; EmailHelper takes list[0].EndDate as the stop date and the last
        // item's StartDate as the start date, so this order must hold.
        Times = Times.OrderByDescending(x => x.StartDate).ToList();

            return Times;
        }

        /// <summary>
        /// Builds and sends one scheduled report for settings. Returns false when the tenant
        /// database, administrator, config JSON or time zone cannot be found, and otherwise the
        /// result of the Send method for settings.Type. A type matched by no case also returns
        /// false. NextDate is read here but never changed.
        /// </summary>
        public async Task<bool> EmailHelper(ReportEmailSetting settings)
        {

            // The context is disposed when the method returns, after the send has completed.
            using var db = await _databaseLocator.LocateDatabase(settings.TenantId);

            if (db is null)
                return false;

            var admin = await db.Administrators
                .Where(e => e.Id == settings.AdministratorId).FirstOrDefaultAsync();

            if (admin is null)
                return false;

            // The report runs as the schedule's owner, with their language, email and date/time
            // format, under the schedule's tenant.
            var session = new ReportAdminSession(
                _privilegeCache,
                admin.Id,
                settings.TenantId,
                admin.SystemAdmin,
                admin.CustomerId,
                admin.LastName,
                admin.FirstName,
                admin.Language,
                admin.EmailAddress,
                admin.DateTimeFormat,
                admin.MilitaryTime
            );

            var reportType = settings.Type;

            // Config holds the per-type filters; any property left null in the JSON is replaced
            // with an empty list or a default in the cases below.
            var configItems = JsonConvert.DeserializeObject<ReportConfigItems>(settings.Config);

            if (configItems is null)
                return false;

            // Determine tz and next date
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(settings.Timezone);

            if (tzInfo is null) return false;

            // Converts the stored UTC NextDate to the schedule's zone and keeps only the local
            // date, then adds ReportTime minutes. For example, NextDate 05:00 UTC in a UTC−4 zone
            // is 01:00 local on the same date, and ReportTime 360 makes 06:00 local.
            var chosenDateTime = TimeZoneInfo.ConvertTime(settings.NextDate, TimeZoneInfo.Utc, tzInfo).Date;

            chosenDateTime = chosenDateTime.AddMinutes(settings.ReportTime);


            var list = GetTimes(settings, configItems, chosenDateTime);

            foreach (var item in list)
            {
                item.StartDate = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(item.StartDate, DateTimeKind.Unspecified), tzInfo);
                item.EndDate = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(item.EndDate, DateTimeKind.Unspecified), tzInfo);
            }

            // Keeps the text before the first '(' and appends '!' when the setting contains
            // "Descending", e.g. "Time (Descending)" becomes "Time!" for OrderBy.Parse; text with
            // no '(' is kept whole.
            var orderBy = settings.OrderBy.Split('(')[0].Trim() +
                          (settings.OrderBy.Contains("Descending") ? "!" : "");

            var order = OrderBy.Parse(orderBy);

            var orderByList = new List<OrderBy>() { order };

            var ccAdmins = new List<string>() { };

            // Null CCAdmins gives a null CC list rather than an empty one; listed ids with no
            // administrator row simply add no address.
            if (configItems.CCAdmins is not null)
                ccAdmins = await db.Administrators.Where(e => configItems.CCAdmins.Contains(e.Id))
                    .Select(e => e.EmailAddress)
                    .ToListAsync();
            else
                ccAdmins = null;

            // The window list is carried as StartAndEndDates, and the overall span is set just
            // below.
            var request = new DateRangeReport()
            {
                CurrentPage = 1,
                PageSize = 0,
                TimeZone = settings.Timezone,
                StartAndEndDates = list
            };

            // Indexing needs at least one window; with newest first, this span runs from the
            // oldest window's start to the newest window's end.
            request.StopDate = list[0].EndDate;
            request.StartDate = list[list.Count - 1].StartDate;

                bool result = false;
                // Each case turns null id lists into empty arrays or lists before calling the
                // sender for its type. Argument order differs per sender: ActionPlanActivity
                // passes DeviceIds before partitions, and CameraActivity passes Name after
                // MotionRegion.
                switch (reportType)
                {
                    case ReportType.Notification:
                        result = await SendNotificationReportEmail(request, session, db,
                            configItems.PartitionIds is null ? new int[0] : configItems.PartitionIds.ToArray(),
                            configItems.NotificationTypes ?? new List<string>(), orderByList, settings.Name,
                            settings.IncludeDeleted, settings.AttachementType, ccAdmins);
                        break;

                    case ReportType.AdminLog:
                        result = await SendAdministrativeReportEmail(db,request, session,
                            configItems.AdminIds ?? new List<int>(),
                            configItems.PartitionIds ?? new List<int>(), orderByList, settings.Name, settings.AttachementType, ccAdmins);
                        break;

                    case ReportType.DoorActivity:
                        result = await SendDoorActivityEmail(request, session, db, 
                            configItems.PartitionIds is null ? new int[0] : configItems.PartitionIds.ToArray(),
                            configItems.DeviceIds ?? new List<int>(), orderByList, settings.Name,
                            configItems.NotificationTypes ?? new List<string>(),
                            settings.IncludeDeleted, settings.AttachementType, ccAdmins);
                        break;

                    case ReportType.UserActivity:
                        result = await SendUserActivityEmail(request, session, db,
                            configItems.PartitionIds is null ? new int[0] : configItems.PartitionIds.ToArray(),
                            configItems.DeviceIds ?? new List<int>(), orderByList, settings.Name,
                            configItems.NotificationTypes ?? new List<string>(),
                            settings.IncludeDeleted, settings.AttachementType, ccAdmins);
                        break;

                    case ReportType.FloorActivity:
                        result = await SendFloorActivityEmail(request, session, db, 
                            configItems.PartitionIds is null ? new int[0] : configItems.PartitionIds.ToArray(),
                            configItems.DeviceIds ?? new List<int>(), orderByList, settings.Name,
                            configItems.NotificationTypes ?? new List<string>(), settings.IncludeDeleted, settings.AttachementType, ccAdmins);
                        break;

                    case ReportType.ElevatorActivity:
                        result = await SendElevatorActivityEmail(request, session, db, 
                            configItems.PartitionIds is null ? new int[0] : configItems.PartitionIds.ToArray(),
                            configItems.DeviceIds ?? new List<int>(), orderByList, settings.Name,
                            configItems.NotificationTypes ?? new List<string>(),
                            settings.IncludeDeleted, settings.AttachementType, ccAdmins);
                        break;

                    case ReportType.InputsActivity:
                        result = await SendInputActivityEmail(request, session, db, 
                            configItems.PartitionIds is null ? new int[0] : configItems.PartitionIds.ToArray(),
                            configItems.DeviceIds ?? new List<int>(), orderByList, settings.Name,
                            configItems.NotificationTypes ?? new List<string>(), settings.IncludeDeleted, settings.AttachementType, ccAdmins);
                        break;


                    case ReportType.OutputsActivity:
                        result = await SendOutputActivityEmail(request, session, db, 
                            configItems.PartitionIds is null ? new int[0] : configItems.PartitionIds.ToArray(),
                            configItems.DeviceIds ?? new List<int>(), orderByList, settings.Name,
                            configItems.NotificationTypes ?? new List<string>(),
                            settings.IncludeDeleted, settings.AttachementType, ccAdmins);
                        break;


                    case ReportType.ActionPlansActivity:
                        result = await SendActionPlanActivityEmail(request, session, db, 
                            configItems.DeviceIds ?? new List<int>(),
                            configItems.PartitionIds is null ? new int[0] : configItems.PartitionIds.ToArray(),
                            orderByList, settings.Name,
                            configItems.NotificationTypes ?? new List<string>(),
                            settings.IncludeDeleted, settings.AttachementType, ccAdmins);
                        break;

                    case ReportType.CameraActivity:
                        result = await SendCameraActivityEmail(request, session, db, 
                            configItems.PartitionIds is null ? new int[0] : configItems.PartitionIds.ToArray(),
                            configItems.DeviceIds ?? new List<int>(), orderByList,
                            configItems.NotificationTypes ?? new List<string>(), settings.IncludeDeleted,
                            configItems.MotionRegion ?? "",
                            settings.Name, settings.AttachementType, ccAdmins);
                        break;

                    case ReportType.Muster:

                        // Muster takes only the first configured site and only the start date,
                        // with no stop date or window list.
                        var musterReport = new MusterReportBase()
                        {
                            CurrentPage = 1, 
                            PageSize = int.MaxValue, 
                            CustomField = configItems.MusterCustomFilter ?? "",
                            SiteId = configItems.Sites != null ? configItems.Sites[0] : null,
                            StartDate = request.StartDate,
                            TimeZone = settings.Timezone
                            
                        };

                        result = await SendMusterEmail(db, musterReport, configItems.Areas ?? new List<int>(), session, settings.Name, settings.AttachementType, ccAdmins);
                        break;

                    case ReportType.AlertHistory:

                        // AlertHistory, HealthHistory and TimeTracking build their own request
                        // objects from the same windows and span, fetching everything on one page
                        // via int.MaxValue. Status defaults to 0 when AlertStatus is absent.
                        var alertHistoryReport = new AlertHistoryReportBase() { CurrentPage = 1, 
                                        PageSize = int.MaxValue, 
                                        NotificationTypes = configItems.NotificationTypes ?? new (),
                                        SelectedAdministrators = configItems.AdminIds ?? new (),
                                        OrderBy = orderByList,
                                        TimeZone = settings.Timezone,
                                        StartAndEndDates = list, 
                                        StopDate = request.StopDate,
                                        StartDate = request.StartDate,
                                        Status = configItems.AlertStatus ?? 0, };

                        result = await SendAlertHistoryEmail(alertHistoryReport, session, db,
                                        configItems.PartitionIds is null ? new int[0] : configItems.PartitionIds.ToArray(),
                                        settings.Name, settings.AttachementType, ccAdmins );
                        break;

                    case ReportType.HealthHistory:
                        // The health status is cast from the config's stored value, and null stays
                        // null.
                        var healthReport = new HealthHistoryReportBase() { CurrentPage = 1, 
                            PageSize = int.MaxValue,             
                            TimeZone = settings.Timezone,
                            StartAndEndDates = list,
                            StopDate = request.StopDate,
                            StartDate = request.StartDate,
                            Status = (HealthStatus?) configItems.HealthStatus,
                        };

                        result = await SendHealthHistoryEmail(healthReport, session, db, configItems.HealthTypes ?? new List<string>(), 
                            orderByList, settings.Name, settings.AttachementType, ccAdmins);
                        break;

                    case ReportType.UserTimeTracking:
                        // Overnight time tracking counts as allowed when the config leaves
                        // AllowOvernight null.
                        var reportBase = new UserTimeTrackingReportBase() { CurrentPage = 1, 
                            PageSize = int.MaxValue,
                            TimeZone = settings.Timezone,
                            StartAndEndDates = list, 
                            StopDate = request.StopDate, 
                            StartDate = request.StartDate, 
                            AllowOvernight = configItems.AllowOvernight ?? true}; 
                        result = await SendUserTimeTrackingEmail(db, session, reportBase, configItems.InReaders ?? new List<int>(), 
                            configItems.OutReaders ?? new List<int>(), settings.Name, settings.AttachementType,
                            ccAdmins);
                        break;
                }

                return result;
        }

        /// <summary>
        /// Computes the following send time from the current NextDate, Frequency and config, writes
        /// it to settings.NextDate as UTC and returns true. Returns false, leaving NextDate
        /// unchanged, when the time zone or config cannot be read. No database state is changed
        /// here.
        /// </summary>
        public async Task<bool> SetNextTimeForEmail(ReportEmailSetting settings)
        {
            var frequency = settings.Frequency;
            var reportTime = settings.ReportTime;

            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(settings.Timezone);

            if (tzInfo is null) return false;

            var listItems = JsonConvert.DeserializeObject<ReportConfigItems>(settings.Config);

            if (listItems is null) return false;

            // Works on the local calendar date of the current send, and the time of day is added
            // back from ReportTime at the end. A frequency matched by no case moves one day on.
            var today = TimeZoneInfo.ConvertTime(settings.NextDate, TimeZoneInfo.Utc, tzInfo).Date;
            var result = today.AddDays(1);

            switch (frequency)
            {
                case ReportEmailFrequency.Daily:

                    if (listItems.DailyDays is null)
                        result = today.AddDays(1);
                    else
                    {
                        // Starts above any possible offset (1 to 7) so the smallest one wins; an
                        // empty DailyDays leaves 8.
                        var daysToAdd = 8;
                        var dayOfWeek = today.DayOfWeek;

                        foreach (var day in listItems.DailyDays)
                        {
                            // Offset to the next listed weekday, never 0. For example, Friday (5)
                            // with Monday (1) and Wednesday (3) gives −4+7 = 3 and −2+7 = 5, so
                            // Monday, 3 days on; listing Friday itself gives 7.
                            var offSetAmount = (int) day - (int) dayOfWeek;
                            if (offSetAmount < 1) offSetAmount += 7;
                            daysToAdd = Math.Min(daysToAdd, offSetAmount);
                        }
                        result = today.AddDays(daysToAdd);
                    }
                    break;

                case ReportEmailFrequency.Weekly:
                    if (listItems.DailyDays is null)
                        result = today.AddDays(7);
                    else
                    {
                        var dayOfWeek = today.DayOfWeek;
                        // Weekly uses only the first listed day and moves 1 to 7 days on to it.
                        var day = listItems.DailyDays[0]; 
                        
                        
                            var offSetAmount = (int) day - (int) dayOfWeek;
                            if (offSetAmount < 1) offSetAmount += 7;
                        result = today.AddDays(offSetAmount);
                    }
                    break;

                case ReportEmailFrequency.BiWeekly:
                    if (listItems.DailyDays is null)
                        result = today.AddDays(14);
                    else
                    {
                        var dayOfWeek = today.DayOfWeek;
                        var day = listItems.DailyDays[0]; 
                            // Biweekly adds 14 only to offsets below 1: Wednesday to Monday gives
                            // −2+14 = 12, the same weekday gives 14, and Monday to Wednesday gives
                            // 2.
                            var offSetAmount = (int) day - (int) dayOfWeek;
                            if (offSetAmount < 1) offSetAmount += 14;
                        result = today.AddDays(offSetAmount);
                    }
                    break;

                case ReportEmailFrequency.Monthly:

                    if (listItems.Months is null)
                        result =  today.AddMonths(1);
                    else
                    {
                        // Month values are compared with a zero-based month index, January as 0.
                        var todayMonth = today.Month - 1;

                        var monthsToAdd = 13;

                        foreach (var month in listItems.Months)
                        {
                            // Finds the smallest positive month step, 1 to 12. For example, in
                            // March (2) with months 0 and 5, 0−2+12 = 10 and 5−2 = 3, so June;
                            // only the current month gives 12. AddMonths keeps the day number,
                            // clamped to the target month's length.
                            var offSetAmount = (int) month - todayMonth;
                            if (offSetAmount < 1) offSetAmount += 12;

                            monthsToAdd = Math.Min(monthsToAdd, offSetAmount);
                        }
                        result =  today.AddMonths(monthsToAdd);
                    }

                    // Moves within the result month to MonthDay, clamped to that month's last day,
                    // e.g. MonthDay 31 in a 30-day April gives the 30th.
                    if (settings.MonthDay != null)
                    {
                        var todayDay = result.Day;
                        var daysInMonth = DateTime.DaysInMonth(result.Year, result.Month);
                        var resultDay = settings.MonthDay > daysInMonth ? daysInMonth : settings.MonthDay.Value;
                        var difference = resultDay - todayDay;
                        result = result.AddDays(difference);
                    }
                    break;

                case ReportEmailFrequency.Yearly:
                    if (listItems.Months is null)
                        result =  today.AddYears(1);
                    else
                    {
                        var todayMonth = today.Month - 1;
                        // Yearly uses only the first listed month, stepping 1 to 12 months on to
                        // it.
                        var month = listItems.Months[0];

                        var offSetAmount = (int) month - todayMonth;
                        if (offSetAmount < 1) offSetAmount += 12;

                        result =  today.AddMonths(offSetAmount);
                    }

                    if (settings.MonthDay != null)
                    {
                        var todayDay = result.Day;
                        var daysInMonth = DateTime.DaysInMonth(result.Year, result.Month);
                        var resultDay = settings.MonthDay > daysInMonth ? daysInMonth : settings.MonthDay.Value;
                        var difference = resultDay - todayDay;
                        result = result.AddDays(difference);
                    }
                    break;
            }

            // Adds ReportTime minutes to local midnight, then converts from the schedule's zone to
            // UTC, so the send keeps the same local clock time across daylight-saving changes.
            result = result.AddMinutes(reportTime);

            result = TimeZoneInfo.ConvertTime(result, tzInfo, TimeZoneInfo.Utc);

            settings.NextDate = result;

            return true;
        }

        /// <summary>
        /// Generates a list of notifications based on the response filters
        /// </summary>
        /// <param name="request">Identifies the request filter parameters</param>
        /// <param name="session">Identifies the client session</param>
        /// <param name="partitionIds"> Partition filter</param>
        /// <param name="notificationTypes"> Notification Type filter </param>
        /// <param name="orderBy"> Order By clause</param>
        /// <param name="includeDeleted">Include deleted</param>
        /// <returns></returns>
    public async Task<ReportResponse<NotificationHistory>> NotificationReport(NotificationReportBase request,
            IAdminSession session, MainDatabaseContext db, int[] partitionIds,
            List<string> notificationTypes, List<OrderBy> orderBy, bool includeDeleted)
        {
            // CorrectParameterDates gets the request before BuildNotificationQuery, which receives
            // the same object; the caller's paging is kept here.
            _reportQueries.CorrectParameterDates(request);
            return await _reportQueries.BuildNotificationQuery(request, session, db, partitionIds, notificationTypes, orderBy, includeDeleted);
        }
        /// <summary>
        /// Generates a list of notifications as a csv file
        /// </summary>
        /// <param name="request">Identifies the request filter parameters</param>
        /// <param name="session">Identifies the client session</param>
        /// <param name="partitionIds"> Partition filter</param>
        /// <param name="notificationTypes"> Notification Type filter </param>
        /// <param name="orderBy"> Order By clause</param>
        /// <param name="includeDeleted">Include deleted</param>
        /// <returns></returns>
        public async Task<byte[]> NotificationReportCSV(NotificationReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
            List<string> notificationTypes, List<OrderBy> orderBy, bool includeDeleted)
        {

            // The zone is looked up from the request before any query and is used only to format
            // each row's time.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            _reportQueries.CorrectParameterDates(request);

            // Forces one page holding every matching row, overwriting the caller's paging.
            request.CurrentPage = 1;
            request.PageSize = Int32.MaxValue;
            var results = await _reportQueries.BuildNotificationQuery(request, session, db, partitionIds, notificationTypes, orderBy, includeDeleted);
            // Headers and selectors pair by position. The first column is the time converted from
            // UTC to the request zone in the administrator's format. The second is the event name
            // from the "StateId_" resource for the identifier, and the third is the raw message.
            return _reportQueries.GenerateCSVContent(results.Results,
                new[] { Reporting.Column_Time, Reporting.Column_Event, Reporting.Column_Message },
                new Expression<Func<NotificationHistory, string>>[]
                {
                    a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session),
                    a => Enums.ResourceManager.GetString("StateId_" + a.NotificiationIdentifier),
                    a => a.Message,
                });
        }

        /// <summary>
        /// Generates a list of notifications as html content
        /// </summary>
        /// <param name="request">Identifies the request filter parameters</param>
        /// <param name="session">Identifies the client session</param>
        /// <param name="partitionIds"> Partition filter</param>
        /// <param name="notificationTypes"> Notification Type filter </param>
        /// <param name="orderBy"> Order By clause</param>
        /// <param name="includeDeleted">Include deleted</param>
        /// <returns></returns>
        public async Task<string> NotificationReportHTML(NotificationReportBase request, IAdminSession session, MainDatabaseContext db, int[] partitionIds,
            List<string> notificationTypes, List<OrderBy> orderBy, bool includeDeleted)
        {

            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(request.TimeZone);
            _reportQueries.CorrectParameterDates(request);

            request.CurrentPage = 1;
            request.PageSize = Int32.MaxValue;
            var results = await _reportQueries.BuildNotificationQuery(request, session, db, partitionIds, notificationTypes, orderBy, includeDeleted);

            // Start and stop must be set by this point, since .Value throws on null; they are
            // shown in the header in the request's zone.
            var localStart = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StartDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo);
            var localStop = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(request.StopDate.Value, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo);

            // Uses the same three columns as the CSV export, plus a title and the local date
            // range.
            return _reportQueries.GenerateHtmlContent(Reporting.Title_NotificationReport,
                (DateTime?)localStart, (DateTime?)localStop, tzInfo, results.Results,
                new[] { Reporting.Column_Time, Reporting.Column_Event, Reporting.Column_Message },
                new Expression<Func<NotificationHistory, string>>[]
                {
                    a => TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(a.UtcTime, DateTimeKind.Utc), TimeZoneInfo.Utc, tzInfo).ToAdminDateTimeFormat(session),
                    a => Enums.ResourceManager.GetString("StateId_" + a.NotificiationIdentifier),
                    a => a.Message,
                });
        }

    }
