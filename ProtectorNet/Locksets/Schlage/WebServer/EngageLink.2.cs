/*
 * EngageLink connects the application to a separate gateway-server process through a local named
 * pipe using StreamJsonRpc, and to the per-tenant databases. Start attaches the RPC proxy to
 * Gateway and then registers a daily task that clears and repushes lock data for every tenant.
 * Most methods first locate the tenant database, resolve doors and gateways by MAC, serial or id,
 * and return early or report failure when the proxy is missing or the gateway is not connected.
 * Lock states read from the gateway feed both the in-memory status tracker (LockStatusUpdate) and
 * realtime notifications. Site deletion removes devices in the cloud service and soft-deletes
 * local records, committing all local changes with one save at the end.
 */
using System.IO.Pipes;

namespace ProtectorNet.Locksets.Schlage.WebServer;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.NCE;
using ProtectorNet.WebServices;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.AdminActivity;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.MultiTenant.Database;
using StreamJsonRpc;
using ProtectorNet.Lang;
using ProtectorNet.Notifications;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.TaskManager;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;


/// <summary>
/// Keeps one shared RPC proxy in Gateway; each method here that calls the gateway checks it for
/// null first, so calls made before Start has finished return, report false or report panels
/// offline instead of reaching the pipe.
/// </summary>
public class EngageLink : IEngageLink {
    private readonly ILogger<EngageLink> _logger;
    private readonly IAdminActivityFactory _adminActivityFactory;
    /// <summary>
    /// Stays null until Start attaches the pipe. The setter is protected, so a derived type can
    /// assign a different proxy.
    /// </summary>
    public IEngageGatewayLink? Gateway { get; protected set; }
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IRealtimeNotificationReporter _localNotificationHelper;
    private readonly ITenantDatabaseLocator _databaseLocator;
    private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
    private readonly INotificationProcessor _notificationProcessor;
    private readonly ITaskManager _taskManager;
    private readonly IStatusTracker _statusTracker;
    private readonly ITimeProvider _timeProvider;
    private readonly IEngageCloudService _engageCloudService;
    /// <summary>
    /// Used only to decrypt a site's stored password, which is then combined with the site email as
    /// "email:password" and Base64-encoded for the cloud service calls.
    /// </summary>
    private readonly ICredentialConverter _encryptor;

    /// <summary>
    /// The constructor only stores its dependencies and does no I/O. The object cannot make gateway
    /// calls until Start has run.
    /// </summary>
    public EngageLink(
        ICredentialConverter encryptor,
        IEngageCloudService engageCloudService,
        ITimeProvider timeProvider,
        IStatusTracker statusTracker,
        ITaskManager taskManager,
        INotificationProcessor notificationProcessor,
        ITenantDatabaseLocator databaseLocator,
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        IRealtimeNotificationReporter localNotificationHelper,
        ILogger<EngageLink> logger,
        IAdminActivityFactory adminActivityFactory,
        IServiceScopeFactory serviceScopeFactory) {
        _logger = logger;
        _adminActivityFactory = adminActivityFactory;
        _serviceScopeFactory = serviceScopeFactory;
        _localNotificationHelper = localNotificationHelper;
        _databaseLocator = databaseLocator;
        _multiTenantConfigurationManager = multiTenantConfigurationManager;
        _notificationProcessor = notificationProcessor;
        _taskManager = taskManager;
        _statusTracker = statusTracker;
        _timeProvider = timeProvider;
        _engageCloudService = engageCloudService;
        _encryptor = encryptor;
    }

    /// <summary>
    /// Connects to the local pipe named "GatewayServer". ConnectAsync without a timeout waits until
    /// the server side accepts, so Start does not complete while the gateway server is down.
    /// </summary>
    public async Task Start() {

        var clientStream = new NamedPipeClientStream(".", "GatewayServer", PipeDirection.InOut, PipeOptions.Asynchronous);
        await clientStream.ConnectAsync();
        // Attach builds a proxy implementing IEngageGatewayLink over the stream and starts
        // listening. From here on, every Gateway member call is a JSON-RPC round trip.
        Gateway = JsonRpc.Attach<IEngageGatewayLink>(clientStream);
        
        var allDow = (DayOfWeekMultiSelection)127;
        // The task is registered only after Gateway is assigned, so a run that reaches
        // UpdateEngageLocks finds the proxy in place instead of taking its offline branch. The
        // repeat interval is one day.
        _taskManager.Schedule("***SchlageLock Database Update***", TimeZoneInfo.Local, allDow, 0, 0, TimeSpan.FromDays(1),
            TaskType.System,
            CompleteSchlageLockDBUpdate());

        _logger.LogInformation("Engage RPC Connected ");
       
    }

