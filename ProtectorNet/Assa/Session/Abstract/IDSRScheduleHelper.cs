/*
 * Writes user, door and OTR time zone schedules, holidays and holiday groups to a server, and
 * deletes them again. Each async method is handed the MainDatabaseContext and
 * AccessControlInterfaceClient to use, together with ids and, for the add methods, a byPartition
 * flag, and it reports a bool result. Two synchronous helpers build a DayException from start, end
 * and date values and map a DayOfWeek to a WeekDay.
 */
using System.Threading.Tasks;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using ProtectorNet.Db;
using System;

namespace ProtectorNet.Assa.Session.Abstract
{
    public interface IDSRScheduleHelper
    {
        Task<bool> AddUserTimeZoneSchedule(MainDatabaseContext db, AccessControlInterfaceClient ac, int dsrId, int id, bool byPartition, bool modify = false);
        /// <summary>
        /// dtztype is nullable and defaults to null, so callers may leave out the door time zone
        /// kind.
        /// </summary>
        Task<bool> AddDoorTimeZoneSchedule(MainDatabaseContext db, AccessControlInterfaceClient ac, int dsrId, int id, bool byPartition, DSRSourceType? dtztype = null, bool modify = false);
        Task<bool> AddOTRTimeZoneSchedule(MainDatabaseContext db, AccessControlInterfaceClient ac, int dsrId, int id, bool byPartition);
        Task<bool> AddHolidays(MainDatabaseContext db, AccessControlInterfaceClient ac, int dsrId, int id, bool byPartition);
        Task<bool> AddDoorHolidayGroups(MainDatabaseContext db, AccessControlInterfaceClient ac, int dsrId, int id, bool byPartition, bool modify = false);
        Task<bool> AddUserHolidayGroups(MainDatabaseContext db, AccessControlInterfaceClient ac, int dsrId, int id, bool byPartition, bool modify = false);
        DayException CreateDayException(DateTime StartTime, DateTime EndTime, DateTime date);
        Task<bool> AddOrModifyHolidayAndModifyExceptionGroup(MainDatabaseContext db, AccessControlInterfaceClient ac, int dsrId, Holiday holiday, bool delete = false);
        /// <summary>
        /// One delete method serves every time zone kind, and timeZoneType tells them apart.
        /// </summary>
        Task<bool> DeleteTimeZone(MainDatabaseContext db, AccessControlInterfaceClient ac, int timeZoneId, DSRSourceType timeZoneType);
        Task<bool> DeleteHoliday(MainDatabaseContext db, AccessControlInterfaceClient ac, int holidayId);
        Task<bool> DeleteHolidayGroup(MainDatabaseContext db, AccessControlInterfaceClient ac, int holidayGroupId, DSRSourceType holidayGroupType);
        WeekDay ConvertOdysseyWeekEnumToDSR(DayOfWeek dayOfWeek);
    }
}
