/*
 * Synchronizes the cameras that a DW Spectrum server reports into the tenant database.
 * SyncronizeCameras logs in by fetching the server time and building an auth token from it. It
 * then loads the media server list, fetches the camera list and turns each usable camera into a
 * DWSpectrumCamera. Each of these is matched against the integrator's associated cameras by
 * physical id, then updated or added. The token and the server list live in instance fields, so
 * the URL builders depend on a prior successful DoLogin, and the server-name lookup depends on
 * GetMediaServers having run. Cameras not touched in the pass are flagged as failed by comparing
 * sync ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.ByteTools;
using ProtectorNet.Utilities;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Database;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Net;


namespace ProtectorNet.CameraIntegration.DWSpectrumV1
{
    public class DWSpectrumV1CameraSyncronizer : ICameraSyncronizer
    {
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly ILogger<DWSpectrumV1CameraSyncronizer> _log;
        private readonly ITimeProvider _timeProvider;
        /// <summary>
        /// Overwritten by each successful DoLogin and read by GetCamerasURL and GetMediaServersURL,
        /// so every ec2 request carries the token from the latest login on this instance.
        /// </summary>
        private string authToken;
        /// <summary>
        /// Filled by SyncronizeCameras before DoRequestBySite runs, because that method reads it to
        /// turn each camera's ParentId into a server name.
        /// </summary>
        private List<MediaServerResponse> mediaServers;

        public DWSpectrumV1CameraSyncronizer(ILogger<DWSpectrumV1CameraSyncronizer> log,
            ITenantDatabaseLocator dbLocator,
            ITimeProvider timeProvider)
        {
            _log = log;
            _timeProvider = timeProvider;
            _dbLocator = dbLocator;
        }
        
        public bool SupportsGroups => false;

        /// <summary>
        /// Group listing is not offered by this integration, matching SupportsGroups being false:
        /// every call throws SyncronizeFailedException.
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetGroups(
            Guid tenantId,
            ICameraIntegrator integrator,
            int maxAttemptsOnFailed = 3,
            int delayBetweenFailed = 1000)
        {
            throw new SyncronizeFailedException("InternalError");
        }
        /// <summary>
        /// Runs the whole pass: login, server list, camera fetch and upsert, then marking of stale
        /// cameras. The groups argument is not read. Changes are only added or modified on the
        /// database context here; this method never saves them.
        /// </summary>
        public async Task<SyncronizerResult> SyncronizeCameras(
            Guid tenantId,
            ICameraIntegrator integrator,
            int maxAttemptsOnFailed = 3,
            int delayBetweenFailed = 1000,
            List<string> groups = null)
        {
            // A fresh id for each pass. Every camera written in this pass receives it as
            // LastSyncId, which is how the loop below finds cameras the server did not report.
            var syncId = Guid.NewGuid().ToString();
            _log.LogDebug("Attempting to synchronize integrator {0} of type {1}", integrator.Name, integrator.IntegratorType);
            try
            {
                var db = await _dbLocator.LocateDatabase(tenantId);

                var loginData = await DoLogin(integrator, maxAttemptsOnFailed, delayBetweenFailed);
                // Error is the server's error code held as a string, and only "0" counts as
                // success. DoLogin returns null once its attempts are used up.
                if (loginData == null || loginData.Error != "0")
                {
                    throw new SyncronizeFailedException("Failed to contact DW Spectrum server. Please double check your integrator address. Default port for DW is 7001.");
                }
                // Must follow DoLogin, because the media server URL embeds authToken.
                mediaServers = await GetMediaServers(integrator, maxAttemptsOnFailed, delayBetweenFailed);
                if (mediaServers == null)
                {
                    throw new SyncronizeFailedException("Failed to retrieve list of media servers. Please double check your DW Spectrum credentials.");
                }

                await DoRequestBySite(db, integrator, maxAttemptsOnFailed, delayBetweenFailed, syncId);

                // Example: the integrator holds cameras with physical ids A and B, and only A was
                // reported this pass. A was just given syncId, so it keeps SyncFailed false. B
                // still holds an older id and is flagged SyncFailed.
                foreach (var camera in integrator.AssociatedCameras)
                {
                    if (camera.LastSyncId != syncId)
                        camera.SyncFailed = true;
                }

                return new SyncronizerResult { Integrator = integrator, SyncId = syncId };
            }
            catch (SyncronizeFailedException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new SyncronizeFailedException("InternalError", e);
            }
        }

        /// <summary>
        /// Fetches every camera in one request and converts each usable one into a
        /// DWSpectrumCamera. It then hands the whole list to ProcessDeviceResults.
        /// </summary>
        private async Task DoRequestBySite(Db.MainDatabaseContext db, ICameraIntegrator integrator, int maxAttemptsOnFailed, int delayBetweenFailed,
            string syncId)
        {
            var sitesData = await GetCameras(integrator, maxAttemptsOnFailed, delayBetweenFailed);
            
            var results = new List<DWSpectrumCamera>();
            // GetCameras returns null after every attempt fails or returns an empty list. That is
            // treated as no cameras: nothing is updated, and every associated camera is then
            // flagged SyncFailed by the caller.
            foreach (CameraResponse camera in sitesData ?? Enumerable.Empty<CameraResponse>())
            {
                string cameraType = "Camera";
                List<string> presetList = new List<string>();
                // Offline and Unauthorized cameras are skipped entirely. Their stored records are
                // not refreshed and keep an old LastSyncId, so they end up flagged SyncFailed.
                if (camera.Status == "Offline" || camera.Status == "Unauthorized")
                {
                    continue;
                }
                // The mere presence of a ptzCapabilities parameter marks the camera as PTZ; its
                // value is not inspected.
                var ptzCamera = camera.AddParams.Where(e => e.Name == "ptzCapabilities").FirstOrDefault();
                if (ptzCamera != null)
                {
                    cameraType = "PTZ Camera";
                }
                // A ptzPresets parameter also marks the camera as PTZ. Its value is a JSON object
                // whose entries each hold preset data with an id and a name.
                var ptzPresets = camera.AddParams.Where(e => e.Name == "ptzPresets").FirstOrDefault();
                if (ptzPresets != null)
                {
                    cameraType = "PTZ Camera";
                    Dictionary<string, PtzPreset> presets = JsonConvert.DeserializeObject<Dictionary<string, PtzPreset>>(ptzPresets.Value);
                    foreach(PtzPreset preset in presets.Values)
                    {
                        // Each preset becomes "id|name", and the list is later joined with commas.
                        // For example, presets with ids 1 and 2 named Home and Door give
                        // "1|Home,2|Door". A camera without presets gets an empty string.
                        presetList.Add(preset.Preset.Id + "|" + preset.Preset.Name);
                    }
                }
                // ParentId is compared with media server ids. With no match, ServerName is stored
                // as an empty string rather than null.
                var server = mediaServers.Where(e => e.Id == camera.ParentId).FirstOrDefault();
                // UniqueId takes the physical id, which is the key for matching stored cameras.
                // SiteName takes the server-side camera id.
                results.Add(new DWSpectrumCamera
                {
                    CameraType = cameraType,
                    DisplayName = camera.Name,
                    UniqueId = camera.PhysicalId,
                    ConnectionState = camera.Status,
                    SiteName = camera.Id,
                    PresetList = string.Join(",", presetList),
                    ServerName = server == null ? "" : server.Name
                });
            }
            ProcessDeviceResults(db, integrator, syncId, results);
        }

        /// <summary>
        /// Upserts each result. A reported camera whose UniqueId equals an associated camera's
        /// CameraAddress1 updates that record; otherwise a new Camera is added to the context.
        /// </summary>
        private void ProcessDeviceResults(Db.MainDatabaseContext db, ICameraIntegrator integrator, string syncId, IEnumerable<DWSpectrumCamera> deviceResults)
        {
            foreach (var result in deviceResults)
            {
                // Matching uses exact string equality on the physical id. If two associated
                // cameras share an id, only the first one is updated.
                var match = integrator.AssociatedCameras.Where(a => a.CameraAddress1 == result.UniqueId).FirstOrDefault();

                if (match == null)
                {
                    // New cameras start in CameraStates.Normal, while matched ones are set to
                    // WarningIfInUse below. CameraAddress1 is written only here, since it is the
                    // match key.
                    db.Cameras.Add(new Db.Camera
                    {
                        Name = result.DisplayName.Sanitize('<', '>'),
                        CameraInfo1 = result.CameraType,
                        CameraType = result.CameraType,
                        CameraInfo2 = result.ConnectionState,
                        CameraInfo3 = result.PresetList,
                        CameraIntegrator = integrator as Db.CameraIntegrator,
                        PartitionId = integrator.PartitionId,
                        LastSynced = _timeProvider.Now(),
                        SyncFailed = false,
                        LastSyncId = syncId,
                        CameraAddress1 = result.UniqueId,
                        CameraAddress2 = result.SiteName,
                        CameraAddress3 = result.SiteUri,
                        CameraAddress4 = result.ServerName,
                        CameraState = CameraStates.Normal
                    });
                }
                else
                {
                    // CameraAddress1 is left alone because it is the value that produced this
                    // match. Every other synced field is overwritten with the latest reply.
                    match.Name = result.DisplayName.Sanitize('<', '>');
                    match.CameraInfo1 = result.CameraType;
                    match.CameraInfo2 = result.ConnectionState;
                    match.CameraInfo3 = result.PresetList;
                    match.CameraType = result.CameraType;
                    match.LastSynced = _timeProvider.Now();
                    match.SyncFailed = false;
                    match.LastSyncId = syncId;
                    match.CameraAddress2 = result.SiteName;
                    match.CameraAddress3 = result.SiteUri;
                    match.CameraAddress4 = result.ServerName;
                    match.CameraState = CameraStates.WarningIfInUse;
                }
            }
        }


        #region - Http Helpers

        public string GetRootURI(ICameraIntegrator integrator)
        {
            return (integrator.Address != null &&
                    !integrator.Address.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase) &&
                    !integrator.Address.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase)
                    ? "http://" : "")
                + integrator.Address;
        }
        /// <summary>
        /// The login probe endpoint. It needs no token, and its reply supplies the realm and time
        /// that GenerateToken uses.
        /// </summary>
        public string GetServerTime(ICameraIntegrator integrator)
        {
            return GetRootURI(integrator) + "/api/gettime";
        }
        /// <summary>
        /// The token goes in the auth query parameter. Before a successful DoLogin it is null, and
        /// the URL simply ends with "auth=".
        /// </summary>
        public string GetCamerasURL(ICameraIntegrator integrator)
        {
            return GetRootURI(integrator) + "/ec2/getCamerasEx?auth=" + authToken;
        }
        public string GetMediaServersURL(ICameraIntegrator integrator)
        {
            return GetRootURI(integrator) + "/ec2/getMediaServersEx?auth=" + authToken;
        }
        /// <summary>
        /// Tries up to maxAttemptsOnFailed times and waits delayBetweenFailed ms after each
        /// unsuccessful try. On the first reply with error "0" it stores the token and returns that
        /// reply. With zero or fewer attempts, no request is made and null comes back.
        /// </summary>
        public async Task<GetTimeResponse> DoLogin(ICameraIntegrator integrator, int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            for (int i = 1; i <= maxAttemptsOnFailed; i++)
            {
                try
                {
                    GetTimeResponse result = await DoRequest<GetTimeResponse>(GetServerTime(integrator), i > 1);
                    if (result != null && result.Error == "0")
                    {
                        // The integrator's password is held base64-encoded and is decoded before
                        // hashing. A value that is not valid base64 throws inside the try and
                        // counts as a failed attempt.
                        authToken = GenerateToken(integrator.Username, FromBase64(integrator.Password), result);
                        return result;
                    }
                }
                catch (Exception e)
                {
                    // An exception counts as a failed attempt and moves on to the next attempt.
                    _log.LogWarning("Failed to login to DW Spectrum server: {0}", e.ToString());
                }
                // This wait also follows the final attempt, so a total failure costs
                // maxAttemptsOnFailed delays before null is returned.
                await Task.Delay(delayBetweenFailed);
            }
            return null;
        }
        /// <summary>
        /// Retries until a non-empty list comes back; an empty list counts as a failure. Unlike
        /// DoLogin, exceptions from DoRequest are not caught here, so they reach SyncronizeCameras
        /// and become InternalError.
        /// </summary>
        public async Task<List<MediaServerResponse>> GetMediaServers(ICameraIntegrator integrator, int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            for (int i = 1; i <= maxAttemptsOnFailed; i++)
            {
                List<MediaServerResponse> result = await DoRequest<List<MediaServerResponse>>(GetMediaServersURL(integrator), i > 1);
                if (result != null && result.Count > 0)
                {
                    return result;
                }
                else if (result != null && result.Count > 0)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                else
                {
                    await Task.Delay(delayBetweenFailed);
                }
            }
            return null;
        }

        /// <summary>
        /// Follows the same retry rules as GetMediaServers, so a server with no cameras yields null
        /// after every attempt and its delay.
        /// </summary>
        public async Task<List<CameraResponse>> GetCameras(ICameraIntegrator integrator, int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            for (int i = 1; i <= maxAttemptsOnFailed; i++)
            {
                List<CameraResponse> result = await DoRequest<List<CameraResponse>>(GetCamerasURL(integrator), i > 1);
                if (result != null && result.Count > 0)
                {
                    return result;
                }
                else if (result != null && result.Count > 0)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                else
                {
                    await Task.Delay(delayBetweenFailed);
                }
            }
            return null;
        }

        /// <summary>
        /// Sends one request and deserializes the JSON body into T with DataContractJsonSerializer,
        /// which maps the DataMember names declared on the models below. HTTP error statuses
        /// surface as exceptions from GetResponseAsync.
        /// </summary>
        public async Task<T> DoRequest<T>(string url, bool isRetry = false, string type = "GET", string postData = null)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Only the part before '?' is logged, which keeps the auth query parameter out of the
            // log lines.
            var logUrl = url?.Split('?')[0];
            _log.LogDebug("{0} Web Request to {1}", isRetry ? "Retrying" : "Doing", logUrl);
            WebRequest request = WebRequest.Create(url);
            request.Method = type;
            // A body is written only for non-GET methods with data. The helpers in this class call
            // with the default GET.
            if (!String.IsNullOrEmpty(postData) && type != "GET")
            {
                Stream reqStream = request.GetRequestStream();
                // ASCII encoding replaces any non-ASCII character in postData with '?'.
                byte[] postArray = System.Text.Encoding.ASCII.GetBytes(postData);
                reqStream.Write(postArray, 0, postArray.Length);
                reqStream.Close();
            }
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            using (var response = (await request.GetResponseAsync()))
            {
                watch.Stop();
                _log.LogDebug("Completed Web Request to {0} in {1} milliseconds", logUrl, watch.ElapsedMilliseconds);
                using (var stream = response.GetResponseStream())
                {
                    return (T)ser.ReadObject(stream);
                }
            }
        }

        /// <summary>
        /// Builds the auth key from the gettime reply. The time is utcTime multiplied by 1000 and
        /// written in lowercase hex, so "1000" becomes 1000000 and then "f4240". The nonce is MD5
        /// of user:realm:password, the digest is MD5 of nonce:time:MD5("GET:"), and the result is
        /// base64 of user:time:digest.
        /// </summary>
        public static string GenerateToken(string username, string password, GetTimeResponse response)
        {
            string time = $"{(Convert.ToUInt64(response.Reply.UtcTime) * 1000):x}";
            // The username is lowercased in both the hash and the token, so logins that differ
            // only in case produce the same key.
            string nonceStr = MD5Helpers.GetMD5Hash(username.ToLower() + ":" + response.Reply.Realm + ":" + password);
            string tokenDigest = MD5Helpers.GetMD5Hash(nonceStr + ":" + time + ":" + MD5Helpers.GetMD5Hash("GET:"));
            string token = username.ToLower() + ":" + time + ":" + tokenDigest;
            return ToBase64(token);
        }

        public static string ToBase64(string input)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(input));
        }
        /// <summary>
        /// Throws FormatException for input that is not valid base64.
        /// </summary>
        public static string FromBase64(string input)
        {
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(input));
        }

        #endregion

        #region - Response Models

        /// <summary>
        /// Reply to /api/gettime. Error is compared with "0" as text, and Reply is read only when
        /// that check passes.
        /// </summary>
        [DataContract]
        public class GetTimeResponse
        {
            [DataMember(Name = "error")]
            public string Error { get; set; }
            [DataMember(Name = "errorString")]
            public string ErrorString { get; set; }
            [DataMember(Name = "reply")]
            public ReplyVal Reply { get; set; }

            /// <summary>
            /// Only Realm and UtcTime are read, and both feed GenerateToken; the time-zone fields
            /// are not used.
            /// </summary>
            [DataContract]
            public class ReplyVal
            {
                [DataMember(Name = "realm")]
                public string Realm { get; set; }
                [DataMember(Name = "timeZoneOffset")]
                public string TimeZoneOffset { get; set; }
                [DataMember(Name = "timezoneId")]
                public string TimeZoneId { get; set; }
                [DataMember(Name = "utcTime")]
                public string UtcTime { get; set; }
            }
        }

        /// <summary>
        /// Only Id and Name are read, to map a camera's ParentId to a server name.
        /// </summary>
        [DataContract]
        public class MediaServerResponse
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }
            [DataMember(Name = "name")]
            public string Name { get; set; }
            [DataMember(Name = "status")]
            public string Status { get; set; }
        }

        /// <summary>
        /// Of these fields, the sync reads Status, AddParams, Name, PhysicalId, Id and ParentId.
        /// </summary>
        [DataContract]
        public class CameraResponse
        {
            [DataMember(Name = "addParams")]
            public List<Param> AddParams { get; set; }
            [DataMember(Name = "audioEnabled")]
            public bool AudioEnabled { get; set; }
            [DataMember(Name = "controlEnabled")]
            public bool ControlEnabled { get; set; }
            [DataMember(Name = "dewarpingParams")]
            public string DewarpingParams { get; set; }
            [DataMember(Name = "failoverPriority")]
            public string FailoverPriority { get; set; }
            [DataMember(Name = "groupId")]
            public string GroupId { get; set; }
            [DataMember(Name = "groupName")]
            public string GroupName { get; set; }
            [DataMember(Name = "id")]
            public string Id { get; set; }
            [DataMember(Name = "licenseUsed")]
            public bool LicenseUsed { get; set; }
            [DataMember(Name = "mac")]
            public string Mac { get; set; }
            [DataMember(Name = "manuallyAdded")]
            public bool ManuallyAdded { get; set; }
            [DataMember(Name = "maxArchiveDays")]
            public int MaxArchiveDays { get; set; }
            [DataMember(Name = "minArchiveDays")]
            public int MinArchiveDays { get; set; }
            [DataMember(Name = "model")]
            public string Model { get; set; }
            [DataMember(Name = "motionMask")]
            public string MotionMask { get; set; }
            [DataMember(Name = "motionType")]
            public string MotionType { get; set; }
            [DataMember(Name = "name")]
            public string Name { get; set; }
            [DataMember(Name = "parentId")]
            public string ParentId { get; set; }
            [DataMember(Name = "physicalId")]
            public string PhysicalId { get; set; }
            [DataMember(Name = "preferedServerId")]
            public string PreferedServerId { get; set; }
            [DataMember(Name = "scheduleEnabled")]
            public bool ScheduleEnabled { get; set; }
            [DataMember(Name = "secondaryStreamQuality")]
            public string SecondaryStreamQuality { get; set; }
            [DataMember(Name = "status")]
            public string Status { get; set; }
            [DataMember(Name = "statusFlags")]
            public string StatusFlags { get; set; }
            [DataMember(Name = "typeId")]
            public string TypeId { get; set; }
            [DataMember(Name = "url")]
            public string Url { get; set; }
            [DataMember(Name = "userDefinedGroupName")]
            public string UserDefinedGroupName { get; set; }
            [DataMember(Name = "vendor")]
            public string Vendor { get; set; }

            /// <summary>
            /// A name/value pair from addParams. For ptzPresets, Value is itself a JSON string that
            /// is parsed again with Json.NET.
            /// </summary>
            [DataContract]
            public class Param
            {
                [DataMember(Name = "name")]
                public string Name { get; set; }
                [DataMember(Name = "value")]
                public string Value { get; set; }
            }
        }

        /// <summary>
        /// The shape of each entry in the ptzPresets dictionary, deserialized by Json.NET, which
        /// also honours the DataMember names. Only Preset.Id and Preset.Name are used.
        /// </summary>
        [DataContract]
        public class PtzPreset
        {
            [DataMember(Name = "data")]
            public PosData Data { get; set; }
            [DataMember(Name = "preset")]
            public PresetData Preset { get; set; }

            [DataContract]
            public class PosData
            {
                [DataMember(Name = "position")]
                public DataPos Position { get; set; }
                [DataMember(Name = "space")]
                public string Space { get; set; }

                [DataContract]
                public class DataPos
                {
                    [DataMember(Name = "x")]
                    public float X { get; set; }
                    [DataMember(Name = "y")]
                    public float Y { get; set; }
                    [DataMember(Name = "z")]
                    public float Z { get; set; }
                }
            }

            [DataContract]
            public class PresetData
            {
                [DataMember(Name = "name")]
                public string Name { get; set; }
                [DataMember(Name = "id")]
                public string Id { get; set; }
            }
        }
        #endregion
    }
}