    /// <summary>
    /// Returns a delegate instead of doing the work, and the task manager invokes it on schedule.
    /// For each tenant, the delegate physically removes soft-deleted lock assignments, empties the
    /// credential table, saves, and then repushes every lock with deleteAll set to 1.
    /// </summary>
    public Action<ITaskManagerHandle> CompleteSchlageLockDBUpdate() {
        //async void in this context is fine because handling exceptions is handled by the invoker and the caller is not async itself.
        async void Execute(ITaskManagerHandle handle) {
            // In single-tenant mode the list holds only the default tenant, so the loop body runs
            // exactly once.
            var cTenantsList = _multiTenantConfigurationManager.MultiTenantMode
                               ? _multiTenantConfigurationManager
                                   .GetEnabledTenants().ToList()
                               : new List<TenantConfig>
                                   { _multiTenantConfigurationManager.GetDefaulTenant() };
            foreach (var tenant in cTenantsList) {
                var db = await _databaseLocator.LocateDatabase(tenant.Id);
                // Rows with DeletedOn set were already soft-deleted elsewhere. Here they are
                // removed from the table for good.
                var updatedDB =
                   await  db.APGEngageLockAssignments.Where(e => e.DeletedOn != null).ToListAsync();
                foreach (var assignment in updatedDB)
                {
                    db.APGEngageLockAssignments.Remove(assignment);
                }
                // Every credential row is removed, not only stale ones, so the table is empty
                // before the locks are repushed.
                var updatedCred =
                    await db.SchlageLockCredentials.ToListAsync();
                foreach (var credential in updatedCred)
                {
                    db.SchlageLockCredentials.Remove(credential);
                }
                // A single save per tenant commits both sets of removals before any gateway
                // traffic starts for that tenant.
                await db.SaveChangesAsync();
                // Passes 1 as deleteAll, which is forwarded to PostCredentials; UpdateGateway
                // passes 0 on the same path.
                await UpdateEngageLocks(tenant.Id, 1);
            }
        }

        return Execute;
    }

    /// <summary>
    /// Returns true only when three checks pass in order: the panel id matches a gateway row that
    /// is not soft-deleted, the proxy exists, and the gateway reports that serial as connected. The
    /// database check comes first, so a panel that is not a gateway never causes an RPC call.
    /// </summary>
    public async Task<bool> CheckIfPanelIsEngageGateway(Guid tenantId, uint panelId) {
        var db = await _databaseLocator.LocateDatabase(tenantId);

        var gateway = await db.SchlageGateways
            .FilterSoftDeleted()
            .Where(e => e.Id == panelId)
            .FirstOrDefaultAsync();

        if (gateway is null) return false;

        if (Gateway is null) return false;

        if (!await Gateway.IsGatewayConnected(tenantId, gateway.SerialNumberLong)) return false;

        return true;
    }

    /// <summary>
    /// Minutes selects the kind of disconnect: with a value, TimeoutGateway receives the tenant,
    /// the long serial and the minutes; without one, DisconnectGateway receives only the long
    /// serial. The gateway row is looked up before the proxy check.
    /// </summary>
    public async Task DisconnectEngageGateway(Guid tenantId, uint panelId, int? Minutes) {
        var db = await _databaseLocator.LocateDatabase(tenantId);

        var gateway = await db.SchlageGateways
            .FilterSoftDeleted()
            .Where(e => e.Id == panelId)
            .FirstOrDefaultAsync();

        if (Gateway is null) return;

        if(Minutes.HasValue)
            await Gateway.TimeoutGateway(tenantId, gateway.SerialNumberLong, Minutes.Value);
        else
            await Gateway.DisconnectGateway(gateway.SerialNumberLong);
    }

    /// <summary>
    /// Builds a SCHLAGE_LOCK_STATE notification with the state value SCHLAGE_LOCK_LINKED. It is
    /// scoped to the gateway's customer and partition, carries both UTC and local timestamps, and
    /// has the door and panel attached. It is finalized and then passed to the processor for the
    /// tenant.
    /// </summary>
    public async Task LockLinkedNotification(Guid tenantId, SchlageLock door, SchlageGateway gateway)
    {
        
       var notification =  NotificationHelpers.CreateNotification(gateway.CustomerId,gateway.PartitionId,
            DateTime.UtcNow, DateTime.Now,
            "SCHLAGE_LOCK_STATE")
            .WithStateVal("SCHLAGE_LOCK_LINKED")
            .AddDoor(door)
            .AddPanel(gateway);
        await _notificationProcessor.Process(tenantId, notification.Finalize());
        
        
    }

    /// <summary>
    /// Has the same shape as LockLinkedNotification; only the state value differs
    /// (SCHLAGE_LOCK_UNLINKED).
    /// </summary>
    public async Task LockUnLinkedNotification(Guid tenantId, SchlageLock door, SchlageGateway gateway)
    {
       

       var notification =  NotificationHelpers.CreateNotification(gateway.CustomerId,gateway.PartitionId,
            DateTime.UtcNow, DateTime.Now,
            "SCHLAGE_LOCK_STATE")
            .WithStateVal("SCHLAGE_LOCK_UNLINKED")
            .AddDoor(door)
            .AddPanel(gateway);
        await _notificationProcessor.Process(tenantId, notification.Finalize());
    }
    
