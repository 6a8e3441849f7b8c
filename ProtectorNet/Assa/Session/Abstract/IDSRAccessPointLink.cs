/*
 * Tenant-scoped operations on a server's access points. They cover adding readers to APGs and
 * removing them, deleting APGs and doors, and maintaining holidays and user and door time zones.
 * They also read and drive lock state, record door status and fetch logs. Every member takes the
 * tenant id first, so one instance serves all tenants. The door-setting calls repeat
 * ICommonLinkers but take no client, so the implementation chooses which client to use.
 */
using System;
using System.Threading.Tasks;
using ProtectorNet.Db;
using ProtectorNet.Locksets.SolriRex.Common.DTO;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.Assa.Session.Abstract
{
    public interface IDSRAccessPointLink
    {
        Task AddAccessPointAPG(Guid TenantId, int APGId, int TimeZoneId, Reader reader);
        Task DeleteAccessPointFromAPG(Guid TenantId, int APGId, Reader reader);
        Task DeleteAPGFromDSR(Guid TenantId, int APGId);
        Task DeleteDoorFromDSR(Guid TenantId, DSRAccessPoint dsrAccessPoint);
        /// <summary>
        /// Removal goes through the same method as add or modify and is selected by delete, which
        /// is false when omitted.
        /// </summary>
        Task AddOrModifyHoliday(Guid tenantId, Holiday holiday, bool delete = false);
        /// <summary>
        /// modify defaults to false, and the door time zone method below uses the same pattern.
        /// </summary>
        Task AddOrModifyUserTimeZone(Guid tenantId, int timeZoneId, int partitionId, bool modify = false);
        Task AddOrModifyDoorTimeZone(Guid tenantId, int timeZoneId, int partitionId, bool modify = false);
        Task DeleteHolidayGroup(Guid tenantId, int partitionId, int holidayGroupId, DSRSourceType type);
        Task DeleteHoliday(Guid tenantId, int partitionId, int holidayId);
        Task DeleteDoorTimeZone(Guid tenantId, int partitionId, int timezoneId);
        Task DeleteUserTimeZone(Guid tenantId, int partitionId, int timezoneId);
        /// <summary>
        /// Takes a bare door id, while the status, control and log methods take a DSRAccessPoint.
        /// </summary>
        Task<bool> IsLockOnline(Guid tenantId, int doorId);
        Task<AssaLockStatus> GetLockStatus(Guid tenantId, DSRAccessPoint accessPoint);
        Task<bool> LockControl(Guid tenantId, DSRAccessPoint accessPoint, AssaLockControl control);
        Task<bool> AddUpdateDoorStatus(Guid tenantId, IStatusEntity drsStatus, DSRAccessPoint accessPoint);
        Task<LogEntry[]> GetLogs(Guid tenantId, DSRAccessPoint accessPoint, DateTime startDate, DateTime endDate);
        Task<bool> ChangeAccessPointDescription(Guid tenantId, AssaDSR assaDSR, string accessPointId, string name);

        Task<bool> SetUnlockTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds);

        Task<bool> SetExtendedUnlockTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds);

        Task<bool> SetDoorAjarTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds);

        Task<bool> SetRexHeldTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds);
        Task<bool> ReloadLock(Guid tenantId, DSRAccessPoint accessPoint);
    }
}
