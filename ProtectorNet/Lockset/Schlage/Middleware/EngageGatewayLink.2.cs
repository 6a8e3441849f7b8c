/*
 * Sends requests to lock gateways that are connected over websockets and keeps each lock's
 * credential database in step with the tenant database. Every gateway call builds a
 * ClientGatewayRequest holding a serial, a path, a method and a body. NewEngageRequest finds the
 * matching session in the websocket manager by socket key and sends the request, waits for an
 * event or closes the socket; JSON replies are then deserialized with Newtonsoft. PostCredentials
 * gathers master and access-group cards, encodes and encrypts each one, diffs the result against
 * the stored SchlageLockCredentials rows, saves the diff and PUTs a database block of schedules,
 * auto-unlock and holiday records. Two chained timers carry a newly added device through to its
 * first credential load, and _disconnecting is the only field that changes after construction.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.Schlage.Common.DTO;
using ProtectorNet.Lockset.Schlage.Common.DTO.CredentialDataStructures;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayRequests;
using ProtectorNet.Lockset.Schlage.Common.DTO.GatewayResponses;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Web;
using System.Timers;
using ProtectorNet.Lockset.Schlage.Helpers;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.DateHelpers;
using System;
using ProtectorNet.Db;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lockset.Schlage.Common;
using Newtonsoft.Json.Linq;

namespace ProtectorNet.Lockset.Schlage.Middleware
{
    /// <summary>
    /// Implements IEngageGatewayLink over an IWebsocketManager. Most methods look up the session on
    /// every call by comparing gatewayReference with the socket key, so no session object is held
    /// between calls.
    /// </summary>
    class EngageGatewayLink : IEngageGatewayLink
    {
        private readonly ILogger<EngageGatewayLink> _logger;
        private readonly IWebsocketManager _manager;
        /// <summary>
        /// Set to true by Disconnect and cleared only by AllowConnections. ConnectionLocked reports
        /// it to callers, and no request path in this class reads it before sending.
        /// </summary>
        private bool _disconnecting;
        private readonly ITenantDatabaseLocator _databaseLocator;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        /// <summary>
        /// Used for three jobs: turning a site code and card number into a bit string, converting
        /// between hex strings and byte arrays, and encrypting credential blocks with the site key
        /// in EngageEncryptSiteCodeCardNumber.
        /// </summary>
        private readonly ICredentialConverter _encryptor;

        public EngageGatewayLink(ILogger<EngageGatewayLink> logger, ICredentialConverter encryptor, IWebsocketManager manager, ITenantDatabaseLocator databaseLocator, IMultiTenantConfigurationManager multiTenantConfigurationManager)
        {
            _manager = manager;
            _databaseLocator = databaseLocator;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _encryptor = encryptor;
            _disconnecting = false;
            _logger = logger;
        }

        // adding edge device wait stuff
        public void PostAddEdgeDeviceTimer(SchlageLock door, SchlageGateway gateway, Guid tenantId)
        {
            // Starts a repeating 10-second poll. The lambda captures the timer local, which lets
            // PostAddEdgeDeviceHandler stop and restart this same timer on each tick.
            System.Timers.Timer _timer = new System.Timers.Timer();
            _timer.Interval = 10000;
            _timer.Elapsed += new ElapsedEventHandler((sender, e) => PostAddEdgeDeviceHandler(_timer, door, gateway, tenantId));
            _timer.AutoReset = true;
            _timer.Enabled = true;
        }

        /// <summary>
        /// Each tick stops its own timer first, so a slow LinkList call cannot overlap the next
        /// tick. It then asks the gateway for its link list and takes the entry whose LinkId equals
        /// the door's. If that link reports "connected", a second 60-second timer is started for
        /// the credential load and this timer stays stopped. Otherwise, and also when the call
        /// throws (for example when First finds no matching link), the finally block restarts the
        /// poll, so it retries every 10 seconds.
        /// </summary>
        public async Task PostAddEdgeDeviceHandler(System.Timers.Timer timer, SchlageLock door, SchlageGateway gateway, Guid tenantId)
        {
            bool connected = false;
            timer.Stop();
            try
            {
                var result = await LinkList(tenantId, gateway.SerialNumberLong);
                var deviceStatus = result.LinkList.Where(e => e.LinkId == door.LinkId).First();
                if (deviceStatus.LinkCommStatus == "connected")
                {
                    connected = true;
                    System.Timers.Timer _timer = new System.Timers.Timer();
                    _timer.Interval = 60000;
                    _timer.Elapsed += new ElapsedEventHandler((sender, e) => PostEdgeDeviceConnectionHandler(_timer, door, gateway, tenantId));
                    _timer.AutoReset = true;
                    _timer.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.StackTrace);
            }
            finally
            {
                // connected becomes true only after the follow-up timer exists, so a device that
                // connects hands over to that timer and this poll ends.
                if (!connected) timer.Start();
            }
        }

        /// <summary>
        /// Does its work on the first tick only: the timer is stopped at once and PostCredentials
        /// is started with deleteAll 1 and unlinking false. The lock is therefore asked to replace
        /// its whole user database with the master and access-group credentials.
        /// </summary>
        public async Task PostEdgeDeviceConnectionHandler(System.Timers.Timer timer, SchlageLock door, SchlageGateway gateway, Guid tenantId)
        {
            try
            {
                timer.Stop();
                PostCredentials(door, 1, false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.StackTrace);
            }
        }

        //setting engage gateway time and lock reporting characteristics
        public async Task UpdateLockTime(SchlageLock door, SchlageGateway gateway, Guid tenantId)
        {
            EngageConfigBody configBody = new EngageConfigBody();
            configBody.ADADelay = (uint)gateway.ADADelay;
            configBody.Type = gateway.EdgeDeviceType;
            configBody.RelockTime = (uint)gateway.RelockDelay;
            configBody.DoorPropTime = (uint)gateway.DoorPropDelay;
            configBody.DPSEnable = gateway.DPSAuditEnable ? "T" : "F";
            // This flag is inverted: suppressing invalid-format events sends "F", and any other
            // setting sends "T". DPSEnable follows its flag directly, and the beeper is always
            // sent as enabled.
            configBody.InvCardAuditEnable = gateway.SuppressInvalidCardFormatEvents ? "F" : "T";
            configBody.BeeperEnable = "T";

            // The site comes from the gateway's SiteId, skipping soft-deleted rows. Its TimeZone
            // column holds a standard time-zone name that the helper resolves to a TimeZoneInfo.
            MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId);
            var site = await db.Sites.FilterSoftDeleted().Where(e => e.Id == gateway.SiteId).FirstOrDefaultAsync();
            var siteTimeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
            var currentTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, siteTimeZone);

            string clockTime;
            // Builds a yyyyMMddHHmmss string by hand, padding each part to two digits. For
            // example, month 4, day 3 at 9:05:07 appends "0403" and then "090507" after the
            // four-digit year.
            clockTime = currentTime.Year.ToString() + currentTime.Month.ToString().PadLeft(2, '0') + currentTime.Day.ToString().PadLeft(2, '0');
            clockTime += currentTime.Hour.ToString().PadLeft(2, '0') + currentTime.Minute.ToString().PadLeft(2, '0') + currentTime.Second.ToString().PadLeft(2, '0');
            configBody.ClockTime = clockTime;

            await ConfigEdgeDevice(tenantId, gateway.SerialNumberLong, door.LinkId, configBody);
        }


        // INTERFACE DEFINED BELOW HERE

        public Task<IEnumerable<string>> Connected(Guid tenantId)
        {
            // Returns the keys of every session belonging to the tenant, with leading zeros
            // stripped. A socket key "00001A2B", for example, comes back as "1A2B".
            return Task.FromResult(_manager.GetAllSockets().Where(a => a.Value.GetTenantId() == tenantId).Select(a => a.Key.TrimStart('0')).AsEnumerable());
        }

        /// <summary>
        /// tenantId plays no part here; gatewayReference must equal the full socket key. Both
        /// branches pass the session's own _timeout flag back as the second argument, so the
        /// session keeps whatever timeout mode it already has.
        /// </summary>
        public async Task TimeoutGateway(Guid tenantId, string gatewayReference, int minutes)
        {
            GatewaySession gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == gatewayReference).Value;
            if (gwSession == null) return;
            if (gwSession._timeout)
                await gwSession.TimeoutGateway(minutes, true);
            else
                await gwSession.TimeoutGateway(minutes, false);
            return;
        }

        /// <summary>
        /// Forwards an edge-device bookkeeping action to the gateway's session. The device serial
        /// is upper-cased first, so callers may pass it in any case. The method returns null when
        /// no session has the key and an empty string for an action name outside the four exact,
        /// case-sensitive labels, so "add" falls to the default.
        /// </summary>
        public async Task<string> GatwaySessionEdgeDeviceStatus(string gatewayReference, string action, string deviceSerialNumber, string currentStatus, string linkId)
        {
            GatewaySession gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == gatewayReference).Value;
            if (gwSession == null) return null;
            switch (action)
            {
                case "Add":
                    return gwSession.AddEdgeDevice(deviceSerialNumber.ToUpper());
                case "Delete":
                    return gwSession.RemoveEdgeDevice(deviceSerialNumber.ToUpper(), linkId);
                case "Update":
                    return gwSession.UpdateEdgeDeviceStatus(deviceSerialNumber.ToUpper(), currentStatus);
                case "Get":
                    return gwSession.GetEdgeDeviceStatus(deviceSerialNumber.ToUpper());
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns false both when no session has the key and when the session reports the link as
        /// not connected.
        /// </summary>
        public async Task<bool> GatewaySessionEdgeDeviceConnectionStatus(string gatewayReference, string linkId)
        {
            GatewaySession gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == gatewayReference).Value;
            if (gwSession == null) return false;
            return gwSession.GetEdgeDeviceConnection(linkId);
        }

        /// <summary>
        /// A gateway counts as connected only when a session exists and has finished commissioning;
        /// an open socket alone is not enough. tenantId is not used in the lookup.
        /// </summary>
        public async Task<bool> IsGatewayConnected(Guid tenantId, string gatewayReference)
        {
            GatewaySession gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == gatewayReference).Value;
            return gwSession != null && gwSession.isCommisioned();
        }

        public async Task<bool> IsGatewayWaitingForDB(string gatewayReference)
        {
            GatewaySession gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == gatewayReference).Value;
            return gwSession.waitingForDBChangeResponse();
        }

        public async Task<bool> ConnectionLocked()
        {
            return _disconnecting;
        }

        /// <summary>
        /// Clears the flag that Disconnect sets, so ConnectionLocked reports false again.
        /// </summary>
        public async Task AllowConnections()
        {
            _disconnecting = false;
        }

        /// <summary>
        /// Sends a GET to /gateway/scanList and deserializes the raw reply text straight into
        /// ScanGatewayResponse. The gateway's JSON member names therefore have to match that type's
        /// mapping.
        /// </summary>
        public async Task<ScanGatewayResponse> ScanList(Guid tenantId, string gatewayReference)
        {
            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = "/gateway/scanList",
                Method = "GET",
                Body = "",
            };
            var result = await NewEngageRequest(request);
            ScanGatewayResponse output = JsonConvert.DeserializeObject<ScanGatewayResponse>(result);
            return output;
        }

        /// <summary>
        /// The LinkList entries of this reply carry the LinkId and LinkCommStatus values that the
        /// add-device poll reads.
        /// </summary>
        public async Task<GatewayLinkListResponse> LinkList(Guid tenantId, string gatewayReference)
        {

            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = "/edgeDevices/linkList",
                Method = "GET",
                Body = "",
            };
            var result = await NewEngageRequest(request);
            GatewayLinkListResponse output = JsonConvert.DeserializeObject<GatewayLinkListResponse>(result);
            return output;
        }

        /// <summary>
        /// Reads the gateway's device information with a GET to /gateway/deviceInfo and returns the
        /// reply parsed as GatewayDeviceInfoResponse.
        /// </summary>
        public async Task<GatewayDeviceInfoResponse> GatewayDeviceInfo(Guid tenantId, string gatewayReference)
        {
            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = "/gateway/deviceInfo",
                Method = "GET",
                Body = "",
            };
            var result = await NewEngageRequest(request);
            GatewayDeviceInfoResponse output = JsonConvert.DeserializeObject<GatewayDeviceInfoResponse>(result);
            return output;
        }

        /// <summary>
        /// The request body is a one-field JSON object built by concatenation. For example,
        /// deviceId X1 gives {"deviceId":"X1"}.
        /// </summary>
        public async Task<AddingEdgeDeviceToGatewayRespose> PostEdgeDevice(Guid tenantId, string gatewayReference, string deviceId)
        {

            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = "/edgeDevices",
                Method = "POST",
                Body = "{\"deviceId\":\"" + deviceId + "\"}",
            };
            var result = await NewEngageRequest(request);
            AddingEdgeDeviceToGatewayRespose output = JsonConvert.DeserializeObject<AddingEdgeDeviceToGatewayRespose>(result);
            return output;
        }



        /// <summary>
        /// Sends a DELETE on the link's own path and parses the reply as a JSON string value.
        /// </summary>
        public async Task<string> UnlinkEdgeDevice(Guid tenantId, string gatewayReference, string linkId)
        {
            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = $"/edgeDevices/{linkId}",
                Method = "DELETE",
                Body = ""
            };
            var result = await NewEngageRequest(request);
            string output = JsonConvert.DeserializeObject<string>(result);
            return output;
        }

        /// <summary>
        /// The anonymous object serializes to {"config":{"name":"..."}}. It uses the same path and
        /// method as ConfigEdgeDevice but carries only the name.
        /// </summary>
        public async Task<string> EditEdgeDeviceName(Guid tenantId, string gatewayReference, string linkId, string newName)
        {
            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = $"/edgeDevices/{linkId}/config",
                Method = "PUT",
                Body = JsonConvert.SerializeObject(new { config = new { name = newName } })
            };
            var result = await NewEngageRequest(request);
            string output = JsonConvert.DeserializeObject<string>(result);
            return output;
        }

        public async Task<EdgeDeviceParams> GetEdgeDeviceParams(Guid tenantId, string gatewayReference, string linkId)
        {
            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = $"/edgeDevices/{linkId}/params",
                Method = "GET",
                Body = ""
            };
            var result = await NewEngageRequest(request);
            EdgeDeviceParams output = JsonConvert.DeserializeObject<EdgeDeviceParams>(result);
            return output;
        }

        /// <summary>
        /// Wraps the caller's block under Config and logs the inner config before sending. The
        /// gateway's reply is not read.
        /// </summary>
        public async Task ConfigEdgeDevice(Guid tenantId, string gatewayReference, string linkId, EngageConfigBody requestBody)
        {
            EngageConfigRequest body = new EngageConfigRequest
            {
                Config = requestBody
            };
            string jsonBody = JsonConvert.SerializeObject(body);
            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = $"/edgeDevices/{linkId}/config",
                Method = "PUT",
                Body = jsonBody
            };
            _logger.LogInformation("Sending to Lock Config " + linkId + ": " + JsonConvert.SerializeObject(body.Config));
            await NewEngageRequest(request);
        }

        /// <summary>
        /// Both gateway configuration methods PUT to /gateway/config. This one fills only
        /// GatewayConfig, while ConfigGatewayDeviceFirmware fills only EdgeDeviceFirmwareConfig.
        /// </summary>
        public async Task ConfigGateway(Guid tenantId, string gatewayReference, EngageGatewayConfig requestBody)
        {
            EngageGatewayConfigurationBlock config = new EngageGatewayConfigurationBlock
            {
                GatewayConfig = requestBody
            };
            EngageGatewayConfigRequest body = new EngageGatewayConfigRequest
            {
                ConfigBlock = config
            };
            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = "/gateway/config",
                Method = "PUT",
                Body = JsonConvert.SerializeObject(body)
            };
            await NewEngageRequest(request);
        }

        public async Task ConfigGatewayDeviceFirmware(Guid tenantId, string gatewayReference, EdgeDeviceFirmwareUpdateConfig requestBody)
        {
            // The firmware part of the block is a list, so the single config is wrapped in a
            // one-element list.
            List<EdgeDeviceFirmwareUpdateConfig> firmwareConfigs = new List<EdgeDeviceFirmwareUpdateConfig>();
            firmwareConfigs.Add(requestBody);
            EngageGatewayConfigurationBlock config = new EngageGatewayConfigurationBlock
            {
                EdgeDeviceFirmwareConfig = firmwareConfigs
            };
            EngageGatewayConfigRequest body = new EngageGatewayConfigRequest
            {
                ConfigBlock = config
            };
            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = "/gateway/config",
                Method = "PUT",
                Body = JsonConvert.SerializeObject(body)
            };
            await NewEngageRequest(request);
        }

        /// <summary>
        /// Asks one link for its lock status with a GET on its lockStatus path and returns the
        /// parsed EdgeDeviceStatus.
        /// </summary>
        public async Task<EdgeDeviceStatus> GetLockStatus(Guid tenantId, string gatewayReference, string linkId)
        {
            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = $"/edgeDevices/{linkId}/lockStatus",
                Method = "GET",
                Body = ""
            };
            var result = await NewEngageRequest(request);
            EdgeDeviceStatus output = JsonConvert.DeserializeObject<EdgeDeviceStatus>(result);
            return output;
        }

        /// <summary>
        /// Reads the statuses each live session has already cached and never contacts a gateway.
        /// Each serial is prefixed with sixteen '0' characters to form the socket key, and serials
        /// with no session are skipped. Dictionary.Add throws ArgumentException if two sessions
        /// report the same device key.
        /// </summary>
        public async Task<Dictionary<string, string>> SendLockStatus(Guid tenantId, List<string> serialNumbers)
        {
            string zeros = "0000000000000000";
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (var item in serialNumbers)
            {
                GatewaySession gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == zeros + item).Value;
                if (gwSession == null) continue;
                ConcurrentDictionary<string, string> statuses = gwSession.GetAllEdgeDeviceStatus();
                foreach (var status in statuses)
                {
                    result.Add(status.Key, status.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Asks the gateway for the status of all its links in one GET and returns the reply parsed
        /// as AllEdgeDeviceStatus.
        /// </summary>
        public async Task<AllEdgeDeviceStatus> GetAllLockStatus(Guid tenantId, string gatewayReference)
        {
            MainDatabaseContext db = await _databaseLocator.LocateDatabase(tenantId);
            var doors = await db.SchlageLocks.Where(e => e.GatewaySerialNumber == gatewayReference).FilterSoftDeleted().ToListAsync();
            if (doors == null)
                return null;

            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = "/edgeDevices/lockStatus",
                Method = "GET",
                Body = ""
            };
            var result = await NewEngageRequest(request);
            AllEdgeDeviceStatus output = JsonConvert.DeserializeObject<AllEdgeDeviceStatus>(result);
            return output;
        }

        /// <summary>
        /// Sends a lock-state change to one link. The value "clrOverride" is never sent as such:
        /// the request asks for "secure" instead. Once the reply arrives, the lock's schedules,
        /// auto-unlock and holiday records are resent through SendEmptyCredentials with deleteAll
        /// 0.
        /// </summary>
        public async Task EdgeDeviceLockControl(Guid tenantId, string gatewayReference, string linkId, EngageLockState requestBody)
        {
            bool overrideFlag = false;
            EngageLockControlBody lockControl = new EngageLockControlBody
            {
                LockState = requestBody
            };
            if (requestBody.NextLockState == "clrOverride")
            {
                overrideFlag = true;
                lockControl.LockState.NextLockState = "secure";
            }
            EngageLockControl body = new EngageLockControl
            {
                LockControl = lockControl
            };
            // Ignoring null values leaves unset members of EngageLockState out of the JSON, so
            // only the fields the caller filled in reach the gateway.
            string jsonBody = JsonConvert.SerializeObject(body, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = $"/edgeDevices/{linkId}/lockControl",
                Method = "PUT",
                Body = jsonBody
            };
            var result = await NewEngageRequest(request);
            if (overrideFlag)
            {
                // The tenant is found from the gateway serial with its leading zeros removed. The
                // lock row is then matched on the full gatewayReference together with linkId.
                var tenant = _multiTenantConfigurationManager.GetTenantConfigByMAC(gatewayReference.TrimStart('0'));
                var db = await _databaseLocator.LocateDatabase(tenant.Id);
                var edgeDevice = await db.SchlageLocks.FilterSoftDeleted().Where(e => e.GatewaySerialNumber == gatewayReference && e.LinkId == linkId).FirstOrDefaultAsync();
                await SendEmptyCredentials(edgeDevice, 0);
            }
        }

        //engage set cards no
        public async Task PostCredentials(SchlageLock device, int deleteAll, bool unlinking)
        {
            var tenant = _multiTenantConfigurationManager.GetTenantConfigByMAC(device.GatewaySerialNumber.TrimStart('0'));
            var db = await _databaseLocator.LocateDatabase(tenant.Id);
            // The site record is found through device.SiteReference. It supplies the SiteKey, a
            // hex string used as the encryption key, and the PartitionId that selects master
            // users.
            var siterecord = await db.SchlageEngageSites.FilterSoftDeleted().FirstOrDefaultAsync(e => e.SerialNumber == device.SiteReference);
            var site = await db.Sites.FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == siterecord.SiteId);
            var siteTimeZone = SystemTimeZoneHelper.FindTimeZoneByStandardName(site.TimeZone);
            string siteKey = siterecord.SiteKey;
            int partitionID = siterecord.PartitionId;

            string gatewayReference = device.GatewaySerialNumber;
            string linkId = device.LinkId;

            // The gateway is loaded together with its Site because card formats come from the site
            // unless the gateway overrides them. A missing gateway is logged and nothing is sent.
            var gateway = await db.SchlageGateways.Include(e => e.Site).FilterSoftDeleted().FirstOrDefaultAsync(e => e.SerialNumberLong == gatewayReference);

            if (gateway == null)
            {
                _logger.LogError("Panel with Serial Number " + gatewayReference + " Not Found");
                return;
            }

            // These are the card-type names that EngageEncryptSiteCodeCardNumber compares against
            // CardType.ToString(). Each slot holds the name of whatever format is assigned to that
            // bit length. The XceedID name becomes XceedID35 or XceedID37 depending on its slot,
            // and "Standard" and "NORLETO" are always appended.
            List<string> gatewayCardTypes = new List<string> {gateway.Site.CardFormat26Bit.ToString(),
                                            gateway.Site.CardFormat32Bit.ToString(),
                                            gateway.Site.CardFormat33Bit.ToString(),
                                            gateway.Site.CardFormat34Bit.ToString(),
                                            (gateway.Site.CardFormat35Bit.ToString() == "XceedID") ? "XceedID35" : gateway.Site.CardFormat35Bit.ToString(),
                                            gateway.Site.CardFormat36Bit.ToString(),
                                            (gateway.Site.CardFormat37Bit.ToString() == "XceedID") ? "XceedID37" : gateway.Site.CardFormat37Bit.ToString(),
                                            gateway.Site.CardFormat39Bit.ToString(),
                                            gateway.Site.CardFormat75Bit.ToString(),
                                            "Standard",
                                            "NORLETO"
                                            };
            // The gateway's own formats replace the site's list wholesale; the two lists are not
            // merged.
            if (gateway.OverrideSitesCardFormats)
            {
                gatewayCardTypes = new List<string> {gateway.CardFormat26Bit.ToString(),
                                            gateway.CardFormat32Bit.ToString(),
                                            gateway.CardFormat33Bit.ToString(),
                                            gateway.CardFormat34Bit.ToString(),
                                            (gateway.CardFormat35Bit.ToString() == "XceedID") ? "XceedID35" : gateway.CardFormat35Bit.ToString(),
                                            gateway.CardFormat36Bit.ToString(),
                                            (gateway.CardFormat37Bit.ToString() == "XceedID") ? "XceedID37" : gateway.CardFormat37Bit.ToString(),
                                            gateway.CardFormat39Bit.ToString(),
                                            gateway.CardFormat75Bit.ToString(),
                                            "Standard",
                                            "NORLETO"
                                            };
            }
            EngageCredential _engageCredential = new EngageCredential();
            _engageCredential.DB = new DatabaseBlock();
            // Auto-unlock and holiday records depend only on the lock's door time zone and holiday
            // group, not on any user.
            _engageCredential.DB.AutoUnlock = await SetAutoUnlockRecord(device);
            _engageCredential.DB.Holidays = await SetHolidayRecord(device);

            // The version stamp is DateTime.Now.ToBinary() written as lowercase hex after "0x", so
            // each rebuild carries a stamp taken from the current local time.
            _engageCredential.DB.NextDbVerTS = "0x" + DateTime.Now.ToBinary().ToString("x");
            _engageCredential.DB.Schedules = new List<CredentialScheduleBlock>();

            _engageCredential.DB.UserRecord = new UserRecordBlock();
            _engageCredential.DB.UserRecord.DeleteAll = deleteAll;
            _engageCredential.DB.UserRecord.Add = new List<UserRecord>();
            _engageCredential.DB.UserRecord.Delete = new List<UserDeleteRecord>();
            _engageCredential.DB.UserRecord.Update = new List<UserRecord>();

            // Schedules is still empty at this point, so MasterSchedule puts the all-day schedule
            // first and it becomes schedule number 1. count 2 is the number the next new schedule
            // receives, and SetSchedule needs count to stay one more than the list length so that
            // numbers and list positions agree.
            List<int> masterSchedule = MasterSchedule(_engageCredential, 1);
            int count = 2;

            // Master users are those flagged IsMaster that belong to the site record's partition.
            var users = await db.Users.FilterSoftDeleted().Where(e => e.IsMaster == true && e.Partitions.Any(p => p.PartitionId == partitionID)).ToListAsync();

            // No soft-delete filter is applied here. Deleted assignments therefore still pass
            // through SetSchedule below and take schedule numbers, but they add no users.
            var assignments = await db.APGEngageLockAssignments.Where(e => e.EngageLockSerialNumberShort == device.SerialNumberShort).ToListAsync();


            List<SchlageLockCredential> credentials = new List<SchlageLockCredential>();
            // Master credentials use schedule 1 and time-zone id 1. The CredentialString check
            // keeps only the first credential for each encrypted string.
            var masterCredentials = await GetCredentials(users, 1, db, siteKey, 1, gatewayCardTypes, siteTimeZone);
            if (!unlinking)
                credentials.AddRange(
                    masterCredentials.Where(e => !credentials.Any(a => a.CredentialString == e.CredentialString))
                );

            foreach (var assignment in assignments)
            {
                // SetSchedule merges the time zone's allowed spans into the shared schedule list.
                // It returns the next free schedule number and the number to give this group's
                // credentials.
                var timezone = await db.UserTimeZones.Include("TimeSpans").FilterSoftDeleted().Where(a => a.Id == assignment.UserTimeZoneId).FirstOrDefaultAsync();
                var credentialIndexList = await SetSchedule(_engageCredential, timezone, count);
                count = credentialIndexList.Item1;
                int credSchedule = credentialIndexList.Item2;

                // Selecting all member within user access groups
                if (!assignment.DeletedOn.HasValue)
                {
                    // users is cumulative. Each GetCredentials call below recomputes credentials
                    // for every user gathered so far, masters included, and the CredentialString
                    // check keeps the version found first.
                    var tempUserGroups = await db.AccessPrivilegeGroups.FilterSoftDeleted().Where(e => e.Id == assignment.AccessPrivilegeGroupId).SelectMany(e => e.Users).Select(e => e.User).FilterSoftDeleted().Distinct().ToListAsync();
                    users.AddRange(tempUserGroups.Except(users));
                    var groupCredentials = await GetCredentials(users, credSchedule, db, siteKey, timezone.Id, gatewayCardTypes, siteTimeZone);
                    credentials.AddRange(groupCredentials.Where(e => !credentials.Any(a => a.CredentialString == e.CredentialString)));
                }
            }
            // The rows already stored for this lock form the baseline of the diff, and all
            // matching is done on CredentialString.
            List<SchlageLockCredential>? existingCredentials = await db.SchlageLockCredentials.Where(e => e.LockSerialNumber == device.SerialNumberShort).ToListAsync();
            List<SchlageLockCredential>? addCredentials = new List<SchlageLockCredential>();
            List<SchlageLockCredential>? deleteCredentials = new List<SchlageLockCredential>();
            List<SchlageLockCredential> updateCredentials = new List<SchlageLockCredential>();

            // For example, stored {A, B} and computed {B, C} give add {C}, delete {A} and kept
            // {B}. B goes to the update list only if its start, end, role, ADA flag or time-zone
            // id differs.
            if (existingCredentials != null)
            {
                addCredentials = credentials.Where(e => !existingCredentials.Any(a => a.CredentialString == e.CredentialString)).ToList();
                deleteCredentials = existingCredentials.Where(e => !credentials.Any(a => a.CredentialString == e.CredentialString)).ToList();
                var keptCredentials = existingCredentials.Where(e => !addCredentials.Any(a => a.CredentialString == e.CredentialString) && !deleteCredentials.Any(b => b.CredentialString == e.CredentialString)).ToList();
                foreach (var credential in keptCredentials)
                {
                    var newCredential = credentials.Where(e => e.CredentialString == credential.CredentialString).FirstOrDefault();
                    if (newCredential.EndTime != credential.EndTime || newCredential.StartTime != credential.StartTime || newCredential.Role != credential.Role || newCredential.HandicapOpener != credential.HandicapOpener || newCredential.TimeZoneId != credential.TimeZoneId)
                    {
                        updateCredentials.Add(newCredential);
                    }
                }
            }
            else
            {
                addCredentials = credentials;
            }
            // The request records are built from the same three lists that are then applied to the
            // database.
            await PostCredentialHelper(_engageCredential, addCredentials, deleteCredentials, updateCredentials);
            if (existingCredentials != null)
            {
                if (deleteCredentials.Count > 0)
                {
                    // Rows for credentials the lock should no longer hold are removed from the
                    // context.
                    foreach (var credential in deleteCredentials)
                    {
                        db.SchlageLockCredentials.Remove(credential);
                    }
                }

                // Changed fields are copied onto the tracked rows, so SaveChangesAsync writes them
                // as updates.
                foreach (var credential in updateCredentials)
                {
                    var existingCredential = existingCredentials.Where(e => e.CredentialString == credential.CredentialString).FirstOrDefault();
                    existingCredential.StartTime = credential.StartTime;
                    existingCredential.EndTime = credential.EndTime;
                    existingCredential.Role = credential.Role;
                    existingCredential.HandicapOpener = credential.HandicapOpener;
                    existingCredential.TimeZoneId = credential.TimeZoneId;
                }
            }

            // New rows take the lock's short serial, which is the same key the existing rows were
            // loaded by.
            foreach (var credential in addCredentials)
            {
                SchlageLockCredential credentialsRow = new SchlageLockCredential
                {
                    CredentialString = credential.CredentialString,
                    Role = credential.Role,
                    StartTime = credential.StartTime,
                    EndTime = credential.EndTime,
                    UserId = credential.UserId,
                    LockSerialNumber = device.SerialNumberShort,
                    HandicapOpener = credential.HandicapOpener,
                    TimeZoneId = credential.TimeZoneId,
                    CardId = credential.CardId,
                };
                db.SchlageLockCredentials.Add(credentialsRow);
            }

            // The database is saved before the lock request is built, so the stored rows describe
            // what was sent to the lock rather than a state the lock has confirmed.
            await db.SaveChangesAsync();

            // Add and update records are ordered by SortingHelper, the padded unencrypted code,
            // because the encrypted strings would not keep that order.
            _engageCredential.DB.UserRecord.Add = _engageCredential.DB.UserRecord.Add.OrderBy(e => e.SortingHelper).ToList();
            _engageCredential.DB.UserRecord.Update = _engageCredential.DB.UserRecord.Update.OrderBy(e => e.SortingHelper).ToList();

            _logger.LogInformation("Sending to Lock " + device.Name + ": " + JsonConvert.SerializeObject(_engageCredential));
            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = $"/edgeDevices/{linkId}/database",
                Method = "PUT",
                Body = JsonConvert.SerializeObject(_engageCredential),
            };
            NewEngageRequest(request);
        }

        /// <summary>
        /// In each dictionary key, the part before the first ':' is the gateway reference, and the
        /// value is the link id. Scheduled_Door_Access mode freezes every listed lock in passage;
        /// any other mode freezes it secure.
        /// </summary>
        public async Task OverrideDoors(Guid tenantId, Dictionary<string, string> schlageOverrideDoors, OverrideTypes type, DoorTimeZoneMode mode)
        {
            foreach (var item in schlageOverrideDoors)
            {
                if (mode == DoorTimeZoneMode.Scheduled_Door_Access)
                {
                    EdgeDeviceLockControl(tenantId, item.Key.Split(":")[0], item.Value, new EngageLockState { NextLockState = "frozenPassage" });
                }
                else
                {
                    EdgeDeviceLockControl(tenantId, item.Key.Split(":")[0], item.Value, new EngageLockState { NextLockState = "frozenSecure" });
                }
            }
        }

        //new credential set up
        public async Task<List<SchlageLockCredential>> GetCredentials(List<User> users, int credSchedule, MainDatabaseContext db, string SiteKey, int timeZoneId, List<string> gatewayCardTypes, TimeZoneInfo siteTimeZone)
        {
            List<SchlageLockCredential> credentials = new List<SchlageLockCredential>();
            foreach (var user in users)
            {

                // Getting all credentials from users within that site
                var credentialsList = await db.Cards.FilterSoftDeleted().Where(a => user.Id == a.UserId && a.CredentialType == CredentialGroups.Relay).ToListAsync();

                foreach (var credential in credentialsList)
                {
                    SchlageLockCredential c = new SchlageLockCredential
                    {
                        CredentialString = EngageEncryptSiteCodeCardNumber(credential.SiteCode, credential.CardNumber, SiteKey, credential.CardType, credential.CredentialBitString, gatewayCardTypes).Item2,
                        SortingString = EngageEncryptSiteCodeCardNumber(credential.SiteCode, credential.CardNumber, SiteKey, credential.CardType, credential.CredentialBitString, gatewayCardTypes).Item1,
                        StartTime = (user.StartedOn != null) ? TimeZoneInfo.ConvertTimeFromUtc((DateTime)user.StartedOn, siteTimeZone).ToString("yyyyMMddHHmmss") : "20100101000000",
                        EndTime = (user.ExpiresOn != null) ? TimeZoneInfo.ConvertTimeFromUtc((DateTime)user.ExpiresOn, siteTimeZone).ToString("yyyyMMddHHmmss") : "20991231235959",
                        Role = (user.IsMaster || user.IsSupervisor) ? "passThru" : user.Disabled ? "blocked" : "norm",
                        CredentialScheduleNumber = user.IsMaster ? 1 : credSchedule,
                        UserId = user.Id,
                        CardId = credential.Id,
                        HandicapOpener = user.HandicapOpener,
                        TimeZoneId = user.IsMaster ? 1 : timeZoneId,
                    };
                    if (c.CredentialString != "")
                        credentials.Add(c);
                }
            }
            return credentials;
        }

        /// <summary>
        /// Returns a pair of the padded plaintext code and its encrypted hex, or a pair of empty
        /// strings when the card cannot be used. The card is first converted with the encryptor,
        /// then checked against the allowed names. For the known types the bit string is read as a
        /// binary number, shifted left, written as uppercase hex and padded left to a fixed width;
        /// other types use their stored credential string.
        /// </summary>
        public Tuple<string, string> EngageEncryptSiteCodeCardNumber(int siteCode, long cardNumber, string siteKey, CardType cardType, string credentialString, List<string> gatewayCardTypes)
        {

            string facilityCardCode = "";

            // Conversion runs before the format check, so a null conversion result returns the
            // empty pair whatever the allowed list holds.
            string bitStringValue = _encryptor.EncryptCredential(siteCode, cardNumber, cardType);
            if (bitStringValue == null)
                return Tuple.Create("", "");

            if (!gatewayCardTypes.Contains(cardType.ToString()))
            {
                return Tuple.Create("", "");
            }

            if (cardType == CardType.H10302)
            {
                // For example, the bit string "1" gives 1 << 6 = 64, which is "40" in hex and
                // "00000040" after padding. PadRight then fills it to "00000040" followed by 24
                // 'F'. Convert.ToInt64 with base 2 throws on non-binary digits or more than 64 of
                // them.
                facilityCardCode = (Convert.ToInt64(bitStringValue, 2) << 6).ToString("X");
                facilityCardCode = facilityCardCode.PadLeft(8, '0');
            }
            else if (cardType == CardType.H10304)
            {
                facilityCardCode = (Convert.ToInt64(bitStringValue, 2)).ToString("X");
                facilityCardCode = facilityCardCode.PadLeft(8, '0');
            }
            else if (cardType == CardType.Internal34)
            {
                facilityCardCode = (Convert.ToInt64(bitStringValue, 2)).ToString("X");
                facilityCardCode = facilityCardCode.PadLeft(8, '0');
            }
            else if (cardType == CardType.H10301)
            {
                // The shift and width differ by type. For example, the bit string "101" here gives
                // 5 << 4 = 80, which is "50" in hex and "0000000050" at ten digits.
                facilityCardCode = (Convert.ToInt64(bitStringValue, 2) << 4).ToString("X");
                facilityCardCode = facilityCardCode.PadLeft(10, '0');
            }
            else if (cardType == CardType.Cardax39)
            {
                facilityCardCode = (Convert.ToInt64(bitStringValue, 2) << 6).ToString("X");
                facilityCardCode = facilityCardCode.PadLeft(10, '0');
            }
            else if (cardType == CardType.H10306)
            {
                facilityCardCode = (Convert.ToInt64(bitStringValue, 2) << 6).ToString("X");
                facilityCardCode = facilityCardCode.PadLeft(14, '0');
            }
            else if (cardType == CardType.XceedID)
            {
                facilityCardCode = (Convert.ToInt64(bitStringValue, 2) << 6).ToString("X");
                facilityCardCode = facilityCardCode.PadLeft(12, '0');
            }
            else if (cardType == CardType.HIDAtlasBit35)
            {
                facilityCardCode = (Convert.ToInt64(bitStringValue, 2) << 3).ToString("X");
                facilityCardCode = facilityCardCode.PadLeft(10, '0');
            }
            else if (cardType == CardType.HIDIndala27Bit)
            {
                facilityCardCode = (Convert.ToInt64(bitStringValue, 2) << 3).ToString("X");
                facilityCardCode = facilityCardCode.PadLeft(10, '0');
            }
            else
            {
                // For any other type, the stored credential string is used as given. It has to be
                // hex text, because HexStringToByteArray converts it next.
                if (credentialString == null){
                    return Tuple.Create("", "");
                }
                facilityCardCode = credentialString;
            }

            // Padding to 32 hex characters gives a 16-byte block. A string that is already 32
            // characters or longer is left as it is.
            string facilityCodeString = facilityCardCode.PadRight(32, 'F');
            byte[] byteResult = _encryptor.HexStringToByteArray(facilityCodeString);
            byte[] bytekey = _encryptor.HexStringToByteArray(siteKey);
            // The site key is converted from hex to bytes, the padded block is encrypted with it,
            // and the result is returned as hex next to the plaintext.
            string returnString = _encryptor.ByteArrayToHexString(_encryptor.Encrypt(byteResult, bytekey));
            return Tuple.Create(facilityCodeString, returnString);
        }

        /// <summary>
        /// Adds a user time zone's allowed spans to the shared schedule list and returns a pair.
        /// Item1 is the next free schedule number, and Item2 is the schedule number of the last
        /// span handled or of the fallback schedule.
        /// </summary>
        public async Task<Tuple<int, int>> SetSchedule(EngageCredential _engageCredential, UserTimeZone timezone, int count)
        {
            List<int> numOfSchedules = new List<int>();
            int result = count;

            foreach (var timespan in timezone.TimeSpans)
            {
                if (timespan.TimeSpanState.ToString() == "Allowed")
                {
                    CredentialScheduleBlock tempSched = new CredentialScheduleBlock();
                    tempSched.Days = new List<string>();
                    // The first two letters of the DayOfWeek name are used, so Sunday becomes
                    // "Su", the same form as the all-week lists below.
                    string day = timespan.DayOfWeek.ToString().Substring(0, 2);
                    tempSched.Days.Add(day);
                    var startTime = timespan.StartTime.ToString("HH:mm").Split(":");
                    var stopTime = timespan.StopTime.ToString("HH:mm").Split(":");
                    tempSched.StartHour = int.Parse(startTime[0]);
                    tempSched.StartMin = int.Parse(startTime[1]);
                    var endHr = int.Parse(stopTime[0]);
                    var endMn = int.Parse(stopTime[1]);
                    // The length is in minutes. For example, 08:00 to 17:30 gives (17 − 8) × 60 +
                    // (30 − 0) = 570.
                    tempSched.Length = ((endHr - tempSched.StartHour) * 60) + (endMn - tempSched.StartMin);

                    bool flag = false;
                    // Matching ignores days. A span with the same start and length as any existing
                    // schedule joins it by adding its own day. An 00:00–23:59 span, for instance,
                    // has length 1439 and joins the master schedule.
                    foreach (var schedule in _engageCredential.DB.Schedules)
                    {
                        if ((schedule.StartHour == tempSched.StartHour) && (schedule.StartMin == tempSched.StartMin) && (schedule.Length == tempSched.Length))
                        {
                            if (!schedule.Days.Contains(day))
                                schedule.Days.Add(day);
                            flag = true;
                            // Schedule numbers are one-based list positions, which is why count
                            // starts at 2 after the master schedule.
                            var index = _engageCredential.DB.Schedules.IndexOf(schedule) + 1;
                            if (!numOfSchedules.Contains(index))
                            {
                                numOfSchedules.Add(index);
                            }
                            result = index;
                            break;
                        }
                    }
                    if (!flag)
                    {
                        _engageCredential.DB.Schedules.Add(tempSched);
                        numOfSchedules.Add(count);
                        // result takes count before the increment, so the new schedule's number
                        // equals its position plus one.
                        result = count++;
                    }
                }
            }
            // A time zone with no allowed spans gets a zero-length schedule covering all seven
            // days, which can be shared by every such group.
            if (numOfSchedules.Count == 0)
            {

                CredentialScheduleBlock tempSched = new CredentialScheduleBlock();
                tempSched.StartHour = 0;
                tempSched.StartMin = 0;
                tempSched.Length = 0;
                tempSched.Days = new List<string>
                        {"Su", "Mo", "Tu", "We", "Th", "Fr", "Sa"};
                bool flag = false;
                foreach (var schedule in _engageCredential.DB.Schedules)
                {
                    // An existing schedule is reused only if it starts at 0:00, has length 0 and
                    // covers exactly the same set of days, in any order.
                    var comparison1 = schedule.Days.Except(tempSched.Days).ToList();
                    var comparison2 = tempSched.Days.Except(schedule.Days).ToList();
                    if ((schedule.StartHour == tempSched.StartHour) && (schedule.StartMin == tempSched.StartMin) && (schedule.Length == tempSched.Length))
                    {
                        if (!comparison1.Any() && !comparison2.Any())
                        {
                            flag = true;
                            var index = _engageCredential.DB.Schedules.IndexOf(schedule) + 1;
                            numOfSchedules.Add(index);
                            result = index;
                            break;
                        }
                    }
                }
                if (!flag)
                {
                    _engageCredential.DB.Schedules.Add(tempSched);
                    numOfSchedules.Add(count);
                    result = count++;
                }
            }
            return Tuple.Create(count, result);
        }

        /// <summary>
        /// Builds the lock's auto-unlock blocks from its door time zone. Each span contributes its
        /// start time and day, plus an action that says what the lock switches to at that moment.
        /// </summary>
        public async Task<List<AutoUnlockBlock>> SetAutoUnlockRecord(SchlageLock device)
        {
            var tenant = _multiTenantConfigurationManager.GetTenantConfigByMAC(device.GatewaySerialNumber.TrimStart('0'));
            var db = await _databaseLocator.LocateDatabase(tenant.Id);
            var doorTimeZone = await db.DoorTimeZones.Include(e => e.TimeSpans).Where(e => e.Id == device.DoorTimeZoneId).FirstOrDefaultAsync();
            ICollection<DoorTimeSpan> doorTimeSpans = doorTimeZone.TimeSpans;
            List<AutoUnlockBlock>? result = new List<AutoUnlockBlock>();

            foreach (var item in doorTimeSpans)
            {
                // Only the start time is used; the lock has no end time and keeps the action until
                // the next block.
                var startTime = item.StartTime.ToString("HH:mm").Split(":");
                AutoUnlockBlock temp = new AutoUnlockBlock();
                temp.Days = new List<string>();
                temp.StartHour = int.Parse(startTime[0]);
                temp.StartMin = int.Parse(startTime[1]);
                string day = item.DayOfWeek.ToString().Substring(0, 2);
                temp.Days.Add(day);

                // Scheduled_Door_Access spans become "pass", and every other state becomes "sec".
                if (item.TimeSpanState == DoorTimeZoneMode.Schedule)
                    temp.Action = "sec";
                else if (item.TimeSpanState == DoorTimeZoneMode.Scheduled_Door_Access)
                    temp.Action = "pass";
                else
                    temp.Action = "sec";

                bool alreadyExists = false;
                foreach (var block in result)
                {
                    // Blocks with the same start and action are merged. For example, Mo 08:00 pass
                    // and Tu 08:00 pass become one block with Days [Mo, Tu].
                    if ((block.StartHour == temp.StartHour) && (block.StartMin == temp.StartMin) && (block.Action == temp.Action))
                    {
                        block.Days.Add(day);
                        alreadyExists = true;
                        break;
                    }
                }
                if (!alreadyExists)
                    result.Add(temp);
            }

            return result;
        }

        /// <summary>
        /// Builds holiday blocks for the lock's holiday door group. Each time span of each linked
        /// holiday becomes one dated block with its own action, and exact duplicates are skipped.
        /// </summary>
        public async Task<List<HolidayBlock>> SetHolidayRecord(SchlageLock device)
        {

            var tenant = _multiTenantConfigurationManager.GetTenantConfigByMAC(device.GatewaySerialNumber.TrimStart('0'));
            var db = await _databaseLocator.LocateDatabase(tenant.Id);
            var holidayGroup = await db.HolidayDoorGroups.Where(e => e.Id == device.HolidayTimeZoneGroupId).FirstOrDefaultAsync();
            // Holidays are selected when any of their door-group links points at this device's
            // group.
            var holidays = await db.Holidays.Include(e => e.HolidayDoorGroups).Where(e => e.HolidayDoorGroups.Any(f => f.DoorGroup == holidayGroup)).ToListAsync();
            List<HolidayBlock>? result = new List<HolidayBlock>();
            foreach (var holiday in holidays)
            {
                var holidayDoorGroup = holiday.HolidayDoorGroups.Where((e) => e.DoorGroup == holidayGroup).FirstOrDefault();
                // The time spans come from the time zone attached to this holiday's link with the
                // group, so the same holiday can carry different spans for different groups.
                var holidayTimeZone = await db.HolidayDoorGroupTimeZones.Include(e => e.TimeSpans).Where(e => e.Id == holidayDoorGroup.TimeZoneId).FirstOrDefaultAsync();
                ICollection<HolidayDoorGroupTimeSpan> holidayTimeSpan = holidayTimeZone.TimeSpans;

                foreach (var item in holidayTimeSpan)
                {
                    HolidayBlock temp = new HolidayBlock();
                    // Each holiday is placed in the current local year, whatever year is stored in
                    // InitialDate; a recurring one whose day has passed goes to the next year.
                    string currentYear = (DateTime.Now.Year + (holiday.WillReoccur && string.CompareOrdinal(holiday.InitialDate.ToString("MMdd"), DateTime.Now.ToString("MMdd")) < 0 ? 1 : 0)).ToString();
                    // Start and end fall on the same day as yyyyMMddHHmmss. For example,
                    // 09:00–17:00 on month 03, day 14 of year Y gives Y0314090000 and Y0314170000.
                    // The MMdd comparison above works ordinally because both sides are zero-padded
                    // to four digits.
                    temp.StartDateTime = currentYear + holiday.InitialDate.ToString("MMdd") + item.StartTime.ToString("HHmmss");
                    temp.EndDateTime = currentYear + holiday.InitialDate.ToString("MMdd") + item.StopTime.ToString("HHmmss");
                    // Here Schedule maps to "rstrctSec", whereas in the auto-unlock blocks it maps
                    // to "sec".
                    if (item.TimeSpanState == DoorTimeZoneMode.Schedule)
                        temp.Action = "rstrctSec";
                    else if (item.TimeSpanState == DoorTimeZoneMode.Scheduled_Door_Access)
                        temp.Action = "pass";
                    else
                        temp.Action = "sec";


                    bool alreadyExists = false;
                    foreach (var block in result)
                    {
                        // Only exact duplicates are dropped, for example two holidays that share a
                        // date, a span and an action.
                        if ((block.StartDateTime == temp.StartDateTime) && (block.EndDateTime == temp.EndDateTime) && (block.Action == temp.Action))
                        {
                            alreadyExists = true;
                            break;
                        }
                    }
                    if (!alreadyExists)
                        result.Add(temp);
                }
            }
            return result;
        }

        /// <summary>
        /// Appends the all-day, every-day schedule and returns a one-element list holding count. It
        /// has to be the first schedule added for its number to equal its position plus one.
        /// </summary>
        public List<int> MasterSchedule(EngageCredential _engageCredential, int count)
        {
            List<int> numOfSchedules = new List<int>();

            CredentialScheduleBlock tempSched = new CredentialScheduleBlock();
            tempSched.StartHour = 0;
            tempSched.StartMin = 0;
            // 1439 minutes is 23 × 60 + 59, which runs from 00:00 to 23:59.
            tempSched.Length = 1439;
            tempSched.Days = new List<string>
                        {"Su", "Mo", "Tu", "We", "Th", "Fr", "Sa"};

            _engageCredential.DB.Schedules.Add(tempSched);
            numOfSchedules.Add(count);

            return numOfSchedules;
        }

        /// <summary>
        /// Sends the lock a database that has auto-unlock, holidays and schedules but no user
        /// records. deleteAll is passed through unchanged, so with 0 the stored users on the lock
        /// are neither added to nor removed.
        /// </summary>
        public async Task SendEmptyCredentials(SchlageLock device, int deleteAll)
        {
            var tenant = _multiTenantConfigurationManager.GetTenantConfigByMAC(device.GatewaySerialNumber.TrimStart('0'));
            var db = await _databaseLocator.LocateDatabase(tenant.Id);

            string gatewayReference = device.GatewaySerialNumber;
            string linkId = device.LinkId;

            EngageCredential _engageCredential = new EngageCredential();
            _engageCredential.DB = new DatabaseBlock();
            _engageCredential.DB.AutoUnlock = await SetAutoUnlockRecord(device);
            _engageCredential.DB.Holidays = await SetHolidayRecord(device);

            _engageCredential.DB.NextDbVerTS = "0x" + DateTime.Now.ToBinary().ToString("x");
            _engageCredential.DB.Schedules = new List<CredentialScheduleBlock>();

            _engageCredential.DB.UserRecord = new UserRecordBlock();
            _engageCredential.DB.UserRecord.DeleteAll = deleteAll;
            _engageCredential.DB.UserRecord.Add = new List<UserRecord>();
            _engageCredential.DB.UserRecord.Delete = new List<UserDeleteRecord>();
            _engageCredential.DB.UserRecord.Update = new List<UserRecord>();

            var assignments = await db.APGEngageLockAssignments.Where(e => e.EngageLockSerialNumberShort == device.SerialNumberShort).ToListAsync();

            List<int> masterSchedule = MasterSchedule(_engageCredential, 1);
            int count = 2;

            // Schedules are rebuilt from every assignment in the same way as in PostCredentials,
            // so the schedule numbers stay in line with those of the users already on the lock.
            foreach (var assignment in assignments)
            {
                var timezone = await db.UserTimeZones.Include("TimeSpans").Where(a => a.Id == assignment.UserTimeZoneId).FilterSoftDeleted().FirstOrDefaultAsync();
                var credentialIndexList = await SetSchedule(_engageCredential, timezone, count);
                count = credentialIndexList.Item1;
            }

            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = $"/edgeDevices/{linkId}/database",
                Method = "PUT",
                Body = JsonConvert.SerializeObject(_engageCredential),
            };
            NewEngageRequest(request);
        }

        //post credential user specified
        public async Task PostCredentialHelper(EngageCredential _engageCredential, List<SchlageLockCredential> addCredentials, List<SchlageLockCredential> deleteCredentials, List<SchlageLockCredential> updateCredentials)
        {
            foreach (var delete in deleteCredentials)
            {
                UserDeleteRecord temp = new UserDeleteRecord();
                temp.PrimeCredentials = delete.CredentialString;
                // The lock-side user id is the card's id, so each card is a separate lock user.
                temp.UserId = delete.CardId;
                temp.PrimeCredentialType = "card";
                _engageCredential.DB.UserRecord.Delete.Add(temp);
            }


            foreach (var add in addCredentials)
            {
                UserRecord temp = new UserRecord();
                temp.UserId = add.CardId;
                temp.ADAEnable = add.HandicapOpener ? 1 : 0;
                temp.ActivationDateTime = add.StartTime;
                temp.ExpirationDateTime = add.EndTime;
                // Each record carries exactly one schedule number: 1 for masters, or the group's
                // number from SetSchedule.
                temp.CredentialSchedule = new List<int>
                                {add.CredentialScheduleNumber};
                temp.Function = add.Role;
                temp.PrimeCredentials = add.CredentialString;
                temp.PrimeCredentialType = "card";
                // SortingHelper is copied so that PostCredentials can order the records by
                // plaintext code before sending.
                temp.SortingHelper = add.SortingString;

                _engageCredential.DB.UserRecord.Add.Add(temp);
            }


            foreach (var update in updateCredentials)
            {
                UserRecord temp = new UserRecord();
                temp.UserId = update.CardId;
                temp.ADAEnable = update.HandicapOpener ? 1 : 0;
                temp.ActivationDateTime = update.StartTime;
                temp.ExpirationDateTime = update.EndTime;
                temp.CredentialSchedule = new List<int>
                                {update.CredentialScheduleNumber};
                temp.Function = update.Role;
                temp.PrimeCredentials = update.CredentialString;
                temp.PrimeCredentialType = "card";
                temp.SortingHelper = update.SortingString;

                _engageCredential.DB.UserRecord.Update.Add(temp);
            }
        }

        /// <summary>
        /// Waits on the gateway's session for the named event, which NewEngageRequest reads from
        /// Body. The reply is discarded.
        /// </summary>
        public async Task WaitRequest(string Event, string gatewayReference)
        {
            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = "",
                Method = "WAIT",
                Body = Event

            };
            var result = await NewEngageRequest(request);
        }

        /// <summary>
        /// Raises _disconnecting before closing every open socket. Only AllowConnections lowers it
        /// again.
        /// </summary>
        public async Task Disconnect()
        {
            _disconnecting = true;

            ClientGatewayRequest request = new()
            {
                SerialNumber = "",
                Request = "",
                Method = "CLOSEALL",
                Body = ""
            };
            var result = await NewEngageRequest(request);
        }

        /// <summary>
        /// Closes the socket of one gateway if its session exists.
        /// </summary>
        public async Task DisconnectGateway(string gatewayReference)
        {
            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = "",
                Method = "CLOSE",
                Body = ""
            };
            var result = await NewEngageRequest(request);
        }

        /// <summary>
        /// Returns the gateway's audit log as raw reply text without deserializing it.
        /// </summary>
        public async Task<string> GatewayLog(string gatewayReference)
        {
            ClientGatewayRequest request = new()
            {
                SerialNumber = gatewayReference,
                Request = "/gateway/GatewayAudit.log",
                Method = "GET",
                Body = ""
            };
            var result = await NewEngageRequest(request);
            return result;
        }

        /// <summary>
        /// The single route to the gateways. CLOSEALL is handled before the session check, so it
        /// works with an empty serial. Any other method needs a session whose key equals
        /// SerialNumber; without one, a fixed error text is returned in place of a reply. CLOSE
        /// closes that socket, WAIT waits for the event named in Body, and everything else is sent
        /// over the session as path, serial, method and body.
        /// </summary>
        public async Task<string> NewEngageRequest(ClientGatewayRequest request)
        {
            // ToString is called on each of the four fields, so a null field throws
            // NullReferenceException; callers use "" for an empty body or path.
            string RequestPath = request.Request.ToString();
            string SerialNumber = request.SerialNumber.ToString();
            string Method = request.Method.ToString();
            string Body = request.Body.ToString();

            GatewaySession? gwSession = _manager.GetAllSockets().FirstOrDefault(s => s.Key == SerialNumber).Value;

            if (Method == "CLOSEALL")
            {
                foreach (var sock in _manager.GetAllSockets())
                {
                    var ws = sock.Value.GetWebSocket();
                    var gSess = sock.Value;
                    // Only sockets still open are closed; sessions in any other state are left
                    // untouched.
                    if (ws.State == System.Net.WebSockets.WebSocketState.Open)
                    {
                        await gSess.CloseSocket();
                    }
                }
                return "";
            }
            else if (gwSession == null)
                return "{Error : \"Gateway Doesnt Exist or Isnt Connected\"}";
            else if (Method == "CLOSE")
            {
                await gwSession.CloseSocket();
                return "";
            }
            else if (Method == "WAIT")
                return await gwSession.WaitForEvent(Body);
            else
                return await gwSession.Send(RequestPath, SerialNumber, Method, Body);
        }
    }
}
