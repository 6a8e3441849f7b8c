/*
 * Coordinates one panel session between the SDK, the tenant database and the web RPC link.
 * SetSession has to run before the other methods, since they all dereference the session.
 * OnAuthorized first reads system, partition and zone data and sets up the virtual keypad, then
 * writes the partitions to the tenant database. It then sets the panel clock to the site's local
 * time and tells the web side the panel is connected. Partition and zone notifications resolve the
 * database row and hand an AlarmEvent to the session; panel notifications, triggers and tracking
 * calls go to the RPC link and do nothing when no link is available.
 */
using App.RENBELIXServer.SDK;

using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.Interfaces;
using ProtectorNet.Alarm.Abstract.Triggers;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Db.Alarm.Tenant;
using ProtectorNet.MultiTenant.Database;

using System;
using System.Threading.Tasks;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using BRAVEBEX.RENBELIX_InteractiveSDK.Security;

namespace App.RENBELIXServer.Server
{
    public partial class RENBELIXAlarmDirector
    {
        private readonly RENBELIXDataManager _dataManager;
        private readonly ILogger<RENBELIXAlarmDirector> _logger;
        private readonly ITenantDatabaseLocator _dbLocator;
        /// <summary>
        /// Null until SetSession is called.
        /// </summary>
        private RENBELIXAlarmPanelSession? _session;
        private readonly RPCService _rpcService;

        public RENBELIXAlarmDirector(ITenantDatabaseLocator dbLocator, RENBELIXDataManager dataManager, ILogger<RENBELIXAlarmDirector> logger, RPCService rpcService)
        {
            _dataManager = dataManager;
            _logger = logger;
            _dbLocator = dbLocator;
            _rpcService = rpcService;
        }

        public void SetSession(RENBELIXAlarmPanelSession session)
        {
            _session = session;
        }

        public async Task OnAuthorized()
        {
            // Synchronize database model with panel device
            await Refresh();
            // Refresh runs first, so the database sync works from the partitions just read from
            // the panel.
            await Synchronize();

            // Built from the master code of the panel object held by the session, whereas
            // RefreshVirtualKeypadAsync reads the master code from the database record.
            var credential = _session.CreateAccessCredential(_session.AlarmPanel.MasterCode); // Create the credentials using the master code from the panel

            // Update time with panel timezone time
            try
            {
                // FindSystemTimeZoneById throws for an id the system does not know. The catch
                // below logs this and carries on, so the connection is still reported to the web
                // side.
                string systemTimeZone = ((AlarmPanel)_session.AlarmPanel).Site.TimeZone;
                var timeZone = TimeZoneInfo.FindSystemTimeZoneById(systemTimeZone);

                // Panel local time is formatted as two-digit day, month and four-digit year, a
                // hyphen, then 24-hour hours, minutes and seconds.
                _session.SecurityBase.SystemManager.SetTime(credential, TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone).ToString("dd/MM/yyyy-HH:mm:ss"));
            }
            catch (Exception exTime)
            {
                _logger.LogError("Failed to set time on Alarm Panel {Name}: {ex}", ((AlarmPanel)_session.AlarmPanel).Name, exTime.Message);
            }

            // Without an RPC link the connection is simply not reported, with no error.
            if (_rpcService.TryGetRPC(out IAlarmToWebLink? link))
            {
                await link.PanelConnected(_session.TenantId, _session.AlarmPanelId, _session.HCPartitionId, _session.CustomerId, _session.IntegrationId);
            }
        }

        public async Task<IAlarmPanel?> OnConnected(string integrationId)
        {
            // The tenant database is located anew on each call from the session's tenant id.
            var context = await _dbLocator.LocateDatabase(_session.TenantId);
            return await _dataManager.GetAlarmPanelAsync(context, integrationId);
        }

