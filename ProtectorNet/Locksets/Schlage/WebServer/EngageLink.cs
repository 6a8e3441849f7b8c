/*
 * Acts as the web server's client end of a named pipe to the lock gateway service. A background
 * loop keeps retrying the connection and stores the JSON-RPC proxy in Gateway, and every other
 * method checks Gateway before relaying door overrides, pulses, resumes, status queries, or
 * lockset database and clock updates. Each operation opens its own tenant database through the
 * locator and looks up lock, device or gateway rows with soft-deleted rows filtered out. It then
 * calls the proxy, records admin activity and saves, or does some of these. Reported lock states
 * go into the shared status tracker and out as realtime notifications. Bulk updates fan out per
 * gateway and report progress per device.
 */
using System.IO.Pipes;
using ProtectorNet.Lockset.Schlage.Common;
using StreamJsonRpc;
using System.Buffers;
using ProtectorNet.Db;
using ProtectorNet.Controllers;
using ProtectorNet.CommonActors;
using ProtectorNet.AdminActivity;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.NCE;
using ProtectorNet.TaskManager;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Notifications;
using Newtonsoft.Json;
using ProtectorNet.StatusManager.Abstract;
using System.Security.AccessControl;
using System.Security.Principal;
using ProtectorNet.DateHelpers;
using ProtectorNet.WebServices;
using System.Text;
using ProtectorNet.Health.Abstract;

namespace ProtectorNet.Locksets.Schlage.WebServer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Locksets.Schlage.Common;

/// <summary>
/// Holds a single pipe proxy shared by all tenants; tenant separation comes from the tenant id
/// passed on each call and from the per-tenant database the locator returns.
/// </summary>
public class EngageLink : IEngageLink
{

    //
    // Fields / Properties to establish / enforce the connection
    //
    private static readonly TimeSpan GatewayConnectRetryDelay = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Each ConnectAsync attempt gives up after this many milliseconds. Together with the 10 second
    /// retry delay, an absent server is probed about every 11 seconds.
    /// </summary>
    private const int GatewayConnectAttemptMs = 1000;
    /// <summary>
    /// Null whenever no pipe connection is attached. ConnectionStarter sets it, ConnectionEnded
    /// clears it, and each method tests it before sending anything.
    /// </summary>
    public IEngageGatewayLink Gateway { get; protected set; }
    private readonly ILogger<EngageLink> _logger;
    private readonly IAdminActivityFactory _adminActivityFactory;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IRealtimeNotificationReporter _localNotificationHelper;
    private readonly ITenantDatabaseLocator _databaseLocator;
    private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
    private readonly INotificationProcessor _notificationProcessor;
    private readonly ITaskManager _taskManager;
    private readonly IStatusTracker _statusTracker;
    private readonly ITimeProvider _timeProvider;
    
    private readonly IEngageCloudService _engageCloudService;
    private readonly ICredentialConverter _encryptor;
    private readonly IDeviceFeatureCache _featureCache;

   private System.Timers.Timer _locksUpdateTimer;

