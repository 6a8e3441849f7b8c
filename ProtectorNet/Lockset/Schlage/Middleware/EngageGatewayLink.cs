/*
 * Maps gateway references to live websocket sessions held by the websocket manager and forwards
 * REST-style requests (method, route and an optional body) over those sessions. These requests
 * read link lists, lock status, device info and logs, and push lock control, configuration and
 * names. A newly added lock goes through a chain of timers. Every 10 seconds the link list is
 * polled until the lock reports connected, and then its clock and config are written using the
 * site's time zone. 60 seconds later a database download is queued through the session's
 * DbDirector. Tenant databases are opened per call, and a shared disconnecting flag is raised by
 * Disconnect and lowered by AllowConnections.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using StreamJsonRpc;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using System.Timers;
using Timer = System.Timers.Timer;
using Newtonsoft.Json;

namespace ProtectorNet.Lockset.Schlage.Middleware
{
    /// <summary>
    /// Keeps no per-gateway state of its own: each call looks the session up by reference in the
    /// manager's socket map, so every result reflects whichever gateways are connected at that
    /// moment.
    /// </summary>
    class EngageGatewayLink : IEngageGatewayLink
    {
        private readonly ILogger<EngageGatewayLink> _logger;

        private readonly IWebsocketManager _manager;
        /// <summary>
        /// Set to true only by Disconnect and back to false only by AllowConnections;
        /// ConnectionLocked reports it, and no other member of this class reads it.
        /// </summary>
        private bool _disconnecting;
        private readonly ITenantDatabaseLocator _databaseLocator;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly ICredentialConverter _encryptor;


        public EngageGatewayLink(
            ILogger<EngageGatewayLink> logger,
            ICredentialConverter encryptor,
            IWebsocketManager manager,
            ITenantDatabaseLocator databaseLocator,
            IMultiTenantConfigurationManager multiTenantConfigurationManager
            )
        {
            _manager = manager;
            _databaseLocator = databaseLocator;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _encryptor = encryptor;
            _disconnecting = false;
            _logger = logger;
        }

        /// <summary>
        /// The 10-second polling timer starts before the session check, so polling begins even when
        /// the gateway has no session yet. Because the method returns void, callers cannot await
        /// the DbDirector add, and its failures surface only in the log.
        /// </summary>
        public async void OnAddEdgeDevice(SchlageLock door, SchlageGateway gateway, Guid tenantId)
        {
            System.Timers.Timer _timer = new System.Timers.Timer();
            // 10000 ms is 10 seconds; with AutoReset true the timer keeps firing until
            // PostAddEdgeDeviceHandler stops it once the lock shows as connected.
            _timer.Interval = 10000;
            // The lambda captures the timer itself so that the handler can stop the very timer
            // that called it.
            _timer.Elapsed += (sender, e) => PostAddEdgeDeviceHandler(_timer, door, gateway, tenantId);
            _timer.AutoReset = true;
            _timer.Enabled = true;
            GatewaySession session;
            //Check whether the Gateway is Connected or not
            if (!TryGetSession(gateway.DeviceReference, out session))
                return;

            try
            {
                //add Lockset to DbDirector list
                await session.DbDirector.AddLockset(door);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to Add Schlage Lockset to DbDirector");
            }
        }
        /// <summary>
        /// Returns null when the gateway has no session; otherwise returns the gateway's raw string
        /// reply for this link's download status, unparsed.
        /// </summary>
        public async Task<string> GetLocksetSbStatus(string linkId, string gatewayRef)
        {
            GatewaySession session;
            //Check whether the Gateway is Connected or not
            if (!TryGetSession(gatewayRef, out session))
                return null;

            return await session.SendRequest<string>(HttpMethod.Get, $"/edgeDevices/{linkId}/dbDownloadStatus ");
        }


        /// <summary>
        /// Runs on every 10-second tick from OnAddEdgeDevice. It fetches the link list and takes
        /// the entry whose LinkId matches the lock. Only when that entry's LinkCommStatus is
        /// exactly "connected" does it stop polling, write the clock and config, and arm the
        /// 60-second download timer. Any exception is logged and the timer keeps firing, so the
        /// next tick tries again.
        /// </summary>
        public async Task PostAddEdgeDeviceHandler(Timer timer, SchlageLock door, SchlageGateway gateway, Guid tenantId)
        {
            bool connected = false;
            timer.Stop();
            try
            {
                // Passes the gateway's SerialNumberLong as the reference, which is the key used in
                // the manager's socket map.
                GatewayLinkListResponse result = await LinkList(tenantId, gateway.SerialNumberLong);


                // LinkList yields null when the gateway has no session, so this check keeps
                // polling quietly until the gateway reconnects.
                if (result?.LinkList != null)
                {
                    // First throws when no entry has this LinkId; the catch below logs it and
                    // polling continues on the next tick.
                    GatewayLinkListResponseBody? deviceStatus = result.LinkList.Where(e => e.LinkId == door.LinkId).First();

                    if (deviceStatus?.LinkCommStatus == "connected")
                    {

                        connected = true;
                        await UpdateLockTime(door, gateway, tenantId);


                        // Second stage: 60000 ms (60 seconds) later the database download is
                        // queued. AutoReset is true, but PostEdgeDeviceConnectionHandler stops the
                        // timer on its first tick, so the download is queued only once.
                        System.Timers.Timer _timer = new System.Timers.Timer();
                        _timer.Interval = 60000;
                        _timer.Elapsed += (sender, e) => PostEdgeDeviceConnectionHandler(_timer, door, gateway, tenantId);
                        _timer.AutoReset = true;
                        _timer.Enabled = true;
                    }
                }


            }

            catch (Exception ex)
            {
                // Only the stack trace text is logged, without the exception message.
                _logger.LogError(ex.StackTrace);

            }
            finally
            {
                if (!connected) timer.Start();
            }
        }
        /// <summary>
        /// Stops its own timer before queuing, so an exception while queuing is logged but not
        /// retried. The DatabaseUpdateResponse from QueueDatabaseUpdate is not inspected here.
        /// </summary>
        public async Task PostEdgeDeviceConnectionHandler(Timer timer, SchlageLock door, SchlageGateway gateway, Guid tenantId)
        {
            try
            {
                timer.Stop();
                await QueueDatabaseUpdate(door);



            }

            catch (Exception ex)
            {
                _logger.LogError(ex.StackTrace);

            }
        }

        /// <summary>
        /// Builds a lock config from the gateway's stored settings plus the site's current local
        /// time, then sends it to the lock's config route through ConfigEdgeDevice. The delays are
        /// cast to uint, and the flags travel as the strings "T" or "F".
        /// </summary>
        public async Task UpdateLockTime(SchlageLock door, SchlageGateway gateway, Guid tenantId)
        {
            var clockTime = "";

            EngageConfigBody configBody = new EngageConfigBody();
            configBody.ADADelay = (uint)gateway.ADADelay;
            configBody.Type = gateway.EdgeDeviceType;
            configBody.RelockTime = (uint)gateway.RelockDelay;
            configBody.DoorPropTime = (uint)gateway.DoorPropDelay;
            configBody.DPSEnable = gateway.DPSAuditEnable ? "T" : "F";
            // The mapping is inverted: SuppressInvalidCardFormatEvents true sends "F", and false
            // sends "T".
            configBody.InvCardAuditEnable = gateway.SuppressInvalidCardFormatEvents ? "F" : "T";
            // The beeper is always enabled, whatever the gateway settings hold.
            configBody.BeeperEnable = "T";

            // The tenant database is opened only to read the site's time zone. It is disposed
            // after the config send finishes, so the context stays open during that request.
            using (var db = await GetDb(tenantId))
            {
                //Timezone code
                Site site = await db.Sites.FilterSoftDeleted().Where(e => e.Id == gateway.SiteId).FirstOrDefaultAsync();
                // Resolves the site's stored standard time zone name to a TimeZoneInfo, which then
                // converts the current UTC time into site-local time.
                var  res = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
                var currentTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, res);
                // Together with the next line this builds a yyyyMMddHHmmss string with zero
                // padding. For example, month 7, day 3 at 2:05:09 gives the four-digit year
                // followed by "0703020509".
                clockTime = currentTime.Year.ToString() + currentTime.Month.ToString().PadLeft(2, '0') + currentTime.Day.ToString().PadLeft(2, '0');
                clockTime = clockTime + currentTime.Hour.ToString().PadLeft(2, '0') + currentTime.Minute.ToString().PadLeft(2, '0') + currentTime.Second.ToString().PadLeft(2, '0');

                configBody.ClockTime = clockTime;


                // The gateway's SerialNumberLong serves as the gateway reference, matching the key
                // that TryGetSession uses.
                await ConfigEdgeDevice(tenantId, gateway.SerialNumberLong, door.LinkId, configBody);

            }
            
        }


        /// <summary>
        /// Returns the upper-cased PanelMacAddress of every socket belonging to the tenant. A null
        /// or empty partitionIds list means all partitions. Sockets with no MAC address are left
        /// out. The work is synchronous even though the method returns a Task.
        /// </summary>
        public async Task<IEnumerable<string>> Connected(Guid tenantId, IEnumerable<int> partitionIds = null)
        {
            return _manager.GetAllSockets().Where(a => a.Value.GetTenantId() == tenantId && (partitionIds == null || partitionIds.Count() == 0 || partitionIds.Contains(a.Value.PartitionId)) && !string.IsNullOrEmpty(a.Value.PanelMacAddress)).Select(a => a.Value.PanelMacAddress.ToUpper()).AsEnumerable();

        }

        /// <summary>
        /// Uses the same tenant and partition filter as Connected but returns the socket keys
        /// (gateway references) and keeps sessions that have no MAC address.
        /// </summary>
        public async Task<IEnumerable<string>> ConnectedAll(Guid tenantId, IEnumerable<int> partitionIds = null)
        {
            return _manager.GetAllSockets().Where(a => a.Value.GetTenantId() == tenantId && (partitionIds == null || partitionIds.Count() == 0 || partitionIds.Contains(a.Value.PartitionId))).Select(a => a.Key).AsEnumerable();
        }

        /// <summary>
        /// Returns false when no socket has this key; otherwise returns the session's
        /// websocket-open flag. tenantId is not consulted.
        /// </summary>
        public async Task<bool> IsGatewayConnectionOpen(Guid tenantId, string gatewayReference)
        {

            if (!_manager.GetAllSockets().Any(e => e.Key == gatewayReference)) return false;

            GatewaySession gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == gatewayReference).Value;

            return gwSession.isWebSocketOpen;
        }


        public async Task TimeoutGateway(Guid tenantId, string gatewayReference, int minutes)
        {

            GatewaySession gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == gatewayReference).Value;
            if (gwSession == null) return;
            // Both branches pass the session's current _timeout value as the second argument, so
            // the session keeps its existing timeout mode while the minutes change.
            if (gwSession._timeout) await gwSession.TimeoutGateway(minutes, true);
            else await gwSession.TimeoutGateway(minutes, false);
        }


        /// <summary>
        /// Dispatches on the exact action strings "Add", "Delete", "Update" and "Get" to the
        /// session's in-memory edge-device status table. Serial numbers are upper-cased so table
        /// keys match whatever case callers use. Any other action returns an empty string.
        /// </summary>
        public async Task<string> GatwaySessionEdgeDeviceStatus(string gatewayReference, string action, string deviceSerialNumber, string currentStatus, string linkId)
        {
            GatewaySession gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == gatewayReference).Value;
            if (gwSession == null) return null;

            switch (action)
            {
                case "Add": return gwSession.AddEdgeDevice(deviceSerialNumber.ToUpper());
                case "Delete": return gwSession.RemoveEdgeDevice(deviceSerialNumber.ToUpper(), linkId);
                case "Update": return gwSession.UpdateEdgeDeviceStatus(deviceSerialNumber.ToUpper(), currentStatus);
                case "Get": return gwSession.GetEdgeDeviceStatus(deviceSerialNumber.ToUpper());
                default: return "";
            }
        }

        /// <summary>
        /// Reads the session's in-memory connection flag for the link rather than asking the
        /// gateway.
        /// </summary>
        public async Task<bool> GatewaySessionEdgeDeviceConnectionStatus(string gatewayReference, string linkId)
        {
            GatewaySession gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == gatewayReference).Value;
            if (gwSession == null) return false;

            return gwSession.GetEdgeDeviceConnection(linkId);
        }
        /// <summary>
        /// A session can exist without being commissioned; this returns true only when the session
        /// exists and isCommisioned reports true.
        /// </summary>
        public async Task<bool> IsGatewayConnected(Guid tenantId, string gatewayReference)
        {

            if (!_manager.GetAllSockets().Any(e => e.Key == gatewayReference)) return false;

            KeyValuePair<string, GatewaySession> gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == gatewayReference);

            return gwSession.Value?.isCommisioned() ?? false;

        }
        /// <summary>
        /// Override state lives in the session's memory, not in the database; an unknown gateway
        /// reads as not overridden.
        /// </summary>
        public async Task<bool> GetLocksetOverrideStatus(Guid tenantId, string gatewayReference, string linkId)
        {
            if (!_manager.GetAllSockets().Any(e => e.Key == gatewayReference)) return false;

            GatewaySession gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == gatewayReference).Value;

            return gwSession.GetLockOverrideStatus(linkId);
        }

        /// <summary>
        /// Does nothing when the gateway has no session, so the flag is simply not recorded.
        /// </summary>
        public async Task SetLocksetOverrideStatus(Guid tenantId, string gatewayReference, string linkId, bool overrideStatus)
        {
            if (!_manager.GetAllSockets().Any(e => e.Key == gatewayReference)) return;

            GatewaySession gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == gatewayReference).Value;

            gwSession.SetLockOverrideStatus(linkId, overrideStatus);
        }

        /// <summary>
        /// True only while a connected session is waiting for a response to a database change.
        /// </summary>
        public async Task<bool> IsGatewayWaitingForDB(string gatewayReference)
        {

            if (!_manager.GetAllSockets().Any(e => e.Key == gatewayReference)) return false;

            KeyValuePair<string, GatewaySession> gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == gatewayReference);

            return gwSession.Value?.waitingForDBChangeResponse() ?? false;

        }
        public async Task<bool> ConnectionLocked()
        {
            return _disconnecting;
        }

        public async Task AllowConnections()
        {
            _disconnecting = false;
        }

        /// <summary>
        /// Returns null when the gateway has no session; otherwise returns the gateway's scan list.
        /// </summary>
        public async Task<ScanGatewayResponse> ScanList(Guid tenantId, string gatewayReference)
        {
            GatewaySession session;
            //Check whether the Gateway is Connected or not
            if (!TryGetSession(gatewayReference, out session))
                return null;

            return await session.SendRequest<ScanGatewayResponse>(HttpMethod.Get, "/gateway/scanList");
        }
        /// <summary>
        /// Like the other thin wrappers below, this goes through the private SendRequest, which
        /// returns null for these reference types when the gateway is not connected.
        /// </summary>
        public async Task<GatewayLinkListResponse> LinkList(Guid tenantId, string gatewayReference)
        {
            return await SendRequest<GatewayLinkListResponse>(gatewayReference, HttpMethod.Get, "/edgeDevices/linkList");
        }
        public async Task<GatewayDeviceInfoResponse> GatewayDeviceInfo(Guid tenantId, string gatewayReference)
        {
            return await SendRequest<GatewayDeviceInfoResponse>(gatewayReference, HttpMethod.Get, "/gateway/deviceInfo");
        }

        public async Task<LocksetDateTimeInfoResponse> LocksetDateTimeInfo(string linkId, string gatewayReference)
        {
            return await SendRequest<LocksetDateTimeInfoResponse>(gatewayReference, HttpMethod.Get, $"/edgeDevices/{linkId}/time");
        }
        public async Task<AddingEdgeDeviceToGatewayResponse> PostEdgeDevice(Guid tenantId, string gatewayReference, string deviceId)
        {
            // Links a new lock by posting its device id in the body; the reply describes the added
            // device.
            return await SendRequest<AddingEdgeDeviceToGatewayResponse>(gatewayReference, HttpMethod.Post, $"/edgeDevices", new { DeviceId = deviceId });

        }
        public async Task<string> UnlinkEdgeDevice(Guid tenantId, string gatewayReference, string linkId)
        {
            return await SendRequest<string>(gatewayReference, HttpMethod.Delete, $"/edgeDevices/{linkId}");
        }

        public async Task<string> EditEdgeDeviceName(Guid tenantId, string gatewayReference, string linkId, string newName)
        {
            GatewaySession session;
            //Check whether the Gateway is Connected or not
            if (!TryGetSession(gatewayReference, out session))
                return null;
            // Only Name is placed inside Config, so this request body carries no other config
            // fields.
            return await session.SendRequest<string>(HttpMethod.Put, $"/edgeDevices/{linkId}/config", new { Config = new { Name = newName } });
        }
        public async Task<EdgeDeviceParams> GetEdgeDeviceParams(Guid tenantId, string gatewayReference, string linkId)
        {
            return await SendRequest<EdgeDeviceParams>(gatewayReference, HttpMethod.Get, $"/edgeDevices/{linkId}/params");
        }


        /// <summary>
        /// Logs the link id and the full serialized request before sending. The reply is requested
        /// as EdgeDeviceParams but not returned, so callers learn only of success or a thrown
        /// exception.
        /// </summary>
        public async Task ConfigEdgeDevice(Guid tenantId, string gatewayReference, string linkId, EngageConfigBody requestBody)
        {
            _logger.LogInformation("Sending to Lock Config " + linkId);
            _logger.LogInformation(JsonConvert.SerializeObject( new EngageConfigRequest { Config = requestBody }));
            await SendRequest<EdgeDeviceParams>(gatewayReference, HttpMethod.Put, $"/edgeDevices/{linkId}/config", new EngageConfigRequest { Config = requestBody });
        }

        public async Task ConfigGateway(Guid tenantId, string gatewayReference, EngageGatewayConfig requestBody)
        {
            // Writes the gateway config route with a block that carries only GatewayConfig;
            // ConfigGatewayDeviceFirmware uses the same route with only a firmware list.
            await SendRequest<string>(gatewayReference, HttpMethod.Put, $"/gateway/config", new EngageGatewayConfigRequest
            {
                ConfigBlock = new EngageGatewayConfigurationBlock
                {
                    GatewayConfig = requestBody
                }
            });
        }

        public async Task ConfigGatewayDeviceFirmware(Guid tenantId, string gatewayReference, EdgeDeviceFirmwareUpdateConfig requestBody)
        {

            // The single firmware setting is wrapped in a one-element list, which is the shape
            // EdgeDeviceFirmwareConfig takes.
            await SendRequest<string>(gatewayReference, HttpMethod.Put, $"/gateway/config", new EngageGatewayConfigRequest
            {
                ConfigBlock = new EngageGatewayConfigurationBlock
                {
                    EdgeDeviceFirmwareConfig = new List<EdgeDeviceFirmwareUpdateConfig>() { requestBody }
                }
            });
        }
        public async Task<EdgeDeviceStatus> GetLockStatus(Guid tenantId, string gatewayReference, string linkId)
        {
            return await SendRequest<EdgeDeviceStatus>(gatewayReference, HttpMethod.Get, $"/edgeDevices/{linkId}/lockStatus");
        }

        /// <summary>
        /// For each serial number, builds the socket key by prefixing the zeros string, then merges
        /// that session's in-memory edge-device status map into one dictionary. Dictionary.Add
        /// throws if two sessions report the same key. No request goes to any gateway.
        /// </summary>
        public async Task<Dictionary<string, string>> SendLockStatus(Guid tenantId, List<string> serialNumbers)
        {
            String zeros = "0000000000000000";
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (var item in serialNumbers)
            {
                GatewaySession gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == zeros + item).Value;
                if (gwSession == null) continue;
                ConcurrentDictionary<string, string> dict = gwSession.GetAllEdgeDeviceStatus();
                foreach (var d in dict)
                {
                    result.Add(d.Key, d.Value);
                }
            }
            return result;
        }

        public async Task<AllEdgeDeviceStatus> GetAllLockStatus(Guid tenantId, string gatewayReference)
        {
            return await SendRequest<AllEdgeDeviceStatus>(gatewayReference, HttpMethod.Get, $"/edgeDevices/lockStatus");
        }


        /// <summary>
        /// The value "clrOverride" is never sent; it is rewritten to "secure" on the caller's own
        /// requestBody before sending, and overrideFlag records that this happened. Exceptions are
        /// logged by message only and then rethrown.
        /// </summary>
        public async Task EdgeDeviceLockControl(Guid tenantId, string gatewayReference, string linkId, EngageLockState requestBody)
        {
            try
            {
                bool overrideFlag = false;
                if (requestBody.NextLockState == "clrOverride")
                {
                    overrideFlag = true;
                    requestBody.NextLockState = "secure";
                }

                await SendRequest<string>(gatewayReference, HttpMethod.Put, $"/edgeDevices/{linkId}/lockControl", new EngageLockControl
                {
                    LockControl = new EngageLockControlBody
                    {
                        LockState = requestBody
                    }
                });

                if (overrideFlag)
                {
                    // Finds the tenant by the gateway reference with its leading '0' characters
                    // stripped, then reads the lock row for that gateway and link.
                    TenantConfig t = _multiTenantConfigurationManager.GetTenantConfigByMAC(gatewayReference.TrimStart('0'));
                    using (var db = await GetDb(t.Id))
                    {
                        var edgeDevice = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.GatewaySerialNumber == gatewayReference && e.LinkId == linkId).FirstOrDefaultAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"EdgeDeviceLockControl threw exception: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Each dictionary key's text before its first ':' is the gateway reference, and the value
        /// is the link id. Mode Unlock sends frozenPassage, Lockdown sends frozenSecure, and every other
        /// mode sends secure, all marked as overrides. The calls are started without being awaited,
        /// so this method returns before the gateways reply and their exceptions do not reach it.
        /// </summary>
        public async Task OverrideDoors(Guid tenantId, Dictionary<string, string> schlageOverrideDoors, OverrideTypes type, DoorTimeZoneMode mode)
        {

            foreach (var item in schlageOverrideDoors)
            {
                if (mode == DoorTimeZoneMode.Unlock)
                {
                    EdgeDeviceLockPulseControl(tenantId, item.Key.Split(":")[0], item.Value, new EngageLockState { NextLockState = "frozenPassage" }, true);
                }
                else if (mode == DoorTimeZoneMode.Lockdown)
                {
                    EdgeDeviceLockPulseControl(tenantId, item.Key.Split(":")[0], item.Value, new EngageLockState { NextLockState = "frozenSecure" }, true);
                }
                else
                {
                    EdgeDeviceLockPulseControl(tenantId, item.Key.Split(":")[0], item.Value, new EngageLockState { NextLockState = "secure" }, true);
                }

            }

        }

        /// <summary>
        /// Reads the current override flag first and records the new flag before sending the
        /// command. If anything fails, the catch restores the old flag and rethrows, so the
        /// in-memory flag changes only when the send succeeds. The pulse body carries only
        /// NextLockState.
        /// </summary>
        public async Task EdgeDeviceLockPulseControl(Guid tenantId, string gatewayReference, string linkId, EngageLockState requestBody, bool isOverride = false)
        {
            using (var db = await GetDb(tenantId))
            {
                // Captured before the try so that the catch block can restore this value.
                bool currentOverrideFlag = await GetLocksetOverrideStatus(tenantId, gatewayReference, linkId);
                try
                {
                    bool overrideFlag = false;

                    // As in EdgeDeviceLockControl, "clrOverride" becomes "secure" on the caller's
                    // object before it is sent.
                    if (requestBody.NextLockState == "clrOverride")
                    {
                        overrideFlag = true;
                        requestBody.NextLockState = "secure";
                    }

                    await SetLocksetOverrideStatus(tenantId, gatewayReference, linkId, isOverride);

                    await SendRequest<string>(gatewayReference, HttpMethod.Put, $"/edgeDevices/{linkId}/lockControl", new EngageLockPulseControl
                    {
                        LockControl = new EngageLockPulseControlBody
                        {
                            LockState = new EngageLockPulseState
                            {
                                NextLockState = requestBody.NextLockState
                            }
                        }
                    });
                    if (overrideFlag)
                    {
                        // Finds the tenant by the reference with its leading '0' characters
                        // stripped, then reads the lock row through the context opened above.
                        TenantConfig t = _multiTenantConfigurationManager.GetTenantConfigByMAC(gatewayReference.TrimStart('0'));
                        var edgeDevice = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.GatewaySerialNumber == gatewayReference && e.LinkId == linkId).FirstOrDefaultAsync();
                    }
                }
                catch (Exception ex)
                {
                    await SetLocksetOverrideStatus(tenantId, gatewayReference, linkId, currentOverrideFlag);
                    _logger.LogError(ex, "EdgeDeviceLockPulseControl failed for gateway {GatewayReference}, linkId {LinkId}", gatewayReference, linkId);
                    throw;
                }
            }

        }

        /// <summary>
        /// Returns at once when the gateway has no session; otherwise waits on the session for the
        /// named event, with no timeout given from here. Exceptions propagate unchanged.
        /// </summary>
        public async Task WaitRequest(string Event, string gatewayReference)
        {

            GatewaySession session;
            //Check whether the Gateway is Connected or not
            if (!TryGetSession(gatewayReference, out session))
                return;
            try
            {
                await session.WaitForEvent(Event);
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// Same as WaitRequest, except that it uses the session's newer wait with a 30-second
        /// limit.
        /// </summary>
        public async Task WaitRequestNew(string Event, string gatewayReference)
        {
            GatewaySession session;
            //Check whether the Gateway is Connected or not
            if (!TryGetSession(gatewayReference, out session))
                return;
            try
            {
                await session.WaitForEventNew(Event, TimeSpan.FromSeconds(30));
            }
            catch (Exception ex)
            {
                throw;
            }
        }



        /// <summary>
        /// Raises the disconnecting flag first, then closes every socket one after another, across
        /// all tenants.
        /// </summary>
        public async Task Disconnect()
        {
            _disconnecting = true;
            foreach (var session in _manager.GetAllSockets())
                await session.Value.CloseSocket();
        }

        /// <summary>
        /// Closes one gateway's socket; an unknown reference is ignored.
        /// </summary>
        public async Task DisconnectGateway(string gatewayReference)
        {
            GatewaySession session;
            //Check whether the Gateway is Connected or not
            if (!TryGetSession(gatewayReference, out session))
                return;
            await session.CloseSocket();
        }

        public async Task DisconnectAllGateways(Guid tenantId)
        {
            // Copies the sessions into a list first, so the loop walks a fixed snapshot while
            // sockets close.
            List<GatewaySession> gwSessions = _manager.GetAllSockets().Select(e => e.Value).ToList();

            foreach (var session in gwSessions)
            {
                if (session.GetTenantId() == tenantId)
                    await session.CloseSocket();
            }
        }

        public async Task<string> GatewayLog(string gatewayReference)
        {
            return await SendRequest<string>(gatewayReference, HttpMethod.Get, "/gateway/GatewayAudit.log");
        }


        /// <summary>
        /// Clears this lock's queued database updates on its gateway's DbDirector; the gateway is
        /// found through the lock's GatewaySerialNumber.
        /// </summary>
        public async Task ClearDatabaseUpdates(SchlageLock lockset)
        {
            GatewaySession session;
            //Check whether the Gateway is Connected or not
            if (!TryGetSession(lockset.GatewaySerialNumber, out session))
                return;

            await session.DbDirector.ClearAsync(lockset);
        }

        /// <summary>
        /// Always returns a response rather than throwing. A missing session adds "Gateway Not
        /// Found". A ValidationErrorException replaces Errors with its messages, or with null if it
        /// carries no results. Any other exception is logged and its message appended. On success,
        /// UpdateId and the current queue length are filled in.
        /// </summary>
        public async Task<DatabaseUpdateResponse> QueueDatabaseUpdate(SchlageLock lockset)
        {

            DatabaseUpdateResponse res = new DatabaseUpdateResponse { Errors = new List<string>()};
            GatewaySession session;
            //Check whether the Gateway is Connected or not
            if (!TryGetSession(lockset.GatewaySerialNumber, out session))
            {
                res.Errors.Add("Gateway Not Found");
                return res;

            }
            try

            {
                var updated = await session.DbDirector.UpdateAsync(lockset);
                res.UpdateId = updated.Id;
                res.Queue = session.DbDirector.QueueLength;
            }
            catch (ValidationErrorException ex)
            {

                res.Errors = ex.ValidationResults?.Select(e => e.ErrorMessage).ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to Queue Database Update for {0}", lockset.Name);
                res.Errors.Add(ex.Message);

            }

            return res;

        }

        /// <summary>
        /// Returns null unless the gateway is connected, its director has an active update, and
        /// TryGetActiveDevice yields a context. Otherwise it combines the active update's ids and
        /// start time with the context's progress figures.
        /// </summary>
        public async Task<ActiveDatabase> GetActiveDatabaseUpdate(string gatewayReference)
        {
            GatewaySession session;
            //Check whether the Gateway is Connected or not
            if (!TryGetSession(gatewayReference, out session))
                return null;
            SchlageDbUpdateContext context = null;

            if (session.DbDirector.Active == null || !session.DbDirector.TryGetActiveDevice(out context)) return null;

            return new ActiveDatabase
            {
                LockId = session.DbDirector.Active.LockId,
                StartedOn = session.DbDirector.Active.CreatedOn,
                UpdateId = session.DbDirector.Active.Id,
                Status = context?.Status ?? DbDownloadStatus.none,
                DownloadPercent = context.DownloadPercent,
                ProcessPercent = context.ProcessPercent,
            };
        }

        /// <summary>
        /// Looks up by exact key in the manager's socket map; every gateway-specific method in this
        /// class starts here.
        /// </summary>
        private bool TryGetSession(string serialNumber, out GatewaySession session) => _manager.GetAllSockets().TryGetValue(serialNumber, out session);

        /// <summary>
        /// Returns default(T) when the gateway is not connected, so callers see null for reference
        /// types. Exceptions from the session's request propagate to the caller.
        /// </summary>
        private async Task<T> SendRequest<T>(string serialNumber, HttpMethod method, string route, object body = null)
        {
            GatewaySession session;
            //Check whether the Gateway is Connected or not
            if (!TryGetSession(serialNumber, out session))
                return default;
            try
            {

                return await session.SendRequest<T>(method, route, body);
            }
            catch (Exception ex)
            {
                throw;
            }



        }

        /// <summary>
        /// Every context handed out here has UseChangeTracker set to false; the methods in this
        /// class only read through it and then dispose it.
        /// </summary>
        private async Task<MainDatabaseContext> GetDb(Guid tenantId)
        {
            var db = await _databaseLocator.LocateDatabase(tenantId);
            db.UseChangeTracker = false;
            return db;
        }
    }


}