        /// <summary>
        /// Being async void, callers cannot await it, so exceptions are caught and logged here
        /// instead of reaching the caller.
        /// </summary>
        public async void OnDisconnected(string integrationId)
        {
            try
            {
                if (_rpcService.TryGetRPC(out IAlarmToWebLink? link))
                {
                    await link.PanelDisconnected(_session.TenantId, _session.AlarmPanelId, _session.HCPartitionId, _session.CustomerId, _session.IntegrationId);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to report disconnect of Alarm Panel {IntegrationId}", integrationId);
            }
        }

        /// <summary>
        /// Sends the same disconnect message as OnDisconnected, but any exception from the link
        /// propagates to the awaiting caller.
        /// </summary>
        public async Task StopTracking()
        {
            if (_rpcService.TryGetRPC(out IAlarmToWebLink? link))
            {
                await link.PanelDisconnected(_session.TenantId, _session.AlarmPanelId, _session.HCPartitionId, _session.CustomerId, _session.IntegrationId);
            }
        }

        /// <summary>
        /// Sends the connected message without the refresh and sync that OnAuthorized performs
        /// first.
        /// </summary>
        public async Task StartTracking()
        {
            if (_rpcService.TryGetRPC(out IAlarmToWebLink? link))
            {
                await link.PanelConnected(_session.TenantId, _session.AlarmPanelId, _session.HCPartitionId, _session.CustomerId, _session.IntegrationId);
            }
        }

        public async Task Synchronize()
        {
            var context = await _dbLocator.LocateDatabase(_session.TenantId);

            await _dataManager.SyncPanelAsync(context, _session.IntegrationId, _session.SecurityBase.PartitionManager.Partitions);
        }

        public async Task Refresh()
        {
            // populate metadata on system from know installer access code
            _session.SecurityBase.SystemManager.Refresh(_session.SecurityBase.InstallerCredentials);
            // These reads all use the installer credentials, not the master code.
            RefreshPartition();
            RefreshZone();
            await RefreshAccessCode();
            await RefreshVirtualKeypadAsync();
        }

        /// <summary>
        /// Sent straight to the web link with the values joined by pipes, so "a" and "b" give
        /// "a|b"; nothing is sent without a link.
        /// </summary>
        public async Task PanelNotification(string stateId, params string[] vals)
        {
            if (_rpcService.TryGetRPC(out IAlarmToWebLink? link))
            {
                await link.ProcessNotification(_session.TenantId, _session.HCPartitionId, _session.CustomerId, new AlarmEvent
                {
                    UTCTime = DateTime.UtcNow,
                    StateId = stateId,
                    StateVal = string.Join("|", vals),
                    AlarmPanelId = _session.AlarmPanelId
                });
            }
        }

        public async Task TriggerAlarmPanel(int alarmPanelId, AlarmPanelTriggers status)
        {
            if (!_rpcService.TryGetRPC(out IAlarmToWebLink? link))
                return;

            await link.TriggerAlarmPanel(_session.TenantId, alarmPanelId, status);
        }

        public void RefreshPartition()
        {
            // The partition list is refreshed first so the loop sees the current set. A failure on
            // one partition is logged and the loop continues, but a failure of this list refresh
            // propagates.
            _session.SecurityBase.PartitionManager.Refresh(_session.SecurityBase.InstallerCredentials);
            if (_session.SecurityBase.PartitionManager.Partitions.Length > 0)
            {
                foreach (var partition in _session.SecurityBase.PartitionManager.Partitions)
                {
                    try
                    {
                        IRequestResult result = partition.Refresh(_session.SecurityBase.InstallerCredentials);

                        _logger.LogDebug("Partition {0} is refreshed: {1}", partition.SystemIndex, result.ResultDescription);
                    }
                    catch (InteractiveSdkException iSdkEx)
                    {
                        _logger.LogError("{0} : Partition {1}", iSdkEx.SdkRequestResult.ResultDescription, partition.SystemIndex);
                    }
                }
            }
        }

        public async Task PartitionNotification(uint partitionIndex, string stateId, params string[] vals)
        {
            var context = await _dbLocator.LocateDatabase(_session.TenantId);
            // The pattern test also rejects null, so a partition index with no database row for
            // this panel drops the notification silently.
            if (await _dataManager.GetAlarmPartitionAsync(context, ((AlarmPanel)_session.AlarmPanel).Id, (int)partitionIndex) is not AlarmPartition partition)
                return;

            // Unlike PanelNotification, the event goes through the session rather than straight to
            // the web link.
            await _session.ProcessEventAsync(
                    new AlarmEvent
                    {
                        AlarmPanelId = _session.AlarmPanelId,
                        AlarmPartitionId = partition.Id,
                        StateId = stateId,
                        StateVal = string.Join("|", vals),
                        UTCTime = System.DateTime.UtcNow
                    }
                );
        }

        public async Task TriggerAlarmPartition(int partitionIndex, AlarmPartitionTriggers status, AlarmSource[] alarmTypes)
        {
            if (!_rpcService.TryGetRPC(out IAlarmToWebLink? link))
                return;

            await link.TriggerAlarmPartition(_session.TenantId, _session.AlarmPanelId, partitionIndex, status, alarmTypes);
        }

        /// <summary>
        /// Reads each partition's zone list, then each zone's attributes and state. A failing zone
        /// is logged and the next zone is tried; a failing zone list is logged and that partition
        /// is skipped.
        /// </summary>
        public void RefreshZone()
        {
            // Refresh Zone Managers 
            if (_session.SecurityBase.PartitionManager.Partitions.Length > 0)
            {
                foreach (var partition in _session.SecurityBase.PartitionManager.Partitions)
                {
                    try
                    {
                        partition.ZoneManager.Refresh(_session.SecurityBase.InstallerCredentials);

                        foreach (var zone in partition.ZoneManager.Zones)
                        {
                            try
                            {
                                zone.Attributes.Refresh(_session.SecurityBase.InstallerCredentials);
                                IRequestResult result = zone.Refresh(_session.SecurityBase.InstallerCredentials);

                                _logger.LogDebug("Partition {0} zone {1} is refreshed: {2}", partition.SystemIndex, zone.SystemIndex, result.ResultDescription);
                            }
                            catch (InteractiveSdkException iSdkEx)
                            {
                                _logger.LogError("{0} : Partition {1}, Zone {2} ", iSdkEx.SdkRequestResult.ResultDescription, partition.SystemIndex, zone.SystemIndex);
                            }
                        }
                    }
                    catch (InteractiveSdkException iSdkEx)
                    {
                        _logger.LogError("{0} : Partition {1}", iSdkEx.SdkRequestResult.ResultDescription, partition.SystemIndex);
                    }
                }
            }
        }

        public async Task ZoneNotification(uint zoneIndex, string stateId, params string[] vals)
        {
            var context = await _dbLocator.LocateDatabase(_session.TenantId);
            // The zone is looked up by panel id and zone index; an index with no database row
            // drops the notification silently.
            if (await _dataManager.GetAlarmZoneAsync(context, ((AlarmPanel)_session.AlarmPanel).Id, (int)zoneIndex) is not AlarmZone zone)
                return;

            await _session.ProcessEventAsync(
                    new AlarmEvent
                    {
                        AlarmPanelId = _session.AlarmPanelId,
                        AlarmZoneId = zone.Id,

                        StateId = stateId,
                        StateVal = string.Join("|", vals),
                        UTCTime = DateTime.UtcNow
                    }
                );
        }

        public async Task TriggerAlarmZone(int zoneIndex, AlarmZoneTriggers status, AlarmSource[] alarmTypes)
        {
            if (!_rpcService.TryGetRPC(out IAlarmToWebLink? link))
                return;

            await link.TriggerAlarmZone(_session.TenantId, _session.AlarmPanelId, zoneIndex, status, alarmTypes);
        }

        /// <summary>
        /// Uses the tenant and panel ids passed in, not those of the session.
        /// </summary>
        public async Task KeypadDisplaying(Guid tenantId, int alarmPaneId, string msg)
        {
            if (!_rpcService.TryGetRPC(out IAlarmToWebLink? link))
                return;
            await link.UpdateKeypadText(tenantId, alarmPaneId, msg);
        }

        public async Task RefreshVirtualKeypadAsync()
        {
            var context = await _dbLocator.LocateDatabase(_session.TenantId);
            // This lookup is outside the try, so a failure here or a missing panel record
            // propagates instead of being logged.
            var panel = await _dataManager.GetAlarmPanelAsync(context, _session.IntegrationId);
            var credential = _session.CreateAccessCredential(panel.MasterCode);

            try
            {
                // Get the Virtual keypad manager
                IVirtualKeypadManager virtualKeypadManager = _session.SecurityBase.SystemManager.VirtualKeypadManager;
                virtualKeypadManager.Refresh(credential);
                virtualKeypadManager.NumberOfSupportedVirtualKeypads(VirtualKeypadType.TwoLineMasterQwerty, out uint deviceCount);

                // Create the Virtual keypad
                virtualKeypadManager.CreateVirtualKeypad(VirtualKeypadType.TwoLineMasterQwerty, out IVirtualKeypad virtualKeypad);
                // Keypad 1 is configured in transparent mode. Any failure leaves the session's
                // keypad manager unset and is logged.
                virtualKeypad.Configure(1, VirtualKeypadMode.TransparentMode);
                // Assigned only after Configure succeeds, so on any failure the session keeps its
                // previous keypad manager.
                _session.VirtualKeypadManager = virtualKeypadManager;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to set up virtual keypad on Alarm Panel {IntegrationId}", _session.IntegrationId);
                return;
            }
        }
    }
}