    //
    // Startup
    //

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
        IServiceScopeFactory serviceScopeFactory,
        IDeviceFeatureCache featureCache)
    {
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
        _featureCache = featureCache;

        // Subscribing here means that removing a tenant asks the gateway service to drop all of
        // that tenant's gateways. The handler does nothing while no pipe is connected.
        multiTenantConfigurationManager.OnTenantRemove += DisconnectAllGatewaysOnTenantRemove;
        _locksUpdateTimer = new System.Timers.Timer();
    }

    //
    // Methods to establish connection from this side
    //

    /// <summary>
    /// Establish a connection. We do not want to hang the entire program until
    /// the connection is complete (it may take however long RPC needs to establish
    /// the connection) so this method starts a task that will try and start 
    /// the program
    /// </summary>
    public async Task Start()
    {
        // The connect loop is started and not awaited, so Start returns before a connection exists
        // and Gateway can still be null for early callers.
        Task.Run(ConnectionStarter);
    }

    /// <summary>
    /// Call AwaitConnection and Loop until a connection is established.
    /// </summary>
    public async Task ConnectionStarter()
    {
        _logger.LogInformation("Waiting For Engage Gateway Server as Engage Link Client");
        // Runs until one attempt succeeds. Each failed pass disposes its stream and waits
        // GatewayConnectRetryDelay, and the next pass builds a new stream.
        while (true)
        {
            // "." targets the local machine. The pipe name has to match the name the gateway
            // service listens on.
            var clientStream = new NamedPipeClientStream(".", "GatewayServer",
                PipeDirection.InOut, PipeOptions.Asynchronous);

            
            try
            {
                await clientStream.ConnectAsync(GatewayConnectAttemptMs);
                // Attach wraps the stream in a JSON-RPC connection and returns a proxy whose
                // interface calls become RPC requests. The stream is owned by that connection from
                // here on, so this loop does not dispose it.
                Gateway = JsonRpc.Attach<IEngageGatewayLink>(clientStream);
                _logger.LogInformation($"Engage Client RPC Connected ");

                break;
            }
            catch (TimeoutException)
            {
                // Timeout uses default exception
                clientStream.Dispose();
            }
            catch (Exception ex)
            {
                // It's expected to try to reconnect 'forever'
                clientStream.Dispose();
                // A timeout is the usual case while the server is down and is not logged. Any
                // other failure is logged as a warning before the retry.
                _logger.LogWarning(ex, "Engage Gateway Server connection attempt failed");
            }

            await Task.Delay(GatewayConnectRetryDelay);
        }
    }


    /// <summary>
    /// Called when the pipe drops. It clears the proxy so callers see the link as down, then starts
    /// a fresh connect loop in the background.
    /// </summary>
    public void ConnectionEnded()
    {
        Gateway = null;
        _logger.LogInformation($"Engage Client RPC Connection Ended");
        Task.Run(ConnectionStarter);
    }

    /// <summary>
    /// Returns true only when the panel id names a non-deleted gateway row, a pipe is attached, and
    /// the service reports that gateway's long serial number as connected. The database check comes
    /// first, so an unknown panel costs no RPC call.
    /// </summary>
    public async Task<bool> CheckIfPanelIsEngageGateway(Guid tenantId, uint panelId)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        var gatewayExists = await db.SchlageGateways.FilterSoftDeleted().Where(e => e.Id == panelId).FirstOrDefaultAsync();
        if(gatewayExists == null)
            return false;

        if(Gateway == null)
            return false;

        var isConnected = await Gateway.IsGatewayConnected(tenantId, gatewayExists.SerialNumberLong);
        if(!isConnected)
            return false;

        return true;
    }

    /// <summary>
    /// With Minutes set, asks the service to time the gateway out for that many minutes. Otherwise
    /// asks for a plain disconnect by long serial number. Without a pipe nothing is sent.
    /// </summary>
    public async Task DisconnectEngageGateway (Guid tenantId, uint panelId, int? Minutes)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);
        var gatewayExists = await db.SchlageGateways.FilterSoftDeleted().Where(e => e.Id == panelId).FirstOrDefaultAsync();

        if(Gateway != null)
        { 
            if(Minutes.HasValue)
                await Gateway.TimeoutGateway(tenantId, gatewayExists!.SerialNumberLong, Minutes.Value);
            else
                await Gateway.DisconnectGateway(gatewayExists!.SerialNumberLong);
        }
    }

    //
    // Methods to send requests to Gateway
    //

    public async void DisconnectAllGatewaysOnTenantRemove(object sender, Guid tenantId)
    {
        // This handler is async void, so the event raiser does not wait for the disconnect request
        // to finish.
        if (Gateway == null)
            return;

        await Gateway.DisconnectAllGateways(tenantId);
    }

    /// <summary>
    /// Returns false only when the pipe is missing or the gateway is offline. Once the lock is
    /// found, the override is sent and true is returned without inspecting the service's answer.
    /// </summary>
    public async Task<bool> EngageOverrideDoor(Guid tenantId, int indexOnPanel, string panelMacAddress,
        OverrideTypes overrideType, DoorTimeZoneMode timeZoneMode)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        var zeros = "0000000000000000"; //16 Zeros will prefix the Gateway Mac Address before it is send
        if (Gateway == null) return false;
        // The connection check uses the zero-prefixed id, which is 16 characters longer than the
        // MAC. The database lookup below matches the plain MAC stored on the parent panel.
        var isConnected = await Gateway.IsGatewayConnected(tenantId, zeros + panelMacAddress);
        if (!isConnected)
            return false;

        var schlageDoor = await db.SchlageLocks
            .FilterSoftDeleted()
            .Include(e => e.ParentPanel) //include parent panels
            .Where(e => e.ParentPanel.PanelMacAddress == panelMacAddress && e.IndexOnPanel == indexOnPanel).FirstOrDefaultAsync();

        // Create a dictionary to store the key-value pair
        Dictionary<string, string> dict = new Dictionary<string, string>();
        // The override call takes a map from gateway serial to link id. Here the map holds only
        // the one door addressed by its index on the panel.
        dict.Add(schlageDoor.GatewaySerialNumber, schlageDoor.LinkId);
        await Gateway.OverrideDoors(tenantId, dict, overrideType, timeZoneMode);
        return true;
    }

    public async Task<bool> PulseDoor(Guid tenantId, int indexOnPanel, string panelMacAddress)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        var zeros = "0000000000000000"; //16 Zeros will prefix the Gateway Mac Address before it is send
        if (Gateway == null) return false;
        var isConnected = await Gateway.IsGatewayConnected(tenantId, zeros + panelMacAddress);
        if (!isConnected)
            return false;

        var schlageDoor = await db.SchlageLocks.FilterSoftDeleted()
            .Include(e => e.ParentPanel) //include parent panels
            .Where(e => e.ParentPanel.PanelMacAddress == panelMacAddress && e.IndexOnPanel == indexOnPanel).FirstOrDefaultAsync();

        // Reads the lock's current state by its short serial. A momentary unlock is sent only when
        // the lock is not in frozen secure, frozen passage or passage. True is returned whether or
        // not the unlock was sent.
        var currentLockState = await Gateway!.GatwaySessionEdgeDeviceStatus(zeros + panelMacAddress, "Get", schlageDoor.SerialNumberShort, null, null);
        if(currentLockState != "Frozen Secure" && currentLockState != "Frozen Passage" && currentLockState != "Passage")
            await Gateway.EdgeDeviceLockControl(tenantId, schlageDoor.GatewaySerialNumber, schlageDoor.LinkId,
                                                new EngageLockState() { NextLockState = "momentaryUnlock" });
        return true;
    }

    /// <summary>
    /// Stores the new time zone on the device row matched by the door's long serial number. No
    /// request goes to the gateway from here.
    /// </summary>
    public async Task ChangeDoorTimeZone(Guid tenantId, SchlageLock door, DoorTimeZone timeZone)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        var edgeDevice = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.SerialNumberLong == door.SerialNumberLong).FirstOrDefaultAsync();
        edgeDevice!.DoorTimeZoneId = timeZone.Id;
        await db.SaveChangesAsync();    
    }

    public async Task SendLockStatus(Guid tenantId, List<string> serialNumbers)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        // With no pipe attached, the call returns without touching the tracker or sending
        // notifications.
        if(Gateway != null)
        {
            // The service answers with a map from short serial number to a state name. Each entry
            // is resolved to its lock row and parent panel before the tracker and clients are
            // updated.
            var results = await Gateway.SendLockStatus(tenantId, serialNumbers);
            foreach (var item in results)
            {
                string? deviceSerialNumber = item.Key;
                var schlageDoor = await db.SchlageLocks.FilterSoftDeleted().Include(e => e.ParentPanel).Where(e => e.SerialNumberShort == deviceSerialNumber).FirstOrDefaultAsync();
                var partitionId = schlageDoor.ParentPanel.PartitionId;
                var CustomerId = schlageDoor.ParentPanel.CustomerId;
                var serialNumber = schlageDoor.ParentPanel.PanelMacAddress;
                // The status id joins the panel MAC, a fixed lockset marker and the lock id with
                // double colons. For example, panel MAC AB12 and lock 7 yield AB12, then the
                // marker, then 7.
                var statusId = serialNumber + "::SchlageLockset::" + schlageDoor.Id;
                string? currentLockState = item.Value;
                // Each case sets the tracker's locked flag, override and time zone mode, and sends
                // clients a matching mode and door position. A state name not listed here updates
                // neither the tracker nor clients.
                switch (currentLockState)
                {
                    case "Secure":
                        await LockStatusUpdate(tenantId, schlageDoor.ParentPanel! as SchlageGateway, schlageDoor, true, OverrideType.NoOverride, DoorTimeZoneMode.Card);
                        await _localNotificationHelper.SchlageLockStatus(tenantId, statusId, partitionId, CustomerId, false, false, false, "Secure", DoorTimeZoneMode.Card, DoorStatus.Closed);
                        break;
                    case "Passage":
                        await LockStatusUpdate(tenantId, schlageDoor.ParentPanel! as SchlageGateway, schlageDoor, false, OverrideType.NoOverride, DoorTimeZoneMode.Card);
                        await _localNotificationHelper.SchlageLockStatus(tenantId, statusId, partitionId, CustomerId, false, true, false, "Passage", DoorTimeZoneMode.Unlock, DoorStatus.Open);
                        break;
                    case "Momentary Unlock":
                        await LockStatusUpdate(tenantId, schlageDoor.ParentPanel! as SchlageGateway, schlageDoor, false, OverrideType.NoOverride, DoorTimeZoneMode.Unlock);
                        await _localNotificationHelper.SchlageLockStatus(tenantId, statusId, partitionId, CustomerId, false, true, true, "Momentary Unlock", DoorTimeZoneMode.Unlock, DoorStatus.Open);
                        break;
                    case "Frozen Secure":
                        await LockStatusUpdate(tenantId, schlageDoor.ParentPanel! as SchlageGateway, schlageDoor, true, OverrideType.OverriddenUntilResume, DoorTimeZoneMode.Lockdown);
                        await _localNotificationHelper.SchlageLockStatus(tenantId, statusId, partitionId, CustomerId, false, false, true, "Frozen Secure", DoorTimeZoneMode.Lockdown, DoorStatus.Closed);
                        break;
                    case "Frozen Passage":
                        await LockStatusUpdate(tenantId, schlageDoor.ParentPanel! as SchlageGateway, schlageDoor, false, OverrideType.OverriddenUntilResume, DoorTimeZoneMode.Unlock);
                        await _localNotificationHelper.SchlageLockStatus(tenantId, statusId, partitionId, CustomerId, false, true, true, "Frozen Passage", DoorTimeZoneMode.Unlock, DoorStatus.Open);
                        break;
                    // A propped door records only unlocked and position open in the tracker.
                    // Passing null for override and time zone leaves their tracked values
                    // unchanged, and clients are told the door is forced.
                    case "Propped Door":
                        await LockStatusUpdate(tenantId, schlageDoor.ParentPanel! as SchlageGateway, schlageDoor, false, null, null, true);
                        await _localNotificationHelper.SchlageLockStatus(tenantId, statusId, partitionId, CustomerId, false, true, false, null, null, DoorStatus.Forced_Open);
                        break;    
                }
            }
        }
    }

    /// <summary>
    /// Finds or creates the gateway's panel status entity in the shared tracker, then its lockset
    /// child keyed by door id, and always sets Lock from locked. Position, Override and TimeZone
    /// change only when their argument is non-null.
    /// </summary>
    public async Task LockStatusUpdate(Guid tenantId, SchlageGateway gateway, SchlageLock door, bool locked, OverrideType? overrideType, DoorTimeZoneMode? timeZoneMode, bool? DoorOpen = null)
    {
        // The factory runs only when the tracker has no panel entity for this gateway id yet.
        // Later calls reuse the stored entity.
        var gatewayStatus = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, gateway.Id,
            e => new PanelStatusEntity(tenantId, (uint)gateway.Id, gateway.PanelMacAddress, PanelEntityType.EngageGateway, gateway.PartitionId, gateway.SiteId, _timeProvider, _featureCache));

        // The child is keyed by the door id under the Door category, so repeated status reports
        // for one lock update the same entity.
        var locksetStatus = gatewayStatus.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, door.Id, DoorEntityType.EngageLockset.ToString())
            as DoorStatusEntity;

        if (locked) locksetStatus.UpdateState("Lock", DoorLockState.Locked);
        else if (!locked) locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);

        if (DoorOpen == true) locksetStatus.UpdateState("Position", DoorStatus.Open);
        else if (DoorOpen == false) locksetStatus.UpdateState("Position", DoorStatus.Closed);

        if (overrideType != null) locksetStatus.UpdateState("Override", overrideType);
        if(timeZoneMode != null) locksetStatus.UpdateState("TimeZone", timeZoneMode);
    }

    //
    // Methods to Add/Delete Access
    //

    public async Task AddEngageLockAPG(Guid tenantId, int apgId, int timeZoneId, Reader reader)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        // The gateway is the reader's parent panel. If it is missing, the call ends with no
        // change.
        var gateway = await db.SchlageGateways.FilterSoftDeleted()
             .Where(e => e.Id == reader!.ParentPanelId).FirstOrDefaultAsync();

        if (gateway == null)
            return;

        // The lock is the one whose inside reader is this reader. Access assignments are keyed by
        // the lock's short serial and not by reader id.
        var schlageLock = await db.SchlageLocks.FilterSoftDeleted()
             .Where(e => e.InsideReader == reader).FirstOrDefaultAsync();

        if (schlageLock == null)
            return;

        // At most one assignment per group and short serial is expected. An existing one only has
        // its user time zone updated, and an unchanged time zone writes nothing and logs no
        // activity.
        var assign = await db.APGEngageLockAssignments
            .Where(e => e.AccessPrivilegeGroupId == apgId && e.EngageLockSerialNumberShort == schlageLock.SerialNumberShort).FirstOrDefaultAsync();

        if (assign != null)
        {
            if (assign.UserTimeZoneId != timeZoneId)
            {
                assign.UserTimeZoneId = timeZoneId;
                _adminActivityFactory.Create(db, gateway, ActivityType.ModifiedChild, schlageLock);
                await db.SaveChangesAsync();
            }
            return;
        }

        // A new assignment links the group, the user time zone and the lock's short serial. It is
        // saved together with its admin activity entry in one SaveChanges call.
        var assignment = new APGEngageLockAssignment
        {
            AccessPrivilegeGroupId = apgId,
            UserTimeZoneId = timeZoneId,
            EngageLockSerialNumberShort = schlageLock.SerialNumberShort
        };
        db.APGEngageLockAssignments.Add(assignment);
        _adminActivityFactory.Create(db, gateway, ActivityType.ModifiedChild, schlageLock);
        await db.SaveChangesAsync();
    }

    public async Task DeleteEngageLockAPG(Guid tenantId, int apgId, Reader reader)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        // The gateway is loaded only so the admin activity entry can name it. If either the
        // gateway or the lock is not found, nothing is removed.
        var gateway = await db.SchlageGateways.FilterSoftDeleted().Include(e => e.LinkedLocks)
            .Where(e => e.Id == reader!.ParentPanelId).FirstOrDefaultAsync();

        if (gateway == null)
            return;

        var schlageLock = await db.SchlageLocks.FilterSoftDeleted()
            .Where(e => e.InsideReader == reader).FirstOrDefaultAsync();

        if (schlageLock == null)
            return;
        string gatewayRef = schlageLock.GatewaySerialNumber;

        var assignment = await db.APGEngageLockAssignments
             .Where(e => e.AccessPrivilegeGroupId == apgId && e.EngageLockSerialNumberShort == schlageLock.SerialNumberShort).FirstOrDefaultAsync();

        // Removes the group's assignment for this lock and logs the same activity type used when
        // adding. Both are saved in one call.
        db.APGEngageLockAssignments.Remove(assignment);
        _adminActivityFactory.Create(db, gateway, ActivityType.ModifiedChild, schlageLock);
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Pulses the door when the card's user belongs to any access privilege group that is also
    /// assigned to the door's inside reader. The user's memberships and the reader's group
    /// assignments are loaded separately and then matched by group id in memory.
    /// </summary>
    public async Task<bool> FennoLinIfAccessDenied(Card card, MainDatabaseContext db, SchlageLock door, Guid tenantId)
    {
        var apgAssignments = await db.AccessPrivilegeGroups.SelectMany(a => a.Users)
        .Where(e => e.UserId == card.UserId)
        .ToListAsync();

        if (apgAssignments == null)
            return false;

        var readers = await db.APGReaderAssignments
            .Where(e => door.InsideReader.Id == e.ReaderId)
            .ToListAsync();

        if (readers == null)
            return false;

        var validReader = readers
                           .Where(e => apgAssignments.Any(f => f.AccessPrivilegeGroupId == e.AccessPrivilegeGroupId))
                           .FirstOrDefault();

        if (validReader == null)
            return false;

        // The pulse runs in the background and is not awaited. True therefore means a matching
        // group was found, not that the door opened. PulseDoor opens its own database, so the
        // caller's context is not shared with it.
        Task.Run(async () => { await PulseDoor(tenantId, door.IndexOnPanel.Value, door.ParentPanel.PanelMacAddress); });

        return true;
    }

    //
    //
    //
    public async Task DeleteEngageSite(SchlageEngageSite siteRecord, HCCustomSession session)
    {
        // Builds Basic-style credentials: the email and the decrypted password are joined by a
        // colon, UTF-8 encoded, then Base64 encoded. For example, email E and password P give the
        // Base64 of "E:P".
        var password = _encryptor.DecryptPassword(siteRecord.Password, siteRecord.SiteKey);
        string buf = siteRecord.Email + ":" + password;
        string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));

        // Every device is deleted, and those changes are saved, before the cloud request that
        // deletes the site itself.
        await DeleteAllDevicesFromSite(siteRecord, session.TenantId, session);

        string result = await _engageCloudService.DeleteEngageSite(auth, siteRecord.SerialNumber);
    }

    public async Task DeleteAllDevicesFromSite(SchlageEngageSite siteRecord, Guid tenantId, HCCustomSession session)
    {
        string result = "";
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        // Uses the same credential encoding as DeleteEngageSite, rebuilt here so this method can
        // also be called on its own.
        var password = _encryptor.DecryptPassword(siteRecord.Password, siteRecord.SiteKey);
        string buf = siteRecord.Email + ":" + password;
        string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(buf));

        //Gateway
        var gateways = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.SiteReference == siteRecord.SerialNumber
                                                        && (e.DeviceType == "gwe" || e.DeviceType == "gwe2")).ToListAsync();
        // Device rows are split by type. Types gwe and gwe2 are gateways, and every other type is
        // handled as a lock in the second loop.
        var locks = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.SiteReference == siteRecord.SerialNumber
                                                        && e.DeviceType != "gwe" && e.DeviceType != "gwe2").ToListAsync();

        foreach (var devRecord in gateways)
        {
            // Only gateways the session may update are found. A gateway device without a visible
            // panel throws and aborts the loop. Nothing is saved to the database then, because
            // SaveChangesAsync runs only at the end, but cloud deletions already made remain.
            var panel = await db.SchlageGateways.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Update_Panel).Include(e => e.LinkedLocks).Where(e => e.SerialNumberLong == devRecord.SerialNumberLong).FirstOrDefaultAsync();
            if (panel == null) throw new ArgumentNullException(nameof(devRecord.SerialNumberLong));
            result = await _engageCloudService.DeleteEngageDevice(auth,
                                                devRecord.SiteReference,
                                                devRecord.DeviceReference);
            // Every device linked to this gateway has its gateway serial, name and link id
            // blanked. Its lock row and inside reader are soft deleted and its access assignments
            // removed. A linked device without a lock row throws.
            var locksRecord = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.GatewaySerialNumber == devRecord.SerialNumberLong).ToListAsync();
            foreach (var item in locksRecord)
            {
                item.GatewaySerialNumber = "";
                item.GatewayName = "";
                item.LinkId = "";

                var SchlageLock = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.SerialNumberShort == item.SerialNumberShort).FirstOrDefaultAsync();
                if (SchlageLock == null) throw new ArgumentNullException(nameof(item.SerialNumberShort));
                SchlageLock.DoSoftDelete();

                if (SchlageLock.InsideReaderId.HasValue)
                {
                    var insideReader = db.Readers.Where(a => a.Id == SchlageLock.InsideReaderId).First();
                    insideReader.DoSoftDelete();
                }

                //After change the serialLocksShortDevices to SchlageLocks, need to delete the access in SchlageLocks
                var engageLockAssignments = await db.APGEngageLockAssignments.Where(a => a.EngageLockSerialNumberShort == item.SerialNumberShort).ToListAsync();
                foreach (var assignment in engageLockAssignments)
                    db.APGEngageLockAssignments.Remove(assignment);
            }
            // Emptying the gateway's linked locks detaches them in the tracked model before the
            // gateway row itself is soft deleted.
            panel.LinkedLocks.Clear();

            // The disconnect request is sent only while a pipe is attached. The database cleanup
            // goes on either way.
            if (Gateway != null)
                await Gateway.DisconnectGateway(panel.SerialNumberLong);

            panel.DoSoftDelete(); //Gateway has to be deleted last otherwise the AssignmentUpdate sync process will send
                                  //updates to the Locksets using some cascade rules (Device not Found).
            siteRecord.Devices.Remove(devRecord);
            devRecord.DoSoftDelete();
        }

        // Every non-gateway device, whether linked or not, is deleted from the cloud here and
        // loses its access assignments. Its device row is soft deleted and removed from the site's
        // collection.
        foreach (var devRecord in locks)
        {
            result = await _engageCloudService.DeleteEngageDevice(auth,
                                                devRecord.SiteReference,
                                                devRecord.DeviceReference);
            var assignments = await db.APGEngageLockAssignments.Where(e => e.EngageLockSerialNumberShort == devRecord.SerialNumberShort).ToListAsync();
            foreach (var assignment in assignments)
            {
                db.APGEngageLockAssignments.Remove(assignment);
            }
            
            //At this point we don't need to delete the intermediate tabe SerialLocksShortDevices because
            //we do not need to delete the lockset if not associated with Gateway
            siteRecord.Devices.Remove(devRecord);
            devRecord.DoSoftDelete();
        }

        // All soft deletes, removals and blanked fields made above are written in this single
        // call.
        await db.SaveChangesAsync(); //Site must be deleted last otherwise cloud server will not allow devices to be deleted of site
    }

    //
    // Methods to update the system database
    //

    public async Task UpdateGateway(Guid tenantId, int id)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        // Queues a database update for each lock whose parent panel has this id. A lock is skipped
        // when it has no device row, its device has an empty gateway serial, its parent panel is
        // missing, or its gateway is offline. A failed queue request is logged and the loop moves
        // on.
        var schlageLocks = await db.SchlageLocks.FilterSoftDeleted().Include(e => e.ParentPanel).Where(e => e.ParentPanelId == id).ToListAsync();

        if(Gateway != null)
        {
            foreach (var item in schlageLocks)
            {

                var edgeDevice = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.SerialNumberShort == item.SerialNumberShort).FirstOrDefaultAsync();
                if (edgeDevice == null)
                    continue;

                if (edgeDevice.GatewaySerialNumber == "")
                    continue;

                if (item.ParentPanel == null)
                    continue;

                var connected = await Gateway.IsGatewayConnected(tenantId, edgeDevice.GatewaySerialNumber);
                if (!connected)
                    continue;

                try { await Gateway.QueueDatabaseUpdate(item); }
                catch (Exception e) { _logger.LogError(e.Message); }
            }
        }
    }

    public async Task LockLinkedNotification(Guid tenantId, SchlageLock door, SchlageGateway gateway)
    {
        // Builds a lock-state notification stamped with both UTC and local time. It carries the
        // linked state value, the door and the gateway, and goes to the notification processor for
        // this tenant.
        var notification = NotificationHelpers.CreateNotification(
        gateway.CustomerId, gateway.PartitionId,
        DateTime.UtcNow, DateTime.Now, "SCHLAGE_LOCK_STATE")
        .WithStateVal("SCHLAGE_LOCK_LINKED")
        .AddDoor(door)
        .AddPanel(gateway);

        var outNotification = notification.Finalize();
        await _notificationProcessor.Process(tenantId, outNotification);
    }

    public async Task LockUnLinkedNotification(Guid tenantId, SchlageLock door, SchlageGateway gateway)
    {
        // Same shape as LockLinkedNotification, with the unlinked state value.
        var notification = NotificationHelpers.CreateNotification(
        gateway.CustomerId, gateway.PartitionId,
        DateTime.UtcNow, DateTime.Now, "SCHLAGE_LOCK_STATE")
        .WithStateVal("SCHLAGE_LOCK_UNLINKED")
        .AddDoor(door)
        .AddPanel(gateway);

        var outNotification = notification.Finalize();
        await _notificationProcessor.Process(tenantId, outNotification);
    }

    /// <summary>
    /// Returns the service's response for every non-deleted lock attached to the gateway's long
    /// serial number, keyed by lock id. Requests go out one after another. With no pipe attached,
    /// the map comes back empty.
    /// </summary>
    public async Task<Dictionary<int, DatabaseUpdateResponse>> UpdateLocksetsDatabase(Guid tenantId, SchlageGateway gateway)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        var locksets = await db.SchlageLocks
            .FilterSoftDeleted()
            .Where(e=>e.GatewaySerialNumber == gateway.SerialNumberLong)
            .ToListAsync();

        var res = new Dictionary<int, DatabaseUpdateResponse>();

        foreach (var lockset in locksets)
        {
            if(Gateway == null)
                continue;

            res.Add(lockset.Id,await Gateway.QueueDatabaseUpdate(lockset));
        }

        return res;
    }

    /// <summary>
    /// Pushes lockset databases for the whole tenant and reports progress for each gateway and
    /// lockset through the realtime reporter. deleteAll is passed through to each door's update.
    /// Any exception is logged and swallowed, so the caller never sees a failure.
    /// </summary>
    public async Task UpdateEngageLocks(Guid tenantId, int deleteAll)
    {
        try
        {
            using var db = await _databaseLocator.LocateDatabase(tenantId);
            var schlageLocks = await db.SchlageLocks.FilterSoftDeleted().ToListAsync();

            using (var scope = _serviceScopeFactory.CreateScope())
            {
                // The reporter is resolved from a new scope that is disposed when this block ends.
                var realtimeNotificationReporter = scope.ServiceProvider.GetRequiredService<IRealtimeNotificationReporter>();
                var engageGateways = await db.SchlageGateways.FilterSoftDeleted().Include(e => e.LinkedLocks).ToListAsync();
                // With no pipe attached, every gateway and each of its linked locksets is reported
                // as a failed send, and the method stops there.
                if(Gateway == null)
                {
                    foreach (var gateway in engageGateways)
                    {
                        await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, gateway.PanelMacAddress.ToUpper(), Lang.ByteTables.TableUpdateProcess_Comm_SendFailedPanelOffline, true, true);
                        foreach (var lockset in gateway.LinkedLocks)
                        {
                            await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, lockset.SerialNumberShort.ToUpper(), Lang.ByteTables.TableUpdateProcess_Comm_SendFailedPanelOffline, true, true);
                        }
                    }
                    return;
                }

                // Groups the locks by gateway serial. For example, locks A and B on gateway G1 and
                // lock C on G2 give G1 mapped to [A, B] and G2 mapped to [C].
                var GroupByGateway = schlageLocks.GroupBy(x => x.GatewaySerialNumber).ToDictionary(g => g.Key, g => g.Select(x => x).ToList());
                // One task runs per gateway group, all concurrently. The result pairs each gateway
                // serial with whether any of its locks failed.
                var taskResults = await ProcessGatewayTasksAsync(GroupByGateway, db, realtimeNotificationReporter, tenantId, deleteAll, engageGateways);

                //gatewayLocksets NULL
                var gatewayNoLocksets = engageGateways.Where(key => !GroupByGateway.ContainsKey(key.SerialNumberLong)).ToList();
                foreach (var gwe in gatewayNoLocksets)
                {
                    await realtimeNotificationReporter.TableUpdateStatus(tenantId, gwe.CustomerId, gwe.PartitionId, gwe.PanelMacAddress.ToUpper(), "No Lockset Link to Gateway", true, true);
                }

                //Gateway Connection Fail
                foreach (var schlageLockset in schlageLocks)
                {
                    // For each lock whose gateway exists, that gateway's outcome is reported
                    // again. A missing task result or a failed group reads as no connection, and
                    // success reads as gateway updated with locks pending. Locks whose serial
                    // matches no gateway are skipped, and a gateway with several locks is reported
                    // once per lock.
                    var gatewayExist = (engageGateways).Any(x => x.SerialNumberLong == schlageLockset.GatewaySerialNumber);

                    if (gatewayExist)
                    {
                        var gateway = engageGateways.Where(x => x.SerialNumberLong == schlageLockset.GatewaySerialNumber).First();
                        var taskExist = taskResults.Any(task => task.GatewaySerialNumber == schlageLockset.GatewaySerialNumber);

                        if (!taskExist)
                        {
                            await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, gateway.PanelMacAddress.ToUpper(), "No Connection with the gateway", true, true);
                            continue;
                        }

                        var UpdateFailed = taskResults.Where(task => task.GatewaySerialNumber == schlageLockset.GatewaySerialNumber).FirstOrDefault().UpdateFailed;

                        if (!UpdateFailed)
                        {
                            await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, gateway.PanelMacAddress.ToUpper(), Lang.ByteTables.TableUpdateProcess_GatewayUpdatedLocksPending, false, true);
                            continue;
                        }
                        else
                        {
                            await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, gateway.PanelMacAddress.ToUpper(), "No Connection with the gateway", true, true);
                            continue;
                        }
                    }
                }

                //Time Zone Check
                foreach (var item in schlageLocks)
                {
                    // Clock checks start only after the database push. Each lock gets a
                    // fire-and-forget task, so this method can return before they finish.
                    _ = Task.Run(() => ProcessLockUpdateAsync(item, tenantId));
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("UpdateEngageLocks received exception: " + ex.ToString() + " Full Error: " + JsonConvert.SerializeObject(ex)); 
        }
    }

    /// <summary>
    /// Pushes one lock's database through its gateway and reports the outcome under the lock's
    /// short serial. Returns false when the device row, its gateway link or the gateway row is
    /// missing, when the gateway is offline, or when queuing throws. Returns true only after the
    /// queue request completes.
    /// </summary>
    private async Task<bool> ProcessDoorAsync(SchlageLock schlageLock, IRealtimeNotificationReporter realtimeNotificationReporter, Guid tenantId, int deleteAll)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        try
        {
            var edgeDevice = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.SerialNumberShort == schlageLock.SerialNumberShort).FirstOrDefaultAsync();
            if (edgeDevice == null)
                return false;

            var gatewayRef = edgeDevice.GatewaySerialNumber;
            if (string.IsNullOrEmpty(gatewayRef))
                return false;

            var gateway = await db.SchlageGateways.FilterSoftDeleted().Include(e => e.LinkedLocks).Where(e => e.SerialNumberLong == gatewayRef).FirstOrDefaultAsync();
            if (gateway == null)
                return false;

            // Reached only through the group processing that UpdateEngageLocks starts after it has
            // seen an attached pipe.
            var connected = await Gateway.IsGatewayConnected(tenantId, gatewayRef);
            if (!connected)
            {
                // When the gateway is offline, this lock and every lock linked to the gateway are
                // all reported as unreachable.
                await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, schlageLock.SerialNumberShort.ToUpper(), "No Connection with the gateway", true, true);
                foreach (var linkedLockset in gateway.LinkedLocks)
                {
                    await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, linkedLockset.SerialNumberShort.ToUpper(), "No Connection with the lockset", true, true);
                }
                return false;
            }
            try
            {
                // When deleteAll is 1, the update is queued one extra time before the regular
                // queue request.
                if (deleteAll == 1)
                    await Gateway.QueueDatabaseUpdate(schlageLock);
                
                await Gateway.QueueDatabaseUpdate(schlageLock);
                await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, schlageLock.SerialNumberShort.ToUpper(), Lang.ByteTables.TableUpdateProcess_Comm_UpdateComplete, false, true);
                return true;
            }
            catch (Exception e)
            {
                _logger.LogError($"Lock Update Time Failed For Lock {schlageLock.Id}:{schlageLock.Name} with Error: {JsonConvert.SerializeObject(e)}");
                await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, schlageLock.SerialNumberShort.ToUpper(), "Failed to Update Lockset Database", true, true);
                return false;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"Processing lock {schlageLock.Id}:{schlageLock.Name} failed with error: {ex.ToString()}");
            return false;
        }
    }

    /// <summary>
    /// Compares a lock's clock with the site's local time. When they differ by more than 30
    /// minutes, it asks the gateway to reset the lock time. A missing row, an empty gateway link or
    /// an offline gateway ends the check silently.
    /// </summary>
    private async Task ProcessLockUpdateAsync(SchlageLock item, Guid tenantId)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);
        try
        {
            var edgeDevice = await db.SchlageDevices.FilterSoftDeleted().Where(e => e.SerialNumberShort == item.SerialNumberShort)
                .FirstOrDefaultAsync();
            if (edgeDevice == null)
                return;
            var gatewayRef = edgeDevice.GatewaySerialNumber;
            if (string.IsNullOrEmpty(gatewayRef))
                return;

            var gateway = await db.SchlageGateways.FilterSoftDeleted().Include(e => e.Site).Include(e => e.LinkedLocks)
                .Where(e => e.SerialNumberLong == gatewayRef)
                .FirstOrDefaultAsync();
            if (gateway == null)
                return;

            var connected = await Gateway.IsGatewayConnected(tenantId, gatewayRef);
            if (!connected)
                return;

            // The site's time zone is resolved with FindSystemTimeZoneById, so it must be an id
            // the host system knows. An unknown id throws and is logged below.
            TimeZoneInfo panelTimeZone = TimeZoneInfo.FindSystemTimeZoneById(gateway.Site.TimeZone!);
            DateTime panelTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, panelTimeZone);

            // Call LocksetDateTimeInfo to fetch the lockset time data
            var locksetDateTimeResponse = await Gateway.LocksetDateTimeInfo(edgeDevice.LinkId, gatewayRef);
            if (locksetDateTimeResponse != null)
            {

                // The lock's clock arrives as year, month, day, hour, minute and second written
                // together without separators. A string in any other form throws and is logged.
                DateTime rtcTime = DateTime.ParseExact(locksetDateTimeResponse.RtcTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                // For example, site time 10:00 against lock time 09:25 gives 35 minutes, which is
                // over the limit, so an update is requested. Lock time 09:40 gives 20 minutes and
                // nothing is sent. Both signs count because the absolute value is compared.
                TimeSpan timeDifference = panelTime - rtcTime;
                // Check if the time difference is greater than 30 minutes
                if (Math.Abs(timeDifference.TotalMinutes) > 30)
                {
                    Gateway.UpdateLockTime(item, gateway, tenantId);
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError($"Lock Update Time Failed For Lock {item.Id}:{item.Name} with Error: {JsonConvert.SerializeObject(e)}");
        }
    }

    /// <summary>
    /// Starts ProcessGatewayGroupAsync for every group at once and waits for all of them. Results
    /// come back in the dictionary's enumeration order, and each group opens its own database
    /// context.
    /// </summary>
    private async Task<List<(string GatewaySerialNumber, bool UpdateFailed)>> ProcessGatewayTasksAsync(Dictionary<string, List<SchlageLock>> groupedGateways, MainDatabaseContext db, IRealtimeNotificationReporter realtimeNotificationReporter, Guid tenantId, int deleteAll, List<SchlageGateway> engageGateways)
    {
        var tasks = new List<Task<(string GatewaySerialNumber, bool UpdateFailed)>>();

        foreach (var gatewayGroup in groupedGateways)
        {
            tasks.Add(ProcessGatewayGroupAsync(gatewayGroup.Key, gatewayGroup.Value, realtimeNotificationReporter, tenantId, deleteAll, engageGateways));
        }

        var results = await Task.WhenAll(tasks);
        return results.ToList();
    }

    /// <summary>
    /// Processes a gateway's locks one at a time and marks the group failed if any lock fails. If
    /// the gateway is among the tenant's gateways, it then reports update complete or no connection
    /// for the gateway itself.
    /// </summary>
    private async Task<(string GatewaySerialNumber, bool UpdateFailed)> ProcessGatewayGroupAsync(string gatewaySerialNumber, List<SchlageLock> schlageLocks, IRealtimeNotificationReporter realtimeNotificationReporter, Guid tenantId, int deleteAll, List<SchlageGateway> engageGateways)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        var updateFailed = false;
        // The group was built by this same key, so the filtered list equals the list passed in.
        var gatewayLocksets = schlageLocks.Where(x => x.GatewaySerialNumber == gatewaySerialNumber).ToList();

        // locks per gateway
        foreach (SchlageLock schlageLock in gatewayLocksets!)
        {
            var success = await ProcessDoorAsync(schlageLock, realtimeNotificationReporter, tenantId, deleteAll);
            if (!success)
            {
                updateFailed = true;
            }
        }


        var gatewayExist = (engageGateways).Any(x => x.SerialNumberLong == gatewaySerialNumber);

        if (gatewayExist)
        {
            var gateway = engageGateways.Where(x => x.SerialNumberLong == gatewaySerialNumber).First();


            if (!updateFailed)
            {
                await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, gateway.PanelMacAddress.ToUpper(), Lang.ByteTables.TableUpdateProcess_Comm_UpdateComplete, false, true);
            }
            else
            {
                await realtimeNotificationReporter.TableUpdateStatus(tenantId, gateway.CustomerId, gateway.PartitionId, gateway.PanelMacAddress.ToUpper(), "No Connection with the gateway", true, true);
            }
        }
        
        return (GatewaySerialNumber: gatewaySerialNumber, UpdateFailed: updateFailed);
    }

    /// <summary>
    /// Sends the lock back to the state its schedule calls for now. An active one-time run takes
    /// priority, then a holiday time zone for the door's holiday group, then the door's weekly time
    /// zone. Returns false only when the pipe is missing or the gateway is offline.
    /// </summary>
    public async Task<bool> ResumeDoor(Guid tenantId, int indexOnPanel, string panelMacAddress)
    {
        using var db = await _databaseLocator.LocateDatabase(tenantId);

        var zeros = "0000000000000000"; //16 Zeros will prefix the Gateway Mac Address before it is send
        if (Gateway == null) return false;
        var isConnected = await Gateway.IsGatewayConnected(tenantId, zeros + panelMacAddress);
        if (!isConnected)
            return false;

        var schlageDoor = await db.SchlageLocks.FilterSoftDeleted()
            .Include(e => e.ParentPanel) //include parent panels
            .Where(e => e.ParentPanel.PanelMacAddress == panelMacAddress && e.IndexOnPanel == indexOnPanel).FirstOrDefaultAsync();

        var site = await db.Sites.FirstOrDefaultAsync(e => e.Id == schlageDoor.ParentPanel.SiteId);
        var siteTimeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
        var date = TimeZoneInfo.ConvertTimeFromUtc(_timeProvider.UtcNow(), siteTimeZone);
        // Minutes since local midnight drive the span checks. For example, 14:30 site time gives
        // 870.
        var mins = (date - date.Date).TotalMinutes;
        var utcDate = DateTime.UtcNow;
        Holiday holiday = null;

        // Maps a span's mode to a lock command. Unlock becomes frozen passage, lockdown becomes
        // frozen secure, and any other mode becomes secure.
        string NextLockStateFor(DoorTimeZoneMode mode)
        {
            if (mode == DoorTimeZoneMode.Unlock)
                return "frozenPassage";
            if (mode == DoorTimeZoneMode.Lockdown)
                return "frozenSecure";
            return "secure";
        }

        // A one time run time zone that is active now wins over holidays and the regular schedule
        var oneTimeRun = await db.DoorOneTimeRunTimeZones.FilterSoftDeleted()
            .FirstOrDefaultAsync(e => e.StartTime <= utcDate && e.StopTime >= utcDate && e.DoorId == schlageDoor.Id);

        var lockState = new EngageLockState();
        if (oneTimeRun != null)
        {
            lockState.NextLockState = NextLockStateFor(oneTimeRun.TimeSpanState);
            await Gateway.EdgeDeviceLockPulseControl(tenantId, schlageDoor.GatewaySerialNumber, schlageDoor.LinkId, lockState, false);
            return true;
        }

        // A holiday matches on this day and month in the current year, or in any year when it
        // recurs. Only the first match is used.
        holiday = await db.Holidays.Include("HolidayDoorGroups").FilterSoftDeleted()
            .FirstOrDefaultAsync(e => e.InitialDate.Day == date.Day && e.InitialDate.Month == date.Month
                                      && (e.WillReoccur || e.InitialDate.Year == date.Year));
        if (holiday != null)
        {
            var group = holiday.HolidayDoorGroups.FirstOrDefault(e => e.DoorGroupId == schlageDoor.HolidayTimeZoneGroupId);
            if (group != null)
            {
                var holidayTimeZone = await db.HolidayDoorGroupTimeZones.Include(a => a.TimeSpans)
                    .FirstOrDefaultAsync(e => e.Id == group.TimeZoneId);
                // Span bounds are exclusive at both ends. With start 480 and stop 1020, minute 480
                // falls outside the span and minute 481 falls inside it.
                var holidaySpan = holidayTimeZone.TimeSpans.FirstOrDefault(e => e.StartMinFromMidnight < mins && e.StopMinFromMidnight > mins);
                if (holidaySpan != null)
                {
                    lockState.NextLockState = NextLockStateFor(holidaySpan.TimeSpanState);
                    await Gateway.EdgeDeviceLockPulseControl(tenantId, schlageDoor.GatewaySerialNumber, schlageDoor.LinkId, lockState, false);
                    return true;
                }
            }
        }

        var doorTimeZone = await db.DoorTimeZones.Include("TimeSpans")
            .FirstOrDefaultAsync(e => e.Id == (schlageDoor as Door).DoorTimeZoneId);
        // The weekly span must also fall on today's day of week in site time. This branch sends a
        // command in every case that reaches it, with no later fallback.
        var currentSpan = doorTimeZone.TimeSpans.FirstOrDefault(e => e.DayOfWeek == date.DayOfWeek && e.StartMinFromMidnight < mins && e.StopMinFromMidnight > mins);
        lockState.NextLockState = NextLockStateFor(currentSpan.TimeSpanState);
        await Gateway.EdgeDeviceLockPulseControl(tenantId, schlageDoor.GatewaySerialNumber, schlageDoor.LinkId, lockState, false);
        return true;
    }
}
