/*
 * Connects a tenant's records for DSR servers, their access points and APG lock assignments to the
 * DSR web services. Nearly every method opens the tenant's MainDatabaseContext through
 * _databaseLocator and finds the parent AssaDSR, skipping soft-deleted rows. It then asks
 * _odysseyDSRLink for a connection by DSRAddress and creates a management or access-control client
 * from it, returning false, null or nothing when any of these is missing. Assignment and schedule
 * changes are saved or read from the database first and then pushed through _odysseyDSRLink or
 * _scheduleHelper; partition-wide changes repeat this for each DSR in the partition. Lock settings
 * go out as SETCONFIGPARAM device-specific commands built by the Create...XML methods, and
 * GetLockStatus feeds both LockControl and the status-tracker updates in AddUpdateDoorStatus.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Locksets.SolriRex.Common.DTO;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using ProtectorNet.Locksets.SolriRex.Services.DsrManagement;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using System.Net.Http.Headers;
using System.Xml;
using ManagementService = ProtectorNet.Locksets.SolriRex.Services.DsrManagement;

namespace ProtectorNet.Assa.SessionStore
{
    /// <summary>
    /// Keeps no per-call state: every method takes the tenant id, opens its own context in a using
    /// block and disposes it before returning, so one instance can serve calls for any tenant.
    /// </summary>
    public class DSRAccessPointLink : IDSRAccessPointLink
    {
        /// <summary>
        /// Each call gets the open context before SaveChangesAsync, so any activity row it adds
        /// there is saved together with the change it records.
        /// </summary>
        private readonly IAdminActivityFactory _adminActivityFactory;
        private readonly ITenantDatabaseLocator _databaseLocator;
        /// <summary>
        /// Supplies DSR connections by address and carries out the APG authorization and
        /// door-time-zone pushes used by the add, delete and reload methods.
        /// </summary>
        private readonly IOdysseyDSRLink _odysseyDSRLink;
        /// <summary>
        /// Writes holidays, holiday groups and time-zone schedules to a single DSR through the
        /// access-control client passed to it, together with the open context.
        /// </summary>
        private readonly IDSRScheduleHelper _scheduleHelper;
        /// <summary>
        /// Passed to GetOrAddChild so a door status entry is created under the tracker when it does
        /// not exist yet.
        /// </summary>
        private readonly IStatusTracker _statusTracker;
        private readonly ITimeProvider _timeProvider;
        private readonly ILogger<DSRAccessPointLink> _logger;
        /// <summary>
        /// All dependencies come from injection, and none of them is checked for null here.
        /// </summary>
        public DSRAccessPointLink(ITenantDatabaseLocator databaseLocator, IAdminActivityFactory adminActivityFactory, IOdysseyDSRLink odysseyDSRLink, IDSRScheduleHelper scheduleHelper, IStatusTracker statusTracker, ITimeProvider timeProvider, ILogger<DSRAccessPointLink> logger)
        {
            _adminActivityFactory = adminActivityFactory;
            _databaseLocator = databaseLocator;
            _odysseyDSRLink = odysseyDSRLink;
            _scheduleHelper = scheduleHelper;
            _statusTracker = statusTracker;
            _timeProvider = timeProvider;
            _logger = logger;
        }
        /// <summary>
        /// Links the lock whose inside reader is reader to APG apgId with user time zone
        /// timeZoneId, records the activity, saves, and then pushes the authorization to the DSR.
        /// If an assignment already exists with the same time zone, nothing is saved or sent. If it
        /// exists with another zone, the zone is changed and the old zone id is passed to the push
        /// as well. Every exception is logged and swallowed, so the caller never sees a failure.
        /// </summary>
        public async Task AddAccessPointAPG(Guid TenantId, int apgId, int timeZoneId, Reader reader)
        {
            try
            {
                using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(TenantId))
                {
                    // reader.ParentPanelId is matched against DSR ids, so a reader that does not
                    // sit under a live DSR makes the whole call do nothing.
                    AssaDSR dsr = db.AssaDSR.FilterSoftDeleted().Where(e => e.Id == reader.ParentPanelId).FirstOrDefault();
                    if (dsr != null)
                    {
                        // The access point is found through its inside reader, but assignments are
                        // keyed by the access point's serial number rather than its id.
                        var accessPoint = db.DSRAccessPoint.Include(e => e.InsideReader).FilterSoftDeleted().Where(e => e.InsideReaderId == reader.Id).FirstOrDefault();
                        if (accessPoint != null)
                        {
                            APGDSRLockAssignment assign = db.APGDSRLockAssignments.FilterSoftDeleted().Where(e => e.AccessPrivilegeGroupId == apgId && e.DSRAccessPointSerialNumber == accessPoint.SerialNumber).FirstOrDefault();
                            if (assign != null)
                            {
                                // Example: a stored zone of 3 and a requested zone of 5 save 5 and
                                // pass 3 as oldTimezoneId; a second request for 5 then finds the
                                // zones equal and sends nothing.
                                if (assign.UserTimeZoneId != timeZoneId)
                                {
                                    var oldTimezoneId = assign.UserTimeZoneId;
                                    assign.UserTimeZoneId = timeZoneId;
                                    _adminActivityFactory.Create(db, dsr, ActivityType.Modified, accessPoint);
                                    // Saving comes before the DSR push, so if the push throws, the
                                    // new zone stays stored and the exception is only logged.
                                    await db.SaveChangesAsync();
                                    bool responseAuth = await _odysseyDSRLink.AddDoorToDSRAuthorization(TenantId, apgId, dsr.Id, timeZoneId, reader.Id, oldTimezoneId);
                                }
                            }
                            else
                            {
                                // A new assignment has no previous zone, so the push is made
                                // without the old-zone argument.
                                APGDSRLockAssignment assignment = new APGDSRLockAssignment() { AccessPrivilegeGroupId = apgId, UserTimeZoneId = timeZoneId, DSRAccessPointSerialNumber = accessPoint.SerialNumber };
                                db.APGDSRLockAssignments.Add(assignment);
                                _adminActivityFactory.Create(db, dsr, ActivityType.Modified, accessPoint);
                                await db.SaveChangesAsync();
                                bool response = await _odysseyDSRLink.AddDoorToDSRAuthorization(TenantId, apgId, dsr.Id, timeZoneId, reader.Id);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message, ex);
            }
        }
        /// <summary>
        /// Removes the APG assignment of the reader's lock, records the activity, saves, and then
        /// asks the DSR link to drop that door from the APG's authorization on the DSR. There is no
        /// try/catch here, unlike AddAccessPointAPG, so database and link exceptions reach the
        /// caller.
        /// </summary>
        public async Task DeleteAccessPointFromAPG(Guid tenantId, int apgId, Reader reader)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                // The DSR is found through the reader's ParentPanelId, the same way as in
                // AddAccessPointAPG.
                AssaDSR dsr = await db.AssaDSR.FilterSoftDeleted().Include(e => e.AccessPoints).Where(e => e.Id == reader.ParentPanelId).FirstOrDefaultAsync();
                if (dsr != null)
                {
                    var accessPoint = await db.DSRAccessPoint.FilterSoftDeleted().Include(e => e.InsideReader).Where(e => e.InsideReaderId == reader.Id).FirstOrDefaultAsync();
                    if (accessPoint != null)
                    {
                        // The assignment is matched on both the APG id and the lock serial number,
                        // so assignments of the same lock to other APGs are left alone.
                        var assignment = await db.APGDSRLockAssignments.FilterSoftDeleted().Where(e => e.AccessPrivilegeGroupId == apgId && e.DSRAccessPointSerialNumber == accessPoint.SerialNumber).FirstOrDefaultAsync();
                        db.APGDSRLockAssignments.Remove(assignment);
                        var apg = await db.AccessPrivilegeGroups.FilterSoftDeleted().Include(e => e.Users).Where(e => e.Id == apgId).FirstOrDefaultAsync();
                        _adminActivityFactory.Create(db, dsr, ActivityType.Modified, accessPoint);
                        // The row is removed in the database before the DSR call, so it is already
                        // gone if that call fails.
                        await db.SaveChangesAsync();
                        bool response = await _odysseyDSRLink.RemoveDoorFromDSRAuthorization(tenantId, apgId, dsr.Id, reader.Id);
                    }
                }
            }
        }
        /// <summary>
        /// Asks the DSR link to delete the APG's authorization on every DSR that holds a lock
        /// assigned to it. The assignment rows themselves are not changed here.
        /// </summary>
        public async Task DeleteAPGFromDSR(Guid tenantId, int apgId)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                // Serial numbers are loaded into memory first, so the Join below is LINQ to
                // objects and reads every non-soft-deleted access point from the database to match
                // them.
                var dsrAPGLockSNs = await db.APGDSRLockAssignments.FilterSoftDeleted().Where(e => e.AccessPrivilegeGroupId == apgId).Select(e => e.DSRAccessPointSerialNumber).ToListAsync();
                // No Distinct is applied: a DSR appears once for each assigned lock, so a DSR with
                // two locks in the APG gets two delete calls.
                var dsrIds = dsrAPGLockSNs.Join(
                    db.DSRAccessPoint.FilterSoftDeleted(),
                    id => id,
                    doors => doors.SerialNumber,
                    (id, doors) => doors.ParentDSRID
                    );
                // dsrIds is lazy, so it is evaluated here while the context is still open.
                foreach (var id in dsrIds)
                {
                    bool response = await _odysseyDSRLink.DeleteDSRAuthorization(tenantId, apgId, id);
                }                    
            }
        }
        /// <summary>
        /// Pushes one holiday to every DSR in the holiday's partition. The delete flag is passed
        /// straight through to the schedule helper, which also updates the exception group. DSRs
        /// with no connection or client are skipped silently, so a partial push reports no error.
        /// </summary>
        public async Task AddOrModifyHoliday(Guid tenantId, Holiday holiday, bool delete = false)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                // ToListAsync returns a list, possibly empty, and never null, so an empty
                // partition simply leaves the loop below with nothing to do.
                List<AssaDSR> dsrs = await db.AssaDSR.FilterSoftDeleted().Where(e => e.PartitionId == holiday.PartitionId).ToListAsync();
                if (dsrs != null)
                {
                    foreach (var dsr in dsrs)
                    {
                        // The connection is looked up per DSR address; null means there is no
                        // usable connection for that DSR, and the loop moves on to the next one.
                        var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, dsr.DSRAddress);
                        if (dsrClientWS == null) continue;
                        AccessControlInterfaceClient accessControlInterface = dsrClientWS.CreateConfiguredAccessControlClient();
                        if (accessControlInterface == null) continue;
                        await _scheduleHelper.AddOrModifyHolidayAndModifyExceptionGroup(db, accessControlInterface, dsr.Id, holiday, delete);
                    }
                }
            }
        }
        /// <summary>
        /// Sends door time zone timeZoneId to every reachable DSR in the partition, using the same
        /// loop as AddOrModifyHoliday. The two default arguments leave those parameters of
        /// AddDoorTimeZoneSchedule at their type defaults, and modify is passed through unchanged.
        /// </summary>
        public async Task AddOrModifyDoorTimeZone(Guid tenantId, int timeZoneId, int partitionId, bool modify = false) 
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                List<AssaDSR> dsrs = await db.AssaDSR.FilterSoftDeleted().Where(e => e.PartitionId == partitionId).ToListAsync();
                if (dsrs != null)
                {
                    foreach (var dsr in dsrs)
                    {
                        var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, dsr.DSRAddress);
                        if (dsrClientWS == null) continue;
                        AccessControlInterfaceClient accessControlInterface = dsrClientWS.CreateConfiguredAccessControlClient();
                        if (accessControlInterface == null) continue;
                        await _scheduleHelper.AddDoorTimeZoneSchedule(db, accessControlInterface, dsr.Id, timeZoneId, default, default, modify);
                    }
                }
            }
        }
        /// <summary>
        /// Sends user time zone timeZoneId to every reachable DSR in the partition. The single
        /// default argument leaves that parameter of AddUserTimeZoneSchedule at its type default,
        /// and modify is passed through.
        /// </summary>
        public async Task AddOrModifyUserTimeZone(Guid tenantId, int timeZoneId, int partitionId, bool modify = false)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                List<AssaDSR> dsrs = await db.AssaDSR.FilterSoftDeleted().Where(e => e.PartitionId == partitionId).ToListAsync();
                if (dsrs != null)
                {
                    foreach (var dsr in dsrs)
                    {
                        var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, dsr.DSRAddress);
                        if (dsrClientWS == null) continue;
                        AccessControlInterfaceClient accessControlInterface = dsrClientWS.CreateConfiguredAccessControlClient();
                        if (accessControlInterface == null) continue;
                        await _scheduleHelper.AddUserTimeZoneSchedule(db, accessControlInterface, dsr.Id, timeZoneId, default, modify);
                    }
                }
            }
        }
        /// <summary>
        /// Deletes the holiday group from every reachable DSR in the partition. The source type
        /// tells the schedule helper which kind of group it is, and no DSR id is passed, so the
        /// helper works only from the client and the context.
        /// </summary>
        public async Task DeleteHolidayGroup(Guid tenantId, int partitionId, int holidayGroupId, DSRSourceType type)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                List<AssaDSR> dsrs = await db.AssaDSR.FilterSoftDeleted().Where(e => e.PartitionId == partitionId).ToListAsync();
                if (dsrs != null)
                {
                    foreach (var dsr in dsrs)
                    {
                        var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, dsr.DSRAddress);
                        if (dsrClientWS == null) continue;
                        AccessControlInterfaceClient accessControlInterface = dsrClientWS.CreateConfiguredAccessControlClient();
                        if (accessControlInterface == null) continue;
                        await _scheduleHelper.DeleteHolidayGroup(db, accessControlInterface, holidayGroupId, type);
                    }
                }
            }
        }
        /// <summary>
        /// Deletes one holiday from every reachable DSR in the partition through the schedule
        /// helper, again with no DSR id passed.
        /// </summary>
        public async Task DeleteHoliday(Guid tenantId, int partitionId, int holidayId)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                List<AssaDSR> dsrs = await db.AssaDSR.FilterSoftDeleted().Where(e => e.PartitionId == partitionId).ToListAsync();
                if (dsrs != null)
                {
                    foreach (var dsr in dsrs)
                    {
                        var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, dsr.DSRAddress);
                        if (dsrClientWS == null) continue;
                        AccessControlInterfaceClient accessControlInterface = dsrClientWS.CreateConfiguredAccessControlClient();
                        if (accessControlInterface == null) continue;
                        await _scheduleHelper.DeleteHoliday(db, accessControlInterface, holidayId);
                    }
                }
            }
        }
        /// <summary>
        /// A door time zone is stored under three source types: normal, additional hours and
        /// inferior hours. Each reachable DSR therefore gets three DeleteTimeZone calls in that
        /// order, while DeleteUserTimeZone uses only the UserTimeZone type.
        /// </summary>
        public async Task DeleteDoorTimeZone(Guid tenantId, int partitionId, int timezoneId)
        {
            var sourceTypes = new List<DSRSourceType>() { DSRSourceType.DoorTimeZoneCardDay, DSRSourceType.DoorTimeZoneUnlock, DSRSourceType.DoorTimeZoneCardAndPIN};
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                List<AssaDSR> dsrs = await db.AssaDSR.FilterSoftDeleted().Where(e => e.PartitionId == partitionId).ToListAsync();
                if (dsrs != null)
                {
                    foreach (var dsr in dsrs)
                    {
                        var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, dsr.DSRAddress);
                        if (dsrClientWS == null) continue;
                        AccessControlInterfaceClient accessControlInterface = dsrClientWS.CreateConfiguredAccessControlClient();
                        if (accessControlInterface == null) continue;
                        // There are no braces, so only the awaited DeleteTimeZone call belongs to
                        // this inner loop, and the three calls run one after another.
                        foreach (var type in sourceTypes)
                        await _scheduleHelper.DeleteTimeZone(db, accessControlInterface, timezoneId, type);
                    }
                }
            }
        }
        /// <summary>
        /// Deletes a user time zone from every reachable DSR in the partition under the single
        /// userTimeZone source type.
        /// </summary>
        public async Task DeleteUserTimeZone(Guid tenantId, int partitionId, int timezoneId)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                List<AssaDSR> dsrs = await db.AssaDSR.FilterSoftDeleted().Where(e => e.PartitionId == partitionId).ToListAsync();
                if (dsrs != null)
                {
                    foreach (var dsr in dsrs)
                    {
                        var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, dsr.DSRAddress);
                        if (dsrClientWS == null) continue;
                        AccessControlInterfaceClient accessControlInterface = dsrClientWS.CreateConfiguredAccessControlClient();
                        if (accessControlInterface == null) continue;
                        await _scheduleHelper.DeleteTimeZone(db, accessControlInterface, timezoneId, DSRSourceType.UserTimeZone);
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when the DSR reports the access point online and its serial-number
        /// lookup shows it Synchronized. A missing record, connection or client, or any service
        /// exception, gives false.
        /// </summary>
        public async Task<bool> IsLockOnline(Guid tenantId, int doorId)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                // The access point is looked up by primary key without a soft-delete filter; only
                // its parent DSR is filtered.
                var accessPoint = db.DSRAccessPoint.Where(e => e.Id == doorId).FirstOrDefault();
                if (accessPoint == null) return false;
                var dsr = db.AssaDSR.FilterSoftDeleted().Where(e => e.Id == accessPoint.ParentPanelId).FirstOrDefault();
                if (dsr == null) return false;
                var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, dsr.DSRAddress);
                if (dsrClientWS == null) return false;
                ManagementInterfaceClient mgmtService = dsrClientWS.CreateConfiguredManagementInterfaceClient();
                if (mgmtService == null) return false;
                try
                {
                    // Both calls are synchronous service calls, so the thread blocks while they
                    // run. The online check uses AccesPointId, while the sync check finds the lock
                    // by serial number.
                    bool isOnline = mgmtService.verifyAccessPointOnline(accessPoint.AccesPointId);
                    accessPointBySerialNumber getAccessPoint = mgmtService.findAccessPointBySerialNumber(accessPoint.SerialNumber);
                    // Example: an online lock whose syncStatus is anything other than Synchronized
                    // still returns false.
                    bool sync = getAccessPoint.accessPoint.syncStatus == AccessPointSynchronizationStatus.Synchronized;
                    return isOnline && sync;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.Message, ex);
                    return false;
                }
            }
        }
        /// <summary>
        /// Renames a lock by sending a SETCONFIGPARAM command with the CreateChangeDescriptionXML
        /// payload to accessPointId on assaDSR. It returns true when the service call completes
        /// without an exception, and false for a null DSR, connection or client, or any exception.
        /// </summary>
        public async Task<bool> ChangeAccessPointDescription(Guid tenantId, AssaDSR assaDSR, string accessPointId, string name)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                if (assaDSR == null) return false;
                var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, assaDSR.DSRAddress);
                if (dsrClientWS == null) return false;
                AccessControlInterfaceClient acService = dsrClientWS.CreateConfiguredAccessControlClient();
                if (acService == null) return false;
                try
                {
                    DeviceSpecificCommandType changeDescription = new DeviceSpecificCommandType()
                    {
                        commandName = "SETCONFIGPARAM",
                        commandPayload = CreateChangeDescriptionXML(name)
                    };
                    // The response content is never read, so only whether an exception was thrown
                    // decides the result.
                    deviceSpecificCommandResponse response = await acService.deviceSpecificCommandAsync(accessPointId, changeDescription);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Sends the CreateUnlockTimeXML payload in the same command flow as
        /// ChangeAccessPointDescription. No range check is made here, so seconds is written as its
        /// decimal text; for example, 7 becomes paramvalue 7.
        /// </summary>
        public async Task<bool> SetUnlockTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                if (assaDSR == null) return false;
                var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, assaDSR.DSRAddress);
                if (dsrClientWS == null) return false;
                AccessControlInterfaceClient acService = dsrClientWS.CreateConfiguredAccessControlClient();
                if (acService == null) return false;
                try
                {
                    DeviceSpecificCommandType setUnlockTime = new DeviceSpecificCommandType()
                    {
                        commandName = "SETCONFIGPARAM",
                        commandPayload = CreateUnlockTimeXML(seconds)
                    };
                    deviceSpecificCommandResponse response = await acService.deviceSpecificCommandAsync(accessPointId, setUnlockTime);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Sends the CreateExtendedUnlockTimeXML payload in the same SETCONFIGPARAM flow and with
        /// the same true/false rules as SetUnlockTime.
        /// </summary>
        public async Task<bool> SetExtendedUnlockTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                if (assaDSR == null) return false;
                var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, assaDSR.DSRAddress);
                if (dsrClientWS == null) return false;
                AccessControlInterfaceClient acService = dsrClientWS.CreateConfiguredAccessControlClient();
                if (acService == null) return false;
                try
                {
                    DeviceSpecificCommandType setUnlockTime = new DeviceSpecificCommandType()
                    {
                        commandName = "SETCONFIGPARAM",
                        commandPayload = CreateExtendedUnlockTimeXML(seconds)
                    };
                    deviceSpecificCommandResponse response = await acService.deviceSpecificCommandAsync(accessPointId, setUnlockTime);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Sends the CreateRXHeldTimeXML payload in the same SETCONFIGPARAM flow, which is the same
        /// command SetRxHeldTime sends for the same arguments.
        /// </summary>
        public async Task<bool> SetRexHeldTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                if (assaDSR == null) return false;
                var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, assaDSR.DSRAddress);
                if (dsrClientWS == null) return false;
                AccessControlInterfaceClient acService = dsrClientWS.CreateConfiguredAccessControlClient();
                if (acService == null) return false;
                try
                {
                    DeviceSpecificCommandType setUnlockTime = new DeviceSpecificCommandType()
                    {
                        commandName = "SETCONFIGPARAM",
                        commandPayload = CreateRXHeldTimeXML(seconds)
                    };
                    deviceSpecificCommandResponse response = await acService.deviceSpecificCommandAsync(accessPointId, setUnlockTime);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Sends the CreateDoorAjarTimeXML payload in the same SETCONFIGPARAM flow and with the
        /// same true/false rules as SetUnlockTime.
        /// </summary>
        public async Task<bool> SetDoorAjarTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                if (assaDSR == null) return false;
                var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, assaDSR.DSRAddress);
                if (dsrClientWS == null) return false;
                AccessControlInterfaceClient acService = dsrClientWS.CreateConfiguredAccessControlClient();
                if (acService == null) return false;
                try
                {
                    DeviceSpecificCommandType setUnlockTime = new DeviceSpecificCommandType()
                    {
                        commandName = "SETCONFIGPARAM",
                        commandPayload = CreateDoorAjarTimeXML(seconds)
                    };
                    deviceSpecificCommandResponse response = await acService.deviceSpecificCommandAsync(accessPointId, setUnlockTime);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Sends the CreateRXHeldTimeXML payload, so it issues exactly the same command as
        /// SetRexHeldTime.
        /// </summary>
        public async Task<bool> SetRxHeldTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                if (assaDSR == null) return false;
                var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, assaDSR.DSRAddress);
                if (dsrClientWS == null) return false;
                AccessControlInterfaceClient acService = dsrClientWS.CreateConfiguredAccessControlClient();
                if (acService == null) return false;
                try
                {
                    DeviceSpecificCommandType setUnlockTime = new DeviceSpecificCommandType()
                    {
                        commandName = "SETCONFIGPARAM",
                        commandPayload = CreateRXHeldTimeXML(seconds)
                    };
                    deviceSpecificCommandResponse response = await acService.deviceSpecificCommandAsync(accessPointId, setUnlockTime);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Reads one access point's status from the DSR management service and maps its attribute
        /// list into AssaLockStatus. It returns null when the DSR, connection or client is missing,
        /// or when the mapping throws. A missing LOCK_STATE, DOOR_STATE, INPUT_VOLTAGE or
        /// BATTERY_LEVEL attribute makes First throw, so that also yields null. TAMPER and
        /// POWER_SOURCE are optional.
        /// </summary>
        public async Task<AssaLockStatus> GetLockStatus(Guid tenantId, DSRAccessPoint accessPoint)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                var dsr = db.AssaDSR.FilterSoftDeleted().Where(e => e.Id == accessPoint.ParentPanelId).FirstOrDefault();
                if (dsr == null) return null;
                var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, dsr.DSRAddress);
                if (dsrClientWS == null) return null;
                ManagementInterfaceClient mgmtService = dsrClientWS.CreateConfiguredManagementInterfaceClient();
                if (mgmtService == null) return null;
                try
                {
                    getAccessPointStatusResponse getStatusResponse = await mgmtService.getAccessPointStatusAsync(accessPoint.AccesPointId);
                    AssaLockStatus result = new AssaLockStatus();
                    ManagementService.AccessPoint accessPointStatus = getStatusResponse.accessPointStatus.accessPoint;
                    ManagementService.AccessPointAttributeValue[] attributes = accessPointStatus.accessPointAttributes;
                    // The lock counts as online only if the online flag is set and it is
                    // Synchronized, the same rule IsLockOnline applies.
                    result.IsOnline = accessPointStatus.online && accessPointStatus.syncStatus == AccessPointSynchronizationStatus.Synchronized;
                    result.LockState = attributes.Where(e => e.name == ManagementService.AccessPointAttribute.LOCK_STATE).Select(e => e.Value).First();
                    result.DoorState = attributes.Where(e => e.name == ManagementService.AccessPointAttribute.DOOR_STATE).Select(e => e.Value).First();
                    var voltage = attributes.Where(e => e.name == ManagementService.AccessPointAttribute.INPUT_VOLTAGE).Select(e => e.Value).First();
                    var batteryLevel = attributes.Where(e => e.name == ManagementService.AccessPointAttribute.BATTERY_LEVEL).Select(e => e.Value).First();
                    var isBatteryStatusAvailable = attributes.Where(e => e.name == ManagementService.AccessPointAttribute.POWER_SOURCE).Any();
                    // BATTERY_LEVEL must parse as a float in the current culture; otherwise the
                    // exception sends control to the catch, and the method returns null.
                    double val = ((float.Parse(batteryLevel) - 5) / 4);
                    // The POWER_SOURCE value is used when that attribute is present; otherwise the
                    // BATTERY_LEVEL text stands in.
                    var batteryStatus = isBatteryStatusAvailable ? attributes.Where(e => e.name == ManagementService.AccessPointAttribute.POWER_SOURCE).Select(e => e.Value).First() : batteryLevel;
                    // Example: BATTERY_LEVEL 6.0 gives BatteryStatus "6.0 Volts ", with a trailing
                    // space, and BatteryLevel gets the POWER_SOURCE value, or "6.0" when there is
                    // none.
                    result.BatteryStatus = batteryLevel + " Volts ";
                    result.BatteryLevel = batteryStatus;
                    // FirstOrDefault leaves Tampered null when the lock reports no TAMPER
                    // attribute, and AddUpdateDoorStatus treats null as not tampered.
                    result.Tampered = attributes.Where(e => e.name == ManagementService.AccessPointAttribute.TAMPER).Select(e => e.Value).FirstOrDefault();
                    result.SyncStatus = accessPointStatus.syncStatus.ToString();
                    return result;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.Message, ex);
                    return null;
                }
            }
            
        }


        /// <summary>
        /// Sends one lock command to the access point and returns true when the command calls do
        /// not throw. The lock status is read first, a second round trip to the DSR, so
        /// ResetLockdown can tell whether the lock was in LOCKDOWN. A control value not handled by
        /// the switch sends nothing and still returns true.
        /// </summary>
        public async Task<bool> LockControl(Guid tenantId, DSRAccessPoint accessPoint, AssaLockControl control)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                var dsr = db.AssaDSR.FilterSoftDeleted().Where(e => e.Id == accessPoint.ParentPanelId).FirstOrDefault();
                if (dsr == null) return false;
                var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, dsr.DSRAddress);
                if (dsrClientWS == null) return false;
                AccessControlInterfaceClient acService = dsrClientWS.CreateConfiguredAccessControlClient();
                if (acService == null) return false;
                // This runs outside the try, but GetLockStatus catches its own service errors and
                // returns null. A null status only matters for ResetLockdown, which then skips the
                // config reset.
                var oldStatus = await GetLockStatus(tenantId, accessPoint);
                try
                {
                    switch (control)
                    {
                        case AssaLockControl.Unlock:
                            {
                                await acService.unlockAsync(accessPoint.AccesPointId);
                                break;
                            }
                        case AssaLockControl.Pulse:
                            {
                                // The pulse duration comes from the stored UnlockTime, converted
                                // to long through its string form; text that does not parse
                                // throws, and the method returns false.
                                var result = await acService.pulseOpenAsync(accessPoint.AccesPointId, long.Parse(accessPoint.UnlockTime.ToString()));
                                break;
                            }
                        case AssaLockControl.Lock:
                            {
                                await acService.lockAsync(accessPoint.AccesPointId);
                                break;
                            }
                        case AssaLockControl.ResetLockdown:
                            {
                                // The reset is always sent first. Only when the earlier status
                                // read LOCKDOWN is the lockdown config value also cleared with
                                // CreateLockdownXML(false). Example: LockState LOCKDOWN leads to
                                // two service calls, and any other state or a null status leads to
                                // one.
                                await acService.resetAsync(accessPoint.AccesPointId);
                                if (oldStatus != null && oldStatus.LockState == "LOCKDOWN")
                                {
                                    DeviceSpecificCommandType commandReset = new DeviceSpecificCommandType()
                                    {
                                        commandName = "SETCONFIGPARAM",
                                        commandPayload = CreateLockdownXML(false)
                                    };
                                    await acService.deviceSpecificCommandAsync(accessPoint.AccesPointId, commandReset);
                                }
                                break;
                            }
                        case AssaLockControl.SetLockdown:
                            {
                                // Lockdown is set only through the config command; no separate
                                // lock call goes with it.
                                DeviceSpecificCommandType command = new DeviceSpecificCommandType()
                                {
                                    commandName = "SETCONFIGPARAM",
                                    commandPayload = CreateLockdownXML(true)
                                };
                                await acService.deviceSpecificCommandAsync(accessPoint.AccesPointId, command);
                                break;
                            }
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.Message, ex);
                    return false;
                }
            }            
        }
        /// <summary>
        /// Clears the access point on the DSR, removes orphan entities, re-adds its door time zone,
        /// and then re-adds an authorization for every APG reader assignment of its inside reader.
        /// It returns true when none of these throw, and the bool results of the link calls do not
        /// change that. It returns false for a missing DSR or connection, or any exception.
        /// </summary>
        public async Task<bool> ReloadLock(Guid tenantId, DSRAccessPoint accessPoint)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                var dsr = db.AssaDSR.FilterSoftDeleted().Where(e => e.Id == accessPoint.ParentPanelId).FirstOrDefault();
                if (dsr == null) return false;
                // Assignments come from APGReaderAssignments by reader id, not from the APG lock
                // assignments keyed by serial number that the other methods use. The list is
                // loaded before the DSR calls start.
                List<APGReaderAssignment> apgReaderAssignments = db.APGReaderAssignments.Where(e => e.ReaderId == accessPoint.InsideReaderId).ToList();
                var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, dsr.DSRAddress);
                if (dsrClientWS == null) return false;
                // Neither client is checked for null here. A null client throws when it is used
                // inside the try, so the method returns false.
                ManagementInterfaceClient mgmtService = dsrClientWS.CreateConfiguredManagementInterfaceClient();
                AccessControlInterfaceClient acService = dsrClientWS.CreateConfiguredAccessControlClient();
                try
                {
                    // The clear runs before anything is re-added, so the time zone and
                    // authorization pushes below are the last writes to the access point.
                    clearAccessPointResponse response = await mgmtService.clearAccessPointAsync(accessPoint.AccesPointId);
                    // This call takes no access point argument, so it is not limited to this lock
                    // by anything passed here.
                    deleteAllOrphanEntitiesResponse responseDeleteOrphan = await acService.deleteAllOrphanEntitiesAsync(new DsrUUID() { requestId = Guid.NewGuid().ToString() });
                    bool responseDoorTimeZone = await _odysseyDSRLink.AddDoorTimeZoneToAccessPoint(tenantId, accessPoint.Id, true);
                    foreach (APGReaderAssignment item in apgReaderAssignments)
                    {
                        bool responseAuthorization = await _odysseyDSRLink.AddDoorToDSRAuthorization(tenantId, item.AccessPrivilegeGroupId, dsr.Id, item.UserTimeZoneId, item.ReaderId);
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Builds the payload
        /// &lt;Header&gt;&lt;Configuration&gt;&lt;configitem&gt;&lt;paramname&gt;83&lt;/paramname&gt;&lt;paramvalue
        /// paramtype="BOOL"&gt;1&lt;/paramvalue&gt;&lt;/configitem&gt;&lt;/Configuration&gt;&lt;/Header&gt;
        /// for true, and the same with 0 for false. Every Create...XML builder produces this shape
        /// and differs only in paramname, paramtype and value text. Each call creates a fresh
        /// XmlDocument, and its root element is returned.
        /// </summary>
        public XmlElement CreateLockdownXML(bool lockdown)
        {
            XmlDocument responseXml = new XmlDocument();
            XmlElement xmlHeader = responseXml.CreateElement("Header");
            XmlElement configurationNode = responseXml.CreateElement("Configuration");
            XmlElement confgitemNode = responseXml.CreateElement("configitem");
            XmlElement paramName = responseXml.CreateElement("paramname");
            XmlElement paramValue = responseXml.CreateElement("paramvalue");
            XmlAttribute paramValueType = responseXml.CreateAttribute("paramtype");
            paramValueType.Value = "BOOL";
            paramValue.Attributes.Append(paramValueType);
            paramValue.InnerText = lockdown ? "1" : "0";
            paramName.InnerText = "83";
            configurationNode.AppendChild(confgitemNode);
            confgitemNode.AppendChild(paramName);
            confgitemNode.AppendChild(paramValue);
            xmlHeader.AppendChild(configurationNode);
            // Appending Header to the document last makes it the document element, which is the
            // element the method returns.
            responseXml.AppendChild(xmlHeader);
            return responseXml.DocumentElement;
        }
        /// <summary>
        /// Uses a STRING paramvalue with paramname 162. A null name becomes empty text, so the
        /// command is still built. The InnerText setter escapes XML special characters, so a name
        /// like A&amp;B is carried as plain text.
        /// </summary>
        public XmlElement CreateChangeDescriptionXML(string name)
        {
            XmlDocument responseXml = new XmlDocument();
            XmlElement xmlHeader = responseXml.CreateElement("Header");
            XmlElement configurationNode = responseXml.CreateElement("Configuration");
            XmlElement confgitemNode = responseXml.CreateElement("configitem");
            XmlElement paramName = responseXml.CreateElement("paramname");
            XmlElement paramValue = responseXml.CreateElement("paramvalue");
            XmlAttribute paramValueType = responseXml.CreateAttribute("paramtype");
            paramValueType.Value = "STRING";
            paramValue.Attributes.Append(paramValueType);
            paramValue.InnerText = name != null ? name : "";
            paramName.InnerText = "162";
            configurationNode.AppendChild(confgitemNode);
            confgitemNode.AppendChild(paramName);
            confgitemNode.AppendChild(paramValue);
            xmlHeader.AppendChild(configurationNode);
            responseXml.AppendChild(xmlHeader);
            return responseXml.DocumentElement;
        }
        /// <summary>
        /// Uses a U8 paramvalue with paramname 102. seconds is written with int.ToString and is not
        /// range-checked, so values such as -1 or 300 are sent as written.
        /// </summary>
        public XmlElement CreateUnlockTimeXML(int seconds)
        {
            XmlDocument responseXml = new XmlDocument();
            XmlElement xmlHeader = responseXml.CreateElement("Header");
            XmlElement configurationNode = responseXml.CreateElement("Configuration");
            XmlElement confgitemNode = responseXml.CreateElement("configitem");
            XmlElement paramName = responseXml.CreateElement("paramname");
            XmlElement paramValue = responseXml.CreateElement("paramvalue");
            XmlAttribute paramValueType = responseXml.CreateAttribute("paramtype");
            paramValueType.Value = "U8";
            paramValue.Attributes.Append(paramValueType);
            paramValue.InnerText = seconds.ToString();
            paramName.InnerText = "102";
            configurationNode.AppendChild(confgitemNode);
            confgitemNode.AppendChild(paramName);
            confgitemNode.AppendChild(paramValue);
            xmlHeader.AppendChild(configurationNode);
            responseXml.AppendChild(xmlHeader);
            return responseXml.DocumentElement;
        }
        /// <summary>
        /// Same shape as CreateUnlockTimeXML, with paramname 103 and a U8 value that is not
        /// range-checked.
        /// </summary>
        public XmlElement CreateExtendedUnlockTimeXML(int seconds)
        {
            XmlDocument responseXml = new XmlDocument();
            XmlElement xmlHeader = responseXml.CreateElement("Header");
            XmlElement configurationNode = responseXml.CreateElement("Configuration");
            XmlElement confgitemNode = responseXml.CreateElement("configitem");
            XmlElement paramName = responseXml.CreateElement("paramname");
            XmlElement paramValue = responseXml.CreateElement("paramvalue");
            XmlAttribute paramValueType = responseXml.CreateAttribute("paramtype");
            paramValueType.Value = "U8";
            paramValue.Attributes.Append(paramValueType);
            paramValue.InnerText = seconds.ToString();
            paramName.InnerText = "103";
            configurationNode.AppendChild(confgitemNode);
            confgitemNode.AppendChild(paramName);
            confgitemNode.AppendChild(paramValue);
            xmlHeader.AppendChild(configurationNode);
            responseXml.AppendChild(xmlHeader);
            return responseXml.DocumentElement;
        }
        /// <summary>
        /// Same shape as CreateUnlockTimeXML, with paramname 104 and a U8 value that is not
        /// range-checked.
        /// </summary>
        public XmlElement CreateDoorAjarTimeXML(int seconds)
        {
            XmlDocument responseXml = new XmlDocument();
            XmlElement xmlHeader = responseXml.CreateElement("Header");
            XmlElement configurationNode = responseXml.CreateElement("Configuration");
            XmlElement confgitemNode = responseXml.CreateElement("configitem");
            XmlElement paramName = responseXml.CreateElement("paramname");
            XmlElement paramValue = responseXml.CreateElement("paramvalue");
            XmlAttribute paramValueType = responseXml.CreateAttribute("paramtype");
            paramValueType.Value = "U8";
            paramValue.Attributes.Append(paramValueType);
            paramValue.InnerText = seconds.ToString();
            paramName.InnerText = "104";
            configurationNode.AppendChild(confgitemNode);
            confgitemNode.AppendChild(paramName);
            confgitemNode.AppendChild(paramValue);
            xmlHeader.AppendChild(configurationNode);
            responseXml.AppendChild(xmlHeader);
            return responseXml.DocumentElement;
        }
        /// <summary>
        /// Same shape as CreateUnlockTimeXML, with paramname 152; both SetRexHeldTime and
        /// SetRxHeldTime send this payload.
        /// </summary>
        public XmlElement CreateRXHeldTimeXML(int seconds)
        {
            XmlDocument responseXml = new XmlDocument();
            XmlElement xmlHeader = responseXml.CreateElement("Header");
            XmlElement configurationNode = responseXml.CreateElement("Configuration");
            XmlElement confgitemNode = responseXml.CreateElement("configitem");
            XmlElement paramName = responseXml.CreateElement("paramname");
            XmlElement paramValue = responseXml.CreateElement("paramvalue");
            XmlAttribute paramValueType = responseXml.CreateAttribute("paramtype");
            paramValueType.Value = "U8";
            paramValue.Attributes.Append(paramValueType);
            paramValue.InnerText = seconds.ToString();
            paramName.InnerText = "152";
            configurationNode.AppendChild(confgitemNode);
            confgitemNode.AppendChild(paramName);
            confgitemNode.AppendChild(paramValue);
            xmlHeader.AppendChild(configurationNode);
            responseXml.AppendChild(xmlHeader);
            return responseXml.DocumentElement;
        }
        /// <summary>
        /// Gets or creates the AssaLockset door entry for accessPoint.Id under drsStatus, reads the
        /// lock status, and writes the Connection, Position, Lock, TimeZone and Tamper states. It
        /// returns the lock's online flag. A null status or an exception marks only Connection as
        /// Offline, returns false, and leaves the other states as they were.
        /// </summary>
        public async Task<bool> AddUpdateDoorStatus(Guid tenantId, IStatusEntity drsStatus, DSRAccessPoint accessPoint)
        {
            // The as cast means a child that exists but is not a DoorStatusEntity yields null, and
            // the method returns false without touching it.
            DoorStatusEntity locksetStatus = drsStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, accessPoint.Id, DoorEntityType.AssaLockset.ToString()) as DoorStatusEntity;
            if (locksetStatus == null) return false;
            try
            {
                var statusResponse = await GetLockStatus(tenantId, accessPoint);
                if (statusResponse != null)
                {
                    if (statusResponse.IsOnline)
                        locksetStatus.UpdateState("Connection", ConnectionStatus.Online);
                    else
                        locksetStatus.UpdateState("Connection", ConnectionStatus.Offline);

                    // Each door state text maps to a DoorStatus; any other value, including null,
                    // becomes Unknown.
                    if (statusResponse.DoorState == "OPEN")
                        locksetStatus.UpdateState("Position", DoorStatus.Open);
                    else if (statusResponse.DoorState == "FORCED_OPEN")
                        locksetStatus.UpdateState("Position", DoorStatus.Forced_Open);
                    else if (statusResponse.DoorState == "DOOR_HELD")
                        locksetStatus.UpdateState("Position", DoorStatus.Held_Open);
                    else if (statusResponse.DoorState == "CLOSED")
                        locksetStatus.UpdateState("Position", DoorStatus.Closed);
                    else
                        locksetStatus.UpdateState("Position", DoorStatus.Unknown);

                    // PASSAGE gives Unlocked and Passage, LOCKDOWN gives Unlocked and Locked, and
                    // every other lock state gives Unlocked and Normal.
                    if (statusResponse.LockState == "PASSAGE")
                    {
                        locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);
                        locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Unlock);
                    }
                    else if (statusResponse.LockState == "LOCKDOWN")
                    {
                        locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);
                        locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Lockdown);
                    }
                    else if (statusResponse.LockState == "PASSAGE" && statusResponse.DoorState == "NONE")
                    {
                        locksetStatus.UpdateState("Lock", DoorLockState.Locked);
                        locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Unlock);
                    }
                    else
                    {
                        locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);
                        locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Card);
                    }
                    // The comparison ignores case, so "True" and "TRUE" both count as tampered,
                    // and a missing TAMPER attribute gives Normal.
                    if (statusResponse.Tampered != null)
                    {
                        if (statusResponse.Tampered.ToLower() == "true")
                            locksetStatus.UpdateState("Tamper", TamperStatus.Tamper);
                        else
                            locksetStatus.UpdateState("Tamper", TamperStatus.Normal);
                    }
                    else
                        locksetStatus.UpdateState("Tamper", TamperStatus.Normal);

                    return statusResponse.IsOnline;
                }

                locksetStatus.UpdateState("Connection", ConnectionStatus.Offline);
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message, ex);
                locksetStatus.UpdateState("Connection", ConnectionStatus.Offline);
                return false;
            }
        }
        /// <summary>
        /// Removes the access point from its DSR and, only after that call succeeds, soft-deletes
        /// every APG lock assignment holding its serial number. A missing DSR, connection or
        /// client, or a failing service call, ends silently with nothing saved.
        /// </summary>
        public async Task DeleteDoorFromDSR(Guid tenantId, DSRAccessPoint accessPoint)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                // Assignments are loaded before the DSR checks, but they are changed only after
                // removeAccessPointAsync returns without an exception.
                var dsrAPGLockAssignment = db.APGDSRLockAssignments.FilterSoftDeleted().Where(e => e.DSRAccessPointSerialNumber == accessPoint.SerialNumber).ToList();
                var dsr = db.AssaDSR.FilterSoftDeleted().Where(e => e.Id == accessPoint.ParentPanelId).FirstOrDefault();
                if (dsr == null) return;
                var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, dsr.DSRAddress);
                if (dsrClientWS == null) return;
                ManagementInterfaceClient mgmtService = dsrClientWS.CreateConfiguredManagementInterfaceClient();
                if (mgmtService == null) return;
                try
                {
                    removeAccessPointResponse response = await mgmtService.removeAccessPointAsync(accessPoint.AccesPointId);
                    foreach (var dsrApg in dsrAPGLockAssignment)
                    {
                        // This is a soft delete only: the rows stay in the table with DeletedOn
                        // set to the local clock time.
                        dsrApg.DeletedOn = DateTime.Now;
                    }
                    await db.SaveChangesAsync();
                    return;
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Fetches the access point's log entries between startDate and endDate and drops those in
        /// the access family, so only non-access events are returned. It returns null for a missing
        /// DSR, connection, client or response. There is no try/catch, so service exceptions reach
        /// the caller.
        /// </summary>
        public async Task<LogEntry[]> GetLogs(Guid tenantId, DSRAccessPoint accessPoint, DateTime startDate, DateTime endDate)
        {
            using (MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId))
            {
                var dsr = db.AssaDSR.FilterSoftDeleted().Where(e => e.Id == accessPoint.ParentPanelId).FirstOrDefault();
                if (dsr == null) return null;
                var dsrClientWS = _odysseyDSRLink.GetDSRConnection(tenantId, dsr.DSRAddress);
                if (dsrClientWS == null) return null;
                AccessControlInterfaceClient acService = dsrClientWS.CreateConfiguredAccessControlClient();
                if (acService == null) return null;
                getLogsByDateResponse result = await acService.getLogsByDateAsync(accessPoint.AccesPointId, startDate, endDate);
                if (result == null) return null;

                // If the response carries a null logEntry array, Where throws here instead of
                // returning an empty array.
                var logEntries = result.logEntry.Where(e => e.family != LogFamily.access).ToArray();
                return logEntries;
            }

        }
    }
}
