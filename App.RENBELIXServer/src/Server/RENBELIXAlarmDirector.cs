/*
 * Turns activity on one alarm panel session into BufferEvent records and stores them through
 * RENBELIXDbBufferHelper for later forwarding. Panel, partition and zone notifications, triggers,
 * connect and disconnect markers, and partition snapshots all take this path. Keypad text is the
 * exception: it is pushed straight to the web server over SignalR. Panel details, including the
 * master code, are also read back from the web server over SignalR. SetSession must be called
 * before any method that reads _session, including OnConnected. OnAuthorized then refreshes the
 * panel state, sends a snapshot, sets the panel clock and records the connection.
 */
using App.RENBELIXServer.EventBuffer;
using App.RENBELIXServer.SDK;
using App.RENBELIXServer.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.RENBELIXToWebDTOs;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.Lang;
using System.Text.Json;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.Server
{
    public partial class RENBELIXAlarmDirector
    {
        private readonly ILogger<RENBELIXAlarmDirector> _logger;
        private readonly RENBELIXDbBufferHelper _renbelixDbBufferHelper;
        private readonly WebServerSignalRClient _webServerSignalRClient;

        /// <summary>
        /// Null until SetSession runs; nearly every method dereferences it without a check.
        /// </summary>
        private RENBELIXAlarmPanelSession _session;
        public RENBELIXAlarmDirector(ILogger<RENBELIXAlarmDirector> logger, WebServerSignalRClient webServerSignalRClient, RENBELIXDbBufferHelper renbeLixDbBufferHelper)
        {
            _logger = logger;
            _webServerSignalRClient = webServerSignalRClient;
            _renbelixDbBufferHelper = renbeLixDbBufferHelper;
        }
        public void SetSession(RENBELIXAlarmPanelSession session)
        {
            _session = session;
        }
        /// <summary>
        /// Refresh runs before Synchronize so the snapshot carries the newly read partitions.
        /// Failures in either propagate and stop the rest. A clock failure is only logged, so the
        /// connected event is still buffered.
        /// </summary>
        public async Task OnAuthorized()
        {
            await Refresh();
            await Synchronize();

            try
            {
                var credential = _session.CreateAccessCredential(_session.AlarmPanel.MasterCode);
                // The panel's TimeZone must be a time-zone ID known to the host. An unknown ID
                // throws, which the catch below logs.
                TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(_session.AlarmPanel.TimeZone);
                // Converts current UTC to the panel's local time and formats it as
                // day/month/year-hour:minute:second on a 24-hour clock.
                _session.SecurityBase.SystemManager.SetTime(credential, TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone).ToString("dd/MM/yyyy-HH:mm:ss"));
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to set time on Alarm Panel {Name}: {ex}", _session.AlarmPanel.Name, ex.Message);
            }

            var newAlarmEvent = new BufferEvent<object>
            {
                EventId = Guid.NewGuid(),
                EventTime = DateTime.UtcNow,
                TenantId = _session.TenantId,
                AlarmPanelId = _session.AlarmPanelId,
                CustomerId = _session.CustomerId,
                HCPartitionId = _session.HCPartitionId,
                IntegrationId = _session.IntegrationId,
                MessageType = BufferEventType.PanelConnected,
                Message = "Panel Connected"
            };
            await _renbelixDbBufferHelper.AddEventAsync<string>(newAlarmEvent);
        }
        /// <summary>
        /// Returns null when the SignalR client is missing, unconnected or unauthorised, when the
        /// reply is empty or "Login Failed", or when the JSON is the literal null. Malformed JSON throws
        /// JsonException to the caller. The buffered event takes its panel, customer, partition and
        /// integration IDs from the reply, but its tenant from _session.
        /// </summary>
        public async Task<DSCAPPanel?> OnConnected(string integrationId)
        {
            if (_webServerSignalRClient != null && _webServerSignalRClient.Connection != null && _webServerSignalRClient.Authorized)
            {
                var responseStr = await _webServerSignalRClient.Connection.InvokeAsync<string>("GetAlarmPanel", integrationId);
                if (string.IsNullOrEmpty(responseStr) || responseStr == "Login Failed")
                    return null;
                var response = JsonSerializer.Deserialize<DSCAPPanel>(responseStr);
                if (response != null)
                {
                    var newAlarmEvent = new BufferEvent<object>
                    {
                        EventId = Guid.NewGuid(),
                        EventTime = DateTime.UtcNow,
                        TenantId = _session.TenantId,
                        AlarmPanelId = response.Id,
                        CustomerId = response.CustomerId,
                        HCPartitionId = response.PartitionId,
                        IntegrationId = response.IntegrationId,
                        MessageType = BufferEventType.PanelConnected,
                        Message = "NEW PANEL"
                    };
                    await _renbelixDbBufferHelper.AddEventAsync<string>(newAlarmEvent);
                }
                return response;
            }
            return null;
        }
        /// <summary>
        /// Declared async void, so callers cannot await it or catch its errors. The try/catch logs
        /// any failure, including a null session, so nothing escapes.
        /// </summary>
        public async void OnDisconnected(string integrationId)
        {
            try
            {
                var newAlarmEvent = new BufferEvent<object>
                {
                    EventId = Guid.NewGuid(),
                    EventTime = DateTime.UtcNow,
                    TenantId = _session.TenantId,
                    AlarmPanelId = _session.AlarmPanelId,
                    CustomerId = _session.CustomerId,
                    HCPartitionId = _session.HCPartitionId,
                    IntegrationId = _session.IntegrationId,
                    MessageType = BufferEventType.PanelDisconnected,
                    Message = "Panel_Disconnected"
                };
                await _renbelixDbBufferHelper.AddEventAsync<string>(newAlarmEvent);

            }
            catch (Exception ex)
            {
                _logger.LogError("OnDisconnected threw exception: " + ex.Message);
            }
        }
        public async Task StopTracking()
        {
            var newAlarmEvent = new BufferEvent<object>
            {
                EventId = Guid.NewGuid(),
                EventTime = DateTime.UtcNow,
                TenantId = _session.TenantId,
                AlarmPanelId = _session.AlarmPanelId,
                CustomerId = _session.CustomerId,
                HCPartitionId = _session.HCPartitionId,
                IntegrationId = _session.IntegrationId,
                MessageType = BufferEventType.PanelDisconnected,
                Message = "Stop tracking command received"
            };
            await _renbelixDbBufferHelper.AddEventAsync<string>(newAlarmEvent);
        }
        /// <summary>
        /// Only IntegrationId is filled, so the tenant, panel, customer and partition IDs stay at
        /// their defaults in this event.
        /// </summary>
        public async Task StartTracking()
        {
            var newAlarmEvent = new BufferEvent<object>
            {
                EventId = Guid.NewGuid(),
                EventTime = DateTime.UtcNow,
                IntegrationId = _session.IntegrationId,
                MessageType = BufferEventType.PanelConnected,
                Message = "Started Tracking"
            };
            await _renbelixDbBufferHelper.AddEventAsync<string>(newAlarmEvent);
        }
        /// <summary>
        /// The message holds the session's current partitions array, so what it carries depends on
        /// a prior RefreshPartition, which Refresh performs.
        /// </summary>
        public async Task Synchronize()
        {
            var partitions = new RENBELIXAlarmPartition[_session.SecurityBase.PartitionManager.Partitions.Length];

            var newAlarmEvent = new BufferEvent<object>
            {
                EventId = Guid.NewGuid(),
                EventTime = DateTime.UtcNow,
                IntegrationId = _session.IntegrationId,
                MessageType = BufferEventType.SyncPanel,
                Message = new SyncPanel() { Partitions = _session.SecurityBase.PartitionManager.Partitions }
            };
            await _renbelixDbBufferHelper.AddEventAsync<string>(newAlarmEvent);
        }
        /// <summary>
        /// Order matters. The system refresh comes first, and partitions are refreshed before zones
        /// because RefreshZone walks the partition list that RefreshPartition has just updated.
        /// Partition and zone errors from the SDK are logged per item, but a system refresh failure
        /// propagates.
        /// </summary>
        public async Task Refresh()
        {
            _session.SecurityBase.SystemManager.Refresh(_session.SecurityBase.InstallerCredentials);
            RefreshPartition();
            RefreshZone();
            await RefreshAccessCode();
            await RefreshVirtualKeypadAsync();
        }
        /// <summary>
        /// The values are joined with ":" into StateVal, so ("A","B") becomes "A:B" and no values
        /// give an empty string. No partition or zone ID is set, which marks the event as
        /// panel-level.
        /// </summary>
        public async Task PanelNotification(string stateId, params string[] vals)
        {
            var notification = new BufferEvent<object>
            {
                EventTime = DateTime.UtcNow,
                TenantId = _session.TenantId,
                AlarmPanelId = _session.AlarmPanelId,
                CustomerId = _session.CustomerId,
                HCPartitionId = _session.HCPartitionId,
                IntegrationId = _session.IntegrationId,
                EventId = Guid.NewGuid(),
                MessageType = BufferEventType.ProcessEvent,
                Message = new AlarmEvent()
                {
                    UTCTime = DateTime.UtcNow,
                    StateId = stateId,
                    StateVal = String.Join(":", vals),
                    AlarmPanelId = _session.AlarmPanelId
                }
            };
            await _renbelixDbBufferHelper.AddEventAsync<AlarmEvent>(notification);
        }
        /// <summary>
        /// The trigger enum itself is the message; the panel identity comes from _session.
        /// </summary>
        public async Task TriggerAlarmPanel(int alarmPanelId, AlarmPanelTriggers status)
        {
            var newAlarmEvent = new BufferEvent<object>
            {
                EventId = Guid.NewGuid(),
                EventTime = DateTime.UtcNow,
                TenantId = _session.TenantId,
                AlarmPanelId = _session.AlarmPanelId,
                CustomerId = _session.CustomerId,
                HCPartitionId = _session.HCPartitionId,
                IntegrationId = _session.IntegrationId,
                MessageType = BufferEventType.TriggerAlarmPanel,
                Message = status
            };
            await _renbelixDbBufferHelper.AddEventAsync<AlarmPanelTriggers>(newAlarmEvent);
        }
        public void RefreshPartition()
        {
            // Refreshing the manager first makes the Partitions array current before each
            // partition is refreshed.
            _session.SecurityBase.PartitionManager.Refresh(_session.SecurityBase.InstallerCredentials);
            if (_session.SecurityBase.PartitionManager.Partitions.Length > 0)
            {
                for (int i = 0; i < _session.SecurityBase.PartitionManager.Partitions.Length; i++)
                {
                    IPartition partition = _session.SecurityBase.PartitionManager.Partitions[i];
                    // An SDK failure on one partition is logged and the loop moves on; other
                    // exception types propagate and end the loop.
                    try
                    {
                        IRequestResult result = partition.Refresh(_session.SecurityBase.InstallerCredentials);
                        // The refresh result is only logged, at debug level.
                        _logger.LogDebug("Partition {0} is refreshed: {1}", partition.SystemIndex, result.ResultDescription);
                    }
                    catch (InteractiveSdkException ex)
                    {
                        _logger.LogError("{0} : Partition {1}", ex.SdkRequestResult.ResultDescription, partition.SystemIndex);
                    }
                }
            }
        }
        /// <summary>
        /// Same shape as PanelNotification, with the index cast to int and stored as
        /// AlarmPartitionId.
        /// </summary>
        public async Task PartitionNotification(uint partitionIndex, string stateId, params string[] vals)
        {
            var notification = new BufferEvent<object>
            {
                EventId = Guid.NewGuid(),
                EventTime = DateTime.UtcNow,
                TenantId = _session.TenantId,
                AlarmPanelId = _session.AlarmPanelId,
                CustomerId = _session.CustomerId,
                HCPartitionId = _session.HCPartitionId,
                IntegrationId = _session.IntegrationId,
                MessageType = BufferEventType.ProcessEvent,
                Message = new AlarmEvent()
                {
                    AlarmPanelId = _session.AlarmPanelId,
                    AlarmPartitionId = (int)partitionIndex,
                    StateId = stateId,
                    StateVal = String.Join(":", vals),
                    UTCTime = DateTime.UtcNow
                }
            };
            await _renbelixDbBufferHelper.AddEventAsync<AlarmEvent>(notification);
        }
        /// <summary>
        /// user may be null; it is stored as given in the trigger message.
        /// </summary>
        public async Task TriggerAlarmPartition(int partitionIndex, AlarmPartitionTriggers status, AlarmSource[] alarmTypes, string? user)
        {
            var newAlarmEvent = new BufferEvent<object>
            {
                EventId = Guid.NewGuid(),
                EventTime = DateTime.UtcNow,
                TenantId = _session.TenantId,
                AlarmPanelId = _session.AlarmPanelId,
                CustomerId = _session.CustomerId,
                HCPartitionId = _session.HCPartitionId,
                IntegrationId = _session.IntegrationId,
                MessageType = BufferEventType.TriggerAlarmPartition,
                Message = new APPartitionTrigger()
                {
                    AlarmPartitionIndex = partitionIndex,
                    TriggerType = status,
                    AlarmTypes = alarmTypes,
                    User = user
                }
            };

            await _renbelixDbBufferHelper.AddEventAsync<object>(newAlarmEvent);
        }
        /// <summary>
        /// Uses the partition list as left by RefreshPartition; it does not refresh the partition
        /// manager itself.
        /// </summary>
        public void RefreshZone()
        {
            if (_session.SecurityBase.PartitionManager.Partitions.Length > 0)
            {
                for (int i = 0; i < _session.SecurityBase.PartitionManager.Partitions.Length; i++)
                {
                    IPartition partitionObject = _session.SecurityBase.PartitionManager.Partitions[i];

                    // Two catch levels apply here. A zone-manager failure skips all zones of that
                    // partition, while a single zone failure skips only that zone.
                    try
                    {
                        IRequestResult result = partitionObject.ZoneManager.Refresh(_session.SecurityBase.InstallerCredentials);

                        for (int j = 0; j < partitionObject.ZoneManager.Zones.Length; j++)
                        {
                            IZone device = partitionObject.ZoneManager.Zones[j];
                            try
                            {
                                // Zone attributes are refreshed before the zone state.
                                var attributesResult = device.Attributes.Refresh(_session.SecurityBase.InstallerCredentials);

                                IRequestResult zoneResult = device.Refresh(_session.SecurityBase.InstallerCredentials);
                                _logger.LogDebug("Partition {0} zone {1} is refreshed: {2}", partitionObject.SystemIndex, device.SystemIndex, zoneResult.ResultDescription);
                            }
                            catch (InteractiveSdkException ex)
                            {
                                _logger.LogError("{0} : Partition {1}, Zone {2} ", ex.SdkRequestResult.ResultDescription, partitionObject.SystemIndex, device.SystemIndex);
                            }
                        }
                    }
                    catch (InteractiveSdkException ex)
                    {
                        _logger.LogError("{0} : Partition {1}", ex.SdkRequestResult.ResultDescription, partitionObject.SystemIndex);
                    }
                }
            }
        }
        /// <summary>
        /// Like RefreshZone: walks the partition list as left by RefreshPartition and refreshes each
        /// partition's access codes and their attributes; SDK failures are logged per item.
        /// </summary>
        public async Task RefreshAccessCode()
        {
            foreach (IPartition partitionObject in _session.SecurityBase.PartitionManager.Partitions)
            {
                try
                {
                    partitionObject.AccessCodeManager.Refresh(_session.SecurityBase.InstallerCredentials);
                    foreach (IAccessCode accessCode in partitionObject.AccessCodeManager.AccessCodes)
                    {
                        try
                        {
                            accessCode.Attributes.Refresh(_session.SecurityBase.InstallerCredentials);
                            IRequestResult result = accessCode.Refresh(_session.SecurityBase.InstallerCredentials);
                            _logger.LogDebug("Partition {0} access code {1} is refreshed: {2}", partitionObject.SystemIndex, accessCode.SystemIndex, result.ResultDescription);
                        }
                        catch (InteractiveSdkException ex)
                        {
                            _logger.LogError("{0} : Partition {1}, Access code {2} ", ex.SdkRequestResult.ResultDescription, partitionObject.SystemIndex, accessCode.SystemIndex);
                        }
                    }
                }
                catch (InteractiveSdkException ex)
                {
                    _logger.LogError("{0} : Partition {1}", ex.SdkRequestResult.ResultDescription, partitionObject.SystemIndex);
                }
            }
        }
        /// <summary>
        /// Sets only AlarmZoneId, not the partition, so the zone index alone identifies the zone in
        /// the event.
        /// </summary>
        public async Task ZoneNotification(uint zoneIndex, string stateId, params string[] vals)
        {
            var notification = new BufferEvent<object>
            {
                EventTime = DateTime.UtcNow,
                EventId = Guid.NewGuid(),
                TenantId = _session.TenantId,
                AlarmPanelId = _session.AlarmPanelId,
                CustomerId = _session.CustomerId,
                HCPartitionId = _session.HCPartitionId,
                IntegrationId = _session.IntegrationId,
                Message = new AlarmEvent()
                {
                    AlarmPanelId = _session.AlarmPanelId,
                    AlarmZoneId = (int)zoneIndex,
                    StateId = stateId,
                    StateVal = String.Join(":", vals),
                    UTCTime = DateTime.UtcNow
                },
                MessageType = BufferEventType.ProcessEvent
            };
            await _renbelixDbBufferHelper.AddEventAsync<AlarmEvent>(notification);
        }
        /// <summary>
        /// The zone trigger message carries the index, status and alarm sources exactly as passed
        /// in.
        /// </summary>
        public async Task TriggerAlarmZone(int zoneIndex, AlarmZoneTriggers status, AlarmSource[] alarmTypes)
        {
            var newAlarmEvent = new BufferEvent<object>
            {
                EventId = Guid.NewGuid(),
                EventTime = DateTime.UtcNow,
                TenantId = _session.TenantId,
                AlarmPanelId = _session.AlarmPanelId,
                CustomerId = _session.CustomerId,
                HCPartitionId = _session.HCPartitionId,
                IntegrationId = _session.IntegrationId,
                MessageType = BufferEventType.TriggerAlarmZone,
                Message = new APZoneTrigger()
                {
                    ZoneIndex = zoneIndex,
                    Sources = alarmTypes,
                    Status = status
                }
            };

            await _renbelixDbBufferHelper.AddEventAsync<object>(newAlarmEvent);
        }
        /// <summary>
        /// Pushed live, not buffered. When the client is missing, unconnected or unauthorised, the
        /// text is dropped without error. Tenant and panel IDs are taken from _session.
        /// </summary>
        public async Task KeypadDisplaying(Guid tenantId, int alarmPaneId, string msg)
        {
            if (_webServerSignalRClient?.Connection != null && _webServerSignalRClient.Authorized)
            {
                await _webServerSignalRClient.Connection.InvokeAsync("UpdateKeypadText", _session.TenantId, _session.AlarmPanelId, msg);
            }
        }


        /// <summary>
        /// Reads the panel again from the web server to get its master code, then sets up one
        /// virtual keypad. An empty or "Login Failed" reply returns before any keypad work. Any exception during
        /// keypad setup is logged, and the session keeps its previous VirtualKeypadManager.
        /// </summary>
        public async Task RefreshVirtualKeypadAsync()
        {
            // Used as-is when the client is not authorised or the reply deserialises to null, so
            // the credential is then built from a default master code.
            var alarmPanel = new DSCAPPanel();
            if (_webServerSignalRClient != null && _webServerSignalRClient.Connection != null && _webServerSignalRClient.Authorized)
            {
                var responseStr = await _webServerSignalRClient.Connection.InvokeAsync<string>("GetAlarmPanel", _session.IntegrationId);
                if (string.IsNullOrEmpty(responseStr) || responseStr == "Login Failed")
                    return;
                var panel = JsonSerializer.Deserialize<DSCAPPanel>(responseStr);
                if (panel != null)
                    alarmPanel = panel;
            }
            // Unlike the other panel calls, this credential comes from the fetched panel's master
            // code, not from _session.AlarmPanel.
            var credential = _session.CreateAccessCredential(alarmPanel.MasterCode);
            try
            {
                IVirtualKeypadManager keypadManager = _session.SecurityBase.SystemManager.VirtualKeypadManager;
                IRequestResult result = keypadManager.Refresh(credential);
                keypadManager.NumberOfSupportedVirtualKeypads(VirtualKeypadType.COM_BUS_LRR_HARDWIRED, out var maxVirtualKeypadCount);
                keypadManager.CreateVirtualKeypad(VirtualKeypadType.COM_BUS_LRR_HARDWIRED, out var virtualKeypad);
                // Keypad address 1 in full simulation mode, with key-press events queued.
                virtualKeypad.Configure(1, VirtualKeypadMode.FULL_KEYPAD_SIMULATION_WITH_KEY_PRESS_EVENT_QUEUING);
                // Reached only if every keypad step succeeded, so the session never holds a
                // manager whose keypad failed to configure.
                _session.VirtualKeypadManager = keypadManager;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to set up virtual keypad on Alarm Panel {IntegrationId}", _session.IntegrationId);
            }
        }
    }
}
