/*
 * Translates callbacks from the RENBELIX Interactive SDK into stored panel state, and into
 * notifications and triggers for the alarm director. The data-update handler matches the changed
 * container: a partition, zone, access code, attribute set or system manager. It walks the changed
 * selectors in order and writes each relevant state into the session. Only while the session is
 * connected does it also send a named notification, with string values from EnumToString, and fire
 * a trigger chosen by one of the Convert methods. Alarm-type lists are compared by MapAlarmSources
 * against the flags kept in the session's alarm dictionaries, so only newly raised and restored
 * sources are reported. The general-notification handler logs programming, information, trouble
 * and event-buffer events and forwards keypad LCD text. When keypad installer or access-code
 * programming ends, it rebuilds the SDK connection and reloads partitions, zones, keypads and
 * access codes while tracking is paused.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract.Triggers;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;
using ProtectorNet.Alarm.Abstract.Enums;
using App.RENBELIXServer.SDK;
using System;
using System.Threading.Tasks;

namespace App.RENBELIXServer.Server
{
    /// <summary>
    /// Holds one director and one session, set separately. Both handlers are attached to SDK
    /// events. They share the session's IsConnected, BeingUsed and InRefresh flags with the reload
    /// sequence, which sets IsConnected to false so that nothing is forwarded while the panel setup
    /// is rebuilt.
    /// </summary>
    public class RENBELIXEventProcessor
    {
        /// <summary>
        /// Holds the result of comparing an incoming alarm-type list with the stored flags.
        /// CurrentAlarms is the updated flag set to store back. NewAlarms holds the sources that
        /// were just raised, and RestoredAlarms those reported as restored. Both lists start empty,
        /// so callers test Count without a null check.
        /// </summary>
        internal class AlarmSourceResult
        {
            public AlarmSource CurrentAlarms { get; set; }
            public List<AlarmSource> NewAlarms { get; set; } = new List<AlarmSource>();
            public List<AlarmSource> RestoredAlarms { get; set; } = new List<AlarmSource>();
        }
        
        /// <summary>
        /// Receives every notification, trigger, keypad display update and reload call. It is
        /// supplied once through the constructor and never replaced.
        /// </summary>
        private RENBELIXAlarmDirector _director;
        /// <summary>
        /// Stays null until SetSession runs. Both handlers read it without a null check, so
        /// SetSession has to come before any SDK event reaches this processor.
        /// </summary>
        private RENBELIXAlarmPanelSession _session = null;
        
        /// <summary>
        /// Errors are written as two entries, the message and then the stack trace. Almost every
        /// selector also gets a debug line.
        /// </summary>
        private Microsoft.Extensions.Logging.ILogger<RENBELIXEventProcessor> _logger;
        /// <summary>
        /// Only stores the dependencies. No session exists yet, so events cannot be handled until
        /// SetSession is called.
        /// </summary>
        public RENBELIXEventProcessor(Microsoft.Extensions.Logging.ILogger<RENBELIXEventProcessor> logger, RENBELIXAlarmDirector director)
        {
            _logger = logger;
            _director = director;
        }

        /// <summary>
        /// The field is read on every use, including after each await, so later events and pending
        /// continuations all see the session set here.
        /// </summary>
        public void SetSession(RENBELIXAlarmPanelSession session)
        {
            _session = session;
        }

        /// <summary>
        /// Declared async void so the SDK can raise it as a plain event handler. All work sits
        /// inside one try, because an exception leaving an async void method cannot be caught by
        /// the caller. Selectors are handled one after another in array order, and each await
        /// finishes before the next selector starts. State writes, notifications and triggers for
        /// one event therefore keep that order.
        /// </summary>
        public async void SecurityBase_DataUpdateNotificationEvent(BRAVEBEX.RENBELIX_InteractiveSDK.Security.ISecurityBase ptrSender, IDataContainer clsDataContainer, SecurityDataSelector[] tblDataSelectors, IDataContainer clsAuxDataContainer)
        {
            // There is nothing to process without a container or with an empty selector array. The
            // property pattern does not match a null array, so a null array passes this check.
            if (clsDataContainer == null || clsDataContainer.ContainerType == DataContainer.None || tblDataSelectors is { Length: 0 })
                return;

            try
            {
                // The first matching type pattern wins. A container that implements several of
                // these interfaces is handled only by the earliest case.
                switch(clsDataContainer)
                {
                    // Some partition selectors only log. The armed, alarm, ready, busy, bypass,
                    // trouble and alarm-type selectors also write session state keyed by the
                    // partition's SystemIndex.
                    case IPartition partition:
                        foreach (var selector in tblDataSelectors)
                        {
                            switch(selector)
                            {
                                // The bell type has its own selector, but it is logged only
                                // alongside the bell or alarm state further down.
                                case SecurityDataSelector.StateDataAudibleBellType:
                                    break;
                                case SecurityDataSelector.SystemIndex:
                                    _logger.LogDebug("{0} System Index = {1}", partition.Label, partition.SystemIndex);
                                break;
                                case SecurityDataSelector.Label:
                                    _logger.LogDebug("{0} Label = {1}", partition.Label, partition.Label);
                                break;
                                case SecurityDataSelector.StateDataArmed:
                                    // For arm changes the auxiliary container may carry a text
                                    // string. It is logged as "By User" and passed on with the
                                    // notification and trigger. It is null when the auxiliary
                                    // container holds any other type.
                                    var stateContainer = clsAuxDataContainer as ITextString;
                                    if(stateContainer != null)
                                        _logger.LogDebug("{0} Arming Level Status = {1} By User {2}", partition.Label, Enum.GetName(typeof(PartitionArmedState), partition.PartitionStateData.PartitionArmed), stateContainer.Text);
                                    else
                                        _logger.LogDebug("{0} Arming Level Status = {1}", partition.Label, Enum.GetName(typeof(PartitionArmedState), partition.PartitionStateData.PartitionArmed));

                                    // The stored value is the nullable AlarmArmState from FromRENBELIX.
                                    // If the update reports false, the whole handler returns. Then
                                    // neither the notification nor the trigger is sent, and any
                                    // later selectors in this event are skipped.
                                    if (!await _session.UpdatePartitionStateAsync
                                            <AlarmArmState?>(
                                                partition.SystemIndex,
                                                "Armed",
                                                AlarmArmStateExtensions.FromRENBELIX(partition
                                                    .PartitionStateData.PartitionArmed)))
                                        return;

                                    // IsConnected is false while the post-programming reload runs.
                                    // State changes in that window are stored above but not
                                    // forwarded.
                                    if (_session.IsConnected)
                                    {
                                        // Sends the mapped arm string and the user text. For
                                        // example, ArmedStayNight with text T gives
                                        // {"NIGHT_MODE_ARMED", T}. The second entry is null when
                                        // the auxiliary container held no text.
                                        await _director.PartitionNotification(partition.SystemIndex,
                                            "ALARM_PARTITION_ARM_STATE",
                                            new[]
                                            {
                                                EnumToString(partition.PartitionStateData.PartitionArmed),
                                                stateContainer?.Text,
                                            });

                                        // ConvertArmStateToTrigger collapses the eight listed
                                        // armed states into disarm, away and stay. Any other state
                                        // throws, and the outer catch then drops the rest of this
                                        // event. The user text is passed as an empty string when
                                        // absent, not as null.
                                        await _director.TriggerAlarmPartition(
                                            (int)partition.SystemIndex,
                                            ConvertArmStateToTrigger(
                                                partition.PartitionStateData.PartitionArmed),
                                            null,
                                            stateContainer?.Text ?? "");
                                    }

                                    break;
                                // The bell state is only logged. The bell type is added to the log
                                // only while the bell is sounding.
                                case SecurityDataSelector.StateDataAudibleBell:
                                    _logger.LogDebug("{0} Audible Bell Status = {1}", partition.Label, Enum.GetName(typeof(PartitionAudibleBellState), partition.PartitionStateData.PartitionAudibleBellState));
                                    if (partition.PartitionStateData.PartitionAudibleBellState == PartitionAudibleBellState.Sounding)
                                    {
                                        _logger.LogDebug("{0} Audible Bell Type = {1}", partition.Label, Enum.GetName(typeof(PartitionAudibleBellType), partition.PartitionStateData.PartitionAudibleBellType));
                                        
                                    }
                                    break;
                                case SecurityDataSelector.StateDataAlarm:
                                    
                                    // Stored as a bool that is true only for InAlarm. The result
                                    // of this update is not checked, unlike the armed case.
                                    await _session.UpdatePartitionStateAsync<bool>(partition.SystemIndex, "Alarm", partition.PartitionStateData.PartitionAlarm == PartitionAlarmState.InAlarm);
                                    
                                    _logger.LogDebug("{0} Alarm Status = {1}", partition.Label, Enum.GetName(typeof(PartitionAlarmState), partition.PartitionStateData.PartitionAlarm));
                                    if (partition.PartitionStateData.PartitionAlarm == PartitionAlarmState.InAlarm)
                                    {
                                        _logger.LogDebug("{0} Audible Bell Type = {1}", partition.Label, Enum.GetName(typeof(PartitionAudibleBellType), partition.PartitionStateData.PartitionAudibleBellType));
                                        if (_session.IsConnected)
                                        {
                                            // Formatting with "G" gives the plain enum member name
                                            // of each SDK alarm type.
                                            var alarms = partition.AlarmTypes
                                                .Select(s => s.ToString("G")).ToArray();
                                            // Starts from the mapped alarm state and appends each
                                            // name after a colon, so the notification carries one
                                            // string. An InAlarm partition with types X and Y
                                            // yields IN_ALARM:X:Y. With no alarm types the value
                                            // is just IN_ALARM.
                                            var vals = alarms.Aggregate(EnumToString(partition.PartitionStateData.PartitionAlarm),
                                                (t, n) => t + ":" + n);
                                            
                                            await _director.PartitionNotification(partition.SystemIndex, "ALARM_PARTITION_ALARM_STATE", 
                                                new []
                                                {
                                                  vals  
                                                });
                                            // FromRENBELIX().Value throws for an alarm type that has no
                                            // mapping. That ends the handler through the outer
                                            // catch, after the notification above has already gone
                                            // out.
                                            await _director.TriggerAlarmPartition(
                                                (int)partition.SystemIndex,
                                                ConveretAlarmStateToTrigger(
                                                    partition.PartitionStateData.PartitionAlarm),
                                                partition.AlarmTypes.Select(e => 
                                                                e.FromRENBELIX().Value).ToArray(), 
                                                null);
                                        }
                                    }

                                    break;
                                // Alarm memory is only logged. Nothing is stored for it.
                                case SecurityDataSelector.StateDataAlarmMemory:
                                    _logger.LogDebug("{0} Alarm In Memory Status = {1}", partition.Label, Enum.GetName(typeof(PartitionAlarmMemoryState), partition.PartitionStateData.PartitionAlarmMemory));
                                    break;
                                case SecurityDataSelector.StateDataReady:
                                    
                                    // Stored as a bool that is true only for Ready.
                                    await _session.UpdatePartitionStateAsync<bool>(partition.SystemIndex, "Ready", partition.PartitionStateData.PartitionReady == PartitionReadyState.Ready);
                                    
                                    _logger.LogDebug("{0} Ready Status = {1}", partition.Label, Enum.GetName(typeof(PartitionReadyState), partition.PartitionStateData.PartitionReady));
                                    if (_session.IsConnected)
                                    {
                                        // Sends READY or NOT_READY. EnumToString runs first, so an
                                        // unlisted ready state throws before anything is sent.
                                        await _director.PartitionNotification(partition.SystemIndex, "ALARM_PARTITION_READY_STATE", new[]
                                        {
                                            EnumToString(partition.PartitionStateData.PartitionReady)
                                        });
                                        // Fires AlarmReady or AlarmNotReady with the partition's
                                        // current alarm sources mapped through FromRENBELIX attached.
                                        // An unmapped source throws on Value.
                                        await _director.TriggerAlarmPartition(
                                            (int)partition.SystemIndex,
                                            ConvertReadyStateToTrigger(
                                                partition.PartitionStateData.PartitionReady),
                                            partition.AlarmTypes.Select(e => 
                                                e.FromRENBELIX().Value).ToArray(),
                                            null);
                                    }

                                    break;
                                case SecurityDataSelector.StateDataQuickExit:
                                    _logger.LogDebug("{0} Quick Exist Status = {1}", partition.Label, Enum.GetName(typeof(PartitionQuickExitState), partition.PartitionStateData.PartitionQuickExit));
                                    break;
                                case SecurityDataSelector.StateDataExitDelay:
                                    // Logs only when the delay has ended on a partition that is
                                    // not disarmed. A disarmed partition, or one still in its
                                    // delay, logs nothing.
                                    if (partition.PartitionStateData.PartitionExitDelay == PartitionExitDelayState.NotInDelay && partition.PartitionStateData.PartitionArmed != PartitionArmedState.Disarmed)
                                        _logger.LogDebug("{0} Exit Delay Status = {1}", partition.Label, Enum.GetName(typeof(PartitionExitDelayState), partition.PartitionStateData.PartitionExitDelay));
                                    break;
                                case SecurityDataSelector.StateDataEntryDelay:
                                    _logger.LogDebug("{0} Entry Delay Status = {1}", partition.Label, Enum.GetName(typeof(PartitionEntryDelayState), partition.PartitionStateData.PartitionEntryDelay));
                                    break;
                                case SecurityDataSelector.StateDataBusy:
                                    
                                    // Stored as a bool that is true only for Busy. Busy is never
                                    // forwarded to the director.
                                    await _session.UpdatePartitionStateAsync<bool>(partition.SystemIndex, "Busy", partition.PartitionStateData.PartitionBusy == PartitionBusyState.Busy);
                                    
                                    _logger.LogDebug("{0} Busy Status = {1}", partition.Label, Enum.GetName(typeof(PartitionBusyState), partition.PartitionStateData.PartitionBusy));
                                    break;
                                case SecurityDataSelector.StateDataBypass:
                                    
                                    // Stored as a bool that is true only for Bypassed. Like busy,
                                    // it is only stored and logged.
                                    await _session.UpdatePartitionStateAsync<bool>(partition.SystemIndex, "Bypassed", partition.PartitionStateData.PartitionBypass == PartitionBypassState.Bypassed);
                                    
                                    _logger.LogDebug("{0} Bypass Status = {1}", partition.Label, Enum.GetName(typeof(PartitionBypassState), partition.PartitionStateData.PartitionBypass));
                                    break;
                                case SecurityDataSelector.StateDataBlank:
                                    _logger.LogDebug("{0} Blank Status = {1}", partition.Label, Enum.GetName(typeof(PartitionBlankState), partition.PartitionStateData.PartitionBlank));
                                    break;
                                case SecurityDataSelector.StateDataTrouble:
                                    
                                    // Stored as a bool that is true only for TroublePresent.
                                    await _session.UpdatePartitionStateAsync<bool>(partition.SystemIndex, "Trouble", partition.PartitionStateData.PartitionTrouble == PartitionTroubleState.TroublePresent);
                                    
                                    _logger.LogDebug("{0} Trouble Status = {1}", partition.Label, Enum.GetName(typeof(PartitionTroubleState), partition.PartitionStateData.PartitionTrouble));
                                    if (_session.IsConnected)
                                    {
                                        // Sends TROUBLEPRESENT or NO_TROUBLEPRESENT.
                                        await _director.PartitionNotification(partition.SystemIndex, "ALARM_PARTITION_TROUBLE_STATE", new[]
                                        {
                                            EnumToString(partition.PartitionStateData.PartitionTrouble)
                                        });
                                        // The trouble trigger carries no alarm sources and no
                                        // user.
                                        await _director.TriggerAlarmPartition(
                                            (int)partition.SystemIndex,
                                            ConvertTroubleStateToTrigger(
                                                partition.PartitionStateData.PartitionTrouble), null, null);
                                    }
                                    break;
                                case SecurityDataSelector.DoorChimeEnabled:
                                    _logger.LogDebug("{0} Door Chime Status = {1}", partition.Label, Enum.GetName(typeof(DoorChimeEnabledState), partition.DoorChimeEnabled));
                                    break;
                                // Alarm-type lists can mix raised and restore entries. They are
                                // therefore compared with the flags stored for this partition, not
                                // forwarded as they stand.
                                case SecurityDataSelector.AlarmTypes:
                                    
                                    _logger.LogDebug("{0} Alarm Types = {1}", partition.Label, string.Join(", ", partition.AlarmTypes.Select(e => e.ToString()))); 
                                    // When no entry exists yet, TryGetValue leaves currentAlarm at
                                    // the enum default, so every mapped non-restore type counts as
                                    // new.
                                    _session.PartitionAlarms.TryGetValue(partition.SystemIndex, out var currentAlarm);
                                    var results = MapAlarmSources(partition.AlarmTypes, currentAlarm);

                                    // The new flag set replaces any old one. The update delegate
                                    // ignores the existing value and returns the computed flags.
                                    _session.PartitionAlarms.AddOrUpdate(partition.SystemIndex, results.CurrentAlarms, (e,x) => results.CurrentAlarms);

                                    // The combined flags are also written as the AlarmSource
                                    // state, before any notification goes out.
                                    await _session.UpdatePartitionStateAsync<AlarmSource>(partition.SystemIndex,"AlarmSource", results.CurrentAlarms);
                                    
                                    // Unlike the state selectors above, this path does not check
                                    // IsConnected before notifying.
                                    if (results.NewAlarms.Count > 0)
                                    {
                                        // Raised sources are sent as IN_ALARM followed by their
                                        // names; for example a raised Fire gives {"IN_ALARM",
                                        // "Fire"}. AlarmInAlarm is then fired with the same
                                        // sources.
                                        var stateVals = results.NewAlarms.Select(e => e.ToString()).ToList();
                                        stateVals.Insert(0, "IN_ALARM");
                                        await _director.PartitionNotification(partition.SystemIndex, "ALARM_PARTITION_ALARM_STATE", stateVals.ToArray());
                                        await _director.TriggerAlarmPartition(
                                            (int)partition.SystemIndex,
                                            AlarmPartitionTriggers.Alarm,
                                            results.NewAlarms.ToArray(),
                                            null);
                                    }

                                    // Restored sources are sent as NO_ALARM followed by their
                                    // names, and AlarmNotInAlarm is fired. Fire, Medical and
                                    // Police never appear here, because MapAlarmSources clears
                                    // them from the flags without listing them.
                                    if (results.RestoredAlarms.Count > 0)
                                    {
                                        var restoredVals = results.RestoredAlarms.Select(e => e.ToString()).ToList();
                                        restoredVals.Insert(0, "NO_ALARM");
                                        
                                        await _director.PartitionNotification(partition.SystemIndex, "ALARM_PARTITION_ALARM_STATE", restoredVals.ToArray());

                                        await _director.TriggerAlarmPartition(
                                            (int)partition.SystemIndex,
                                            AlarmPartitionTriggers.NoAlarm,
                                            results.RestoredAlarms.ToArray(),
                                            null);
                                    }
                                    break;
                                // Selectors not handled above are logged by name. The state data
                                // is then read inside its own try, so an SDK exception from that
                                // read is logged here and the loop goes on to the next selector
                                // instead of ending the event.
                                default:
                                    _logger.LogDebug("{0} {1}", partition.Label, selector);
                                    try
                                    {
                                        var partitionStates = partition.PartitionStateData;
                                    }
                                    catch (InteractiveSdkException ise)
                                    {
                                        _logger.LogError("DataUpdateEvent ISE: {0}", ise.Message);
                                        _logger.LogError(ise.StackTrace);
                                    }
                                    catch (System.Exception e)
                                    {
                                        _logger.LogError("DataUpdateEvent: {0}", e.Message);
                                        _logger.LogError(e.StackTrace);
                                    }
                                    break;
                            }
                        }
                        break;
                    // A zone update always refreshes the stored BypassEnable flag first, whatever
                    // selectors changed, and then handles each selector.
                    case IZone zone:
                        
                        // True only when the zone's attributes mark it as Bypassable.
                        await _session.UpdateZoneStateAsync<bool>(zone.SystemIndex, "BypassEnable", 
                            zone.Attributes.BypassEnable == ZoneAttributesBypassEnableState.Bypassable);
                        
                        foreach (var selector in tblDataSelectors)
                        {
                            switch(selector)
                            {
                                case SecurityDataSelector.SystemIndex:
                                    _logger.LogDebug("{0} System Index = {1}", zone.Label, zone.SystemIndex);
                                    break;
                                case SecurityDataSelector.Label:
                                    _logger.LogDebug("{0} Label = {1}", zone.Label, zone.Label);
                                    break;
                                case SecurityDataSelector.StateDataOpenClose:
                                    
                                    // Stored as a bool that is true only for Open. While
                                    // connected, OPEN or CLOSED is then sent and the Open or Close
                                    // trigger fired, with no alarm sources.
                                    await _session.UpdateZoneStateAsync<bool>(zone.SystemIndex, "Open", 
                                        zone.OpenCloseState == ZoneOpenCloseState.Open);
                                            
                                    _logger.LogDebug("{0} OpenClose = {1}", zone.Label, Enum.GetName(typeof(ZoneOpenCloseState), zone.OpenCloseState));
                                    if (_session.IsConnected)
                                    {
                                        await _director.ZoneNotification(zone.SystemIndex, "ALARM_ZONE_OPEN_CLOSED_STATE",
                                            new[]
                                            {
                                                EnumToString(zone.OpenCloseState)
                                            });
                                        await _director.TriggerAlarmZone(
                                            (int)zone.SystemIndex,
                                            ConvertOpenClosedStateToTrigger(
                                                zone.OpenCloseState),
                                            null);
                                    }
                                    break;
                                case SecurityDataSelector.StateDataBypass:
                                    
                                    // Stored as a bool that is true only for Bypassed. While
                                    // connected, BYPASSED or NOT_BYPASSED is sent and the Bypass
                                    // or NotBypass trigger fired.
                                    await _session.UpdateZoneStateAsync<bool>(zone.SystemIndex, "Bypass", 
                                        zone.BypassState == ZoneBypassState.Bypassed);
                                    
                                    _logger.LogDebug("{0} Bypass = {1}", zone.Label, Enum.GetName(typeof(ZoneBypassState), zone.BypassState));
                                    if (_session.IsConnected)
                                    {
                                        await _director.ZoneNotification(zone.SystemIndex, "ALARM_ZONE_BYPASS_STATE", new[]
                                        {
                                            EnumToString(zone.BypassState)
                                        });
                                        await _director.TriggerAlarmZone(
                                            (int)zone.SystemIndex,
                                            ConvertBypassStateToTrigger(
                                                zone.BypassState),
                                            null);
                                    }
                                    break;
                                // The alarm state is stored but not forwarded here. Raised and
                                // restored zone alarms reach the director through the AlarmTypes
                                // selector.
                                case SecurityDataSelector.StateDataAlarm:
                                    _logger.LogDebug("{0} Alarm = {1}", zone.Label, Enum.GetName(typeof(ZoneAlarmState), zone.AlarmState));
                                    
                                    await _session.UpdateZoneStateAsync<bool>(zone.SystemIndex, "Alarm", 
                                        zone.AlarmState == ZoneAlarmState.InAlarm);
                                    break;
                                case SecurityDataSelector.StateDataDelinquency:
                                    _logger.LogDebug("{0} Delinquency = {1}", zone.Label, Enum.GetName(typeof(ZoneDelinquencyState), zone.DelinquencyState));
                                    break;
                                case SecurityDataSelector.StateDataLowBattery:
                                    
                                    // Stored as a bool that is true only for LowBattery. While
                                    // connected, LOW_BATTERY is sent, or CHARGED for
                                    // NormalBattery, with the matching trigger.
                                    await _session.UpdateZoneStateAsync<bool>(zone.SystemIndex, "LowBattery", 
                                        zone.LowBatteryState == ZoneLowBatteryState.LowBattery);
                                    
                                    _logger.LogDebug("{0} Low Battery  = {1}", zone.Label, Enum.GetName(typeof(ZoneLowBatteryState), zone.LowBatteryState));
                                    if (_session.IsConnected)
                                    {
                                        await _director.ZoneNotification(zone.SystemIndex, "ALARM_ZONE_BATTERY_STATE",
                                            new[]
                                            {
                                                EnumToString(zone.LowBatteryState)
                                            });
                                        await _director.TriggerAlarmZone(
                                            (int)zone.SystemIndex,
                                            ConvertLowBatteryStateToTrigger(
                                                zone.LowBatteryState),
                                            null);
                                    }
                                    break;
                                case SecurityDataSelector.StateDataFault:
                                    
                                    // Fault and tamper changes are stored and, while connected,
                                    // sent as a notification, but neither fires a trigger.
                                    await _session.UpdateZoneStateAsync<bool>(zone.SystemIndex, "Fault", 
                                        zone.FaultState == ZoneFaultState.Fault);
                                    
                                    _logger.LogDebug("{0} Fault = {1}", zone.Label, Enum.GetName(typeof(ZoneFaultState), zone.FaultState));
                                    if (_session.IsConnected)
                                    {
                                        await _director.ZoneNotification(zone.SystemIndex, "ALARM_ZONE_FAULT_STATE", new[]
                                        {
                                            EnumToString(zone.FaultState)
                                        });
                                    }
                                    break;
                                case SecurityDataSelector.StateDataTamper:
                                    
                                    // Stored as a bool that is true only for Tamper. While
                                    // connected, TAMPER or NO_TAMPER is sent.
                                    await _session.UpdateZoneStateAsync<bool>(zone.SystemIndex, "Tamper", 
                                        zone.TamperState == ZoneTamperState.Tamper);
                                    
                                    _logger.LogDebug("{0} Tamper = {1}", zone.Label, Enum.GetName(typeof(ZoneTamperState), zone.TamperState));
                                    if (_session.IsConnected)
                                    {
                                        await _director.ZoneNotification(zone.SystemIndex, "ALARM_ZONE_TAMPER_STATE", new[]
                                        {
                                            EnumToString(zone.TamperState)
                                        });
                                    }
                                    break;
                                case SecurityDataSelector.StateDataLowSensitivity:
                                    _logger.LogDebug("{0} Low Sensitivity  = {1}", zone.Label, Enum.GetName(typeof(ZoneLowSensitivityState), zone.LowSensitivityState));
                                    break;
                                case SecurityDataSelector.StateDataMasked:
                                    _logger.LogDebug("{0} Masked = {1}", zone.Label, zone.MaskedState);
                                    break;
                                case SecurityDataSelector.Attributes:
                                    var attributes = string.Empty;
                                    attributes += $"Bypass = {Enum.GetName(typeof(ZoneAttributesBypassEnableState), zone.Attributes.BypassEnable)}\r\n";
                                    attributes += $"Chime  = {Enum.GetName(typeof(ZoneAttributesChimeFunctionState), zone.Attributes.ChimeFunction)}\r\n";
                                    break;
                                case SecurityDataSelector.ZoneType:
                                    _logger.LogDebug("{0} Type = {1}", zone.Label, zone.Type);
                                    break;
                                case SecurityDataSelector.AlarmInMemory:
                                    _logger.LogDebug("{0} Alarm In Memory = {1}", zone.Label, Enum.GetName(typeof(ZoneAlarmInMemoryState), zone.AlarmInMemoryState));
                                    break;
                                // Uses the same comparison as for partitions, but keeps the flags
                                // in the session's zone dictionary. Raised sources fire Alarm and
                                // restored ones fire AlarmReset. Fire, Medical and Police are
                                // again left out of the restored list. The zone trigger call takes
                                // no user argument.
                                case SecurityDataSelector.AlarmTypes:
                                    _logger.LogDebug("{0} Alarm Types = {1}", zone.Label, string.Join(", ", zone.AlarmTypes.Select(e => e.ToString())));
                                    _session.ZoneAlarms.TryGetValue(zone.SystemIndex, out var currentAlarm);
                                    var results = MapAlarmSources(zone.AlarmTypes, currentAlarm);

                                    _session.ZoneAlarms.AddOrUpdate(zone.SystemIndex, results.CurrentAlarms, (e, x) => results.CurrentAlarms);

                                    await _session.UpdateZoneStateAsync<AlarmSource>(zone.SystemIndex, "AlarmSource", results.CurrentAlarms);

                                    if (results.NewAlarms.Count > 0)
                                    {
                                        var stateVals = results.NewAlarms.Select(e => e.ToString()).ToList();
                                        stateVals.Insert(0, "IN_ALARM");
                                        await _director.ZoneNotification(zone.SystemIndex, "ALARM_ZONE_ALARM_STATE", stateVals.ToArray());
                                        await _director.TriggerAlarmZone(
                                            (int)zone.SystemIndex,
                                            AlarmZoneTriggers.InAlarm,
                                            results.NewAlarms.ToArray());
                                    }

                                    if (results.RestoredAlarms.Count > 0)
                                    {
                                        var restoredVals = results.RestoredAlarms.Select(e => e.ToString()).ToList();
                                        restoredVals.Insert(0, "NO_ALARM");
                                        await _director.ZoneNotification(zone.SystemIndex, "ALARM_ZONE_ALARM_STATE", restoredVals.ToArray());
                                        await _director.TriggerAlarmZone(
                                            (int)zone.SystemIndex,
                                            AlarmZoneTriggers.NotInAlarm,
                                            results.RestoredAlarms.ToArray());
                                    }
                                    break;
                                default:
                                    _logger.LogDebug("Zone {0} {1}", zone.Label, selector);
                                    break;
                            }
                        }
                        break;
                    // Access-code updates are only logged. No state is stored and nothing is
                    // forwarded.
                    case IAccessCode accessCode:
                        foreach (var selector in tblDataSelectors)
                        {
                            switch(selector)
                            {
                                case SecurityDataSelector.Value:
                                    // The code value itself is never read. A fixed mask is logged
                                    // in its place.
                                    _logger.LogDebug("{0} Value = {1}", accessCode.Label, "****");
                                    break;
                                case SecurityDataSelector.Label:
                                    _logger.LogDebug("{0} Label = {1}", accessCode.Label, accessCode.Label);
                                    break;
                                case SecurityDataSelector.Length:
                                    _logger.LogDebug("{0} Length = {1}", accessCode.Label, accessCode.AccessCodeLength);
                                    break;
                                default:
                                    _logger.LogDebug("Access Code {0} {1}", accessCode.Label, selector);
                                    break;
                            }
                        }
                        break;
                    // Access-code attribute flags are logged against the code's SystemIndex.
                    // Nothing is stored.
                    case IAccessCodeAttributes accessCodeAttr:
                        foreach (var selector in tblDataSelectors)
                        {
                            switch(selector)
                            {
                                case SecurityDataSelector.BellSquawk:
                                    _logger.LogDebug("{0} Bell Squak = {1}", accessCodeAttr.SystemIndex, accessCodeAttr.BellSquawk);
                                    break;
                                case SecurityDataSelector.CanBypassZone:
                                    _logger.LogDebug("{0} Can Bypass Zone = {1}", accessCodeAttr.SystemIndex, accessCodeAttr.CanBypassZone);
                                    break;
                                case SecurityDataSelector.DuressCode:
                                    _logger.LogDebug("{0} Duress Code = {1}", accessCodeAttr.SystemIndex, accessCodeAttr.DuressCode);
                                    break;
                                case SecurityDataSelector.OneTimeUse:
                                    _logger.LogDebug("{0} Duress Code = {1}", accessCodeAttr.SystemIndex, accessCodeAttr.OneTimeUse);
                                    break;
                                case SecurityDataSelector.RemoteAccessEnabled:
                                    _logger.LogDebug("{0} Remote Access Enabled = {1}", accessCodeAttr.SystemIndex, accessCodeAttr.RemoteAccessEnabled);
                                    break;
                                case SecurityDataSelector.Supervisor:
                                    _logger.LogDebug("{0} Supervisor = {1}", accessCodeAttr.SystemIndex, accessCodeAttr.Supervisor);
                                    break;
                                default:
                                    _logger.LogDebug("Access Code Attr {0} {1}", accessCodeAttr.SystemIndex, selector);
                                    break;
                            }
                        }
                        break;
                    // Zone attribute updates are only logged. The stored BypassEnable flag comes
                    // from the IZone path above, not from here.
                    case IZoneAttributes zoneAttr:
                        foreach (var selector in tblDataSelectors)
                        {
                            switch(selector)
                            {
                                case SecurityDataSelector.ChimeFunction:
                                    _logger.LogDebug("{0} Chime Function = {1}", zoneAttr.SystemIndex, zoneAttr.ChimeFunction);
                                    break;
                                case SecurityDataSelector.BypassEnable:
                                    _logger.LogDebug("{0} Bypass Enable = {1}", zoneAttr.SystemIndex, zoneAttr.BypassEnable);
                                    break;
                                default:
                                    _logger.LogDebug("Zone Attr {0} {1}", zoneAttr.SystemIndex, selector);
                                    break;
                            }
                        }
                        break;
                    // No system-manager selectors are handled. Each one is logged by name.
                    case ISystemManager sysManager:
                        foreach (var selector in tblDataSelectors)
                        {
                            
                            switch(selector)
                            {
                                default:
                                    _logger.LogDebug("System Manager {0} ", selector);
                                    break;
                            }
                        }
                        break;
                    // Virtual-zone updates are matched here so they skip the fallback log. They
                    // produce no state and no output.
                    case IVirtualZone virtualZone:
                        break;
                    default:
                        // Any other container type logs the session, the container type and the
                        // number of selectors.
                        _logger.LogDebug("RENBELIX Panel {0} Data Update Event {1} {2}", _session, clsDataContainer.ContainerType, tblDataSelectors.Length);
                        break;
                }
            }
            catch(Exception ex)
            {
                // A failure anywhere ends processing of the remaining selectors for this event.
                // The message and stack trace are logged as separate entries, and nothing is
                // rethrown.
                _logger.LogError("DataUpdateEvent Exception: {0}", ex.Message);
                _logger.LogError(ex.StackTrace);
            }
        }

        /// <summary>
        /// Compares the incoming alarm types with the stored flags. A type whose enum name ends in
        /// Restore clears; any other type raises. Types that FromRENBELIX cannot map are skipped. Both
        /// checks use the running result, not the original currentAlarm. So a raise repeated in the
        /// array is listed once, and a raise followed by a restore for a source not yet stored
        /// leaves it clear. Example: current holds Fire. A mapped raise for Police adds Police
        /// to CurrentAlarms and NewAlarms. A restore mapping to Fire clears Fire from CurrentAlarms
        /// without listing it as restored.
        /// </summary>
        private RENBELIXEventProcessor.AlarmSourceResult MapAlarmSources(AlarmType[] alarmTypes, AlarmSource currentAlarm)
        {
            var results = new AlarmSourceResult();
            // Starts from the stored flags, so sources not mentioned in this update keep their
            // state.
            results.CurrentAlarms = currentAlarm;
            foreach (var alarm in alarmTypes)
            {
                // Restore detection depends only on the SDK enum member name. Any type named
                // otherwise counts as a raise.
                var isReset = alarm.ToString().EndsWith("Restore");
                var cvAlarm = alarm.FromRENBELIX();
                if (!cvAlarm.HasValue) continue;
                // A raise is reported only when the source is not already stored, so an alarm that
                // is already active is not announced again.
                if (!results.CurrentAlarms.HasFlag(cvAlarm) && !isReset)
                {
                    results.CurrentAlarms |= cvAlarm.Value;
                    results.NewAlarms.Add(cvAlarm.Value);
                }
                else if (results.CurrentAlarms.HasFlag(cvAlarm) && isReset)
                {
                    // A restore acts only when the source is currently stored. A restore for a
                    // source that was never raised changes nothing.
                    results.CurrentAlarms &= ~cvAlarm.Value;
                    // Fire, Medical and Panic are cleared from the stored flags but left out of
                    // RestoredAlarms, so no restore notification or trigger goes out for them.
                    if (cvAlarm == AlarmSource.Fire || cvAlarm == AlarmSource.Medical || cvAlarm == AlarmSource.Panic) continue;
                    results.RestoredAlarms.Add(cvAlarm.Value);
                }
            }

            return results;
        }
        
        /// <summary>
        /// Runs synchronously despite its name. Work that has to await is handed to Task.Run, and
        /// those tasks are not awaited. The method returns as soon as the event has been sorted,
        /// notified and logged.
        /// </summary>
        public void SecurityBase_GeneralNotificationEventAsync(BRAVEBEX.RENBELIX_InteractiveSDK.Security.ISecurityBase ptrSender, SecurityEventCategory flgEventCategory, BRAVEBEX.RENBELIX_InteractiveSDK.Security.SecurityEventType flgEventType, IDataContainer clsDataContainer)
        {
            
            switch(flgEventCategory)
            {
                case SecurityEventCategory.Programming:
                    
                    var programmingContainer = clsDataContainer as IProgrammingDataContainer;

                    // Only keypad programming is acted on. DLS and Connect programming falls
                    // through to the debug log at the end of this case.
                    switch(programmingContainer.Source)
                    {
                        // Programming from the remote interactive source returns immediately,
                        // skipping even the debug log below.
                        case ProgrammingSource.RemoteInteractive:
                            return;
                        case ProgrammingSource.RemoteDLS:
                            break;
                        case ProgrammingSource.RemoteConnect:
                            break;
                        // Keypad installer and access-code sessions send a notification and, once
                        // ended, reload the panel setup. User-function and bypass sessions only
                        // send a notification.
                        case ProgrammingSource.KeypadDevice:
                            switch (programmingContainer.Mode)
                            {
                                case ProgrammingMode.Installer:
                                case ProgrammingMode.AccessCode:
                                    // Sent on the thread pool and not awaited, so failures here
                                    // are not seen by this handler. The two checks exclude each
                                    // other and send the same payload of source, mode and state,
                                    // for example {"LOCAL_SITE", "INSTALLER", "ENDED"}.
                                    Task.Run(async () =>
                                    {
                                        if (programmingContainer.Mode == ProgrammingMode.Installer)
                                            await _director.PanelNotification("ALARM_PANEL_PROGRAMMING_STATE", new[] {
                                                EnumToString(programmingContainer.Source),
                                                EnumToString(programmingContainer.Mode),
                                                EnumToString(programmingContainer.State)
                                            });
                                        if (programmingContainer.Mode == ProgrammingMode.AccessCode)
                                            await _director.PanelNotification("ALARM_PANEL_PROGRAMMING_STATE", new[] {
                                                EnumToString(programmingContainer.Source),
                                                EnumToString(programmingContainer.Mode),
                                                EnumToString(programmingContainer.State)
                                            });
                                    });
                                    // Only the end of a programming session starts the reload. A
                                    // session start only sends its notification.
                                    if(programmingContainer.State == ProgrammingState.Ended)
                                    {
                                        // Runs in the background while this handler returns.
                                        // RefreshAfterProgrammingAsync contains the same steps.
                                        Task.Run(async () =>
                                        {
                                            try
                                            {
                                                
                                                // If a reload is already under way, this one returns
                                                // without touching any flag.
                                                if (_session.InRefresh)
                                                {
                                                    _logger.LogInformation("Alarm Panel {0} already in refresh, skipping refresh",  _session.AlarmPanel.Name);
                                                    return;
                                                }
                                                
                                                // The flags are raised before anything else.
                                                // InRefresh blocks overlapping reloads. IsConnected
                                                // set to false stops the data-update handler from
                                                // forwarding notifications and triggers while panel
                                                // objects are rebuilt. BeingUsed is raised for the
                                                // same span.
                                                _session.InRefresh = true;
                                                _session.IsConnected = false;
                                                _session.BeingUsed = true;
                                                
                                                // The installer credentials are read from the
                                                // current SecurityBase before it is disconnected,
                                                // and are then handed to SetupSecurityBase.
                                                var installerCode = _session.SecurityBase.InstallerCredentials.CredentialsString;
                                                _session.DisconnectSecurityBase();
                                                _session.SetupSecurityBase(installerCode);
                                                
                                                // Tracking is stopped before the reloads and
                                                // restarted only after Synchronize. The reloaded
                                                // partitions, zones, keypads and access codes are
                                                // therefore all in place before tracking resumes.
                                                await _director.StopTracking();

                                                // The partition and zone refreshes are called
                                                // without await. The keypad and access-code
                                                // refreshes are awaited before Synchronize.
                                                _director.RefreshPartition();
                                                _director.RefreshZone();
                                                await _director.RefreshVirtualKeypadAsync();
                                                await _director.RefreshAccessCode();

                                                await _director.Synchronize();

                                                // The session is marked connected again before
                                                // tracking restarts, so events raised once tracking
                                                // resumes are forwarded.
                                                _session.IsConnected = true;
                                                _session.BeingUsed = false;
                                                
                                                await _director.StartTracking();
                                                // RefreshDoneNotification is the last step, after
                                                // tracking has restarted.
                                                _session.RefreshDoneNotification();
                                            }
                                            catch (System.Exception ex)
                                            {
                                                // On any failure all three flags are restored,
                                                // including InRefresh. The session then forwards
                                                // events again, and the next programming end can run
                                                // the reload.
                                                _session.IsConnected = true;
                                                _session.BeingUsed = false;
                                                _session.InRefresh = false;

                                                _logger.LogError("Programming Refresh Exception: {0}", ex.Message);
                                                _logger.LogError(ex.StackTrace);
                                            }
                                        });
                                    }
                                    break;
                                case ProgrammingMode.UserFunction:
                                    // This handler is synchronous, so the task from
                                    // PanelNotification is started and not awaited. Its failures
                                    // are not observed here.
                                    _director.PanelNotification("ALARM_PANEL_PROGRAMMING_STATE", new[] {
                                        EnumToString(programmingContainer.Source),
                                        EnumToString(programmingContainer.Mode),
                                        EnumToString(programmingContainer.State)
                                    });
                                    break;
                                case ProgrammingMode.Bypass:
                                    // Bypass programming from the keypad sends the same
                                    // three-value payload, also without awaiting.
                                    _director.PanelNotification("ALARM_PANEL_PROGRAMMING_STATE", new[] {
                                        EnumToString(programmingContainer.Source),
                                        EnumToString(programmingContainer.Mode),
                                        EnumToString(programmingContainer.State)
                                    });
                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }

                    // Every programming event except remote interactive ones reaches this log,
                    // including those that also sent a notification or started a reload.
                    _logger.LogDebug("RENBELIX Panel {0} Programming Source: {1}, Mode: {2}, State: {3}", _session.Id, programmingContainer.Source, programmingContainer.Mode, programmingContainer.State);
                    break;
                case SecurityEventCategory.Information:
                    // Only buzzer, time and assignment events are matched here. Other information
                    // types produce nothing.
                    switch(flgEventType)
                    {
                        case SecurityEventType.Buzzer:
                            var buzzerDataContainer = clsDataContainer as IBuzzerDataContainer;
                            break;
                        case SecurityEventType.TimeDateUpdate:
                            var timeDataContainer = clsDataContainer as ITextString;
                            // The null-conditional only guards the container. A container whose
                            // Text is null would still fail on ToString.
                            _logger.LogDebug("RENBELIX Panel {0} TimeDate {1}", _session.Id, timeDataContainer?.Text.ToString());
                            break;
                        case SecurityEventType.Assignment:
                            var assignments = clsDataContainer as IAssignmentList;
                            // Each assignment is logged with the enum name of its state, followed
                            // by To when assigned and From otherwise. An assigned zone 5 in
                            // partition 1 logs as "Zone 5 Assigned To Partition 1".
                            foreach (var item in assignments.Assignments)
                            {
                                switch (item.Type)
                                {
                                    case AssignmentType.Partition:
                                        _logger.LogDebug("RENBELIX Panel {0} Partition Assignment Update", _session.Id);
                                        _logger.LogDebug("Partition {0} {1} {2} System\r\n", item.PartitionNumber.ToString(), 
                                            Enum.GetName(typeof(AssignmentState), item.State).ToString(), 
                                            item.State == AssignmentState.Assigned ? "To" : "From");
                                        break;
                                    case AssignmentType.VirtualZone:
                                        _logger.LogDebug("RENBELIX Panel {0} VirtualZone(s) Assignment Update", _session.Id);
                                        _logger.LogDebug("VirtualZone {0} {1} {2} Zone {3}\r\n", item.VirtualZoneNumber.ToString(), 
                                            Enum.GetName(typeof(AssignmentState), item.State).ToString(), 
                                            item.State == AssignmentState.Assigned ? "To" : "From", item.ZoneNumber.ToString() );
                                        break;
                                    case AssignmentType.Zone:
                                        _logger.LogDebug("RENBELIX Panel {0} Zone(s) Assignment Update", _session.Id);
                                        _logger.LogDebug("Zone {0} {1} {2} Partition {3}\r\n", item.ZoneNumber.ToString(), 
                                            Enum.GetName(typeof(AssignmentState), item.State).ToString(), 
                                            item.State == AssignmentState.Assigned ? "To" : "From", item.PartitionNumber.ToString() );
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                    }
                    break;
                case SecurityEventCategory.InformationLED:
                    switch(clsDataContainer)
                    {
                        // LED status and cursor updates are matched here so they skip the fallback
                        // log. Otherwise they are ignored.
                        case ILEDStatusDataContainer container:
                            break;
                        case ILCDUpdateDataContainer lcdUpdate:
                            // LCD text is logged unless, after trimming, it starts with "Date".
                            if(!lcdUpdate.TextString.Trim().StartsWith("Date"))
                                _logger.LogDebug("{0}|||Horizontal:{1}|||Vertical:{2}", lcdUpdate.TextString, lcdUpdate.HorizontalPosition, lcdUpdate.VerticalPosition);
                            // Every LCD update, date lines included, is passed on with the
                            // session's tenant and panel ids.
                            _director.KeypadDisplaying(_session.TenantId, _session.AlarmPanelId, lcdUpdate.TextString);
                            break;
                        case ILCDCursorDataContainer lcdCursor:
                            break;
                        default:
                            _logger.LogDebug("type:{0},data:{1}", flgEventType, clsDataContainer);
                            break;
                    }
                    break;
                case SecurityEventCategory.Troubles:
                    // Only the Troubles event type is handled. Each trouble in the list is logged
                    // with its module type, trouble type, module number and status.
                    switch (flgEventType)
                    {
                        case SecurityEventType.Troubles:
                            var troubleList = clsDataContainer as ITroubleList;
                            foreach(var item in troubleList.Troubles)
                                _logger.LogDebug("RENBELIX Panel {0} Trouble {1} {2} {3} {4}", _session.Id, 
                                    item.DeviceModuleType, item.TroubleType, 
                                    item.DeviceModuleNumber, item.TroubleStatus);
                            break;
                        default:
                            break;
                    }
                    break;
                case SecurityEventCategory.EventBuffer:
                    var eventData = clsDataContainer as IEventBufferEntryDataContainer;
                    // Event-buffer entries are logged with their partition, event type and code.
                    // Nothing is stored or forwarded.
                    _logger.LogDebug("RENBELIX Panel {0} Event Buffer Part={1} Type={2} Code={3}", _session.Id, eventData.Partition, eventData.EventType, eventData.EventCode);
                    break;
                case SecurityEventCategory.EventNotification:
                    var data = clsDataContainer as IDataBuffer;
                    // BitConverter.ToString writes the raw notification bytes as hyphen-separated
                    // hex pairs, such as 0A-1F.
                    _logger.LogDebug("RENBELIX Panel {0} Event Notification {1} {2}", _session.Id, flgEventType, System.BitConverter.ToString(data.Data));
                    break;
                default:
                    // Any other category is logged with its type and the container's ToString
                    // output.
                    _logger.LogDebug("RENBELIX Panel {0} General Event {1} {2} {3}", _session.Id, flgEventCategory, flgEventType, clsDataContainer);
                    break;
            }
        }


        /// <summary>
        /// Maps the SDK armed state to a partition trigger. Disarmed maps to AlarmDisarm. All away
        /// variants, the bypass ones included, map to AlarmArmAway. Stay, stay-instant and night
        /// map to AlarmArmStay. Any other value throws NotImplementedException, which in the
        /// data-update handler lands in its outer catch.
        /// </summary>
        private AlarmPartitionTriggers ConvertArmStateToTrigger(PartitionArmedState state)
        {
            return state switch
            {
                PartitionArmedState.Disarmed => AlarmPartitionTriggers.Disarm,
                PartitionArmedState.ArmedAway => AlarmPartitionTriggers.AwayArm,
                PartitionArmedState.ArmedAwayInstant => AlarmPartitionTriggers.AwayArm,
                PartitionArmedState.ArmedStay => AlarmPartitionTriggers.StayArm,
                PartitionArmedState.ArmedStayInstant => AlarmPartitionTriggers.StayArm,
                PartitionArmedState.ArmedStayNight => AlarmPartitionTriggers.StayArm,
                PartitionArmedState.ArmedAwayBypassInstant => AlarmPartitionTriggers.AwayArm,
                PartitionArmedState.ArmedAwayBypass => AlarmPartitionTriggers.AwayArm,
                _ => throw new NotImplementedException($"PartitionArmedState {state} is not implemented"),
            };
        }
        
        /// <summary>
        /// Maps trouble present and absent to the two trouble triggers. Any other value throws, as
        /// in the armed map.
        /// </summary>
        private AlarmPartitionTriggers ConvertTroubleStateToTrigger(PartitionTroubleState state)
        {
            return state switch
            {
                PartitionTroubleState.TroublePresent => AlarmPartitionTriggers.Trouble,
                PartitionTroubleState.NoTroublePresent => AlarmPartitionTriggers.NoTrouble,
                _ => throw new NotImplementedException($"PartitionTroubleState {state} is not implemented"),
            };
        }
        
        /// <summary>
        /// Maps a partition alarm state to AlarmInAlarm or AlarmNotInAlarm. It is reached through
        /// ToTrigger.
        /// </summary>
        private AlarmPartitionTriggers ConveretAlarmStateToTrigger(PartitionAlarmState state)
        {
            return state switch
            {
                PartitionAlarmState.InAlarm => AlarmPartitionTriggers.Alarm,
                PartitionAlarmState.NoAlarm => AlarmPartitionTriggers.NoAlarm,
                _ => throw new NotImplementedException($"PartitionAlarmState {state} is not implemented"),
            };
        }
        
        /// <summary>
        /// Maps ready and not ready to AlarmReady and AlarmNotReady. Any other value throws.
        /// </summary>
        private AlarmPartitionTriggers ConvertReadyStateToTrigger(PartitionReadyState state)
        {
            return state switch
            {
                PartitionReadyState.Ready => AlarmPartitionTriggers.Ready,
                PartitionReadyState.NotReady => AlarmPartitionTriggers.NotReady,
                _ => throw new NotImplementedException($"PartitionReadyState {state} is not implemented"),
            };
        }

        /// <summary>
        /// Chooses the converter by the runtime type of the boxed state. An enum of any other type,
        /// or null, reaches the default arm and throws.
        /// </summary>
        private AlarmPartitionTriggers ToTrigger(object state)
        {
            switch (state)
            {
                case PartitionArmedState armState:
                    return ConvertArmStateToTrigger(armState);
                case PartitionTroubleState troubleState:
                    return ConvertTroubleStateToTrigger(troubleState);
                case PartitionAlarmState alarmState:
                    return ConveretAlarmStateToTrigger(alarmState);
                case PartitionReadyState readyState:
                    return ConvertReadyStateToTrigger(readyState);
                default:
                    throw new NotImplementedException($"PartitionArmedState {state} is not implemented");
            }
        }

        
        /// <summary>
        /// Maps zone open and close to the Open and Close zone triggers. Any other value throws.
        /// </summary>
        private AlarmZoneTriggers ConvertOpenClosedStateToTrigger(ZoneOpenCloseState state)
        {
            return (state) switch
            {
                ZoneOpenCloseState.Open => AlarmZoneTriggers.Open,
                ZoneOpenCloseState.Close => AlarmZoneTriggers.Closed,
                _ => throw new NotImplementedException($"ZoneOpenCloseState {state} is not implemented"),
            };
        }
        
        /// <summary>
        /// Maps bypassed and not bypassed to the Bypass and NotBypass zone triggers.
        /// </summary>
        private AlarmZoneTriggers ConvertBypassStateToTrigger(ZoneBypassState state)
        {
            return (state) switch
            {
                ZoneBypassState.Bypassed => AlarmZoneTriggers.Bypassed,
                ZoneBypassState.NotBypassed => AlarmZoneTriggers.NotBypassed,
                _ => throw new NotImplementedException($"ZoneBypassState {state} is not implemented"),
            };
        }
        
        /// <summary>
        /// Maps low and normal battery to the LowBattery and NormalBattery zone triggers.
        /// </summary>
        private AlarmZoneTriggers ConvertLowBatteryStateToTrigger(ZoneLowBatteryState state)
        {
            return (state) switch
            {
                ZoneLowBatteryState.LowBattery => AlarmZoneTriggers.LowBattery,
                ZoneLowBatteryState.NormalBattery => AlarmZoneTriggers.EnoughBattery,
                _ => throw new NotImplementedException($"ZoneBypassState {state} is not implemented"),
            };
        }
        
        /// <summary>
        /// Maps zone in-alarm to Alarm and no-alarm to AlarmReset, the same triggers the zone
        /// alarm-type comparison fires.
        /// </summary>
        private AlarmZoneTriggers ConvertAlarmStateToTrigger(ZoneAlarmState state)
        {
            return (state) switch
            {
                ZoneAlarmState.InAlarm => AlarmZoneTriggers.InAlarm,
                ZoneAlarmState.NoAlarm => AlarmZoneTriggers.NotInAlarm,
                _ => throw new NotImplementedException($"ZoneBypassState {state} is not implemented"),
            };
        }


        /// <summary>
        /// Turns SDK enum values into the upper-case strings carried in notifications. Each arm
        /// checks both type and value, so equal numbers from different enums do not collide.
        /// Distinct values may still share a string: PartitionAlarmState.InAlarm and
        /// ZoneAlarmState.InAlarm both give IN_ALARM. ArmedAway and both away-bypass states give
        /// AWAY_ARMED, while ArmedAwayInstant keeps its own string. An unlisted value throws with
        /// its type name. A null argument reaches the same arm and fails on GetType with a
        /// NullReferenceException.
        /// </summary>
        private string EnumToString(object val)
        {
            return val switch
            {
                PartitionArmedState.Disarmed => "DISARMED",
                PartitionArmedState.ArmedStay => "STAY_ARMED",
                PartitionArmedState.ArmedAway => "AWAY_ARMED",
                PartitionArmedState.ArmedAwayInstant => "AWAY_ARMED_WITH_NO_ENTRY_DELAY",
                PartitionArmedState.ArmedStayInstant => "STAY_ARMED_WITH_NO_ENTRY_DELAY",
                PartitionArmedState.ArmedStayNight => "NIGHT_MODE_ARMED",
                PartitionArmedState.ArmedAwayBypassInstant => "AWAY_ARMED",
                PartitionArmedState.ArmedAwayBypass => "AWAY_ARMED",
                PartitionReadyState.Ready => "READY",
                PartitionReadyState.NotReady => "NOT_READY",
                PartitionTroubleState.TroublePresent => "TROUBLEPRESENT",
                PartitionTroubleState.NoTroublePresent => "NO_TROUBLEPRESENT",
                PartitionAlarmState.InAlarm => "IN_ALARM",
                PartitionAlarmState.NoAlarm => "NO_ALARM",
                ZoneOpenCloseState.Open => "OPEN",
                ZoneOpenCloseState.Close => "CLOSED",
                ZoneBypassState.Bypassed => "BYPASSED",
                ZoneBypassState.NotBypassed => "NOT_BYPASSED",
                ZoneLowBatteryState.LowBattery => "LOW_BATTERY",
                ZoneLowBatteryState.NormalBattery => "CHARGED",
                ZoneFaultState.Fault => "FAULT",
                ZoneFaultState.NoFault => "NO_FAULT",
                ZoneTamperState.Tamper => "TAMPER",
                ZoneTamperState.NoTamper => "NO_TAMPER",
                ZoneAlarmState.InAlarm => "IN_ALARM",
                ZoneAlarmState.NoAlarm => "NO_ALARM",
                ProgrammingState.Ended => "ENDED",
                ProgrammingState.Started => "STARTED",
                ProgrammingMode.AccessCode => "ACCESSCODE",
                ProgrammingMode.Bypass => "BYPASS",
                ProgrammingMode.Installer => "INSTALLER",
                ProgrammingMode.DeviceOrModule => "DEVICE_OR_MODULE",
                ProgrammingMode.UserFunction => "USERFUNCTION",
                ProgrammingSource.RemoteInteractive => "REMOTE_INTERACTIVE",
                ProgrammingSource.RemoteDLS => "REMOTE_DLS",
                ProgrammingSource.RemoteConnect => "REMOTE_CONNECT24",
                ProgrammingSource.KeypadDevice => "LOCAL_SITE",
                _ => throw new NotImplementedException($"{val.GetType().Name} {val} is not implemented"),
            };
        }

        /// <summary>
        /// Runs the same reload sequence as the background task started when keypad installer or
        /// access-code programming ends. It skips when a reload is running, raises the session
        /// flags and rebuilds the SDK connection with the saved installer credentials. It then
        /// reloads panel objects with tracking stopped, synchronizes, marks the session connected
        /// and restarts tracking. Failures restore the flags and are logged, not thrown to the
        /// caller.
        /// </summary>
        private async Task RefreshAfterProgrammingAsync()
        {
            try
            {
                                                
                // A reload already running makes this call return at once, leaving every flag as
                // it is.
                if (_session.InRefresh)
                {
                    _logger.LogInformation("Alarm Panel {0} already in refresh, skipping refresh",  _session.AlarmPanel.Name);
                    return;
                }
                                                
                // IsConnected set to false stops the data-update handler from forwarding anything
                // until the reload completes or fails.
                _session.InRefresh = true;
                _session.IsConnected = false;
                _session.BeingUsed = true;
                                                
                // Read before DisconnectSecurityBase because it comes from the SecurityBase being
                // replaced, and SetupSecurityBase takes it as input.
                var installerCode = _session.SecurityBase.InstallerCredentials.CredentialsString;
                _session.DisconnectSecurityBase();
                _session.SetupSecurityBase(installerCode);
                                                
                // Tracking stays stopped through all four refreshes and Synchronize.
                await _director.StopTracking();

                _director.RefreshPartition();
                _director.RefreshZone();
                await _director.RefreshVirtualKeypadAsync();
                await _director.RefreshAccessCode();

                // Synchronize runs only after the partition, zone, keypad and access-code
                // refreshes have been issued, and before the session is marked connected.
                await _director.Synchronize();

                _session.IsConnected = true;
                _session.BeingUsed = false;
                                                
                // Tracking restarts only after the session is connected again, and the done
                // notification follows it.
                await _director.StartTracking();
                _session.RefreshDoneNotification();
            }
            catch (System.Exception ex)
            {
                // Restores all three flags, InRefresh included, so events are forwarded again and
                // a later call can attempt the reload.
                _session.IsConnected = true;
                _session.BeingUsed = false;
                _session.InRefresh = false;

                _logger.LogError("Programming Refresh Exception: {0}", ex.Message);
                _logger.LogError(ex.StackTrace);
            }
        }
    }
}