    /// <summary>
    /// Override Door
    /// </summary>
    public async Task<bool> EngageOverrideDoor(Guid tenantId, int indexOnPanel, string panelMacAddress,
        OverrideTypes overrideType, DoorTimeZoneMode timeZoneMode)
    {
        // The door is identified by its parent panel's MAC plus its index on that panel. The
        // method returns false only when the proxy is missing or the gateway is not connected, and
        // returns true once OverrideDoors has returned.
        var db = await _databaseLocator.LocateDatabase(tenantId);
        // The gateway serial checked by IsGatewayConnected is this sixteen-zero string followed by
        // the MAC; for example, "AABB" becomes sixteen zeros then "AABB". The database lookup
        // below uses the plain MAC.
        var zeros = "0000000000000000";

        if (Gateway is null) return false;
        if (!await Gateway.IsGatewayConnected(tenantId, zeros+panelMacAddress)) return false;
        
        var schlageDoor = await db.SchlageLocks
            .FilterSoftDeleted()
            .Include(e => e.ParentPanel)
            .Where(e => e.ParentPanel.PanelMacAddress == panelMacAddress && e.IndexOnPanel == indexOnPanel)
            .FirstOrDefaultAsync();
        // Maps the gateway serial to the lock's link id. The dictionary holds one entry here,
        // although the OverrideDoors parameter can carry several.
        var lockTable = new Dictionary<string, string>();
        lockTable.Add(schlageDoor.GatewaySerialNumber, schlageDoor.LinkId);
        await Gateway.OverrideDoors(tenantId, lockTable, overrideType, timeZoneMode);
        
        return true;
    }
    
    /// <summary>
    /// ClearOverride Door
    /// </summary>
    public async Task<bool> ResumeDoor(Guid tenantId, int indexOnPanel, string panelMacAddress)
    {
        // Reads the lock's current state from the gateway before acting, and sends clrOverride
        // only for the two frozen states. Any other state returns true with no command sent, so
        // true means the gateway was connected, not that the state changed.
        var db = await _databaseLocator.LocateDatabase(tenantId);
        var zeros = "0000000000000000";

        if (Gateway is null) return false;
        if (!await Gateway.IsGatewayConnected(tenantId, zeros+panelMacAddress)) return false;
        
        var schlageDoor = await db.SchlageLocks
            .FilterSoftDeleted()
            .Include(e => e.ParentPanel)
            .Where(e => e.ParentPanel.PanelMacAddress == panelMacAddress && e.IndexOnPanel == indexOnPanel)
            .FirstOrDefaultAsync();
        
        // The status query is addressed by the zero-prefixed MAC and the lock's short serial, with
        // "Get" as the operation. The control command that follows is addressed by gateway serial
        // and link id instead.
        var currentLockState =
            await Gateway.GatwaySessionEdgeDeviceStatus(zeros+panelMacAddress, "Get", schlageDoor.SerialNumberShort);

        if (currentLockState == "Frozen Secure" || currentLockState == "Frozen Passage")
        {
            await Gateway.EdgeDeviceLockControl(tenantId, schlageDoor.GatewaySerialNumber, 
                schlageDoor.LinkId, new EngageLockState() {NextLockState = "clrOverride"});  
        }
        return true;
    }
    
    /// <summary>
    /// Momentary Door
    /// </summary>
    public async Task<bool> PulseDoor(Guid tenantId, int indexOnPanel, string panelMacAddress)
    {
        // Sends momentaryUnlock only when the lock is not frozen in either state and not already
        // in Passage. For example, "Secure" or "Momentary Unlock" leads to a pulse, while
        // "Passage" returns true with nothing sent.
        var db = await _databaseLocator.LocateDatabase(tenantId);
        var zeros = "0000000000000000";

        if (Gateway is null) return false;
        if (!await Gateway.IsGatewayConnected(tenantId, zeros+panelMacAddress)) return false;

        var schlageDoor = await db.SchlageLocks
            .FilterSoftDeleted()
            .Include(e => e.ParentPanel)
            .Where(e => e.ParentPanel.PanelMacAddress == panelMacAddress && e.IndexOnPanel == indexOnPanel)
            .FirstOrDefaultAsync();

        var currentLockState =
            await Gateway.GatwaySessionEdgeDeviceStatus(zeros+panelMacAddress, "Get", schlageDoor.SerialNumberShort);

        if (currentLockState != "Frozen Secure" 
            && currentLockState != "Frozen Passage" 
            && currentLockState != "Passage")
        {
            await Gateway.EdgeDeviceLockControl(tenantId, schlageDoor.GatewaySerialNumber, 
                schlageDoor.LinkId, new EngageLockState() {NextLockState = "momentaryUnlock"});  
        }

        return true;
    }

