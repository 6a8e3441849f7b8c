/*
 * Turns callbacks from the alarm-panel SDK into updates of the session's stored state and into
 * notifications and triggers sent through the director. A data update is dispatched first on the
 * runtime type of its container (partition, zone, access code, system manager, virtual zone) and
 * then on each changed selector. Most state selectors first write a flag or value into the
 * session, and then, only while the session reports IsConnected, send a string code from
 * EnumToString and a trigger from one of the Convert helpers. General notifications cover
 * programming-mode changes, keypad LCD text and logging; when local installer or access-code
 * programming ends, the connection is rebuilt and panel data refreshed while IsConnected is held
 * false. SetSession must be called before either handler runs, since both read _session.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Triggers;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;
using App.RENBELIXServer.SDK;
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace App.RENBELIXServer.Server
{
    /// <summary>
    /// Keeps only three references and no panel state of its own: stored state lives in the session
    /// and every outgoing notification, trigger, refresh or tracking call goes through the
    /// director.
    /// </summary>
    public class RENBELIXEventProcessor
    {
        /// <summary>
        /// Receives every notification and trigger, and the stop, refresh, synchronize and start
        /// calls of a resync; set once by the constructor.
        /// </summary>
        private RENBELIXAlarmDirector _director;
        /// <summary>
        /// Null until SetSession runs; both event handlers and the resync sequence dereference it
        /// without a check.
        /// </summary>
        private RENBELIXAlarmPanelSession _session;
        private ILogger<RENBELIXEventProcessor> _logger;

        /// <summary>
        /// Takes the logger and director from the caller but not the session, which arrives later
        /// through SetSession.
        /// </summary>
        public RENBELIXEventProcessor(ILogger<RENBELIXEventProcessor> logger, RENBELIXAlarmDirector director)
        {
            _logger = logger;
            _director = director;
        }

        /// <summary>
        /// Replaces the session reference used by all later events; events already in flight may
        /// still be reading the previous value.
        /// </summary>
        public void SetSession(RENBELIXAlarmPanelSession session)
        {
            _session = session;
        }

        /// <summary>
        /// Because this is async void, the SDK caller cannot await it; each awaited session or
        /// director call finishes before the next selector starts, and the surrounding try is what
        /// keeps exceptions from escaping into the caller's context.
        /// </summary>
        public async void SecurityBase_DataUpdateNotificationEvent(ISecurityBase ptrSender, IDataContainer clsDataContainer, SecurityDataSelector[] tblDataSelectors)
        {
            // Skips null containers, unsupported container types and empty selector arrays. A null
            // array is not caught here, since null == 0 is false; the later loop or Length read
            // then throws and the outer catch logs the message.
            if (clsDataContainer == null || clsDataContainer.ContainerType == DataContainer.Unsupported ||
                tblDataSelectors?.Length == 0)
            {
                return;
            }

            // One try covers the whole dispatch, so an exception in any selector, for example an
            // unmapped enum value thrown by a converter, ends processing of the remaining
            // selectors of this update.
            try
            {
                // Type patterns are tried top to bottom, so a container implementing more than one
                // of these interfaces is handled only by the first matching case.
                switch (clsDataContainer)
                {
                    case IPartition partition:
                        // Selectors are processed in array order, and a selector listed twice is
                        // handled twice, repeating its session write and notifications.
                        foreach (SecurityDataSelector selector in tblDataSelectors)
                        {
                            switch (selector)
                            {
                                case SecurityDataSelector.SystemIndex:
                                    _logger.LogDebug("{0} System Index = {1}", partition.Label, partition.SystemIndex);
                                    break;
                                case SecurityDataSelector.Label:
                                    _logger.LogDebug("{0} Label = {1}", partition.Label, partition.Label);
                                    break;
                                case SecurityDataSelector.PartitionArmed:
                                    // The session receives the armed state as mapped by
                                    // FromRENBELIX rather than a boolean, and is written before
                                    // the connection check so stored state stays current even
                                    // while outgoing calls are suppressed.
                                    await _session.UpdatePartitionStateAsync(partition.SystemIndex, "Armed", partition.PartitionStateData.PartitionArmed.FromRENBELIX());
                                    _logger.LogDebug("{0} Arming Level Status = {1}", partition.Label, Enum.GetName(typeof(PartitionArmedState), partition.PartitionStateData.PartitionArmed));
                                    // IsConnected is held false during a resync after local
                                    // programming, so notifications and triggers raised while the
                                    // panel is being rebuilt are dropped here.
                                    if (_session.IsConnected)
                                    {
                                        // The argument is a single code such as "STAY_ARMED";
                                        // EnumToString runs before the call, so an armed state
                                        // outside its six values throws before anything is sent.
                                        await _director.PartitionNotification(partition.SystemIndex, "ALARM_PARTITION_ARM_STATE", new string[] { EnumToString(partition.PartitionStateData.PartitionArmed) });
                                        // Night, stay and stay-without-entry-delay all become the
                                        // Stay trigger, so the trigger alone cannot tell these
                                        // apart; the notification code above still does.
                                        await _director.TriggerAlarmPartition(
                                            (int)partition.SystemIndex,
                                            ConvertArmStateToTrigger(partition.PartitionStateData.PartitionArmed)
                                        );
                                    }
                                    break;
                                case SecurityDataSelector.PartitionAudibleBell:
                                    _logger.LogDebug("{0} Audible Bell Status = {1}", partition.Label, Enum.GetName(typeof(PartitionAudibleBellState), partition.PartitionStateData.PartitionAudibleBellState));
                                    // The bell type is meaningful only while the bell is sounding,
                                    // so it is logged only for the Yes state.
                                    if (partition.PartitionStateData.PartitionAudibleBellState == PartitionAudibleBellState.Yes)
                                    {
                                        _logger.LogDebug("{0} Audible Bell Type = {1}", partition.Label, Enum.GetName(typeof(PartitionAudibleBellType), partition.PartitionStateData.PartitionAudibleBellType));
                                    }
                                    break;
                                case SecurityDataSelector.PartitionAlarm:
                                    // The session stores a plain boolean, true only for InAlarm;
                                    // every other alarm state is stored as false.
                                    await _session.UpdatePartitionStateAsync(partition.SystemIndex, "Alarm", partition.PartitionStateData.PartitionAlarm == PartitionAlarmState.InAlarm);
                                    _logger.LogDebug("{0} Alarm Status = {1}", partition.Label, Enum.GetName(typeof(PartitionAlarmState), partition.PartitionStateData.PartitionAlarm));
                                    // Only entry into alarm produces a notification and trigger
                                    // here; a return to NoAlarm updates the session flag and the
                                    // log but sends nothing.
                                    if (partition.PartitionStateData.PartitionAlarm == PartitionAlarmState.InAlarm)
                                    {
                                        _logger.LogDebug("{0} Audible Bell Type = {1}", partition.Label, Enum.GetName(typeof(PartitionAudibleBellType), partition.PartitionStateData.PartitionAudibleBellType));

                                        if (_session.IsConnected)
                                        {
                                            // Format "G" yields each alarm type's enum name,
                                            // giving the readable tokens that are appended to the
                                            // state code.
                                            string[] alarms = partition.AlarmTypes.Select(s => s.ToString("G")).ToArray();

                                            // The seed is the state code and each name is appended
                                            // after a colon; with two alarm types named A and B
                                            // the result is "IN_ALARM:A:B", and with no types it
                                            // is just "IN_ALARM".
                                            string vals = alarms.Aggregate(EnumToString(partition.PartitionStateData.PartitionAlarm), (t, n) => t + ":" + n);

                                            await _director.PartitionNotification(partition.SystemIndex, "ALARM_PARTITION_ALARM_STATE", new string[] { vals });
                                            // The trigger takes the alarm-state trigger together
                                            // with the alarm sources. Value
                                            // throws if any alarm type maps to no source, and that
                                            // ends this update through the outer catch.
                                            await _director.TriggerAlarmPartition(
                                                (int)partition.SystemIndex,
                                                ConveretAlarmStateToTrigger(partition.PartitionStateData.PartitionAlarm),
                                                partition.AlarmTypes.Select(e => e.FromRENBELIX().Value).ToArray()
                                            );
                                        }
                                    }
                                    break;
                                case SecurityDataSelector.PartitionAlarmMemory:
                                    _logger.LogDebug("{0} Alarm In Memory Status = {1}", partition.Label, Enum.GetName(typeof(PartitionAlarmMemoryState), partition.PartitionStateData.PartitionAlarmMemory));
                                    break;
                                case SecurityDataSelector.PartitionReady:
                                    // Ready changes are stored and logged only; no notification or
                                    // trigger is sent for them.
                                    await _session.UpdatePartitionStateAsync(partition.SystemIndex, "Ready", partition.PartitionStateData.PartitionReady == PartitionReadyState.Ready);
                                    _logger.LogDebug("{0} Ready Status = {1}", partition.Label, Enum.GetName(typeof(PartitionReadyState), partition.PartitionStateData.PartitionReady));
                                    break;
                                case SecurityDataSelector.PartitionQuickExit:
                                    _logger.LogDebug("{0} Quick Exist Status = {1}", partition.Label, Enum.GetName(typeof(PartitionQuickExitState), partition.PartitionStateData.PartitionQuickExit));
                                    break;
                                case SecurityDataSelector.PartitionExitDelay:
                                    // The exit-delay log is written only when the delay has ended
                                    // while the partition is still armed; other exit-delay changes
                                    // pass silently.
                                    if (partition.PartitionStateData.PartitionExitDelay == PartitionExitDelayState.END && partition.PartitionStateData.PartitionArmed != PartitionArmedState.Disarmed)
                                        _logger.LogDebug("{0} Exit Delay Status = {1}", partition.Label, Enum.GetName(typeof(PartitionExitDelayState), partition.PartitionStateData.PartitionExitDelay));
                                    break;
                                case SecurityDataSelector.PartitionEntryDelay:
                                    _logger.LogDebug("{0} Entry Delay Status = {1}", partition.Label, Enum.GetName(typeof(PartitionEntryDelayState), partition.PartitionStateData.PartitionEntryDelay));
                                    break;
                                case SecurityDataSelector.PartitionBusy:
                                    // Stored as true only for the Busy state; nothing is sent to
                                    // the director.
                                    await _session.UpdatePartitionStateAsync(partition.SystemIndex, "Busy", partition.PartitionStateData.PartitionBusy == PartitionBusyState.Busy);
                                    _logger.LogDebug("{0} Busy Status = {1}", partition.Label, Enum.GetName(typeof(PartitionBusyState), partition.PartitionStateData.PartitionBusy));
                                    break;
                                case SecurityDataSelector.PartitionBypass:
                                    // Stored as true only for Bypassed; like Busy and Ready this
                                    // is session state and logging only.
                                    await _session.UpdatePartitionStateAsync(partition.SystemIndex, "Bypassed", partition.PartitionStateData.PartitionBypass == PartitionBypassState.Bypassed);
                                    _logger.LogDebug("{0} Bypass Status = {1}", partition.Label, Enum.GetName(typeof(PartitionBypassState), partition.PartitionStateData.PartitionBypass));
                                    break;
                                case SecurityDataSelector.PartitionBlank:
                                    _logger.LogDebug("{0} Blank Status = {1}", partition.Label, Enum.GetName(typeof(PartitionBlankState), partition.PartitionStateData.PartitionBlank));
                                    break;
                                case SecurityDataSelector.PartitionTrouble:
                                    // Trouble is the third partition state, after arming and
                                    // alarm, that also reaches the director.
                                    await _session.UpdatePartitionStateAsync(partition.SystemIndex, "Trouble", partition.PartitionStateData.PartitionTrouble == PartitionTroubleState.TroublePresent);
                                    _logger.LogDebug("{0} Trouble Status = {1}", partition.Label, Enum.GetName(typeof(PartitionTroubleState), partition.PartitionStateData.PartitionTrouble));
                                    if (_session.IsConnected)
                                    {
                                        await _director.PartitionNotification(partition.SystemIndex, "ALARM_PARTITION_TROUBLE_STATE", new string[] { EnumToString(partition.PartitionStateData.PartitionTrouble) });
                                        // TroublePresent becomes Trouble and NoTroublePresent
                                        // becomes TroubleRestore, so both entering and clearing
                                        // trouble are forwarded, unlike the alarm case.
                                        await _director.TriggerAlarmPartition(
                                            (int)partition.SystemIndex,
                                            ConvertTroubleStateToTrigger(partition.PartitionStateData.PartitionTrouble)
                                        );
                                    }
                                    break;
                                case SecurityDataSelector.DoorChimeEnabled:
                                    _logger.LogDebug("{0} Door Chime Status = {1}", partition.Label, Enum.GetName(typeof(DoorChimeEnabledState), partition.DoorChimeEnabled));
                                    break;
                                case SecurityDataSelector.PartitionBuzzer:
                                    _logger.LogDebug("{0} Buzzer Status = {1}", partition.Label, Enum.GetName(typeof(PartitionBuzzerState), partition.PartitionStateData.PartitionBuzzer));
                                    break;
                                case SecurityDataSelector.AlarmTypes:
                                    {
                                        _logger.LogDebug("{0} Alarm Types = {1}", partition.Label, string.Join(", ", partition.AlarmTypes.Select(e => e.ToString())));
                                        // Picks the first type whose name does not end in
                                        // "Restore", so an update listing only restore types gives
                                        // no new alarm source, and with several active types only
                                        // the first is stored.
                                        AlarmType? newType = partition.AlarmTypes.Where(e => !e.ToString().EndsWith("Restore")).FirstOrDefault();
                                        if (newType != null)
                                        {
                                            AlarmSource? alarmSource = newType.Value.FromRENBELIX();
                                            // A type with no mapped source leaves the stored
                                            // AlarmSource as it was rather than clearing it.
                                            if(alarmSource.HasValue)
                                                await _session.UpdatePartitionStateAsync(partition.SystemIndex, "AlarmSource", alarmSource.Value);
                                        }

                                        break;
                                    }
                                default:
                                    _logger.LogDebug("{0} {1}", partition.Label, selector);
                                    // For selectors with no dedicated case, state data is still
                                    // read inside its own try; an exception from that read is
                                    // logged and the loop moves on to the next selector instead of
                                    // ending the update.
                                    try
                                    {
                                        IPartitionStateData partitionStates = partition.PartitionStateData;
                                    }
                                    catch (InteractiveSdkException ise)
                                    {
                                        _logger.LogError("{0}", ise.Message);
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError("{0}", ex.Message);
                                    }
                                    break;
                            }
                        }
                        break;
                    case IZone zone:
                        // The zone's bypass-enable attribute is written on every zone update,
                        // whatever the selectors, and before the loop, so an exception here skips
                        // all selectors of this update.
                        await _session.UpdateZoneStateAsync(zone.SystemIndex, "BypassEnable", zone.Attributes.BypassEnable == ZoneAttributesBypassEnableState.Yes);
                        foreach (SecurityDataSelector selector in tblDataSelectors)
                        {
                            switch (selector)
                            {
                                case SecurityDataSelector.SystemIndex:
                                    _logger.LogDebug("{0} System Index = {1}", zone.Label, zone.SystemIndex);
                                    break;
                                case SecurityDataSelector.Label:
                                    _logger.LogDebug("{0} Label = {1}", zone.Label, zone.Label);
                                    break;
                                case SecurityDataSelector.AlarmInMemoryState:
                                    _logger.LogDebug("{0} Alarm In Memory = {1}", zone.Label, Enum.GetName(typeof(ZoneAlarmInMemoryState), zone.AlarmInMemoryState));
                                    break;
                                case SecurityDataSelector.AlarmTypes:
                                    {
                                        _logger.LogDebug("{0} Alarm Types = {1}", zone.Label, string.Join(", ", zone.AlarmTypes.Select(e => e.ToString())));
                                        AlarmType? newType = zone.AlarmTypes.Where(e => !e.ToString().EndsWith("Restore")).FirstOrDefault();
                                        if (newType != null)
                                        {
                                            AlarmSource? alarmSource = newType.Value.FromRENBELIX();
                                            if (alarmSource.HasValue)
                                                await _session.UpdateZoneStateAsync(zone.SystemIndex, "AlarmSource", alarmSource.Value);
                                        }

                                        break;
                                    }
                                case SecurityDataSelector.ZoneOpenClosedState:
                                    // Stored as true only for Open; when connected the zone also
                                    // gets an "OPEN" or "CLOSED" notification and an Open or Close
                                    // trigger.
                                    await _session.UpdateZoneStateAsync(zone.SystemIndex, "Open", zone.OpenCloseState == ZoneOpenCloseState.Open);
                                    _logger.LogDebug("{0} OpenClose = {1}", zone.Label, Enum.GetName(typeof(ZoneOpenCloseState), zone.OpenCloseState));
                                    if (_session.IsConnected)
                                    {
                                        // EnumToString and the converter below cover the same two
                                        // values, so any other open/closed value throws before
                                        // either call is made.
                                        await _director.ZoneNotification(zone.SystemIndex, "ALARM_ZONE_OPEN_CLOSED_STATE", new string[] { EnumToString(zone.OpenCloseState) });
                                        await _director.TriggerAlarmZone(
                                            (int)zone.SystemIndex,
                                            ConvertOpenClosedStateToTrigger(zone.OpenCloseState)
                                        );
                                    }
                                    break;
                                case SecurityDataSelector.ZoneBypassState:
                                    // Stored as true only for Bypassed; the notification code is
                                    // "BYPASSED" or "NOT_BYPASSED" and the trigger is Bypass or
                                    // NotBypassed.
                                    await _session.UpdateZoneStateAsync(zone.SystemIndex, "Bypass", zone.BypassState == ZoneBypassState.Bypassed);
                                    _logger.LogDebug("{0} Bypass = {1}", zone.Label, Enum.GetName(typeof(ZoneBypassState), zone.BypassState));
                                    if (_session.IsConnected)
                                    {
                                        await _director.ZoneNotification(zone.SystemIndex, "ALARM_ZONE_BYPASS_STATE", new string[] { EnumToString(zone.BypassState) });
                                        await _director.TriggerAlarmZone(
                                            (int)zone.SystemIndex,
                                            ConvertBypassStateToTrigger(zone.BypassState)
                                        );
                                    }
                                    break;
                                case SecurityDataSelector.ZoneAlarmState:
                                    {
                                        _logger.LogDebug("{0} Alarm = {1}", zone.Label, Enum.GetName(typeof(ZoneAlarmState), zone.AlarmState));

                                        // Unlike the partition case, the zone notification and
                                        // trigger are sent for both InAlarm and NoAlarm while
                                        // connected.
                                        await _session.UpdateZoneStateAsync(zone.SystemIndex, "Alarm", zone.AlarmState == ZoneAlarmState.InAlarm);
                                        if (_session.IsConnected)
                                        {
                                            string[] alarms = zone.AlarmTypes.Select(s => s.ToString("G")).ToArray();

                                            // Builds the same colon-joined text as the partition
                                            // case, for example "NO_ALARM" when no alarm types are
                                            // listed.
                                            string vals = alarms.Aggregate(EnumToString(zone.AlarmState), (t, n) => t + ":" + n);

                                            await _director.ZoneNotification(zone.SystemIndex, "ALARM_ZONE_ALARM_STATE", new string[] { vals });
                                            // Zone alarm triggers carry no alarm sources; only the
                                            // state becomes Alarm or AlarmRestore.
                                            await _director.TriggerAlarmZone(
                                                (int)zone.SystemIndex,
                                                ConvertAlarmStateToTrigger(zone.AlarmState)
                                            );
                                        }

                                        break;
                                    }
                                case SecurityDataSelector.ZoneDelinquencyState:
                                    _logger.LogDebug("{0} Delinquency = {1}", zone.Label, Enum.GetName(typeof(ZoneDelinquencyState), zone.DelinquencyState));
                                    break;
                                case SecurityDataSelector.ZoneLowBatteryState:
                                    // Stored as true only for Low; Low maps to LowBattery and
                                    // Charged to Charged for both the notification and the
                                    // trigger.
                                    await _session.UpdateZoneStateAsync(zone.SystemIndex, "LowBattery", zone.LowBatteryState == ZoneLowBatteryState.Low);
                                    _logger.LogDebug("{0} Low Battery  = {1}", zone.Label, Enum.GetName(typeof(ZoneLowBatteryState), zone.LowBatteryState));
                                    if (_session.IsConnected)
                                    {
                                        await _director.ZoneNotification(zone.SystemIndex, "ALARM_ZONE_BATTERY_STATE", new string[] { EnumToString(zone.LowBatteryState) });
                                        await _director.TriggerAlarmZone(
                                            (int)zone.SystemIndex,
                                            ConvertLowBatteryStateToTrigger(zone.LowBatteryState)
                                        );
                                    }
                                    break;
                                case SecurityDataSelector.ZoneFaultState:
                                    // Fault and tamper changes are stored and notified while
                                    // connected, but no zone trigger is raised for them.
                                    await _session.UpdateZoneStateAsync(zone.SystemIndex, "Fault", zone.FaultState == ZoneFaultState.Fault);
                                    _logger.LogDebug("{0} Fault = {1}", zone.Label, Enum.GetName(typeof(ZoneFaultState), zone.FaultState));
                                    if (_session.IsConnected)
                                    {
                                        await _director.ZoneNotification(zone.SystemIndex, "ALARM_ZONE_FAULT_STATE", new string[] { EnumToString(zone.FaultState) });
                                    }
                                    break;
                                case SecurityDataSelector.ZoneTamperState:
                                    // Stored as true only for Tamper; the code sent is "TAMPER" or
                                    // "NO_TAMPER".
                                    await _session.UpdateZoneStateAsync(zone.SystemIndex, "Tamper", zone.TamperState == ZoneTamperState.Tamper);
                                    _logger.LogDebug("{0} Tamper = {1}", zone.Label, Enum.GetName(typeof(ZoneTamperState), zone.TamperState));
                                    if (_session.IsConnected)
                                    {
                                        await _director.ZoneNotification(zone.SystemIndex, "ALARM_ZONE_TAMPER_STATE", new string[] { EnumToString(zone.TamperState) });
                                    }
                                    break;
                                case SecurityDataSelector.ZoneLowSensitivityState:
                                    _logger.LogDebug("{0} Low Sensitivity  = {1}", zone.Label, Enum.GetName(typeof(ZoneLowSensitivityState), zone.LowSensitivityState));
                                    break;
                                case SecurityDataSelector.ZoneAttributesBypassEnableState:
                                    {
                                        // Enum.GetName returns null for a value outside the enum,
                                        // and ToString on that null throws, which ends the update
                                        // through the outer catch.
                                        string attributes = string.Empty;
                                        attributes += "Bypass = " + Enum.GetName(typeof(ZoneAttributesBypassEnableState), zone.Attributes.BypassEnable).ToString() + "\r\n";
                                        attributes += "Chime  = " + Enum.GetName(typeof(ZoneAttributesChimeFunctionState), zone.Attributes.ChimeFunction).ToString() + "\r\n";
                                        break;
                                    }
                                default:
                                    _logger.LogDebug("Zone {0} {1}", zone.Label, selector);
                                    break;
                            }
                        }
                        break;
                    case IAccessCode accessCode:
                        foreach (SecurityDataSelector selector in tblDataSelectors)
                        {
                            switch (selector)
                            {
                                case SecurityDataSelector.Label:
                                    _logger.LogDebug("{0} Label = {1}", accessCode.Label, accessCode.Label);
                                    break;
                                case SecurityDataSelector.AccessCodeValue:
                                    // Only the fact that the code changed is logged; the code's
                                    // value is not written to the log.
                                    _logger.LogDebug("{0} Value changed", accessCode.Label);
                                    break;
                                case SecurityDataSelector.AccessCodeLength:
                                    _logger.LogDebug("{0} Length = {1}", accessCode.Label, accessCode.AccessCodeLength);
                                    break;
                                default:
                                    _logger.LogDebug("Access Code {0} {1}", accessCode.Label, selector);
                                    break;
                            }
                        }
                        break;
                    case ISystemManager sysManager:
                        // System manager updates are only logged, one line per selector, with no
                        // session or director calls.
                        foreach (SecurityDataSelector selector in tblDataSelectors)
                        {
                            _logger.LogDebug("System Manager {0} ", selector);
                        }
                        break;
                    // Virtual zone updates are accepted and dropped without logging.
                    case IVirtualZone virtualZone:
                        break;
                    default:
                        // Container types not matched above are logged with the session, the
                        // container type and the selector count.
                        _logger.LogDebug("RENBELIX Panel {0} Data Update Event {1} {2}", _session, clsDataContainer.ContainerType, tblDataSelectors.Length);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the stack trace and exception type are not
                // recorded.
                _logger.LogError("{0}", ex.Message);
            }
        }

        /// <summary>
        /// Runs synchronously on the SDK's call; work that awaits is moved onto Task.Run so this
        /// method returns without waiting for it, and it has no catch of its own.
        /// </summary>
        public void SecurityBase_GeneralNotificationEvent(ISecurityBase ptrSender, SecurityEventCategory flgEventCategory, SecurityEventType flgEventType, IDataContainer clsDataContainer)
        {
            switch (flgEventCategory)
            {
                case SecurityEventCategory.Programming:
                    // The as cast yields null for a container of another type, and reading Source
                    // on it then throws out of this method to whoever raised the event.
                    IProgrammingDataContainer programmingContainer = clsDataContainer as IProgrammingDataContainer;
                    switch (programmingContainer.Source)
                    {
                        // Programming started remotely produces no notification or resync; it
                        // reaches only the log line after this switch.
                        case ProgrammingSource.RemoteDLS:
                        case ProgrammingSource.RemoteConnect24:
                        case ProgrammingSource.RemoteInteractive:
                            break;
                        case ProgrammingSource.LocalSite:
                            // Only programming done at the site itself is acted on; which action
                            // depends on the programming mode.
                            switch (programmingContainer.Mode)
                            {
                                case ProgrammingMode.Installer:
                                case ProgrammingMode.AccessCode:
                                    // The notification is sent on a pool thread without being
                                    // awaited, so it is not ordered against the resync task
                                    // started below and its exceptions are not observed here.
                                    Task.Run(async () =>
                                    {
                                        // Installer and access-code modes send the same three
                                        // codes, such as "LOCAL_SITE", "INSTALLER", "STARTED";
                                        // only one of the two checks can be true for a given
                                        // event.
                                        if (programmingContainer.Mode == ProgrammingMode.Installer)
                                            await _director.PanelNotification("ALARM_PANEL_PROGRAMMING_STATE", new string[] { EnumToString(programmingContainer.Source), EnumToString(programmingContainer.Mode), EnumToString(programmingContainer.State) });
                                        if (programmingContainer.Mode == ProgrammingMode.AccessCode)
                                            await _director.PanelNotification("ALARM_PANEL_PROGRAMMING_STATE", new string[] { EnumToString(programmingContainer.Source), EnumToString(programmingContainer.Mode), EnumToString(programmingContainer.State) });
                                    });

                                    // Leaving local installer or access-code programming starts a
                                    // full rebuild of the connection and a refresh of panel data,
                                    // again on a pool thread.
                                    if (programmingContainer.State == ProgrammingState.Ended)
                                    {
                                        Task.Run(async () =>
                                        {
                                            try
                                            {
                                                // IsConnected false makes concurrent data updates
                                                // skip all director calls, and BeingUsed is set for
                                                // the duration of the rebuild.
                                                _session.IsConnected = false;
                                                _session.BeingUsed = true;

                                                // The installer credential string is read before the
                                                // connection is torn down and then handed to
                                                // SetupSecurityBase to build the new one.
                                                string installerCode = _session.SecurityBase.InstallerCredentials.CredentialsString;
                                                _session.DisconnectSecurityBase();
                                                _session.SetupSecurityBase(installerCode);
                                                // Tracking is stopped before partitions, zones, the
                                                // virtual keypad and access codes are refreshed, and
                                                // restarted only after Synchronize completes.
                                                await _director.StopTracking();
                                                _director.RefreshPartition();
                                                _director.RefreshZone();
                                                await _director.RefreshVirtualKeypadAsync();
                                                await _director.RefreshAccessCode();
                                                await _director.Synchronize();

                                                // The flags are restored before StartTracking so
                                                // that updates arriving once tracking resumes are
                                                // forwarded again.
                                                _session.IsConnected = true;
                                                _session.BeingUsed = false;
                                                await _director.StartTracking();

                                                // The completion notice is raised last, after
                                                // tracking has restarted.
                                                _session.RefreshDoneNotification();
                                            }
                                            catch (Exception ex)
                                            {
                                                // On failure both flags are restored so later
                                                // updates are forwarded again, but StartTracking is
                                                // not called on this path and the error is only
                                                // logged.
                                                _session.IsConnected = true;
                                                _session.BeingUsed = false;
                                                _logger.LogError("{0}", ex.Message);
                                            }
                                        });
                                    }
                                    break;
                                case ProgrammingMode.UserFunction:
                                    // For user-function and bypass modes the notification is sent
                                    // directly without awaiting its result, and no resync follows
                                    // when programming ends.
                                    _director.PanelNotification("ALARM_PANEL_PROGRAMMING_STATE", new string[] { EnumToString(programmingContainer.Source), EnumToString(programmingContainer.Mode), EnumToString(programmingContainer.State) });
                                    break;
                                case ProgrammingMode.Bypass:
                                    _director.PanelNotification("ALARM_PANEL_PROGRAMMING_STATE", new string[] { EnumToString(programmingContainer.Source), EnumToString(programmingContainer.Mode), EnumToString(programmingContainer.State) });
                                    break;
                                // Device and user programming modes produce no notification;
                                // EnumToString has no mapping for the user mode, so routing it to
                                // a notification would throw.
                                case ProgrammingMode.Device:
                                    break;
                                case ProgrammingMode.User:
                                    break;
                            }
                            break;
                        case ProgrammingSource.None:
                            break;
                        case ProgrammingSource.Unsupported:
                            break;
                    }
                    // Logged for every programming event, whichever source and mode it came from.
                    _logger.LogDebug("RENBELIX Panel {0} Programming Source: {1}, Mode: {2}, State: {3}", _session.Id, programmingContainer.Source, programmingContainer.Mode, programmingContainer.State);
                    break;
                case SecurityEventCategory.Buzzer:
                    // Buzzer events carrying the expected container are ignored; only unexpected
                    // container types are logged.
                    if (!(clsDataContainer is IBuzzerDataContainer))
                    {
                        _logger.LogDebug("type:{0},data:{1}", flgEventType, clsDataContainer);
                    }
                    break;
                case SecurityEventCategory.ListenInViewInTalkInLedStatus:
                    switch (clsDataContainer)
                    {
                        // LED status and cursor updates are received and dropped.
                        case ILEDStatusDataContainer statusDataContainer:
                            break;
                        case ILCDUpdateDataContainer lcdUpdate:
                            _logger.LogDebug("{0}|||Horizontal:{1}|||Vertical:{2}", lcdUpdate.TextString, lcdUpdate.HorizontalPosition, lcdUpdate.VerticalPosition);
                            // Each LCD text update is forwarded with the session's tenant and
                            // panel ids and is not awaited; the positions are only logged.
                            _director.KeypadDisplaying(_session.TenantId, _session.AlarmPanelId, lcdUpdate.TextString);
                            break;
                        case ILCDCursorDataContainer lcdCursor:
                            break;
                        default:
                            _logger.LogDebug("type:{0},data:{1}", flgEventType, clsDataContainer);
                            break;
                    }
                    break;
                case SecurityEventCategory.None:
                default:
                    // Uncategorized and unlisted event categories are logged with the session id,
                    // category, type and container.
                    _logger.LogDebug("RENBELIX Panel {0} General Event {1} {2} {3}", _session.Id, flgEventCategory, flgEventType, clsDataContainer);
                    break;
            }
        }

        /// <summary>
        /// Maps arming levels to three partition triggers: all stay and night variants to Stay,
        /// both away variants to AwayArm, and Disarmed to Disarm; any other value throws.
        /// </summary>
        private AlarmPartitionTriggers ConvertArmStateToTrigger(PartitionArmedState state)
        {
            return state switch
            {
                PartitionArmedState.PartitionArmedInNightModeState => AlarmPartitionTriggers.Stay,
                PartitionArmedState.PartitionArmedInStayState => AlarmPartitionTriggers.Stay,
                PartitionArmedState.PartitionArmedInStayNoEntryDelayState => AlarmPartitionTriggers.Stay,
                PartitionArmedState.PartitionArmedInAwayState => AlarmPartitionTriggers.AwayArm,
                PartitionArmedState.PartitionArmedInAwayNoEntryDelayState => AlarmPartitionTriggers.AwayArm,
                PartitionArmedState.Disarmed => AlarmPartitionTriggers.Disarm,
                _ => throw new NotImplementedException($"{nameof(PartitionArmedState)} {state} is not implemented")
            };
        }

        /// <summary>
        /// Gives the partition trigger for both trouble states, so trouble clearing is forwarded as
        /// TroubleRestore; other values throw.
        /// </summary>
        private AlarmPartitionTriggers ConvertTroubleStateToTrigger(PartitionTroubleState state)
        {
            return state switch
            {
                PartitionTroubleState.TroublePresent => AlarmPartitionTriggers.Trouble,
                PartitionTroubleState.NoTroublePresent => AlarmPartitionTriggers.TroubleRestore,
                _ => throw new NotImplementedException($"{nameof(PartitionTroubleState)} {state} is not implemented")
            };
        }

        /// <summary>
        /// InAlarm becomes Alarm and NoAlarm becomes AlarmRestore; any other value throws
        /// NotImplementedException.
        /// </summary>
        private AlarmPartitionTriggers ConveretAlarmStateToTrigger(PartitionAlarmState state)
        {
            return state switch
            {
                PartitionAlarmState.InAlarm => AlarmPartitionTriggers.Alarm,
                PartitionAlarmState.NoAlarm => AlarmPartitionTriggers.AlarmRestore,
                _ => throw new NotImplementedException($"{nameof(PartitionAlarmState)} {state} is not implemented")
            };
        }

        /// <summary>
        /// Ready becomes Ready and NotReady becomes Busy; any other value throws.
        /// </summary>
        private AlarmPartitionTriggers ConvertReadyStateToTrigger(PartitionReadyState state)
        {
            return state switch
            {
                PartitionReadyState.Ready => AlarmPartitionTriggers.Ready,
                PartitionReadyState.NotReady => AlarmPartitionTriggers.Busy,
                _ => throw new NotImplementedException($"{nameof(PartitionReadyState)} {state} is not implemented")
            };
        }

        /// <summary>
        /// Chooses a converter by the runtime type of the boxed state; only the four partition
        /// state enums are accepted, and any other type, or null, reaches the throwing default.
        /// </summary>
        private AlarmPartitionTriggers ToTrigger(object state)
        {
            switch (state)
            {
                case PartitionArmedState actual: return ConvertArmStateToTrigger(actual);
                case PartitionTroubleState actual: return ConvertTroubleStateToTrigger(actual);
                case PartitionAlarmState actual: return ConveretAlarmStateToTrigger(actual);
                case PartitionReadyState actual: return ConvertReadyStateToTrigger(actual);
                default: throw new NotImplementedException($"{nameof(PartitionArmedState)} {state} is not implemented");
            }
        }

        /// <summary>
        /// Open becomes Open and Closed becomes Close; any other value throws.
        /// </summary>
        private AlarmZoneTriggers ConvertOpenClosedStateToTrigger(ZoneOpenCloseState state)
        {
            return state switch
            {
                ZoneOpenCloseState.Open => AlarmZoneTriggers.Open,
                ZoneOpenCloseState.Closed => AlarmZoneTriggers.Close,
                _ => throw new NotImplementedException($"{nameof(ZoneOpenCloseState)} {state} is not implemented")
            };
        }
        /// <summary>
        /// Bypassed becomes Bypass and NotBypassed becomes NotBypassed; any other value throws.
        /// </summary>
        private AlarmZoneTriggers ConvertBypassStateToTrigger(ZoneBypassState state)
        {
            return state switch
            {
                ZoneBypassState.Bypassed => AlarmZoneTriggers.Bypass,
                ZoneBypassState.NotBypassed => AlarmZoneTriggers.NotBypassed,
                _ => throw new NotImplementedException($"{nameof(ZoneBypassState)} {state} is not implemented")
            };
        }
        /// <summary>
        /// Low becomes LowBattery and Charged stays Charged; any other value throws.
        /// </summary>
        private AlarmZoneTriggers ConvertLowBatteryStateToTrigger(ZoneLowBatteryState state)
        {
            return state switch
            {
                ZoneLowBatteryState.Low => AlarmZoneTriggers.LowBattery,
                ZoneLowBatteryState.Charged => AlarmZoneTriggers.Charged,
                _ => throw new NotImplementedException($"{nameof(ZoneBypassState)} {state} is not implemented")
            };
        }
        /// <summary>
        /// InAlarm becomes Alarm and NoAlarm becomes AlarmRestore; any other value throws.
        /// </summary>
        private AlarmZoneTriggers ConvertAlarmStateToTrigger(ZoneAlarmState state)
        {
            return state switch
            {
                ZoneAlarmState.InAlarm => AlarmZoneTriggers.Alarm,
                ZoneAlarmState.NoAlarm => AlarmZoneTriggers.AlarmRestore,
                _ => throw new NotImplementedException($"{nameof(ZoneBypassState)} {state} is not implemented")
            };
        }

        /// <summary>
        /// Turns a boxed panel enum into the upper-case code placed in notifications; the type test
        /// comes first, so partition and zone InAlarm both give "IN_ALARM". Any unlisted value
        /// throws, and a null argument throws inside the default arm because GetType is called on
        /// it.
        /// </summary>
        private string EnumToString(object val)
        {
            return val switch
            {
                PartitionArmedState actual when actual == PartitionArmedState.PartitionArmedInAwayState => "AWAY_ARMED",
                PartitionArmedState actual when actual == PartitionArmedState.PartitionArmedInStayState => "STAY_ARMED",
                PartitionArmedState actual when actual == PartitionArmedState.PartitionArmedInAwayNoEntryDelayState => "AWAY_ARMED_WITH_NO_ENTRY_DELAY",
                PartitionArmedState actual when actual == PartitionArmedState.PartitionArmedInStayNoEntryDelayState => "STAY_ARMED_WITH_NO_ENTRY_DELAY",
                PartitionArmedState actual when actual == PartitionArmedState.PartitionArmedInNightModeState => "NIGHT_MODE_ARMED",
                PartitionArmedState actual when actual == PartitionArmedState.Disarmed => "DISARMED",

                PartitionReadyState actual when actual == PartitionReadyState.Ready => "READY",
                PartitionReadyState actual when actual == PartitionReadyState.NotReady => "NOT_READY",

                PartitionTroubleState actual when actual == PartitionTroubleState.TroublePresent => "TROUBLEPRESENT",
                PartitionTroubleState actual when actual == PartitionTroubleState.NoTroublePresent => "NO_TROUBLEPRESENT",

                PartitionAlarmState actual when actual == PartitionAlarmState.InAlarm => "IN_ALARM",
                PartitionAlarmState actual when actual == PartitionAlarmState.NoAlarm => "NO_ALARM",

                ZoneOpenCloseState actual when actual == ZoneOpenCloseState.Open => "OPEN",
                ZoneOpenCloseState actual when actual == ZoneOpenCloseState.Closed => "CLOSED",

                ZoneBypassState actual when actual == ZoneBypassState.Bypassed => "BYPASSED",
                ZoneBypassState actual when actual == ZoneBypassState.NotBypassed => "NOT_BYPASSED",

                ZoneLowBatteryState actual when actual == ZoneLowBatteryState.Low => "LOW_BATTERY",
                ZoneLowBatteryState actual when actual == ZoneLowBatteryState.Charged => "CHARGED",

                ZoneFaultState actual when actual == ZoneFaultState.Fault => "FAULT",
                ZoneFaultState actual when actual == ZoneFaultState.NoFault => "NO_FAULT",

                ZoneTamperState actual when actual == ZoneTamperState.Tamper => "TAMPER",
                ZoneTamperState actual when actual == ZoneTamperState.NoTamper => "NO_TAMPER",

                ZoneAlarmState actual when actual == ZoneAlarmState.InAlarm => "IN_ALARM",
                ZoneAlarmState actual when actual == ZoneAlarmState.NoAlarm => "NO_ALARM",

                ProgrammingState actual when actual == ProgrammingState.Ended => "ENDED",
                ProgrammingState actual when actual == ProgrammingState.Started => "STARTED",

                ProgrammingMode actual when actual == ProgrammingMode.AccessCode => "ACCESSCODE",
                ProgrammingMode actual when actual == ProgrammingMode.Bypass => "BYPASS",
                ProgrammingMode actual when actual == ProgrammingMode.Installer => "INSTALLER",
                ProgrammingMode actual when actual == ProgrammingMode.Device => "DEVICE_OR_MODULE",
                ProgrammingMode actual when actual == ProgrammingMode.UserFunction => "USERFUNCTION",

                ProgrammingSource actual when actual == ProgrammingSource.RemoteInteractive => "REMOTE_INTERACTIVE",
                ProgrammingSource actual when actual == ProgrammingSource.RemoteDLS => "REMOTE_DLS",
                ProgrammingSource actual when actual == ProgrammingSource.RemoteConnect24 => "REMOTE_CONNECT24",
                ProgrammingSource actual when actual == ProgrammingSource.LocalSite => "LOCAL_SITE",
                _ => throw new NotImplementedException($"{val.GetType().Name} {val} is not implemented")
            };
        }

        /// <summary>
        /// Runs the same rebuild sequence as the task started when local programming ends, but as
        /// an awaitable method, so a caller can wait for it to finish.
        /// </summary>
        private async Task fz()
        {
            try
            {
                // Suppresses forwarding in the data handler for the length of the rebuild and
                // marks the session as busy.
                _session.IsConnected = false;
                _session.BeingUsed = true;

                // The credential string has to be taken from the current connection before it is
                // disconnected, since it is what the new setup is built from.
                string installerCode = _session.SecurityBase.InstallerCredentials.CredentialsString;
                _session.DisconnectSecurityBase();
                _session.SetupSecurityBase(installerCode);
                // Partitions and zones are refreshed without awaiting, while the keypad and
                // access-code refreshes and Synchronize are awaited in turn.
                await _director.StopTracking();
                _director.RefreshPartition();
                _director.RefreshZone();
                await _director.RefreshVirtualKeypadAsync();
                await _director.RefreshAccessCode();
                await _director.Synchronize();

                // Forwarding is re-enabled before tracking restarts, then the completion notice is
                // raised.
                _session.IsConnected = true;
                _session.BeingUsed = false;
                await _director.StartTracking();

                _session.RefreshDoneNotification();
            }
            catch (Exception ex)
            {
                // Failure restores both flags and logs the message; tracking stays stopped if the
                // failure happened after StopTracking.
                _session.IsConnected = true;
                _session.BeingUsed = false;
                _logger.LogError("{0}", ex.Message);
            }
        }


    }
}
