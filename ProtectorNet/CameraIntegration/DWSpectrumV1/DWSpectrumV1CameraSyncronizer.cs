/*
 * Copies the cameras of a DW Spectrum server into the tenant database through its /rest/v1 JSON
 * interface. Each public entry point first logs in through DoLogin and stores the returned session
 * token in authToken. GetMediaServers and GetCameras then send that token as a Bearer header, so
 * the login must come first. SyncronizeCameras lists the media servers and fetches each server's
 * devices in DoRequestBySite, which maps them to ThirdPartyCamera records. ProcessDeviceResults
 * then adds unknown cameras and updates known ones, matched by SourceId. Stale presets are deleted
 * in the database at once, other changes go only into the context, and cameras this run did not
 * reach are flagged SyncFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Cameras.DW.DTOs;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Utilities;

namespace ProtectorNet.CameraIntegration.DWSpectrumV1
{
    /// <summary>
    ///     Provides implementation for synchronizing DWSpectrumV1 cameras with the internal database
    /// </summary>
    public partial class DWSpectrumV1CameraSyncronizer : ICameraSyncronizer
    {
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly ILogger<DWSpectrumV1CameraSyncronizer> _log;
        private readonly ITimeProvider _timeProvider;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Session token from the last successful login. It is per-instance state read by every
        /// later request, so one instance should run one sync at a time.
        /// </summary>
        private string authToken;

        private List<MediaServerResponse> mediaServers;

        public DWSpectrumV1CameraSyncronizer(ILogger<DWSpectrumV1CameraSyncronizer> log,
            ITenantDatabaseLocator dbLocator, ITimeProvider timeProvider)
        {
            _log = log;
            _timeProvider = timeProvider;
            _dbLocator = dbLocator;

            // Accepts the integrated server's certificate only when it passes validation.
            _httpClient = new HttpClient(new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, certificate2, arg3, arg4) => arg4 == System.Net.Security.SslPolicyErrors.None
            });
        }

        /// <inheritdoc />
        public bool SupportsGroups => true;

        /// <inheritdoc />
        public async Task<List<KeyValuePair<string, string>>> GetGroups(Guid tenantId,
            IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFailed = 3, int delayBetweenFailed = 1000)
        {
            // Null means every attempt failed without a 401. A 401 or a stored password that is
            // not valid Base64 throws from DoLogin instead.
            var loginData = await DoLogin(integrator, maxAttemptsOnFailed, delayBetweenFailed);
            if (loginData == null)
                throw new SyncronizeFailedException(
                    "Failed to contact server. Please double check your integrator address. Default port is 7001.");

            authToken = loginData.Token;

            // An empty server list counts as a failure, so null covers both no reply and no
            // servers. An HTTP error status is not caught on this path and leaves as an
            // HttpRequestException.
            var servers = await GetMediaServers(integrator, maxAttemptsOnFailed, delayBetweenFailed);
            if (servers == null)
                throw new SyncronizeFailedException(
                    "Failed to retrieve list of media servers. Please double check your server credentials.");

            // Each group is a (server name, server id) pair, kept in the order the server returned
            // them. The id is what SyncronizeCameras later looks for in its groups list.
            return servers.Select(e => new KeyValuePair<string, string>(e.Name, e.Id)).ToList();
        }

        /// <inheritdoc />
        public async Task<SyncronizerResult> SyncronizeCameras(Guid tenantId, IThirdPartyCameraIntegrator integrator,
            int maxAttemptsOnFailed = 3, int delayBetweenFailed = 1000, List<string> groups = null)
        {
            // A new id for every run. Each record this run reaches gets it as LastSyncId, and the
            // cleanup loop below compares against it to find cameras that were not seen.
            var syncId = Guid.NewGuid().ToString();

            _log.LogDebug("Attempting to synchronize integrator {0} of type {1}", integrator.Name,
                integrator.IntegratorType);

            try
            {
                // The context is disposed when this method leaves, whether it returns or throws.
                using var db = await _dbLocator.LocateDatabase(tenantId);
                // Do login
                var loginData = await DoLogin(integrator, maxAttemptsOnFailed, delayBetweenFailed);
                if (loginData == null)
                    throw new SyncronizeFailedException(
                        "Failed to contact server. Please double check your integrator address. Default port is 7001.");

                authToken = loginData.Token;

                var mediaServers = await GetMediaServers(integrator, maxAttemptsOnFailed, delayBetweenFailed);
                if (mediaServers == null)
                    throw new SyncronizeFailedException(
                        "Failed to retrieve list of media servers. Please double check your server credentials.");


                // The group filter applies only when the list has entries, and a null or empty
                // list syncs every server. For example, groups ["s2"] with servers s1 and s2
                // fetches only the devices of s2.
                foreach (var mediaServer in mediaServers)
                {
                    // support for selected groups
                    if (groups?.Count > 0 && !groups.Contains(mediaServer.Id)) continue;

                    await DoRequestBySite(db, integrator, maxAttemptsOnFailed, delayBetweenFailed, syncId, mediaServer);
                }


                // Cleanup : Assigning Untouched Devices Sync Failures
                foreach (var camera in integrator.AssociatedCameras)
                    if (camera.LastSyncId != syncId) // cameras not synced during this cycle
                        camera.SyncFailed = true;

                // Cameras skipped as Offline or Unauthorized, cameras on servers left out by the
                // group filter, and matches that are not ThirdPartyCamera all keep an older
                // LastSyncId, so the loop above flags them.
                return new SyncronizerResult { Integrator = integrator, SyncId = syncId };
            }
            catch (SyncronizeFailedException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped with the message InternalError and kept as the
                // inner exception. This includes HTTP errors from GetMediaServers or GetCameras
                // and database errors from the preset delete.
                throw new SyncronizeFailedException("InternalError", ex);
            }
        }

        private async Task DoRequestBySite(MainDatabaseContext db, IThirdPartyCameraIntegrator integrator,
            int maxAttemptsOnFailed, int delayBetweenFailed, string syncId, MediaServerResponse mediaServer)
        {
            // Null means every attempt returned no devices and is handled as an empty list. A
            // server with no cameras still costs maxAttemptsOnFailed requests and delays: 3
            // attempts at 1000 ms is about 3 seconds.
            var sitesData = await GetCameras(integrator, maxAttemptsOnFailed, delayBetweenFailed, mediaServer);

            var results = new List<ThirdPartyCamera>();
            // Only the exact Status strings Offline and Unauthorized are skipped. Any other value,
            // including null, is imported.
            foreach (var cameraConfig in sitesData ?? Enumerable.Empty<Device>())
            {
                // omit offline cameras
                if (cameraConfig.Status == "Offline")
                    continue;
                // omit unauthorized cameras
                if (cameraConfig.Status == "Unauthorized")
                    continue;

                // PhysicalId becomes SourceId, the key ProcessDeviceResults matches on, while the
                // device Id is kept in SourceAddr. Any positive PTZCapabilities grants all three
                // PTZ abilities. Missing Parameters gives None, because the lifted comparison with
                // null is false. New records start Paused.
                var camera = new ThirdPartyCamera
                {
                    Name = cameraConfig.Name.Sanitize('<', '>'),
                    SourceId = cameraConfig.PhysicalId,
                    SourceAddr = cameraConfig.Id,
                    Manufacturer = cameraConfig.Vendor,
                    Model = cameraConfig.Model,
                    FirmwareVersion = cameraConfig.Parameters?.Firmware,
                    Abilities = cameraConfig.Parameters?.PTZCapabilities > 0
                            ? CameraAbilities.PTZAbsolute |
                              CameraAbilities.PTZContinuous |
                              CameraAbilities.PTZRelative
                            : CameraAbilities.None,
                    ServerName = mediaServer?.Name ?? "",
                    PartitionId = integrator.PartitionId,
                    CameraIntegrator = integrator as CameraIntegrator,
                    CameraState = CameraStates.Paused,
                    LastSyncId = syncId,
                    SyncFailed = false
                };

                // add ptz presets
                var ptzPresets = cameraConfig.Parameters?.PTZPresets;
                // Only the dictionary values are read. An entry
                // {"preset":{"id":"p1","name":"Door"}} gives a preset with SourceId p1 and Name
                // Door.
                if (ptzPresets != null)
                    foreach (var preset in ptzPresets.Values)
                    {
                        // The list is created only when at least one preset arrives. A camera with
                        // no presets keeps PTZPresets null, and ProcessDeviceResults then leaves
                        // its stored presets alone.
                        camera.PTZPresets ??= new List<CameraPreset>();
                        camera.PTZPresets.Add(new CameraPreset
                        {
                            SourceId = preset.Preset.Id,
                            Name = preset.Preset.Name,
                            CreatedOn = DateTime.UtcNow,
                            LastUpdated = DateTime.UtcNow
                        });
                    }

                results.Add(camera);
            }

            // All cameras of this server are reconciled together once the whole list is built.
            await ProcessDeviceResults(db, integrator, syncId, results);
        }


        private async Task ProcessDeviceResults(MainDatabaseContext db, IThirdPartyCameraIntegrator integrator,
            string syncId, IEnumerable<ThirdPartyCamera> deviceResults)
        {
            foreach (var result in deviceResults)
            {
                // Matching uses SourceId only; if two associated cameras share one, the first
                // match is updated.
                var matchingCamera = integrator.AssociatedCameras.Where(a => a.SourceId == result.SourceId)
                    .FirstOrDefault();
                if (matchingCamera == null)
                {
                    // The new record already carries this run's syncId, so cleanup does not flag
                    // it. LastSynced is not set for it here.
                    db.ThirdPartyCameras.Add(result);
                }
                else
                {
                    // A match that is not a ThirdPartyCamera is left unchanged. It keeps its old
                    // LastSyncId and is flagged SyncFailed by the caller.
                    if (matchingCamera is ThirdPartyCamera thirdPartyCamera)
                    {
                        matchingCamera.Name = result.Name.Sanitize('<', '>');
                        matchingCamera.Manufacturer = result.Manufacturer;
                        matchingCamera.Model = result.Model;
                        matchingCamera.SerialNumber = result.SerialNumber;
                        matchingCamera.FirmwareVersion = result.FirmwareVersion;
                        matchingCamera.Abilities = result.Abilities;
                        matchingCamera.SourceId = result.SourceId;
                        matchingCamera.SourceAddr = result.SourceAddr;
                        matchingCamera.ServerName = result.ServerName;


                        // update presets
                        if (result.PTZPresets != null)
                        {

                            // Collects stored presets, those with a nonzero Id, whose SourceId the
                            // server no longer reports.
                            if (thirdPartyCamera.PTZPresets != null)
                            {
                                // first, delete the ones from the preset list that should be removed.
                                var missingPresets = thirdPartyCamera.PTZPresets
                                    .Where(e => e.Id != 0 && !result.PTZPresets.Any(f => f.SourceId == e.SourceId))
                                    .Select(e => e.Id).ToList();

                                // ExecuteDeleteAsync sends the DELETE straight to the database
                                // instead of waiting for a save. Example: stored A (Id 5) and B
                                // (Id 6), and the server now reports B and C. A is deleted here, B
                                // takes the server's name and C is added below.
                                if(missingPresets.Count > 0)
                                    await db.Set<CameraPreset>().Where(e => missingPresets.Contains(e.Id)).ExecuteDeleteAsync();
                            }

                            thirdPartyCamera.PTZPresets ??= new List<CameraPreset>();
                            foreach (var preset in result.PTZPresets)
                            {
                                // Presets are matched on SourceId; a new one joins the camera's
                                // collection, while an existing one only takes the server's name.
                                var existing = thirdPartyCamera.PTZPresets.FirstOrDefault(e => e.SourceId == preset.SourceId);
                                if (existing == null)
                                {
                                    thirdPartyCamera.PTZPresets.Add(preset);
                                    continue;
                                }
                                existing.Name = preset.Name;
                            }
                        }

                        // Only matched ThirdPartyCamera records get LastSynced from the time
                        // provider and are set Inactive.
                        matchingCamera.LastSynced = _timeProvider.Now();
                        matchingCamera.SyncFailed = false;
                        matchingCamera.LastSyncId = syncId;
                        matchingCamera.CameraState = CameraStates.Inactive;
                    }
                }
            }
        }

        /// <inheritdoc />

        public string GetRootURI(IThirdPartyCameraIntegrator integrator)
        {
            return (integrator.Address != null &&
                    !integrator.Address.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase) &&
                    !integrator.Address.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase)
                       ? "http://"
                       : "") +
                   integrator.Address;
        }

        /// <summary>
        ///     Returns the URL for retrieving camera data
        /// </summary>
        /// <param name="integrator"></param>
        /// <returns></returns>
        public string GetCamerasURL(IThirdPartyCameraIntegrator integrator, MediaServerResponse mediaServer)
        {
            // The server id is appended as given, without URL encoding.
            return GetRootURI(integrator) + "/rest/v1/devices?serverId=" + mediaServer.Id;
        }

        /// <summary>
        ///     Returns the URL for retrieving media server data
        /// </summary>
        /// <param name="integrator"></param>
        /// <returns></returns>
        public string GetMediaServersURL(IThirdPartyCameraIntegrator integrator)
        {
            return GetRootURI(integrator) + "/rest/v1/servers";
        }

        /// <summary>
        /// Returns the session from the first non-null reply, or null after maxAttemptsOnFailed
        /// failed attempts. With 0 or fewer attempts nothing is sent and null is returned.
        /// </summary>
        public async Task<CreateLoginSessionResponse> DoLogin(IThirdPartyCameraIntegrator integrator,
            int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            for (var i = 1; i <= maxAttemptsOnFailed; i++)
            {
                try
                {
                    // The stored password holds Base64 of UTF-8 bytes and is decoded on every
                    // attempt. The caller takes the token from the Token of the parsed reply.
                    var result = await SendJSONAsync<CreateLoginSessionResponse>(
                        GetRootURI(integrator) + "/rest/v1/login/sessions", HttpMethod.Post,
                        new CreateLoginSessionRequest
                        {
                            Username = integrator.Username,
                            Password = Encoding.UTF8.GetString(Convert.FromBase64String(integrator.Password)),
                            SetCookie = false
                        });
                    if (result != null) return result;
                }
                catch (FormatException e)
                {
                    // A password that fails to decode cannot succeed on a retry, so it ends the
                    // loop at once.
                    throw new SyncronizeFailedException("Failed to read the stored integrator password.", e);
                }
                catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Wrong credentials also end the loop at once. The status is read from the
                    // HttpRequestException that SendJSONAsync throws.
                    throw new SyncronizeFailedException(
                        "Failed to login to server. Please double check your server credentials.", e);
                }
                catch (Exception e)
                {
                    // Any other error, such as a network failure or a 5xx status, is logged and
                    // the attempt is repeated.
                    _log.LogWarning("Failed to login to server: {0}", e.ToString());
                }

                // The delay also runs after the last failed attempt, before null is returned.
                await Task.Delay(delayBetweenFailed);
            }

            return null;
        }

        /// <summary>
        ///     Attempts to retrieve a set of media servers from the integrated server
        /// </summary>
        /// <param name="integrator">DWSpectrumV1</param>
        /// <returns>On success, An enumerated list containing the servers in the system</returns>
        public async Task<List<MediaServerResponse>> GetMediaServers(IThirdPartyCameraIntegrator integrator,
            int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            for (var i = 1; i <= maxAttemptsOnFailed; i++)
            {
                var result =
                    await SendJSONAsync<List<MediaServerResponse>>(GetMediaServersURL(integrator), HttpMethod.Get,
                        authToken: authToken);
                // An empty list is retried like a failure. An error status throws from
                // SendJSONAsync and is not caught here, so it ends the retries at once.
                if (result != null && result.Count > 0) return result;

                await Task.Delay(delayBetweenFailed);
            }

            return null;
        }


        /// <summary>
        ///     Attempts to retrieve a set of all cameras from the integrated server by their respective media servers.
        ///     URL: https://server:7001/rest/v1/devices?serverId=<id>
        /// </summary>
        /// <param name="integrator">DWSpectrumV1</param>
        /// <param name="maxAttemptsOnFailed">Maximum number of attempts on failed requests</param>
        /// <returns>On success, An enumerated list containing all cameras in the system</returns>
        public async Task<List<Device>> GetCameras(IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFailed,
            int delayBetweenFailed, MediaServerResponse mediaServer)
        {
            for (var i = 1; i <= maxAttemptsOnFailed; i++)
            {
                var result =
                    await SendJSONAsync<List<Device>>(GetCamerasURL(integrator, mediaServer), HttpMethod.Get,
                        authToken: authToken);
                // Same rules as GetMediaServers: an empty device list is retried, and a thrown
                // HTTP error ends the loop at once.
                if (result != null && result.Count > 0) return result;

                await Task.Delay(delayBetweenFailed);
            }

            return null;
        }

        /// <summary>
        ///     Sends a JSON Request to the associated URL, Processes Received JSON into the T class object and returns it.
        ///     Throws an HttpRequestException on failed requests
        /// </summary>
        /// <param name="route">Integrator URL + Associated Path</param>
        /// <param name="method">HTTP Method (Get, Post, Put, Delete)</param>
        /// <param name="body">JSON Body to be sent to the request whether as a class object or JSON String</param>
        /// <param name="authToken">JWT Authorization Token</param>
        /// <returns>The received response as a T object</returns>
        public async Task<T> SendJSONAsync<T>(string route, HttpMethod method = null, object body = null,
            string authToken = null)
        {
            // GET is used when no method is given.
            if (method == null)
                method = HttpMethod.Get;

            HttpContent content;
            if (body != null)
            {
                // A string body is sent as it is, on the assumption that it is already JSON. Any
                // other object is serialized by Newtonsoft.Json, which uses the DataMember names.
                if (body.GetType() != typeof(string))
                    content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                else
                    content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            }
            else
            {
                // Even without a body an empty JSON content is attached, so GET requests also
                // carry a Content-Type header.
                content = new StringContent("", Encoding.UTF8, "application/json");
            }

            // StringContent adds charset=utf-8 to the Content-Type; clearing it leaves plain
            // application/json.
            if (content.Headers.ContentType != null) content.Headers.ContentType.CharSet = null;

            var req = new HttpRequestMessage
            {
                Method = method,
                RequestUri = new Uri(route),
                Content = content
            };

            // The authToken parameter, not the field, decides the header, so callers pass the
            // field in themselves.
            if (!string.IsNullOrEmpty(authToken))
                req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

            var response = await _httpClient.SendAsync(req);
            // Non-success statuses throw with the status code attached, and DoLogin filters on it
            // for 401.
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"Server returned a {response.StatusCode} to {method} {route}", null,
                    response.StatusCode);


            // byte[] returns the raw body and string returns the text unparsed. Any other T is
            // deserialized from JSON, using the DataMember names of the classes below.
            if (typeof(T) == typeof(byte[]))
                return (T)(object)await response.Content.ReadAsByteArrayAsync();

            var json = await response.Content.ReadAsStringAsync();

            if (typeof(T) == typeof(string))
                return (T)(object)json;
            return JsonConvert.DeserializeObject<T>(json);
        }


        [DataContract]
        public class MediaServerResponse
        {
            /// <summary>
            /// Reported as a group id by GetGroups and sent as the serverId query value when
            /// listing devices.
            /// </summary>
            [DataMember(Name = "id")] public string Id { get; set; }

            [DataMember(Name = "name")] public string Name { get; set; }

            [DataMember(Name = "status")] public string Status { get; set; }
        }


        [DataContract]
        public class Device
        {
            /// <summary>
            /// Stored as SourceAddr on the camera record.
            /// </summary>
            [DataMember(Name = "id")] public string Id { get; set; }

            /// <summary>
            /// Stored as SourceId, the key used to match a device to an existing camera.
            /// </summary>
            [DataMember(Name = "physicalId")] public string PhysicalId { get; set; }

            [DataMember(Name = "url")] public string URL { get; set; }

            [DataMember(Name = "typeId")] public string TypeId { get; set; }

            [DataMember(Name = "name")] public string Name { get; set; }

            [DataMember(Name = "mac")] public string MAC { get; set; }

            [DataMember(Name = "serverId")] public string ServerId { get; set; }

            [DataMember(Name = "isManuallyAdded")] public bool IsManuallyAdded { get; set; }

            [DataMember(Name = "vendor")] public string Vendor { get; set; }

            [DataMember(Name = "model")] public string Model { get; set; }

            /// <summary>
            /// Devices whose status is Offline or Unauthorized are skipped during the sync.
            /// </summary>
            [DataMember(Name = "status")] public string Status { get; set; }

            [DataMember(Name = "parameters")] public DeviceParams Parameters { get; set; }
        }

        [DataContract]
        public class DeviceParams
        {
            [DataMember(Name = "firmware")] public string Firmware { get; set; }

            /// <summary>
            /// Any value above zero is read as full PTZ support.
            /// </summary>
            [DataMember(Name = "ptzCapabilities")] public int PTZCapabilities { get; set; }

            /// <summary>
            /// The keys are not read; only the values become presets.
            /// </summary>
            [DataMember(Name = "ptzPresets")] public Dictionary<string, DeviceParamsPTZPreset> PTZPresets { get; set; }
        }

        [DataContract]
        public class DeviceParamsPTZPreset
        {
            [DataMember(Name = "preset")] public DeviceParamsPTZPresetInfo Preset { get; set; }
        }

        [DataContract]
        public class DeviceParamsPTZPresetInfo
        {
            [DataMember(Name = "id")] public string Id { get; set; }
            [DataMember(Name = "name")] public string Name { get; set; }
        }


        [DataContract]
        public class PtzPreset
        {
            [DataMember(Name = "data")] public PosData Data { get; set; }

            [DataMember(Name = "preset")] public PresetData Preset { get; set; }

            [DataContract]
            public class PosData
            {
                [DataMember(Name = "position")] public DataPos Position { get; set; }

                [DataMember(Name = "space")] public string Space { get; set; }

                [DataContract]
                public class DataPos
                {
                    [DataMember(Name = "x")] public float X { get; set; }

                    [DataMember(Name = "y")] public float Y { get; set; }

                    [DataMember(Name = "z")] public float Z { get; set; }
                }
            }

            [DataContract]
            public class PresetData
            {
                [DataMember(Name = "name")] public string Name { get; set; }

                [DataMember(Name = "id")] public string Id { get; set; }
            }
        }
    }
}