    /// <summary>
    /// Writes the time zone id onto the device row matched by long serial, not onto the lock row.
    /// Only the database changes; nothing is sent to the gateway.
    /// </summary>
    public async Task ChangeDoorTimeZone(Guid tenantId, SchlageLock door, DoorTimeZone timeZone) {
        var db = await _databaseLocator.LocateDatabase(tenantId);
        var edgeDevice = await db.SchlageDevices
            .FilterSoftDeleted()
            .Where(e => e.SerialNumberLong == door.SerialNumberLong)
            .FirstOrDefaultAsync();
        edgeDevice.DoorTimeZoneId = timeZone.Id;
        await db.SaveChangesAsync();
    }
    
    /// <summary>
    /// This method receives a List of SerialNumberShort (HardwareLocks) devices and queries the Gateway
    /// to determine the Lock status.
    ///
    /// The return is a Dictionary of SerialNumberShort to lock state.
    ///
    /// It uses the Dictionary to update and report the status of each lock.
    /// </summary>
    public async Task SendLockStatus(Guid tenantId, List<string> serialNumbers) {
        var db = await _databaseLocator.LocateDatabase(tenantId);
        if(Gateway is null) return;
        
        // The gateway returns a dictionary from short serial to a state string. Each entry is then
        // matched back to its lock row and that lock's parent panel.
        var results = await Gateway.SendLockStatus(tenantId, serialNumbers);

        foreach (var item in results) {
            var deviceSerialNumber = item.Key;
            var currentLockState = item.Value;

            var schlageDoor = await db.SchlageLocks.FilterSoftDeleted()
                .Include(e => e.ParentPanel)
                .Where(e => e.SerialNumberShort ==  deviceSerialNumber)
                .FirstOrDefaultAsync();

            int partitionId = schlageDoor.ParentPanel.PartitionId;
            int customerId = schlageDoor.ParentPanel.CustomerId;
            string serialNumber = schlageDoor.ParentPanel.PanelMacAddress;
            // Builds the realtime status key from MAC, a fixed type name and the lock id; for
            // example, MAC "AABB" and id 12 give "AABB::SchlageLockset::12".
            string statusId = serialNumber + "::" + "SchlageLockset" + "::" + schlageDoor.Id.ToString();

            // Each recognised state string updates the status tracker through LockStatusUpdate and
            // then pushes a realtime status. Unrecognised strings fall to the default case, so
            // that lock's previous status stays as it was.
            switch (currentLockState) {
                case "Secure":
                    await LockStatusUpdate(tenantId, schlageDoor.ParentPanel as SchlageGateway, schlageDoor,
                        true, OverrideType.NONE, DoorTimeZoneMode.Normal, null);
                    await _localNotificationHelper.SchlageLockStatus(tenantId, statusId, 
                        partitionId, customerId, schlageOpen: false, unlocked: false, @override: false, 
                        stateString: "Secure", timeZoneMode: DoorTimeZoneMode.Normal, doorStatus: DoorStatus.Closed);
                    break;
                case "Passage":
                    await LockStatusUpdate(tenantId, schlageDoor.ParentPanel as SchlageGateway, schlageDoor,
                        false, OverrideType.NONE, DoorTimeZoneMode.Normal, null);
                    await _localNotificationHelper.SchlageLockStatus(tenantId, statusId,
                        partitionId, customerId, schlageOpen: false, unlocked: true, @override: false,
                        stateString: "Passage", timeZoneMode: DoorTimeZoneMode.Passage, doorStatus: DoorStatus.Opened);
                    break;
                case "Momentary Unlock":
                    await LockStatusUpdate(tenantId, schlageDoor.ParentPanel as SchlageGateway, schlageDoor,
                        false, OverrideType.NONE, DoorTimeZoneMode.Passage, null);
                    await _localNotificationHelper.SchlageLockStatus(tenantId, statusId,
                        partitionId, customerId, schlageOpen: false, unlocked: true, @override: true,
                        stateString: "Momentary Unlock", timeZoneMode: DoorTimeZoneMode.Passage, doorStatus: DoorStatus.Opened);
                    break;
                case "Frozen Secure":
                    await LockStatusUpdate(tenantId, schlageDoor.ParentPanel as SchlageGateway, schlageDoor,
                        true, OverrideType.MAXIMUM, DoorTimeZoneMode.TimeZoneMode4, null);
                    await _localNotificationHelper.SchlageLockStatus(tenantId, statusId, 
                        partitionId, customerId, schlageOpen: false, unlocked: false, @override: true, 
                        stateString: "Frozen Secure", timeZoneMode: DoorTimeZoneMode.TimeZoneMode4, doorStatus: DoorStatus.Closed);
                    break;
                case "Frozen Passage":
                    await LockStatusUpdate(tenantId, schlageDoor.ParentPanel as SchlageGateway, schlageDoor,
                        false, OverrideType.MAXIMUM, DoorTimeZoneMode.Passage, null);
                    await _localNotificationHelper.SchlageLockStatus(tenantId, statusId, 
                        partitionId, customerId, schlageOpen: false, unlocked: true, @override: true, 
                        stateString: "Frozen Passage", timeZoneMode: DoorTimeZoneMode.Passage, doorStatus: DoorStatus.Opened);
                    break;
                // Passes null for override and time zone, so LockStatusUpdate changes only Lock
                // and Position (to Opened) and keeps the earlier override and time zone values.
                // The realtime push reports HeldOpen with no state string.
                case "Propped Door":
                    await LockStatusUpdate(tenantId, schlageDoor.ParentPanel as SchlageGateway, schlageDoor,
                        false, null, null, true);
                    await _localNotificationHelper.SchlageLockStatus(tenantId, statusId, 
                        partitionId, customerId, schlageOpen: false, unlocked: true, @override: false, 
                        stateString: null, timeZoneMode: null, doorStatus: DoorStatus.HeldOpen);
                    break;
                default: break;
            }
        }
    }
    
