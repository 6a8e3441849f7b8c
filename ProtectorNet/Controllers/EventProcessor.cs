/*
 * Turns one status event from a first-generation panel into recorded panel state, linked-action
 * triggers and the notifications to raise, chosen by the event type code. Each branch decodes its
 * own packing of WParam and DParam. Some branches write named entries into session.Status, some
 * fire triggers through _linkingManager for the panel, a door, an input or an output, and some
 * look up stored inputs and relays through _panelDataManager. A null result means nothing is to
 * be raised; otherwise the list usually holds a single notification context.
 */
using Dapper;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.AD.Abstract;
using ProtectorNet.ByteTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Notifications;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.TaskManager;
using ProtectorNet.Utilities;
using ProtectorNet.DateHelpers;
using System.Transactions;

namespace ProtectorNet.Controllers
{
    public partial class EventProcessor : IEventProcessor
    {
        /// <summary>
        /// Returns null when the panel is null, when an event is deliberately ignored, or when a
        /// branch has nothing to report. The panel name is read once and reused by every
        /// notification factory call.
        /// </summary>
        private async Task<List<CreateNotificationContext>?> HandlePanelEvent(IGen1PanelSession session, IPanelEvent panelEvent, HardwarePanel panel, Site site)
        {
            if (panel != null)
            {
                var panelName = panel.Name;
                // Only the low byte of the event type is used to pick the branch, because the
                // value is cast to byte before the EventPanel cast.
                switch ((EventPanel)(byte)panelEvent.EventType)
                {
                    case EventPanel.EventPanelEmergencyAlarmInputChanged:
                        {
                            // ExtractShiftedValues splits DParam using a shift of 8, returning one
                            // part and writing the InputStatus part to eventValue. This branch
                            // records no state and fires no linked actions; it only builds a
                            // notification from eventValue.
                            var input = ByteHelpers.ExtractShiftedValues<int, InputStatus>(panelEvent.DParam, 8, out var eventValue);

                            return new List<CreateNotificationContext>() { _notificationFactory.PanelEventNotifications.CreatePanelEventFireAlarmInputChanged(panelEvent, site, panel, panelName, eventValue) };
                        }
                    case EventPanel.EventPanelExternalAlarmStatusInputChanged:
                        {
                            var input = ByteHelpers.ExtractShiftedValues<int, InputStatus>(panelEvent.DParam, 8, out var eventValue);

                            // The state is written on every event, even when the condition below
                            // stops the trigger from firing.
                            session.Status.UpdateState("AlarmArmed", eventValue, panelEvent.EventDate.UtcDateTime);

                            // Linked actions run only when the extracted part is zero. Alarmed
                            // maps to the FireAlarm trigger, and every other status, including
                            // Shorted or Disconnected, maps to FireAlarmRestore.
                            if (input == 0)
                            {
                                await _linkingManager.TriggerPanel(session.TenantId, panelEvent, session, site, panel, eventValue == InputStatus.On ? PanelTriggers.ExternalAlarmOn : (PanelTriggers.ExternalAlarmOff));
                            }

                            return new List<CreateNotificationContext>() { _notificationFactory.PanelEventNotifications.CreatePanelEventPanelExternalAlarmStatusInputChanged(panelEvent, site, panel, panelName, eventValue)};
                        }
                    case EventPanel.EventPanelEmergencyAlarmStatusChanged:
                        {
                            var input = ByteHelpers.ExtractShiftedValues<int, InputStatus>(panelEvent.DParam, 8, out var eventValue);

                            // Follows the same pattern as the fire alarm branch, but stores the
                            // status under "EmergencyAlarm" and chooses between the Panic and
                            // PanicRestore triggers.
                            session.Status.UpdateState("EmergencyAlarm", eventValue, panelEvent.EventDate.UtcDateTime);

                            if (input == 0)
                            {
                                await _linkingManager.TriggerPanel(session.TenantId, panelEvent, session, site, panel, eventValue == InputStatus.On ? PanelTriggers.EmergencyAlarmOn : (PanelTriggers.EmergencyAlarmOff));
                            }

                            return new List<CreateNotificationContext>() { _notificationFactory.PanelEventNotifications.CreatePanelEventFireAlarmStatusChanged(panelEvent, site, panel, panelName, eventValue)};
                        }
                    case EventPanel.EventPanelAuxInputChanged:
                        {
                            // Door models report global input indexes, so an offset is removed: 64
                            // when the model is also PRS, otherwise 63. Other models use WParam
                            // unchanged. For example, WParam 65 gives input 2 on a non-PRS Door
                            // model, 1 on a PRS one, and 65 elsewhere.
                            int doorNumber = (int)(session.Is().Door() ? (session.Is().PRS() ? panelEvent.WParam - 64 : panelEvent.WParam - 63) : panelEvent.WParam);
                             
                            var door = ByteHelpers.ExtractShiftedValues<int, InputStatus>(panelEvent.DParam, 8, out var eventValue);

                            // The input is looked up by tenant, panel id and derived number. An
                            // unknown input ends the branch with no notification and no triggers.
                            var doorEntity = await _panelDataManager.FindInput(session.TenantId, (int)session.PanelId, doorNumber);

                            var unknownDoor = string.Format(Generic.UnknownInput, doorNumber);

                            if (doorEntity == null)
                            {
                                return null;
                            }

                            // An input bound to a monitored door is reported as a door open or
                            // close event. Such an input never goes on to the plain input handling
                            // further down.
                            var monitorizedDoor = await _panelDataManager.FindMonitoredDoorForInput(session.TenantId, doorEntity);

                            if (monitorizedDoor != null)
                            {
                                // Only Alarmed (opened) and Normal (closed) with a zero extracted
                                // part produce triggers and a notification. Any other status or a
                                // non-zero part returns null.
                                if (door == 0)
                                {
                                    switch (eventValue)
                                    {
                                        case InputStatus.On:
                                            await _linkingManager.TriggerDoor(session.TenantId, panelEvent, session, site, panel, monitorizedDoor, DoorTriggers.Open);
                                            return new List<CreateNotificationContext>()
                                            {
                                                _notificationFactory.PanelEventNotifications.CreateDoorEventDoorOpenNotification(panelEvent, site, panel, monitorizedDoor, monitorizedDoor.Name, true)
                                            };
                                        case InputStatus.Off:
                                            await _linkingManager.TriggerDoor(session.TenantId, panelEvent, session, site, panel, monitorizedDoor, DoorTriggers.Closed);
                                            return new List<CreateNotificationContext>()
                                            {
                                                _notificationFactory.PanelEventNotifications.CreateDoorEventDoorClosedNotification(panelEvent, site, panel, monitorizedDoor, monitorizedDoor.Name)
                                            };
                                    }
                                }

                                return null;
                            }

                            // A plain input fires the matching input trigger only when the
                            // extracted part is zero, and only for the four listed statuses. A
                            // notification is still returned in every case, even when no trigger
                            // fired.
                            if (door == 0)
                            {
                                switch (eventValue)
                                {
                                    case InputStatus.NotConnected:
                                        await _linkingManager.TriggerInput(session.TenantId, panelEvent, session, site, panel, doorEntity, InputTriggers.Disconnected);
                                        break;
                                    case InputStatus.Off:
                                        await _linkingManager.TriggerInput(session.TenantId, panelEvent, session, site, panel, doorEntity, InputTriggers.Deactivated);
                                        break;
                                    case InputStatus.Short:
                                        await _linkingManager.TriggerInput(session.TenantId, panelEvent, session, site, panel, doorEntity, InputTriggers.Shorted);
                                        break;
                                    case InputStatus.On:
                                        await _linkingManager.TriggerInput(session.TenantId, panelEvent, session, site, panel, doorEntity, InputTriggers.Activated);
                                        break;
                                }
                            }

                            return new List<CreateNotificationContext>()
                            {
                                _notificationFactory.PanelEventNotifications.CreatePanelEventAuxInputChanged(panelEvent, site, panel, panelName, doorEntity, doorEntity != null ? doorEntity.Name : unknownDoor, eventValue)
                            };
                        }
                    case EventPanel.EventPanelRelayStatusChanged:
                        {
                            // Panels using global door indexes number relays from 64. For example,
                            // WParam 66 becomes relay 2; without global indexes it stays 66.
                            int relayNumber = (int)((session.UsesDoorGlobalIndexes ? panelEvent.WParam - 64 : panelEvent.WParam));

                            var relayEntity = await _panelDataManager.FindRelay(session.TenantId, (int)session.PanelId, relayNumber);

                            var unknownRelay = string.Format(Generic.UnknownOutput, relayNumber);

                            // A relay with usage value 16 shows its configured name. Any other
                            // relay shows the generic output label with a one-based index, so
                            // IndexOnPanel 2 reads as label plus " 3". An unknown relay gets the
                            // formatted unknown-output text.
                            var relayName = relayEntity == null ? unknownRelay : (relayEntity.RelayUsageVal == 16 ? relayEntity.Name : SystemWide.Output + " " + (relayEntity.IndexOnPanel + 1));

                            // Here the second extracted part is read as a byte. Zero means
                            // deactivated and any non-zero value means activated.
                            var active = ByteHelpers.ExtractShiftedValues<int, byte>(panelEvent.DParam, 8, out var eventValue);

                            // Triggers fire only for a relay found in storage. An unknown relay
                            // still produces a notification, using the unknown-output name.
                            if (relayEntity != null)
                            {
                                relayName = relayEntity.RelayUsageVal == 16 ? relayEntity.Name : SystemWide.Output + " " + (relayEntity.IndexOnPanel + 1);

                                if (eventValue == 0)
                                {
                                    await _linkingManager.TriggerOutput(session.TenantId, panelEvent, session, site, panel, relayEntity, OutputTriggers.Off);
                                }
                                else
                                {
                                    await _linkingManager.TriggerOutput(session.TenantId, panelEvent, session, site, panel, relayEntity, OutputTriggers.On);
                                }
                            }

                            return new List<CreateNotificationContext>()
                            {
                                _notificationFactory.PanelEventNotifications.CreatePanelEventRelayChanged(panelEvent, site, panel, panelName, relayEntity, relayName)
                            };
                        }
                    case EventPanel.EventPanelBatteryStatus:
                        {
                            // The low byte of WParam is the battery status, the low byte of DParam
                            // is the level, and bits 16–23 of DParam are the charge mode. For
                            // example, DParam 0x00020050 gives level 80 and mode byte 2.
                            var status = (BatteryStatus)(byte)panelEvent.WParam;
                            var level = panelEvent.DParam & 0xFF;
                            var change = (BatteryChargeMode)(byte)(panelEvent.DParam >> 16);

                            // Both states are stored before the run-mode check, so status stays
                            // current when the session is not Live, even though no notification is
                            // raised then.
                            session.Status.UpdateState("Battery", status, panelEvent.EventDate.UtcDateTime);
                            session.Status.UpdateState("BatteryCharge", change, panelEvent.EventDate.UtcDateTime);

                            if (session.RunningMode != PanelRunMode.Regular)
                            {
                                return null;
                            }

                            return new List<CreateNotificationContext>() { _notificationFactory.PanelEventNotifications.CreatePanelEventPanelBatteryStatus(panelEvent, site, panel, panelName, status, level, change) };
                        }
                    case EventPanel.EventPanelSystemPowerStatus:
                        {
                            // The whole DParam is passed on as the level. Unlike the battery
                            // branch, no state is recorded.
                            var status = (SystemPowerStatus)(byte)panelEvent.WParam;
                            var level = panelEvent.DParam;

                            // Notifications are raised only while the session runs in Live mode.
                            if (session.RunningMode != PanelRunMode.Regular)
                            {
                                return  null;
                            }

                            return new List<CreateNotificationContext>() { _notificationFactory.PanelEventNotifications.CreatePanelEventPanelSystemPowerStatus(panelEvent, site, panel, panelName, status, level) };
                        }
                    case EventPanel.EventPanelFirmwareUpdateMode:
                        return new List<CreateNotificationContext>() { _notificationFactory.PanelEventNotifications.CreatePanelFirmwareUpdateModeNotification(panelEvent, site, panel, panelName) };
                    case EventPanel.EventPanelStart:
                        // The start time is written both to the StartTime property and as a named
                        // state entry, each using the event's UTC time.
                        session.Status.StartTime = panelEvent.EventDate.UtcDateTime;
                        session.Status.UpdateState("StartTime", panelEvent.EventDate.UtcDateTime, panelEvent.EventDate.UtcDateTime);
                        return new List<CreateNotificationContext>() { _notificationFactory.PanelEventNotifications.CreatePanelStartNotification(panelEvent, site, panel, panelName) };
                    case EventPanel.EventPanelSlaveDeviceOnlineStatusChanged:
                        // Expander online changes go through the session's debouncer, and its
                        // result is returned as is.
                        return session.ExpanderDebouncer.ProcessOnlineStatusChange(panelEvent, site, panel);
                    case EventPanel.EventPanelReboot:
                        return new List<CreateNotificationContext>() { _notificationFactory.PanelEventNotifications.CreatePanelEventReboot(panelEvent, site, panel) };
                    case EventPanel.EventPanelDatabaseVersionMismatch:
                        // A zero WParam is treated as no mismatch, so no notification is raised.
                        if (panelEvent.WParam == 0)
                        {
                            return null;
                        }

                        return new List<CreateNotificationContext>() { _notificationFactory.PanelEventNotifications.CreatePanelDatabaseMismatchNotification(panelEvent, site, panel, panelName) };
                    case EventPanel.EventPanelCover:
                        {
                            // WParam zero records the tamper as Open and any other value as
                            // Closed. The Cover trigger and its notification fire in both cases.
                            session.Status.UpdateState("Tamper", panelEvent.WParam == 0 ? TamperStatus.Tamper : TamperStatus.Normal, panelEvent.EventDate.UtcDateTime);
                            await _linkingManager.TriggerPanel(session.TenantId, panelEvent, session, site, panel, PanelTriggers.TamperSensor);
                            return new List<CreateNotificationContext>() { _notificationFactory.PanelEventNotifications.CreatePanelEventCoverEventNotification(panelEvent, site, panel, panelName) };
                        }
                    default:
                        // Unlisted event types are delegated to HandleUnknownEvent, and its single
                        // context is wrapped in a list.
                        return new List<CreateNotificationContext>() { HandleUnknownEvent(session, panelEvent, panel, site) };
                }
            }

            // Reached when the panel is null.
            return null;
        }
    }
}
