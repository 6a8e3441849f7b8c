/*
 * Turns each audit event from a lockset gateway into status-tracker updates, realtime lock-status
 * pushes and notifications. ProcessAsync finds the door for the event's device id, moves the event
 * time from the site's time zone to UTC, builds a tracker key and a notification factory, and then
 * picks a handler by the numeric range of the audit type. Each handler updates the cached lockset
 * state and returns zero or more notification contexts. ProcessAsync then tags each context with a
 * camera when the door has one and passes it to the notification processor. The handlers read
 * _statusId and _localTime, which ProcessAsync sets for the current event before it dispatches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.Database.SQL;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO.Enums;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.Locksets.Schlage.WebServer.Audits
{
    /// <summary>
    /// Each ProcessAsync call overwrites _statusId and _localTime before any handler runs, so the
    /// handlers see the values of the most recent event given to this instance.
    /// </summary>
    public class EngageAuditProcessor : IEngageAuditProcessor
    {
        readonly ILogger<EngageAuditProcessor> _logger;
        readonly ITenantDatabaseLocator        _databaseLocator;
        /// <summary>
        /// Turns the card data of an access-denied audit into a pair that ProcessInvalidCard reads
        /// as card number (Item1) and site code (Item2).
        /// </summary>
        readonly ICredentialConverter          _encryptor;
        /// <summary>
        /// Used to decide whether a rejected card is let in anyway, to start background lock
        /// updates after a card's bit string changes, and to reach the gateway that queues a
        /// database update for a door.
        /// </summary>
        readonly IEngageLink                   _engageLink;
        readonly ITimeProvider                 _timeProvider;
        /// <summary>
        /// Cached status tree: one panel entry per gateway, with a door child entry per lockset
        /// that the handlers update in place.
        /// </summary>
        readonly IStatusTracker                _statusTracker;
        readonly IPanelDataManager             _panelDataManager;
        readonly INotificationProcessor        _notificationProcessor;
        /// <summary>
        /// Pushes realtime lock status for the lockset identified by _statusId.
        /// </summary>
        readonly IRealtimeNotificationReporter _localNotificationHelper;

        /// <summary>
        /// Tracker key for the current lockset, built as the gateway MAC, the literal
        /// ::SchlageLockset:: and the door id; for example, MAC X and door 12 give
        /// X::SchlageLockset::12.
        /// </summary>
        string  _statusId;
        /// <summary>
        /// Event time in the site's zone, used in log lines and handed to every notification the
        /// factory builds.
        /// </summary>
        DateTime _localTime;

        /// <summary>
        /// The constructor only stores the injected services; all work happens per event in
        /// ProcessAsync.
        /// </summary>
        public EngageAuditProcessor(IEngageLink engageLink,
            ICredentialConverter encryptor,
            IRealtimeNotificationReporter localNotificationHelper,
            ITenantDatabaseLocator databaseLocator,
            ILogger<EngageAuditProcessor> logger,
            IStatusTracker statusTracker,
            ITimeProvider timeProvider,
            IPanelDataManager panelDataManager,
            INotificationProcessor notificationProcessor)
        {
            _logger                  = logger;
            _statusTracker           = statusTracker;
            _timeProvider            = timeProvider;
            _panelDataManager        = panelDataManager;
            _notificationProcessor   = notificationProcessor;
            _databaseLocator         = databaseLocator;
            _localNotificationHelper = localNotificationHelper;
            _encryptor               = encryptor;
            _engageLink              = engageLink;
        }


        /// <summary>
        /// Process each individual audit event from Gateway
        /// </summary>
        /// <param name="tenantId">Tenant Id</param>
        /// <param name="engageAudit">Audit Event from Gateway</param>
        /// <returns></returns>
        public async Task ProcessAsync(Guid tenantId, EngageAuditWrapper engageAudit)
        {
            // The tenant database is resolved before the door lookup, so it is fetched even when
            // the device turns out to be unknown.
            var mainDb = await _databaseLocator.LocateDatabase(tenantId);

            // The door is found by the gateway's device id; its ParentPanel is the gateway, which
            // supplies the site, partition, customer, MAC and panel id used below.
            var door = await _panelDataManager.FindSchlageDoor( tenantId, engageAudit.DeviceId );
            // Events from an unknown device are logged and dropped, with no tracker update and no
            // notification.
            if (door == null)
            {
                this._logger.LogWarning("Failed to lookup schlage lockset with id {DeviceId} to process {AuditType} event", engageAudit.DeviceId, engageAudit.AuditType);
                return;
            }

            // The site's TimeZone name picks the zone for both conversions that follow.
            var site = await mainDb.Sites.Where(e => e.Id == door.ParentPanel.SiteId).FirstOrDefaultAsync();
            // OccurredOnUTC arrives as site-local time and is rewritten in place as true UTC, then
            // converted back for _localTime; for example, 09:00 in a UTC-5 site becomes 14:00 UTC,
            // and _localTime is 09:00 again.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);

            //convert from site time zone to UTC
            engageAudit.OccurredOnUTC = TimeZoneInfo.ConvertTimeToUtc(engageAudit.OccurredOnUTC, tzInfo);

            // store for remote notifications
            this._localTime =  TimeZoneInfo.ConvertTimeFromUtc(engageAudit.OccurredOnUTC, tzInfo);

            // create key for tracker
            this._statusId = door.ParentPanel.PanelMacAddress + "::SchlageLockset::" + door.Id.ToString();

            //lookup cached tracker state for door
            var doorState = _statusTracker.GetOrAdd(tenantId, StatusEntityCategory.Panel, door.ParentPanel.Id, panelStatus => new PanelStatusEntity(tenantId, (uint)door.ParentPanel.Id, door.ParentPanel.PanelMacAddress, PanelEntityType.EngageGateway, door.ParentPanel.PartitionId, door.ParentPanel.SiteId, this._timeProvider, null) );
            // The lockset entry hangs under the gateway's panel entry, which the line above
            // creates with a new PanelStatusEntity only when none is cached for that panel id.
            var locksetState = doorState.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, door.Id, DoorEntityType.EngageLockset.ToString()) as DoorStatusEntity;
            
            //CreateNotificationContext function
            Func<CreateNotificationContext> notificationCreator = () => NotificationHelpers
                .CreateNotification (door.ParentPanel.CustomerId, door.ParentPanel.PartitionId, engageAudit.OccurredOnUTC, this._localTime)
                .AddPanel ( door.ParentPanel )
                .AddDoor (door);

            //Notification collections
            var notifications = new List<CreateNotificationContext>();

            //Push proper logger scopes for log enrichment
            using var logScope = this._logger.BeginScope (new KeyValuePair<string, object>[]
            {
                new ("gateway", engageAudit.GatewayId.TrimStart('0')),
                new ("device", door.Name)
            });

            // The factory above builds a fresh context on each call, so one event can yield
            // several independent notifications. Only the range of the 16-bit type picks the
            // handler; for example, 0x702 lies in 0x700-0x7FF and goes to the door action handler.
            // Types 0x800-0x8FF, 0xA00-0xEFF and 0x1000 upward match no range.
            var auditType = (ushort)engageAudit.AuditType;

            // Power Audit
            if (auditType >= 0x100 && auditType < 0x200)
                notifications.Add (this.ProcessPowerAudit (tenantId, door, locksetState, engageAudit, notificationCreator));

            // Bluetooth Audit
            else if (auditType >= 0x200 && auditType < 0x300)
                notifications.Add (this.ProcessBLEAudit (tenantId, door, engageAudit, notificationCreator));

            // Reader Audit
            else if (auditType >= 0x300 && auditType < 0x400)
                this._logger.LogInformation("Reader reports {Reader}", engageAudit.AuditType);

            // Lockset Config Audit
            else if (auditType >= 0x400 && auditType < 0x500)
                notifications.Add(ProcessLockConfigAudit(tenantId, door, engageAudit, notificationCreator));

            // Credentials Audit
            else if (auditType >= 0x500 && auditType < 0x600)
                notifications.AddRange (await this.ProcessCredentialAudit (tenantId, door, locksetState, engageAudit, notificationCreator));

            // Database Audit
            else if (auditType >= 0x600 && auditType < 0x700)
                notifications.AddRange (await this.ProcessDBAudit (tenantId, door, locksetState, engageAudit, notificationCreator));

            // Door Action Audit
            else if (auditType >= 0x700 && auditType < 0x800)
                notifications.AddRange (await this.ProcessDoorActionAudit (tenantId, door, locksetState, engageAudit, notificationCreator));

            // JSON Audit
            else if (auditType >= 0x900 && auditType < 0xA00)
                notifications.Add (this.ProcessJSONAudit (tenantId, door, engageAudit, notificationCreator));

            // Override Audit
            else if (auditType >= 0xF00 && auditType < 0x1000)
                notifications.AddRange (await this.ProcessOverrideAudit (tenantId, door, locksetState, engageAudit, notificationCreator));

            else
            {
                // Types outside every range are only logged at debug level and produce no
                // notification.
                if (Enum.TryParse<EngageAuditType>(engageAudit.AuditType.ToString(), out var auditEvent))
                    this._logger.LogDebug($"Audit Event {auditEvent.ToString()} with Data {engageAudit.Data}  from Device {door.Name}: {door.SerialNumberShort}");
                else
                    this._logger.LogDebug($"Audit Event {engageAudit.AuditType:X} with Data {engageAudit.Data}  from Device {door.Name}: {door.SerialNumberShort}");
            }

            //process the generated notifications
            foreach (var notification in notifications)
            {
                // Handlers that return a single context return null when the event needs no
                // notification, and those nulls are skipped here.
                if (notification is null)
                    continue;

                // The camera is attached before Finalize is called, so it is on the context at the
                // point it is finalized.
                await this.SetCameraAssociationIfApplicableAsync (tenantId, notification);

                // Notifications are sent one at a time in the order the handler added them; for
                // example, an override passage sends its lock state before its override state.
                await this._notificationProcessor.Process(tenantId, notification.Finalize() );
            }
        }


        /// <summary>
        /// Process power audits.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="door"></param>
        /// <param name="locksetStatus"></param>
        /// <param name="engageEvent"></param>
        /// <param name="notificationCreator"></param>
        /// <returns></returns>
        private CreateNotificationContext ProcessPowerAudit (Guid tenantId, SchlageLock door, DoorStatusEntity locksetStatus, EngageAuditWrapper engageEvent, Func<CreateNotificationContext> notificationCreator)
        {
            // Only the low and critical warnings return a notification; the other power audits
            // update state or log, then reach the null return at the end.
            switch (engageEvent.AuditType)
            {
                case (EngageAuditType)EngageAuditType.LOWPOWERWARNING:
                    // Data holds the battery voltage that the template labels mv; for example,
                    // Data 4200 is logged as 4200mv.
                    this._logger.LogInformation ("Batteries are low. Voltage: {Data}mv.", engageEvent.Data);
                    // The tracked battery state follows the audit type alone, and the voltage in
                    // Data does not affect it.
                    locksetStatus.UpdateState ("Battery", BatteryStatus.Low);
                    return notificationCreator ()
                        .WithStateType ("SCHLAGE_LOCK_BATTERY_STATUS")
                        .WithStateVal ("SCHLAGE_LOCK_LOW_BATTERY");

                // The critical case differs from the low case only in log level, the tracked
                // VeryLow state and the CRIT state value.
                case (EngageAuditType)EngageAuditType.CRITPOWERWARNING:
                    this._logger.LogWarning ("Batteries are critical. Voltage: {Data}mv.", engageEvent.Data);
                    locksetStatus.UpdateState ("Battery", BatteryStatus.VeryLow);
                    return notificationCreator ()
                        .WithStateType ("SCHLAGE_LOCK_BATTERY_STATUS")
                        .WithStateVal ("SCHLAGE_LOCK_CRIT_BATTERY");

                // A routine voltage report sets the tracked battery back to Normal without a
                // notification, so it clears an earlier Low or VeryLow state.
                case (EngageAuditType)EngageAuditType.BATTERYVOLTAGE:
                    this._logger.LogDebug ("Batteries voltage is {Data}mv.", engageEvent.Data);
                    locksetStatus.UpdateState ("Battery", BatteryStatus.Normal);
                    break;

                case (EngageAuditType)EngageAuditType.POWERSOURCE:
                    // Data is parsed by its text as an EngagePowerSource for the log line; if the
                    // parse fails, nothing is logged.
                    if (Enum.TryParse<EngagePowerSource> (engageEvent.Data.ToString(), out var powerSource))
                        this._logger.LogDebug ("Power source is {PowerSource}", powerSource);
                    break;

                case (EngageAuditType)EngageAuditType.LINEVOLTAGE:
                    this._logger.LogDebug ("Line voltage is {Data}", engageEvent.Data);
                    break;

                default:
                    this._logger.LogWarning ("Unknown power audit {AuditType} with data {Data}", engageEvent.AuditType, engageEvent.Data);
                    break;
            }

            // A null result tells ProcessAsync there is nothing to send for this event.
            return null;
        }


        /// <summary>
        /// Process Bluetooth audits.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="door"></param>
        /// <param name="engageEvent"></param>
        /// <param name="notificationCreator"></param>
        /// <returns></returns>
        private CreateNotificationContext ProcessBLEAudit (Guid tenantId, SchlageLock door, EngageAuditWrapper engageEvent, Func<CreateNotificationContext> notificationCreator)
        {
            // A Bluetooth connection is reported as a tamper state on the lockset, while a
            // disconnect is only logged.
            switch (engageEvent.AuditType)
            {
                case (EngageAuditType)EngageAuditType.Connected:
                    this._logger.LogWarning("Mobile app connected via bluetooth to Edge Device");
                    return notificationCreator()
                        .WithStateType("SCHLAGE_LOCK_STATE")
                        .WithStateVal("SCHLAGE_LOCK_BLUEETOOTH_TAMPER");

                case (EngageAuditType)EngageAuditType.Disconnected:
                    this._logger.LogWarning("Mobile app disconnected via bluetooth");
                    break;

                default:
                    this._logger.LogWarning("Unsupported bluetooth audit event {0} from lockset {1}", engageEvent.AuditType, door.Name );
                    break;
            }

            return null;
        }


        /// <summary>
        /// Process JSON Audits. Used for registering errors encountered while parsing JSON configurations
        /// sent to the lockset.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="door"></param>
        /// <param name="engageEvent"></param>
        /// <param name="notificationCreator"></param>
        /// <returns></returns>
        private CreateNotificationContext ProcessJSONAudit (Guid tenantId, SchlageLock door, EngageAuditWrapper engageEvent, Func<CreateNotificationContext> notificationCreator)
        {
            // Both JSON parse audits are only logged, so this handler returns null for every
            // event; other 0x9xx types match no case and are not logged at all.
            switch (engageEvent.AuditType)
            {
                case (EngageAuditType)EngageAuditType.Json_Parse_Error:
                    this._logger.LogWarning ($"{door.Name}:JSON Parse Error - Ignored one or more JSON tags");
                    break;

                // The code variant logs the parse error named by Data; if Data does not parse as
                // an EngageParseError, nothing is logged.
                case (EngageAuditType)EngageAuditType.Json_Parse_Error_Code:
                    if (Enum.TryParse(engageEvent.Data.ToString(), out EngageParseError parseError))
                        this._logger.LogWarning ( $"{door.Name}: JSON Parse error - {parseError}");
                    break;
            }

            return null;
        }


        /// <summary>
        /// Process Lock Config audits. These events talk about configuration activity happening at the device
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="door"></param>
        /// <param name="engageEvent"></param>
        /// <param name="notificationCreator"></param>
        /// <returns></returns>
        private CreateNotificationContext ProcessLockConfigAudit (Guid tenantId, SchlageLock door, EngageAuditWrapper engageEvent, Func<CreateNotificationContext> notificationCreator)
        {
            // Config audits are only logged; none of them changes tracker state or yields a
            // notification.
            switch (engageEvent.AuditType)
            {
                case (EngageAuditType)EngageAuditType.LockCfgStatus:
                    this._logger.LogWarning ( $"{door.Name} Config Updated");
                    break;

                case (EngageAuditType)EngageAuditType.LockCfgError:
                    // The validation error is logged by name after Data's text is parsed as an
                    // EngageLockConfigError; a failed parse logs nothing.
                    if (Enum.TryParse(engageEvent.Data.ToString(), out EngageLockConfigError configError))
                        this._logger.LogWarning ("Lock Config reports validation error {0}", configError );
                    break;

                case (EngageAuditType)EngageAuditType.PreventConstructionMode:
                    // Data 1 is logged as the mode being disabled, and any other value as enabled.
                    if (engageEvent.Data == 1)
                        this._logger.LogInformation ("Prevent Construction Mode Disabled");
                    else
                        this._logger.LogInformation ("Prevent Construction Mode Enabled");
                    break;

                default:
                    this._logger.LogWarning ( "Unsupported lock config audit event {0}", engageEvent.AuditType);
                    break;
            }

            return null;
        }


        /// <summary>
        /// Handles lock, unlock and access-denied audits. Lock and unlock events push realtime
        /// status and update the tracked lock and time-zone mode. Access and lock-state
        /// notifications carry the card, and that card's user, found by the event's CardId.
        /// </summary>
        private async Task<List<CreateNotificationContext>> ProcessCredentialAudit(Guid tenantId, 
            SchlageLock door, 
            DoorStatusEntity locksetStatus,
            EngageAuditWrapper engageEvent, 
            Func<CreateNotificationContext> notificationCreator)
        {
            List<CreateNotificationContext> notifications = new List<CreateNotificationContext>();
            // This lookup gives the database used for the card query on the next line.
            var db   = await _databaseLocator.LocateDatabase(tenantId);
            // The card is loaded once, before the switch, even for Secured and AccessDenied events,
            // which never use it.
            var Card = await db.Cards.FilterSoftDeleted().Include(e => e.User).Where(e => e.Id == engageEvent.CardId).FirstOrDefaultAsync();
            switch (engageEvent.AuditType)
            {
                // A Secured event puts the door in Card mode as Locked and sends a single LOCKED
                // notification.
                case (EngageAuditType)EngageAuditType.Secured:
                        await _localNotificationHelper.SchlageLockStatus(tenantId, _statusId, door.ParentPanel.PartitionId, door.ParentPanel.CustomerId, false, false, false, "Secure", DoorTimeZoneMode.Card, DoorStatus.Closed);
                        locksetStatus.UpdateState("Lock", DoorLockState.Locked);
                        locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Card);
                        notifications.Add(notificationCreator()
                            .WithStateType("DOOR_LOCK_STATE")
                            .WithStateVal("LOCKED"));
                        this._logger.LogInformation ("Door {0}-{1} Locked at {2}", door.Name, door.SerialNumberShort, _localTime);
                    break;

                // PassThrough and Passage share one path; the secondary audit type then separates
                // push-button and auto unlocks from card unlocks.
                case (EngageAuditType)EngageAuditType.PassThrough:
                case (EngageAuditType)EngageAuditType.Passage:
                        // The realtime push reports Passage with Unlock mode and Open status, and
                        // the tracker is moved to Unlock and Unlocked before any notification is
                        // built.
                        await _localNotificationHelper.SchlageLockStatus(tenantId, _statusId, door.ParentPanel.PartitionId, door.ParentPanel.CustomerId, false, true, false, "Passage", DoorTimeZoneMode.Unlock, DoorStatus.Open);
                        locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Unlock);
                        locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);
                        // Unlocks from the interior push button or from auto unlock attach no user
                        // or reader and send only a lock-state notification, whose value shows
                        // which of the two it was.
                        if (engageEvent.SecondaryAuditType == EngageAuditType.IPB ||
                            engageEvent.SecondaryAuditType == EngageAuditType.AutoUnlockEvent)
                        {
                            // The source text is used only in the log line below.
                            string source = engageEvent.SecondaryAuditType == EngageAuditType.AutoUnlockEvent ? "Auto Unlock" : "Interior Push Button";

                            if (engageEvent.SecondaryAuditType == EngageAuditType.AutoUnlockEvent )
                                notifications.Add(notificationCreator()
                                    .WithStateType("DOOR_LOCK_STATE")
                                    .WithStateVal("UNLOCKED"));
                            else
                                notifications.Add(notificationCreator()
                                    .WithStateType("DOOR_LOCK_STATE")
                                    .WithStateVal("UNLOCKED_BY_INTERIOR_PUSH_BUTTON"));

                            this._logger.LogInformation ("Door {0}-{1} Unlocked at {2} By {3}", door.Name, door.SerialNumberShort, _localTime, source);
                        }
                        else
                        {
                            // For a card unlock, PassThrough adds an access-granted notification
                            // with the card's user and the inside reader ahead of the UNLOCKED
                            // notification; Passage sends only UNLOCKED.
                            if( engageEvent.AuditType == (EngageAuditType)EngageAuditType.PassThrough )
                                notifications.Add( notificationCreator()
                                    .WithStateType( "READER_ACCESS_GRANTED" )
                                    .WithStateVal( "ACCESS_GRANTED" )
                                    .AddUser (Card.User, Card)
                                    .AddReader( door.InsideReader ) );
                            else if( engageEvent.AuditType == (EngageAuditType)EngageAuditType.EnableMasterOverride )
                                notifications.Add(notificationCreator()
                                    .WithStateType("READER_ACCESS_GRANTED")
                                    .WithStateVal("MASTER")
                                    .AddUser(Card.User, Card)
                                    .AddReader(door.InsideReader));

                            // UNLOCKED is added after any access notification, so the grant is
                            // processed first.
                            notifications.Add(notificationCreator()
                                    .WithStateType("DOOR_LOCK_STATE")
                                    .WithStateVal("UNLOCKED"));

                            this._logger.LogInformation ("Door {0}-{1} Unlocked at {2} By User {3}", door.Name, door.SerialNumberShort, this._localTime, Card.UserId);

                        }
                    break;

                // The denial cases from here through Lockout each send one access-denied
                // notification with the card's user and the inside reader, and they leave the
                // tracker unchanged.
                case (EngageAuditType)EngageAuditType.Unlocked_Outside_TimeZone:
                    notifications.Add(notificationCreator()
                        .WithStateType("READER_ACCESS_DENIED").
                        WithStateVal("WRONG_TZ")
                        .AddUser(Card.User, Card)
                        .AddReader(door.InsideReader));
                    this._logger.LogInformation ("Door {0}-{1} Access Denied due to Incorrect Time Zone at {2}", door.Name, door.SerialNumberShort, _localTime);
                    break;

                case (EngageAuditType)EngageAuditType.Outside_Start_Use:
                    notifications.Add(notificationCreator()
                        .WithStateType("READER_ACCESS_DENIED")
                        .WithStateVal("INVALID_START_WORK_DATE")
                        .AddUser(Card.User, Card)
                        .AddReader(door.InsideReader));
                    this._logger.LogInformation ("Door {0}-{1} Access Denied due to Ousitde Activation Date at {2} ", door.Name, door.SerialNumberShort, _localTime);
                    break;

                case (EngageAuditType)EngageAuditType.Outside_Last_Use:
                    notifications.Add(notificationCreator()
                        .WithStateType("READER_ACCESS_DENIED")
                        .WithStateVal("INVALID_LAST_WORK_DATE")
                        .AddUser(Card.User, Card)
                        .AddReader(door.InsideReader));
                    this._logger.LogInformation("Door {0}-{1} Access Denied due to Ousitde Expiration Date at {2}", door.Name, door.SerialNumberShort, _localTime);
                    break;

                // Lockout is reported with the same WRONG_TZ value that an out-of-time-zone denial
                // uses; only the log line tells them apart.
                case (EngageAuditType)EngageAuditType.Lockout:
                    notifications.Add(notificationCreator()
                        .WithStateType("READER_ACCESS_DENIED")
                        .WithStateVal("WRONG_TZ")
                        .AddUser(Card.User, Card)
                        .AddReader(door.InsideReader));
                    this._logger.LogInformation("Door {0}-{1} Access Denied due to Door Lockout at {2}", door.Name, door.SerialNumberShort, _localTime);
                    break;

                // An access-denied event converts ActualCardDataString by its credential type into
                // a card number and site code.
                case (EngageAuditType)EngageAuditType.AccessDenied:
                    var result = _encryptor.ConvertCredentialString(engageEvent.ActualCardDataString, engageEvent.CredentialType);
                    // A site code of -1 from the converter is reported at once as an invalid card;
                    // any other result goes to ProcessInvalidCard, which may still grant access.
                    if (result.Item2 == -1)
                    {
                        this._logger.LogInformation ("Door {0}-{1} Access Denied due to Invalid Credential at {2}", door.Name, door.SerialNumberShort, _localTime);
                        notifications.Add (notificationCreator()
                            .WithStateType("READER_ACCESS_DENIED")
                            .WithStateVal("CARD_INVALID")
                            .AddUser(Card.User, Card)
                            .AddReader(door.InsideReader));
                    }
                    else
                    {
                        notifications.AddRange(await this.ProcessInvalidCard(result, tenantId, door, engageEvent, notificationCreator));
                    }
                    break;
            }

            // The list is empty when the audit type matches no case.
            return notifications;
        }


        /// <summary>
        /// Finds a card by the converted site code and card number. For the listed card types whose
        /// format the panel accepts, it asks the link whether to let the card in anyway. It returns
        /// exactly one notification: access granted when the link returned true, and otherwise
        /// access denied carrying the site code, card number and credential type.
        /// </summary>
        public async Task<List<CreateNotificationContext>> ProcessInvalidCard(Tuple<uint, int> result, Guid tenantId, SchlageLock door, EngageAuditWrapper engageAudit, Func<CreateNotificationContext> notificationCreator)
        {
            // Item2 is the site code and Item1 the card number, the reverse of their order in the
            // tuple.
            var siteCode = result.Item2;
            var cardNumber = result.Item1;
            // The raw string is what gets saved on the card below, while the conversion used
            // ActualCardDataString.
            var credentialString = engageAudit.RawCardDataString;
            var actualCardType = engageAudit.CredentialType;

            var notifications = new List<CreateNotificationContext>();
            var db = await _databaseLocator.LocateDatabase(tenantId);

            var panel = door.ParentPanel;
            // The format names must match CardType names so Contains below works. The 35- and
            // 37-bit XceedID formats are renamed to "XceedID35" and "XceedID37" to line up with
            // those card types. "Standard" and "NORLETO" are always accepted.
            var usedCardFormats = new List<string> { panel.Site.CardFormat26Bit.ToString() , panel.Site.CardFormat32Bit.ToString() , panel.Site.CardFormat33Bit.ToString() , panel.Site.CardFormat34Bit.ToString() ,
                panel.Site.CardFormat35Bit == CardFormat35Bit.XceedID ? "XceedID35" : panel.Site.CardFormat35Bit.ToString(), panel.Site.CardFormat36Bit.ToString() ,
                panel.Site.CardFormat37Bit == CardFormat37Bit.XceedID ? "XceedID37" : panel.Site.CardFormat37Bit.ToString(), panel.Site.CardFormat39Bit.ToString(), panel.Site.CardFormat75Bit.ToString(), "Standard", "NORLETO" };
            // The site-level list is built first and fully replaced when the panel overrides site
            // formats; both lists hold the same eleven entries in the same order.
            if (panel.OverrideSitesCardFormats)
            {
                usedCardFormats = new List<string> {panel.CardFormat26Bit.ToString(), panel.CardFormat32Bit.ToString() , panel.CardFormat33Bit.ToString() , panel.CardFormat34Bit.ToString() ,
                    panel.CardFormat35Bit == CardFormat35Bit.XceedID ? "XceedID35" : panel.CardFormat35Bit.ToString() , panel.CardFormat36Bit.ToString() ,
                    panel.CardFormat37Bit == CardFormat37Bit.XceedID ? "XceedID37" : panel.CardFormat37Bit.ToString(), panel.CardFormat39Bit.ToString(), panel.CardFormat75Bit.ToString(), "Standard", "NORLETO"};
            }

            // Stays false unless the link grants access, and it selects which of the two
            // notifications is built below.
            var updateDatabase = false;
            // Soft-deleted cards are ignored and the user is loaded for the notification; if
            // several cards match, the first row returned is used.
            var card = await db.Cards.Include(e => e.User).FilterSoftDeleted().Where(x => x.SiteCode == siteCode && x.CardNumber == cardNumber).FirstOrDefaultAsync();
            if (card != null)
            {
                // Only the eight card types listed here take part; a card of any other type goes
                // straight to the denial notification.
                if ((card.CardType == CardType.Standard ||
                    card.CardType == CardType.NORLETO ||
                    card.CardType == CardType.XceedID ||
                    card.CardType == CardType.XceedID37 ||
                    card.CardType == CardType.XceedID35 ||
                    card.CardType == CardType.GenericBit37 ||
                    card.CardType == CardType.GenericBit35 ||
                    card.CardType == CardType.BQBit34) && card.CardType != CardType.Wiegand75)
                {
                    // A card type counts as in use when its enum name equals one of the format
                    // names; for example, CardType.XceedID35 matches only when the 35-bit format
                    // is XceedID.
                    if (usedCardFormats.Contains(card.CardType.ToString()))
                    {
                        // Open the lock if it's a facility code restriction and person is in time zone issue
                        updateDatabase = await _engageLink.FennoLinIfAccessDenied(card, db, door, tenantId);
                    }
                    // Whether or not access was granted, a bit string that differs is saved, and a
                    // lock update is then started on the thread pool without being awaited, so
                    // this method returns before the update finishes.
                    if (card.CredentialBitString != credentialString)
                    {
                        card.CredentialBitString = credentialString;
                        await db.SaveChangesAsync();
                        _ = Task.Run(async () => { await _engageLink.UpdateEngageLocks(tenantId, 0); });
                    }
                }
            }
            // A missing card, an unlisted card type, a format not in use or a refusal from the
            // link all lead here; when no card was found, AddUser receives null for both user and
            // card.
            if(!updateDatabase)
            {
                this._logger.LogInformation("Door {0}-{1} Access Denied due to Invalid Credential at {2}", door.Name, door.SerialNumberShort, _localTime);
                notifications.Add(notificationCreator()
                    .WithStateType("READER_ACCESS_DENIED")
                    .WithStateVal("CARD_INVALID", siteCode, cardNumber, (int)actualCardType)
                    .AddUser(card?.User, card)
                    .AddReader(door.InsideReader));
            }
            else
            {
                // A granted card is reported as a normal access grant with the user and the inside
                // reader.
                notifications.Add(notificationCreator()
                    .WithStateType("READER_ACCESS_GRANTED")
                    .WithStateVal("ACCESS_GRANTED")
                    .AddUser(card?.User, card)
                    .AddReader(door.InsideReader));
                this._logger.LogInformation("Door {0}-{1} Access Allowed And Updating Database Due to Non Decryptable Credential {2}", door.Name, door.SerialNumberShort, _localTime);
            }

            return notifications;
        }


        /// <summary>
        /// Maps override audits to realtime pushes, tracker updates of the override, lock and
        /// time-zone state, and to lock or override notifications; other override types return an
        /// empty list.
        /// </summary>
        private async Task<List<CreateNotificationContext>> ProcessOverrideAudit(Guid tenantId, 
            SchlageLock door,
            DoorStatusEntity locksetStatus,
            EngageAuditWrapper engageEvent, 
            Func<CreateNotificationContext> notificationCreator)
        {
            List<CreateNotificationContext> notifications = new List<CreateNotificationContext>();
            switch (engageEvent.AuditType)
            {
                case (EngageAuditType)EngageAuditType.Override_DoorPassage:
                case (EngageAuditType)EngageAuditType.Override_DoorFrozenPassage:

                    // The two passage overrides differ only in the label pushed in realtime; both
                    // hold the override until resume and unlock the door.
                    if ( engageEvent.AuditType == (EngageAuditType)EngageAuditType.Override_DoorPassage)
                        await _localNotificationHelper.SchlageLockStatus(tenantId, _statusId, door.ParentPanel.PartitionId, door.ParentPanel.CustomerId, false, true, false, "Passage", DoorTimeZoneMode.Unlock, DoorStatus.Open);
                    else if( engageEvent.AuditType == (EngageAuditType)EngageAuditType.Override_DoorFrozenPassage )
                        await _localNotificationHelper.SchlageLockStatus(tenantId, _statusId, door.ParentPanel.PartitionId, door.ParentPanel.CustomerId, false, true, false, "Frozen Passage", DoorTimeZoneMode.Unlock, DoorStatus.Open);

                    locksetStatus.UpdateState("Override", OverrideType.OverriddenUntilResume);
                    locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Unlock);
                    locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);

                    notifications.Add(notificationCreator()
                        .WithStateType("DOOR_LOCK_STATE")
                        .WithStateVal("UNLOCKED"));
                    // The MANUAL override notification carries the resulting time-zone mode:
                    // Unlock here and Lockdown for the frozen lock below.
                    notifications.Add(notificationCreator()
                        .WithStateType("DOOR_OVERRIDE_STATE")
                        .WithStateVal("MANUAL", DoorTimeZoneMode.Unlock));

                    this._logger.LogInformation ("Door {0}-{1} Override Passage", door.Name, door.SerialNumberShort);
                    break;

                // A momentary unlock clears the tracked override and unlocks the door, but it
                // leaves the tracked time-zone mode as it was.
                case (EngageAuditType)EngageAuditType.Override_Unlocked:
                    await _localNotificationHelper.SchlageLockStatus(tenantId, _statusId, door.ParentPanel.PartitionId, door.ParentPanel.CustomerId, false, true, false, "Momentary Unlock", DoorTimeZoneMode.Unlock, DoorStatus.Open);
                    locksetStatus.UpdateState("Override", OverrideType.NoOverride);
                    locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);

                    notifications.Add(notificationCreator()
                        .WithStateType("DOOR_LOCK_STATE")
                        .WithStateVal("UNLOCKED"));

                    this._logger.LogInformation ("Door {0}-{1} Momentary Unlock", door.Name, door.SerialNumberShort);
                    break;

                // Override_Undefined is treated as an unlock with no override, setting the lock to
                // Unlocked and the mode to Unlock.
                case (EngageAuditType)EngageAuditType.Override_Undefined:
                    await _localNotificationHelper.SchlageLockStatus(tenantId, _statusId, door.ParentPanel.PartitionId, door.ParentPanel.CustomerId, false, true, false, "Passage", DoorTimeZoneMode.Unlock, DoorStatus.Open);
                    locksetStatus.UpdateState("Override", OverrideType.NoOverride);
                    locksetStatus.UpdateState("Lock", DoorLockState.Unlocked);
                    locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Unlock);

                    notifications.Add(notificationCreator()
                        .WithStateType("DOOR_LOCK_STATE")
                        .WithStateVal("UNLOCKED"));

                    this._logger.LogInformation( "Door {0}-{1} Timed Unlock", door.Name, door.SerialNumberShort);
                    break;

                case (EngageAuditType)EngageAuditType.Override_Locked:
                    // RESUMED is sent first, and the tracked override cleared, only when the event
                    // says an override was in force; either way the lock then returns to Card mode
                    // as Locked.
                    if (engageEvent.PreviouslyOverriden)
                    {
                        notifications.Add(notificationCreator()
                            .WithStateType("DOOR_OVERRIDE_STATE")
                            .WithStateVal("RESUMED"));
                        locksetStatus.UpdateState("Override", OverrideType.NoOverride);
                    }
                    await _localNotificationHelper.SchlageLockStatus(tenantId, _statusId, door.ParentPanel.PartitionId, door.ParentPanel.CustomerId, false, true, false, "Secure", DoorTimeZoneMode.Card, DoorStatus.Closed);
                    locksetStatus.UpdateState("Lock", DoorLockState.Locked);
                    locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Card);

                    notifications.Add(notificationCreator()
                        .WithStateType("DOOR_LOCK_STATE")
                        .WithStateVal("LOCKED"));
                    this._logger.LogInformation ("Door {0}-{1} Door Locked", door.Name, door.SerialNumberShort);
                    break;

                // A frozen lock holds the override until resume and uses Lockdown mode in both the
                // realtime push and the tracker.
                case (EngageAuditType)EngageAuditType.Override_DoorFrozenLocked:
                    await _localNotificationHelper.SchlageLockStatus(tenantId, _statusId, door.ParentPanel.PartitionId, door.ParentPanel.CustomerId, false, true, false, "Frozen Secure", DoorTimeZoneMode.Lockdown, DoorStatus.Closed);
                    locksetStatus.UpdateState("Override", OverrideType.OverriddenUntilResume);
                    locksetStatus.UpdateState("Lock", DoorLockState.Locked);
                    locksetStatus.UpdateState("TimeZone", DoorTimeZoneMode.Lockdown);

                    notifications.Add(notificationCreator()
                        .WithStateType("DOOR_LOCK_STATE")
                        .WithStateVal("LOCKED"));
                    notifications.Add(notificationCreator()
                        .WithStateType("DOOR_OVERRIDE_STATE")
                        .WithStateVal("MANUAL", DoorTimeZoneMode.Lockdown));

                    this._logger.LogInformation ("Door {0}-{1} Door Override Locked", door.Name, door.SerialNumberShort);
                    break;
            }

            return notifications;
        }


        /// <summary>
        /// Process Door action loggged audits.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="door"></param>
        /// <param name="engageEvent"></param>
        /// <param name="notificationCreator"></param>
        /// <returns></returns>
        private async Task<List<CreateNotificationContext>> ProcessDoorActionAudit (Guid tenantId,
            SchlageLock door,
            DoorStatusEntity locksetStatus,
            EngageAuditWrapper engageEvent,
            Func<CreateNotificationContext> notificationCreator)
        {
            // Collects contact, lock and tamper notifications; it stays empty for types that are
            // only logged.
            var notifications = new List<CreateNotificationContext>();

            switch (engageEvent.AuditType)
            {
                case (EngageAuditType) EngageAuditType.Door_PropedOpen:
                    // Held-open and forced-open alarms can be turned off per door. When an alarm
                    // is off, the tracker is not touched and no notification is sent, but the
                    // event is still logged. Both flags must hold a value, since .Value is read.
                    if (!door.DisableHeldOpen.Value)
                    {
                        locksetStatus.UpdateState("Position", DoorStatus.Held_Open);
                        notifications.Add (notificationCreator()
                            .WithStateType("DOOR_CONTACT_STATE")
                            .WithStateVal("HELD_OPEN"));
                    }
                    this._logger.LogInformation( "Door {0}-{1} Propped Open at {2}", door.Name, door.SerialNumberShort, this._localTime);
                    break;

                case (EngageAuditType) EngageAuditType.Door_ForcedOpen:
                    if (!door.DisableForcedOpen.Value)
                    {
                        locksetStatus.UpdateState("Position", DoorStatus.Forced_Open);
                        notifications.Add(notificationCreator()
                            .WithStateType("DOOR_CONTACT_STATE")
                            .WithStateVal("FORCED_OPEN"));
                    }
                    this._logger.LogInformation("Door {0}-{1} Forced Open at {2}", door.Name, door.SerialNumberShort, this._localTime);
                    break;

                // Deadbolt audits only notify; they do not change the tracked lock state.
                case (EngageAuditType)EngageAuditType.Lock_DeadboltExtend:
                    notifications.Add(notificationCreator()
                        .WithStateType("SCHLAGE_LOCK_STATE")
                        .WithStateVal("SCHLAGE_LOCK_DEADBOLT_EXTENDED"));

                    this._logger.LogInformation("Door {0}-{1} DeadBolt Extended at {2}", door.Name, door.SerialNumberShort, this._localTime);
                    break;

                case (EngageAuditType)EngageAuditType.Lock_DeadboltRetract:
                    notifications.Add(notificationCreator()
                        .WithStateType("SCHLAGE_LOCK_STATE")
                        .WithStateVal("SCHLAGE_LOCK_DEADBOLT_RETRACTED"));

                    this._logger.LogInformation("Door {0}-{1} DeadBoltRetracted at {2}", door.Name, door.SerialNumberShort, this._localTime);
                    break;

                // A request to exit sets the tracked position to Open and reports UNLOCKED_BY_REX
                // as the contact state.
                case (EngageAuditType)EngageAuditType.Door_RequestToExit:
                    locksetStatus.UpdateState("Position", DoorStatus.Open);
                    notifications.Add(notificationCreator()
                        .WithStateType("DOOR_CONTACT_STATE")
                        .WithStateVal("UNLOCKED_BY_REX"));

                    this._logger.LogInformation("Door {0}-{1} Request To Exit Triggered at {2}", door.Name, door.SerialNumberShort, this._localTime);
                    break;

                // Exit device tamper and magnetic tamper set the same tracked Tamper state, but
                // only the exit device tamper names the inside reader.
                case (EngageAuditType)EngageAuditType.ExitDev_Tamper:
                    locksetStatus.UpdateState("Tamper", TamperStatus.Tamper);
                    notifications.Add(notificationCreator()
                        .WithStateType("READER_STATUS")
                        .WithStateVal("TAMPER_TAMPERED")
                        .AddReader(door.InsideReader));

                    this._logger.LogInformation("Door {0}-{1} Tamper Alert at {2}", door.Name, door.SerialNumberShort, this._localTime);
                    break;

                case (EngageAuditType)EngageAuditType.Lock_TamperMagnetic:
                    locksetStatus.UpdateState("Tamper", TamperStatus.Tamper);
                    notifications.Add(notificationCreator()
                        .WithStateType("SCHLAGE_LOCK_STATE")
                        .WithStateVal("SCHLAGE_LOCK_MAGNETIC_TAMPER"));

                    this._logger.LogInformation("Door {0}-{1} Door Position Switch Tamper Alert at {2}", door.Name, door.SerialNumberShort, this._localTime);
                    break;

                case (EngageAuditType)EngageAuditType.Contact_Opened:
                    locksetStatus.UpdateState("Position", DoorStatus.Open);
                    notifications.Add(notificationCreator()
                        .WithStateType("DOOR_CONTACT_STATE")
                        .WithStateVal("OPEN"));

                    this._logger.LogInformation("Door {0}-{1} Opened at {2}", door.Name, door.SerialNumberShort, this._localTime);
                    break;

                case (EngageAuditType)EngageAuditType.Contact_Closed:
                    locksetStatus.UpdateState("Position", DoorStatus.Closed);
                    notifications.Add(notificationCreator()
                        .WithStateType("DOOR_CONTACT_STATE")
                        .WithStateVal("CLOSED"));

                    this._logger.LogInformation("Door {0}-{1} Closed at {2}", door.Name, door.SerialNumberShort, this._localTime);
                    break;

                // Any other door action type is logged with its data and yields nothing.
                default :
                    _logger.LogInformation( "Door {0}-{1} Audits {2} with Data {3} at {4}", door.Name, door.SerialNumberShort, engageEvent.AuditType.ToString(), engageEvent.Data, _localTime);
                    break;
            }

            return notifications;
        }


        /// <summary>
        /// Process Database audits.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="door"></param>
        /// <param name="engageEvent"></param>
        /// <param name="notificationCreator"></param>
        /// <returns></returns>
        private async Task<List<CreateNotificationContext>> ProcessDBAudit(Guid tenantId, 
            SchlageLock door, 
            DoorStatusEntity locksetStatus,
            EngageAuditWrapper engageEvent,
            Func<CreateNotificationContext> notificationCreator)
        {
            var notifications = new List<CreateNotificationContext>();
            // Only the buffer overrun and corrupted database audits produce notifications; the
            // rest are only logged.
            switch (engageEvent.AuditType)
            {
                case (EngageAuditType)EngageAuditType.Db_BufferOverrun:
                    // Data 1 marks the overrun as the gateway's own buffer, and any other value is
                    // reported as the lock's.
                    if (engageEvent.Data == 1)
                    {
                        notifications.Add(notificationCreator()
                            .WithStateType("SCHLAGE_BUFFER_OVERRUN")
                            .WithStateVal("SCHLAGE_GATEWAY_BUFFER_OVERUN"));
                        this._logger.LogInformation ("Gateway {0} Audit Buffer Overrun", door.ParentPanel.Name, door.ParentPanel.Name);
                    }
                    else
                    {
                        notifications.Add(notificationCreator()
                            .WithStateType("SCHLAGE_BUFFER_OVERRUN")
                            .WithStateVal("SCHLAGE_LOCK_BUFFER_OVERUN"));
                        this._logger.LogInformation ("Door {0}-{1} Audit Buffer Overrun", door.Name, door.SerialNumberShort);
                    }
                    break;

                case (EngageAuditType)EngageAuditType.Db_Corrupted:
                    notifications.Add(notificationCreator()
                        .WithStateType("SCHLAGE_LOCK_STATE")
                        .WithStateVal("SCHLAGE_LOCK_CORRUPTED_DATABASE"));
                    this._logger.LogInformation ("Door {0}-{1} Corrupted Database", door.Name, door.SerialNumberShort);
                    break;

                case (EngageAuditType)EngageAuditType.Db_UpdateComplete:
                    this._logger.LogInformation ("Door {0}-{1} DB Update Complete", door.Name, door.SerialNumberShort);
                    break;

                case (EngageAuditType)EngageAuditType.Db_UploadError:
                    // The error is logged by name after Data's text is parsed as an
                    // EngageDatabaseError; a failed parse logs nothing.
                    if (Enum.TryParse<EngageDatabaseError>(engageEvent.Data.ToString(), out var dbError))
                        this._logger.LogWarning ("Door {0}-{1} DB Error: {2}", door.Name, door.SerialNumberShort, dbError);
                    break;

                case (EngageAuditType)EngageAuditType.Db_Upload:
                    this._logger.LogInformation ("Door {0}-{1} Audit Upload Triggered ", door.Name, door.SerialNumberShort);
                    break;

                case (EngageAuditType)EngageAuditType.Db_PreSorted:
                    // Data 1 is logged as not presorted, and any other value as presorted.
                    if (engageEvent.Data == 1)
                        this._logger.LogInformation ("Door {0}-{1} DB Not Presorted ", door.Name, door.SerialNumberShort);
                    else
                        this._logger.LogInformation ("Door {0}-{1} DB Presorted ", door.Name, door.SerialNumberShort);
                    break;

                case (EngageAuditType)EngageAuditType.Db_PartialDB_FaultTimeout:
                    // Data 1 is logged as a timeout fault, and any other value as an out-of-order
                    // fault.
                    if( engageEvent.Data == 1)
                        this._logger.LogInformation ("Door {0}-{1} DB Partial Upload Fault Due To Timeout ", door.Name, door.SerialNumberShort);
                    else
                        this._logger.LogInformation ("Door {0}-{1} Device Partial Upload Fault Due To Out Of Order  ", door.Name, door.SerialNumberShort);
                    break;

                case (EngageAuditType)EngageAuditType.Db_PartialDB_FaultTimeout_PacketNO:
                    this._logger.LogInformation("Door {0}-{1} Partial Download: Packet#{2} ", door.Name, door.SerialNumberShort, engageEvent.Data);
                    break;

                case (EngageAuditType)EngageAuditType.Db_PartialNotice_Num:
                    this._logger.LogInformation ("Door {0}-{1} Partial Download: Number Of Updates {2} ", door.Name, door.SerialNumberShort, engageEvent.Data);
                    // At exactly 500 partial updates, a database update of this door is queued
                    // in the background without being awaited. It is skipped when the link has no
                    // gateway.
                    if (engageEvent.Data == 500)
                        if (this._engageLink.Gateway != null)
                            _ = Task.Run( async () => { await this._engageLink.Gateway.QueueDatabaseUpdate( door ); });
                    break;

                case (EngageAuditType)EngageAuditType.Db_PartialUpdateCause:
                    // Data 1 means users added and 2 means users updated; any other value, 0
                    // included, is logged as deleted.
                    var cause = engageEvent.Data == 1 ? "User(s) Added" : engageEvent.Data == 2 ? "User(s) Update" : "Users(s) Deleted";
                    this._logger.LogInformation("Door {0}-{1} Partial Update Status: {2} ", door.Name, door.SerialNumberShort, cause);
                    break;
            }

            return notifications;
        }

        /// <summary>
        /// Adds the door's camera to a notification, with the notification time written in the
        /// camera's zone; a notification without a door, or a door without a camera, is left
        /// unchanged.
        /// </summary>
        private async Task SetCameraAssociationIfApplicableAsync (Guid tenantId, CreateNotificationContext notification)
        {
            // The door id is read back from the notification, which every context from the factory
            // in ProcessAsync has through AddDoor.
            var doorId = notification.GetRelatedDoorId();
            if (doorId == null)
                return;

            var cameraDevice = await this._panelDataManager.HasCameraForDoor (tenantId, doorId.Value);
            if (cameraDevice == null)
                return;

            // Errors in zone lookup, conversion or AddCamera are logged and swallowed, so the
            // notification is still processed without a camera.
            try
            {
                var tzInfo         = SystemTimeZoneHelper.FindTimeZoneByStandardName (cameraDevice.TimeZone);
                // For example, a UtcTime of 14:00 with a camera zone of UTC-5 gives 09:00, written
                // with milliseconds as yyyy-MM-ddT09:00:00.000.
                var integratorTime = TimeZoneInfo.ConvertTime (notification.UtcTime, TimeZoneInfo.Utc, tzInfo);

                notification.AddCamera (cameraDevice, integratorTime.ToString ("yyyy-MM-ddTHH:mm:ss.fff"));
            }
            catch (Exception ex)
            {
                this._logger.LogError (ex, "Failed to build camera assocation to notification");
            }
        }
    }
}