    /// <summary>
    /// Gets or creates the panel status entity keyed by tenant, Panel category and gateway id; the
    /// factory runs only when no entry exists yet. The door's child entity is resolved under that
    /// panel. Lock is always written, while Position, Override and TimeZone are written only for
    /// non-null arguments, so null means "keep the previous value". The body has no await and runs
    /// synchronously.
    /// </summary>
    public async Task LockStatusUpdate(Guid tenantId, SchlageGateway gateway, SchlageLock door, bool locked, OverrideType? overrideType, DoorTimeZoneMode? timeZoneMode, bool? DoorOpen) {
        var gatewayStatus = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, gateway.Id, _ =>
            new PanelStatusEntity(tenantId, (uint)gateway.Id, gateway.PanelMacAddress,
                                  PanelEntityType.SchlageGateway, gateway.PartitionId,
                                  gateway.SiteId, _timeProvider));
        
        
        // The child is resolved by door id together with the SchlageLock entity type name, then
        // cast with as.
        var locksetStatus = gatewayStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, door.Id, DoorEntityType.SchlageLock.ToString()) as DoorStatusEntity;
        
        
        // The else-if branch matches every case the first branch does not, so Lock is always set
        // to either Locked or Unlocked.
        if(locked)
            locksetStatus.UpdateState("Lock", DoorLockState.Locked);
        else if(!locked)
            locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);
        
        // Only an explicit true or false changes Position. Every caller except the Propped Door
        // case passes null.
        if(DoorOpen == true)
            locksetStatus.UpdateState("Position", DoorStatus.Opened);
        else if(DoorOpen == false)
            locksetStatus.UpdateState("Position", DoorStatus.Closed);
        
        if(overrideType is not null)
            locksetStatus.UpdateState("Override", overrideType.Value);

        if (timeZoneMode is not null)
            locksetStatus.UpdateState("TimeZone", timeZoneMode.Value);

    }

    /// <summary>
    /// Adds or updates the assignment between an access privilege group and the lock whose inside
    /// reader is this reader. If an assignment already exists with the same time zone, it returns
    /// without writing anything or logging activity. Otherwise it updates the existing row or adds
    /// a new one. Both write paths record EngageLockAssignmentUpdated before saving. It returns
    /// silently when the gateway or the lock is not found.
    /// </summary>
    public async Task AddEngageLockAPG(Guid tenantId, int apgId, int timeZoneId, Reader reader) {
        var db = await _databaseLocator.LocateDatabase(tenantId);

        var gateway = await db.SchlageGateways
            .FilterSoftDeleted()
            .Where(e => e.Id == reader.ParentPanelId)
            .FirstOrDefaultAsync();

        if (gateway is null) return;

        var schlageLock = await db.SchlageLocks
            .FilterSoftDeleted()
            .Where(e => e.InsideReader == reader)
            .FirstOrDefaultAsync();

        if (schlageLock is null) return;

        var assign = await db.APGEngageLockAssignments
            .FilterSoftDeleted()
            .Where(e =>
                e.AccessPrivilegeGroupId == apgId &&
                e.EngageLockSerialNumberShort == schlageLock.SerialNumberShort)
            .FirstOrDefaultAsync();

        // An existing assignment is matched on group id and lock short serial. Only its time zone
        // can differ, so only that field is updated.
        if (assign is not null)
        {
            if (assign.UserTimeZoneId == timeZoneId) return;

            assign.UserTimeZoneId = timeZoneId;
            _adminActivityFactory.Create(db, gateway, ActivityType.EngageLockAssignmentUpdated, schlageLock);
            await db.SaveChangesAsync();
            return;
        }


        var assignment = new APGEngageLockAssignment() {
            AccessPrivilegeGroupId = apgId,
            UserTimeZoneId = timeZoneId,
            EngageLockSerialNumberShort =  schlageLock.SerialNumberShort
        };
        
        db.APGEngageLockAssignments.Add(assignment);
        
        _adminActivityFactory.Create(db, gateway, ActivityType.EngageLockAssignmentUpdated, schlageLock);
        
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Resolves the same gateway and lock pair as AddEngageLockAPG. It then removes the assignment
    /// matched by group id and short serial, records the activity and commits with one save.
    /// </summary>
    public async Task DeleteEngageLockAPG(Guid tenantId, int apgId, Reader reader) {
        var db = await _databaseLocator.LocateDatabase(tenantId);

        var gateway = await db.SchlageGateways
            .FilterSoftDeleted()
            .Include(e => e.LinkedLocks)
            .Where(e => e.Id == reader.ParentPanelId)
            .FirstOrDefaultAsync();
        if (gateway is null) return;
        var schlageLock = await db.SchlageLocks
            .FilterSoftDeleted()
            .Where(e => e.InsideReader == reader).FirstOrDefaultAsync();
        if (schlageLock is null) return;
        var gatewayRef = schlageLock.GatewaySerialNumber;

        var assignment = await db.APGEngageLockAssignments
            .FilterSoftDeleted()
            .Where(e => e.AccessPrivilegeGroupId == apgId && e.EngageLockSerialNumberShort == schlageLock.SerialNumberShort)
            .FirstOrDefaultAsync();
        
        db.APGEngageLockAssignments.Remove(assignment);
        
        _adminActivityFactory.Create(db, gateway, ActivityType.EngageLockAssignmentUpdated, schlageLock);
        
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Returns true when the card's user belongs to any access privilege group that is assigned to
    /// the door's inside reader. Group memberships are filtered by user id, reader assignments by
    /// the inside reader's id, and the first reader assignment whose group is among the user's
    /// groups decides the result. An empty list on either side ends in the final null check and
    /// returns false.
    /// </summary>
    public async Task<bool> FennoLinIfAccessDenied(Card card, MainDatabaseContext db, SchlageLock door, Guid tenantId) {

        var apgAssignments = await db.AccessPrivilegeGroups
            .SelectMany(a => a.Users)
            .Where(e => e.UserId == card.UserId)
            .ToListAsync();
        if (apgAssignments is null) return false;
        var readers = await db.APGReaderAssignments
            .Where(e => (int)door.InsideReader.Id == e.ReaderId)
            .ToListAsync();
        if (readers is null) return false;
        var validReader = readers.Where(e => apgAssignments.Any(f => f.AccessPrivilegeGroupId == e.AccessPrivilegeGroupId)).FirstOrDefault();
        if (validReader is null) return false;

        // The pulse is started on the thread pool and not awaited, so the caller gets true before
        // the pulse runs, and PulseDoor's own result is discarded. IndexOnPanel must have a value
        // and ParentPanel must be loaded, because both are read inside that task.
        Task.Run(async () => await PulseDoor(tenantId, door.IndexOnPanel.Value,door.ParentPanel.PanelMacAddress));
        return true;
    }


    /// <summary>
    /// Decrypts the site password with the site key and Base64-encodes "email:password" for the
    /// cloud call. Local devices are removed and saved first through DeleteAllDevicesFromSite, and
    /// only then is the site deletion requested.
    /// </summary>
    public async Task DeleteEngageSite(SchlageEngageSite siteRecord, HCCustomSession session) {
        var password = _encryptor.DecryptPassword(siteRecord.Password, siteRecord.SiteKey);
        var buf = siteRecord.Email + ":" + password;
        var auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));

        await DeleteAllDevicesFromSite(siteRecord, session.TenantId, session);

        var result = await _engageCloudService.DeleteEngageSite(auth, siteRecord.SerialNumber);
    }

    /// <summary>
    /// Splits the site's devices by DeviceType: "gwe" rows are handled as gateways, and all other
    /// rows as locks. Both lists are read before any changes are made. Every local change is
    /// committed by the single save at the end, so an exception thrown inside the loops leaves the
    /// database unchanged, while cloud deletions already sent stay in effect.
    /// </summary>
    public async Task DeleteAllDevicesFromSite(SchlageEngageSite siteRecord, Guid tenantId, HCCustomSession session) {
        var result = "";

        var db = await _databaseLocator.LocateDatabase(tenantId);

        var password = _encryptor.DecryptPassword(siteRecord.Password, siteRecord.SiteKey);
        var buf = siteRecord.Email + ":" + password;
        var auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));
        
        var gateways = await db.SchlageDevices
            .FilterSoftDeleted()
            .Where(e => e.SiteReference == siteRecord.SerialNumber && e.DeviceType == "gwe")
            .ToListAsync();
        
        var locks = await db.SchlageDevices
            .FilterSoftDeleted()
            .Where(e => e.SiteReference == siteRecord.SerialNumber && e.DeviceType != "gwe")
            .ToListAsync();
        
        foreach (var devRecord in gateways)
        {
            // The panel must be visible under the session's Delete_Panels permission. If it is
            // not, the method throws and the whole deletion stops.
            var panel = await db.SchlageGateways
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Delete_Panels)
                .Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberLong == devRecord.SerialNumberLong)
                .FirstOrDefaultAsync();

            if (panel is null)
                throw new ArgumentNullException(nameof(devRecord.SerialNumberLong));

            result = await _engageCloudService.DeleteEngageDevice(auth, devRecord.SiteReference, devRecord.DeviceReference);
            
            // Lock devices attached to this gateway are detached by blanking their gateway serial,
            // gateway name and link id. The matching lock row and its inside reader are
            // soft-deleted, and every assignment for that short serial is removed.
            var locksRecord = await db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e => e.GatewaySerialNumber == devRecord.SerialNumberLong)
                .ToListAsync();

            foreach (var item in locksRecord)
            {
                item.GatewaySerialNumber = "";
                item.GatewayName = "";
                item.LinkId = "";
                
                var SchlageLock = await db.SchlageLocks
                    .FilterSoftDeleted()
                    .Where(e => e.SerialNumberShort == item.SerialNumberShort)
                    .FirstOrDefaultAsync();
                if (SchlageLock is null)
                    throw new ArgumentNullException(nameof(item.SerialNumberShort));
                
                SchlageLock.DoSoftDelete();

                if (SchlageLock.InsideReaderId.HasValue)
                {
                    // First() throws if InsideReaderId points to no reader row, which aborts the
                    // method before the save.
                    var insideReader = db.Readers.Where(a => a.Id == SchlageLock.InsideReaderId).First();
                    insideReader.DoSoftDelete();
                }

                var engageLockAssignments = await db.APGEngageLockAssignments
                    .Where(a => a.EngageLockSerialNumberShort == item.SerialNumberShort)
                    .ToListAsync();

                foreach (var assignment in engageLockAssignments)
                    db.APGEngageLockAssignments.Remove(assignment);
            }

            // LinkedLocks was loaded through Include, so Clear drops the loaded links. The gateway
            // is then disconnected over RPC if the proxy exists, and the panel and device record
            // are soft-deleted and removed from the site's Devices.
            panel.LinkedLocks.Clear();

            if (Gateway is not null) await Gateway.DisconnectGateway(panel.SerialNumberLong);
            panel.DoSoftDelete();
            siteRecord.Devices.Remove(devRecord);
            devRecord.DoSoftDelete();

        }
        // Each non-gateway device is deleted in the cloud service, has its lock assignments
        // removed, and is removed from the site and soft-deleted.
        foreach (var devRecord in locks)
        {
            result = await _engageCloudService.DeleteEngageDevice(auth,devRecord.SiteReference, devRecord.DeviceReference);
            var assignments = await db.APGEngageLockAssignments
                .Where(e => e.EngageLockSerialNumberShort == devRecord.SerialNumberShort)
                .ToListAsync();

            foreach (var assignment in assignments) {
                db.APGEngageLockAssignments.Remove(assignment);
            }
            siteRecord.Devices.Remove(devRecord);
            devRecord.DoSoftDelete();
        }

        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Pushes credentials only for locks whose parent panel id matches id, and only when the lock
    /// has a device row, a non-empty gateway serial and a connected gateway. PostCredentials
    /// receives 0 as deleteAll, and each successful push is saved right away. The first exception
    /// is logged and stops the remaining locks, while locks already pushed stay pushed.
    /// </summary>
    public async Task UpdateGateway(Guid tenantId, int id) {
        int deleteAll = 0;

        var db = await _databaseLocator.LocateDatabase(tenantId);

        var schlageLocks = await db.SchlageLocks
            .FilterSoftDeleted()
            .Include(e => e.ParentPanel)
            .Where(e => e.ParentPanelId ==  id)
            .ToListAsync();
        
        // The locks are read before this check, so a missing proxy still costs one database query.
        if (Gateway is null) return;

        foreach (var item in schlageLocks) {
            var edgeDevice = await db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e =>
                    e.SerialNumberShort == item.SerialNumberShort)
                .FirstOrDefaultAsync();

            if (edgeDevice is null) continue;
            var gatewayRef = edgeDevice.GatewaySerialNumber;
            if (gatewayRef == "") continue;
            var gateway = item.ParentPanel;
            if (gateway is null) continue;

            var connected = await Gateway.IsGatewayConnected(tenantId, gatewayRef);
            if (!connected) continue;

            try {
                await Gateway.PostCredentials(item, deleteAll);
                await db.SaveChangesAsync();
            }
            catch (Exception e) {
                _logger.LogError(e.Message);
                break;
            }
        }
    }

    /// <summary>
    /// Runs in phases. With no proxy, every gateway is reported offline and the method stops.
    /// Otherwise, credentials are pushed and saved per eligible lock, and an exception logs and
    /// returns, which skips the later phases. Next, every gateway is polled until each is either
    /// disconnected or no longer waiting for its database. Finally, lock time is pushed.
    /// </summary>
    public async Task UpdateEngageLocks(Guid tenantId, int deleteAll) {
        var db = await _databaseLocator.LocateDatabase(tenantId);
        var schlageLocks = await db.SchlageLocks
            .FilterSoftDeleted()
            .ToListAsync();

        using IServiceScope scope = _serviceScopeFactory.CreateScope();

        // The reporter is resolved from a scope created here, which is disposed when the method
        // exits through the using declaration.
        var realtimeNotificationReporter = scope.ServiceProvider.GetRequiredService<IRealtimeNotificationReporter>();
        var engageGateways = await db.SchlageGateways
            .FilterSoftDeleted()
            .ToListAsync();

        if (Gateway is null) {
            foreach (var gateway in engageGateways) {
                await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, gateway.PanelMacAddress.ToUpper(), ByteTables.TableUpdateProcess_Comm_SendFailedPanelOffline, false, true);
            }
            return;
        }

        foreach (var item in schlageLocks) {
            var edgeDevice = await db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e =>
                    e.SerialNumberShort == item.SerialNumberShort)
                .FirstOrDefaultAsync();

            if (edgeDevice is null) continue;
            var gatewayRef = edgeDevice.GatewaySerialNumber;
            if (gatewayRef == "") continue;
            // The lock's parent gateway is found by matching the device's gateway serial against
            // the gateway's long serial, not by ParentPanelId as UpdateGateway does.
            var gateway = await db.SchlageGateways
                .FilterSoftDeleted()
                .Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberLong == gatewayRef)
                .FirstOrDefaultAsync();
            
            if (gateway is null) continue;

            var connected = await Gateway.IsGatewayConnected(tenantId, gatewayRef);
            if (!connected) continue;
            
            try {
                await Gateway.PostCredentials(item, deleteAll);
                await db.SaveChangesAsync();
            }
            catch (Exception e) {
                _logger.LogError(e.Message);
                return;
            }
        }
        // The loop ends once newSet holds exactly the loaded gateways. The Contains check adds
        // each gateway only once, and each pass makes RPC calls only for gateways not yet settled.
        // For example, with A offline, B finished and C still waiting, the first pass settles A
        // and B, and later passes query only C until it stops waiting.
        var originalSet = new HashSet<SchlageGateway>(engageGateways);
        var newSet = new List<SchlageGateway>();
        int iterations = 0;

        while (!originalSet.SetEquals(newSet))
        {
            foreach (var gateway in engageGateways) {
                if (newSet.Contains(gateway)) continue;
                
                if (!await Gateway.IsGatewayConnected(tenantId, gateway.SerialNumberLong)) {
                    newSet.Add(gateway);
                    
                    await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, gateway.PanelMacAddress.ToUpper(), ByteTables.TableUpdateProcess_Comm_SendFailedPanelOffline, false, true);
                    continue;
                }

                if (!await Gateway.IsGatewayWaitingForDB(gateway.SerialNumberLong)) {
                    newSet.Add(gateway);
                    await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, gateway.PanelMacAddress.ToUpper(), ByteTables.TableUpdateProcess_Comm_UpdateComplete, false, true);
                }

                // On the pass where iterations is 4999, each connected gateway reached on that
                // pass gets an UpdateComplete status. This step does not add the gateway to
                // newSet.
                if (iterations == 4999)
                {
                    await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, gateway.PanelMacAddress.ToUpper(), ByteTables.TableUpdateProcess_Comm_UpdateComplete, false, true);
                }
            }

            iterations++;
        } // means all iterated gateways are !IsGatewayWaitingForDB OR !IsGatewayConnected
        
        // Runs after polling, so lock time is pushed only once every gateway has finished or gone
        // offline. It applies the same device, serial and connection filters as the credential
        // pass. The first exception is logged and stops the remaining locks.
        foreach (var item in schlageLocks) {
            var edgeDevice = await db.SchlageDevices
                .FilterSoftDeleted()
                .Where(e =>
                    e.SerialNumberShort == item.SerialNumberShort)
                .FirstOrDefaultAsync();

            if (edgeDevice is null) continue;
            var gatewayRef = edgeDevice.GatewaySerialNumber;
            if (gatewayRef == "") continue;
            var gateway = await db.SchlageGateways
                .FilterSoftDeleted()
                .Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberLong == gatewayRef)
                .FirstOrDefaultAsync();
            if (gateway is null) continue;

            var connected = await Gateway.IsGatewayConnected(tenantId, gatewayRef);
            if (!connected) continue;

            try {
                Gateway.UpdateLockTime(item, gateway, tenantId);
            }
            catch (Exception e) {
                _logger.LogError(e.Message);
                break;
            }
        }
        
    }

    
}
