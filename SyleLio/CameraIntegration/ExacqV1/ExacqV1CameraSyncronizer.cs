/*
 * Syncs cameras from exacqVision servers into a tenant's database and lists the groups those
 * servers define. Each public entry point first fetches the server list, then logs in to each
 * server with the integrator's credentials. With the session id from that login it reads groups,
 * cameras and PTZ presets over JSON web calls. The Http calls region retries each call. Each call
 * goes through DoRequest, using a URL built in the Urls region. SyncronizeCameras tags every
 * camera it sees with a fresh sync id. It then marks associated cameras without that id as failed,
 * so matching in ProcessDeviceResults must run before that final pass.
 */
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Utilities;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web;

using Microsoft.Extensions.Logging;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.CameraIntegration.ExacqV1 {
    /// <summary>
    /// Implements ICameraSyncronizer for exacqVision. It holds no per-sync state of its own, so
    /// calls share only the injected services.
    /// </summary>
    public class ExacqV1CameraSyncronizer : ICameraSyncronizer {

        /// <summary>
        /// Resolves the tenant's MainDatabaseContext for each sync; the context is disposed when
        /// SyncronizeCameras returns.
        /// </summary>
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly ILogger<ExacqV1CameraSyncronizer> _log;
        /// <summary>
        /// Supplies the UtcNow values stamped on created and re-synced cameras, so tests can
        /// control the clock.
        /// </summary>
        private readonly ITimeProvider _timeProvider;

        public ExacqV1CameraSyncronizer(ILogger<ExacqV1CameraSyncronizer> log, ITenantDatabaseLocator dbLocator, ITimeProvider timerProvider) {
            _log = log;
            _dbLocator = dbLocator;
            _timeProvider = timerProvider;
        }

        /// <summary>
        /// Always true, since GetGroups and the groups argument of SyncronizeCameras are both
        /// implemented.
        /// </summary>
        public bool SupportsGroups => true;

        /// <summary>
        /// Returns (group name, group id) pairs from every server, sorted by name. Groups with the
        /// same name on two servers both appear. One failed login aborts the whole call, while a
        /// server whose groups cannot be read is skipped.
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetGroups(
           Guid tenantId,
           IThirdPartyCameraIntegrator integrator,
           int maxAttemptsOnFailed = 3,
           int delayBetweenFailed = 1000
       ) {
            // Replaces the process-wide certificate callback with one that accepts a server
            // certificate only when no policy errors are reported; it affects every request made
            // through WebRequest afterwards.
            ServicePointManager.ServerCertificateValidationCallback = (a, e, f, @as) => @as == System.Net.Security.SslPolicyErrors.None;

            try {
                // Throws on the last attempt if the request fails, or returns null when every
                // attempt got an empty list; both end in SyncronizeFailedException.
                var serverList = await GetServers(integrator, maxAttemptsOnFailed, delayBetweenFailed);

                if (serverList == null || serverList.Servers.Count == 0)
                    throw new SyncronizeFailedException("Failed to retrieve list of servers.");

                var results = new List<KeyValuePair<string, string>>();

                foreach (var server in serverList.Servers) {
                    // Each server needs its own session, because the session id in every later URL
                    // is bound to the server id posted at login.
                    var loginData = await DoLogin(integrator, server.Id, maxAttemptsOnFailed, delayBetweenFailed);
                    if (loginData == null || !loginData.Success)
                        throw new SyncronizeFailedException("Failed to login to exacq: {0}", loginData?.ErrorText);
                    // A null result here means no groups came back after all retries, and the
                    // server is skipped rather than failing the call.
                    var groupsData = await GetRemoteGroups(integrator, loginData.SessionId, maxAttemptsOnFailed, delayBetweenFailed);
                    if (groupsData == null || !groupsData.Success) {
                        continue;
                    }
                    foreach (var group in groupsData.Groups) 
                        results.Add(new KeyValuePair<string, string>(group.Name, group.Id));

                }

                return results
                    .OrderBy(a => a.Key)
                    .ToList();
            } catch (SyncronizeFailedException ex) {
                // SyncronizeFailedException passes through as is; any other exception is wrapped
                // with the message "InternalError", so callers only ever see
                // SyncronizeFailedException.
                throw ex;
            } catch (Exception ex) {
                throw new SyncronizeFailedException("InternalError", ex);
            }
        }
        /// <summary>
        /// Pulls cameras from every reachable server into the tenant database and returns the sync
        /// id used. A non-empty groups list limits the sync to those group ids; null or empty syncs
        /// every camera in each server's configuration.
        /// </summary>
        public async Task<SyncronizerResult> SyncronizeCameras(
            Guid tenantId,
            IThirdPartyCameraIntegrator integrator, 
            int maxAttemptsOnFailed = 3,
            int delayBetweenFailed = 1000,
            List<string>? groups = null
        ) {
            ServicePointManager.ServerCertificateValidationCallback = (a, e, f, @as) => @as == System.Net.Security.SslPolicyErrors.None;
            // A new id per run lets the final loop tell which associated cameras were reached in
            // this run, since ProcessDeviceResults writes it to each matched or created camera.
            var syncId = Guid.NewGuid().ToString();
            _log.LogDebug("Attempting to syncronize integrator {0} of type {1}", integrator.Name, integrator.IntegratorType);
            try {
                using var db = await _dbLocator.LocateDatabase(tenantId);
                var serverList = await GetServers(integrator, maxAttemptsOnFailed, delayBetweenFailed);

                if (serverList == null || serverList.Servers.Count == 0)
                    throw new SyncronizeFailedException("Failed to retrieve list of servers.");


                // Servers that reject the login are skipped. Only when no server accepts does the
                // sync fail, so one good server is enough to continue.
                bool loginSuccessful = false;
                foreach (var server in serverList.Servers) {
                    var loginData = await DoLogin(integrator, server.Id, maxAttemptsOnFailed, delayBetweenFailed);

                    if (loginData == null || !loginData.Success) {
                        continue;
                    } else {
                        loginSuccessful = true;
                        if (groups != null && groups.Count > 0)
                            await DoRequestByGroups(db, integrator, loginData.SessionId, server.Id, maxAttemptsOnFailed, delayBetweenFailed, syncId, groups);
                        else
                            await DoRequestBySite(db, integrator, loginData.SessionId, server.Id, maxAttemptsOnFailed, delayBetweenFailed, syncId);
                    }

                }

                if (!loginSuccessful)
                    throw new SyncronizeFailedException("Failed to login to any of the available exacq servers, please check your username/password.");

                // Any associated camera not matched in this run, including one matched but not a
                // ThirdPartyCamera, keeps an older LastSyncId and is flagged SyncFailed.
                foreach (IThirdPartyCamera camera in integrator.AssociatedCameras) 
                    if (camera.LastSyncId != syncId)
                        camera.SyncFailed = true;

                return new SyncronizerResult() {
                    Integrator = integrator,
                    SyncId = syncId
                };
            } catch (SyncronizeFailedException ex) {
                throw ex;
            } catch (Exception ex) {
                throw new SyncronizeFailedException("InternalError", ex);
            }
        }

        /// <summary>
        /// Builds cameras from the requested groups on one server and hands each group's list to
        /// ProcessDeviceResults separately. A requested id missing on this server is skipped, so
        /// group ids from GetGroups only produce cameras on the server that owns them.
        /// </summary>
        private async Task DoRequestByGroups(
            MainDatabaseContext db,
            IThirdPartyCameraIntegrator integrator,
            string sessionId,
            string serverId,
            int maxAttemptsOnFailed,
            int delayBetweenFailed,
            string syncId,
            List<string> groupIds
        ) {
            // Null means the group list came back empty or null on every attempt; nothing is
            // synced for this server then.
            var groupData = await GetRemoteGroups(integrator, sessionId, maxAttemptsOnFailed, delayBetweenFailed);
            if (groupData == null)
                return;

            foreach (var grpId in groupIds) {
                var group = groupData.Groups.Where(e => e.Id == grpId).FirstOrDefault();
                if (group == null) {
                    continue;
                }
                var cameras = new List<ThirdPartyCamera>();
                foreach (var camera in group.Items) {
                    // Only items of Type 1 are fetched as cameras; all other item types are
                    // ignored.
                    if (camera.Type != 1) {
                        continue;
                    }
                    // Each camera is fetched on its own to get its name and numeric id; a camera
                    // whose fetch returns Success false on every attempt is left out.
                    var cameraData = await GetCamera(integrator, sessionId, camera.Id, maxAttemptsOnFailed, delayBetweenFailed);
                    if (cameraData == null || !cameraData.Success) {
                        continue;
                    }

                    // SourceId is the numeric camera id as text, and SourceAddr records which
                    // server the camera came from.
                    var exacqCamera = new ThirdPartyCamera() {
                        Name = cameraData.Camera.Name,
                        SourceId = cameraData.Camera.Id.ToString(),
                        SourceAddr = serverId
                    };

                    // Preset failures are only logged at debug level, so a camera without PTZ
                    // support is still synced, with no PTZ abilities.
                    PresetResponse presets = null;
                    try {
                        presets = await GetPresets(integrator, sessionId, camera.Id, maxAttemptsOnFailed, delayBetweenFailed);
                    } catch (Exception e) {
                        _log.LogDebug("No presets read for camera {0}: {1}", camera.Id, e.Message);
                    }

                    // PTZ abilities are inferred from a returned preset list rather than from a
                    // camera flag. An empty but present list still grants them.
                    if (presets?.Presets != null) {
                        exacqCamera.Abilities = CameraAbilities.PanTilt | CameraAbilities.Zoom | CameraAbilities.Presets;
                        exacqCamera.PTZPresets = new List<CameraPreset>();
                        foreach (var preset in presets.Presets) {
                            exacqCamera.PTZPresets.Add(new CameraPreset() {
                                SourceId = preset.Id.ToString(),
                                Name = preset.Name,
                            });
                        }
                    }                    

                    cameras.Add(exacqCamera);
                }

                await ProcessDeviceResults(db, integrator, syncId, cameras);
            }
        }
        
        /// <summary>
        /// Builds cameras from one server's full configuration, skipping disabled ones. Only
        /// cameras whose PTZ value is 1 get PTZ abilities and a preset lookup.
        /// </summary>
        private async Task DoRequestBySite(
            MainDatabaseContext db,
            IThirdPartyCameraIntegrator integrator,
            string sessionId,
            string serverId,
            int maxAttemptsOnFailed,
            int delayBetweenFailed,
            string syncId
        ) {
            // Null means the camera list came back empty on every attempt, and then nothing is
            // synced for this server.
            var sitesData = await GetCameras(integrator, sessionId, maxAttemptsOnFailed, delayBetweenFailed);
            if (sitesData == null)
                return;
            var results = new List<ThirdPartyCamera>();

            foreach (var camera in sitesData.Cameras) {
                if (camera.Disabled) {
                    continue;
                }
                var exacqCamera = new ThirdPartyCamera() {
                    Name = camera.Name,
                    SourceId = camera.Id,
                    Abilities = camera.PTZ == 1 ? CameraAbilities.PanTilt | CameraAbilities.Zoom | CameraAbilities.Presets : 0,
                    SourceAddr = serverId
                };

                if (camera.PTZ == 1) {
                    // Unlike the group path, an exception here is not caught locally, so it leaves
                    // through SyncronizeCameras as an "InternalError" failure.
                    var presets = await GetPresets(integrator, sessionId, camera.Id, maxAttemptsOnFailed, delayBetweenFailed);
                    if (presets != null) {
                        exacqCamera.PTZPresets = new List<CameraPreset>();
                        foreach (var preset in presets.Presets) {
                            exacqCamera.PTZPresets.Add(new CameraPreset() {
                                SourceId = preset.Id.ToString(),
                                Name = preset.Name,
                            });
                        }
                    }
                }

                results.Add(exacqCamera);
            }

            await ProcessDeviceResults(db, integrator, syncId, results);
        }

        /// <summary>
        /// Merges freshly read cameras into the integrator's cameras by SourceId. Unknown ones are
        /// added to the database as new rows. Known ThirdPartyCamera entries are updated and
        /// stamped with syncId, and their presets are reconciled.
        /// </summary>
        private async Task ProcessDeviceResults(
            MainDatabaseContext db,
            IThirdPartyCameraIntegrator integrator,
            string syncId,
            IEnumerable<ThirdPartyCamera> deviceResults
        ) {
            foreach (var result in deviceResults) {
                // Matching uses SourceId alone across all of the integrator's cameras, not the
                // server, so equal ids from two servers map to the same camera.
                var matchingCamera = integrator.AssociatedCameras.Where(a => a.SourceId == result.SourceId).FirstOrDefault();

                if (matchingCamera == null) {
                    matchingCamera = result;
                    matchingCamera.CameraState = default(CameraStates);
                    matchingCamera.LastSyncId = syncId;
                    matchingCamera.SyncFailed = false;
                    // One UtcNow reading is reused, so CreatedOn, LastSynced and LastUpdated are
                    // identical for a new camera.
                    matchingCamera.CreatedOn = _timeProvider.UtcNow();
                    matchingCamera.LastSynced = matchingCamera.CreatedOn;
                    matchingCamera.LastUpdated = matchingCamera.CreatedOn;
                    // The integrator and its partition are the camera's, as the other syncronizers set them.
                    result.CameraIntegrator = integrator as CameraIntegrator;
                    result.PartitionId = integrator.PartitionId;
                    // Only queued on the context; the row is written when the context saves.
                    db.AllCameras.Add(matchingCamera as ThirdPartyCamera);
                } else {
                    // Cameras of any other type are left untouched and, keeping their old
                    // LastSyncId, end up flagged SyncFailed by the caller.
                    if (matchingCamera is ThirdPartyCamera thirdPartyCamera) {
                        // The incoming name is passed through Sanitize with the angle-bracket
                        // characters before it replaces the stored one.
                        matchingCamera.Name = result.Name.Sanitize('<', '>');
                        matchingCamera.Manufacturer = result.Manufacturer;
                        matchingCamera.Model = result.Model;
                        matchingCamera.SerialNumber = result.SerialNumber;
                        matchingCamera.FirmwareVersion = result.FirmwareVersion;
                        matchingCamera.Abilities = result.Abilities;

                        // A null incoming preset list leaves stored presets as they are. Example:
                        // stored SourceIds 1, 2, 3 and incoming 2, 3, 4 delete 1, rename 2 and 3,
                        // and add 4.
                        if (result.PTZPresets != null) {
                            if (thirdPartyCamera.PTZPresets != null) {
                                // Presets whose Id is still 0 have no database row yet, so they
                                // are excluded from the delete.
                                var missingPresets = thirdPartyCamera.PTZPresets
                                    .Where(e => e.Id != 0 && !result.PTZPresets.Any(f => f.SourceId == e.SourceId))
                                    .Select(e => e.Id)
                                    .ToList();
                                // ExecuteDeleteAsync runs the delete against the database at once,
                                // separate from the context's tracked changes and the later save.
                                if (missingPresets.Count > 0)
                                    await db.Set<CameraPreset>()
                                        .Where(e => missingPresets.Contains(e.Id))
                                        .ExecuteDeleteAsync();
                            }

                            // Incoming presets are attached to the tracked camera; existing ones
                            // are matched by SourceId, and only their name changes.
                            thirdPartyCamera.PTZPresets ??= new List<CameraPreset>();
                            foreach (var preset in result.PTZPresets) {
                                var existing = thirdPartyCamera.PTZPresets.Where(e => e.SourceId == preset.SourceId).FirstOrDefault();
                                if (existing == null) {
                                    thirdPartyCamera.PTZPresets.Add(preset);
                                } else {
                                    existing.Name = preset.Name;
                                }
                            }
                        }

                        matchingCamera.LastSynced = _timeProvider.UtcNow();
                        matchingCamera.SyncFailed = false;
                        matchingCamera.LastSyncId = syncId;
                        // Reaching the camera in this run is what marks it Online.
                        matchingCamera.CameraState = CameraStates.Online;
                    }
                }
            }
        }
        /// <summary>
        /// Sends one request and deserializes the JSON body into T with DataContractJsonSerializer.
        /// A form-encoded body is written only for a non-GET request with non-empty postData. The
        /// isRetry flag changes only the log text.
        /// </summary>
        public async Task<T> DoRequest<T>(
            string url,
            bool isRetry = false,
            string type = "GET",
            string postData = null
        ) {
            // The elapsed time covers sending the request and waiting for the response, not
            // reading the body, which happens after the stopwatch stops.
            var watch = Stopwatch.StartNew();
            _log.LogDebug("{0} Web Request to {1}", isRetry ? "Retrying" : "Doing", url);
            var request = WebRequest.Create(url);
            request.Method = type;
            if (!String.IsNullOrEmpty(postData) && type != "GET") {
                request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                var reqStream = request.GetRequestStream();
                // ASCII is enough only because DoLogin URL-encodes the user-supplied values placed
                // in the body.
                var postArray = Encoding.ASCII.GetBytes(postData);
                reqStream.Write(postArray, 0, postArray.Length);
                reqStream.Close();
            }
            var ser = new DataContractJsonSerializer(typeof(T));
            // A non-success HTTP status makes GetResponseAsync throw a WebException, which reaches
            // the caller's retry or catch logic.
            using var response = await request.GetResponseAsync();
            watch.Stop();
            _log.LogDebug("Completed Web Request to {0} in {1} milliseconds", url, watch.ElapsedMilliseconds);

            using var responseStream = response.GetResponseStream();
            return (T)ser.ReadObject(responseStream);
        }

        #region Urls

        public string GetRootURI(IThirdPartyCameraIntegrator integrator) {
            return (integrator.Address != null
                    && !integrator.Address.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase)
                    && !integrator.Address.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase)
                        ? "http://" : "") + integrator.Address;
        }
        /// <summary>
        /// GetServersURL and GetLoginURL hit the same page; the query string asks it for the server
        /// list as JSON, while login posts its fields as a form.
        /// </summary>
        public string GetServersURL(IThirdPartyCameraIntegrator integrator) {
            return GetRootURI(integrator) + "/login.web?output=json";
        }
        public string GetLoginURL(IThirdPartyCameraIntegrator integrator) {
            return GetRootURI(integrator) + "/login.web";
        }
        /// <summary>
        /// The session id from DoLogin goes in the s parameter of this URL and the ones below; the
        /// camera id is the group item id.
        /// </summary>
        public string GetCameraURL(IThirdPartyCameraIntegrator integrator, string sessionId, string cameraId) {
            return $"{GetRootURI(integrator)}/camera.web?s={sessionId}&camera={cameraId}&output=json";
        }
        public string GetCamerasURL(IThirdPartyCameraIntegrator integrator, string sessionId) {
            return GetRootURI(integrator) + "/config.web?s=" + sessionId + "&output=json";
        }
        public string GetGroupURL(IThirdPartyCameraIntegrator integrator, string sessionId) {
            return GetRootURI(integrator) + "/groups.web?s=" + sessionId + "&output=json";
        }
        public string GetPresetsURL(IThirdPartyCameraIntegrator integrator, string sessionId, string cameraId) {
            return $"{GetRootURI(integrator)}/ptz.web?s={sessionId}&camera={cameraId}";
        }

        #endregion

        #region Http calls
        /// <summary>
        /// Tries up to maxAttemptsOnFailed times and returns the first non-empty list. Exceptions
        /// before the last attempt are logged and retried; one on the last attempt is thrown to the
        /// caller. With 3 attempts and 1000 ms, three empty replies wait about three seconds in
        /// total before null is returned.
        /// </summary>
        public async Task<ServerListResponse> GetServers(
            IThirdPartyCameraIntegrator integrator,
            int maxAttemptsOnFailed,
            int delayBetweenFailed
        ) {
            for (var i = 1; i <= maxAttemptsOnFailed; i++) {
                ServerListResponse result = null;
                try {
                    result = await DoRequest<ServerListResponse>(
                        GetServersURL(integrator), (i > 1)
                    );
                } catch (Exception e) when (i < maxAttemptsOnFailed) {
                    _log.LogWarning("Failed to retrieve exacqVision server list: {0}", e.ToString());
                }

                if (result != null && result.Servers.Count > 0)
                    return result;

                if (result != null && result.Servers.Count == 0) {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                } else {
                    await Task.Delay(delayBetweenFailed);
                }
            }

            return null;
        }

        /// <summary>
        /// Posts the credentials for one server and returns the first successful response, or null.
        /// Any exception ends all attempts at once and returns null. A response with Success false
        /// is retried after the delay.
        /// </summary>
        public async Task<LoginResponse> DoLogin(IThirdPartyCameraIntegrator integrator, string serverId, int maxAttemptsOnFailed, int delayBetweenFailed) {
            // The stored password is Base64 text decoded as UTF-8 before URL-encoding; an empty or
            // null password sends an empty p field.
            string postData =
                $"l=1&s={serverId}&u={HttpUtility.UrlEncode(integrator.Username)}&p={(String.IsNullOrEmpty(integrator.Password) ? "" : HttpUtility.UrlEncode(Encoding.UTF8.GetString(Convert.FromBase64String(integrator.Password))))}&output=json&responseVersion=2";

            try {
                for (var i = 1; i <= maxAttemptsOnFailed; i++) {
                    var result = await DoRequest<LoginResponse>(
                        GetLoginURL(integrator), (i > 1),
                        "POST", postData
                    );

                    if (result != null && result.Success)
                        return result;

                    await Task.Delay(delayBetweenFailed);
                }
            } catch (Exception e) {
                _log.LogWarning("Failed to login to exacqVision server: {0}", e.ToString());
                return null;
            }

            return null;
        }

        /// <summary>
        /// Retries only when the response is null or lists no groups. An exception from DoRequest
        /// leaves on the first attempt without retrying. Null after all attempts means no groups
        /// were found.
        /// </summary>
        public async Task<GroupResponse> GetRemoteGroups(IThirdPartyCameraIntegrator integrator, string sessionId, int maxAttemptsOnFailed, int delayBetweenFailed) {
            for (var i = 1; i <= maxAttemptsOnFailed; i++) {
                var result = await DoRequest<GroupResponse>(
                    GetGroupURL(integrator, sessionId), (i > 1)
                );

                if (result != null && result.Groups?.Count > 0)
                    return result;

                if (result != null && result.Groups?.Count > 0) {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                } else {
                    await Task.Delay(delayBetweenFailed);
                }
            }

            return null;
        }

        /// <summary>
        /// Retries only for a null or empty camera list; a request exception is thrown to the
        /// caller on the first attempt.
        /// </summary>
        public async Task<CamerasResponse> GetCameras(IThirdPartyCameraIntegrator integrator, string sessionId, int maxAttemptsOnFailed, int delayBetweenFailed) {
            for (var i = 1; i <= maxAttemptsOnFailed; i++) {
                var result = await DoRequest<CamerasResponse>(
                    GetCamerasURL(integrator, sessionId), (i > 1)
                );

                if (result != null && result.Cameras.Count > 0)
                    return result;

                if (result != null && result.Cameras.Count > 0) {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                } else {
                    await Task.Delay(delayBetweenFailed);
                }
            }

            return null;
        }

        /// <summary>
        /// Retries until a response reports Success; an exception from DoRequest is not caught and
        /// ends the loop at once.
        /// </summary>
        public async Task<CameraResponse> GetCamera(IThirdPartyCameraIntegrator integrator, string sessionId, string cameraId, int maxAttemptsOnFailed, int delayBetweenFailed) {
            for (var i = 1; i <= maxAttemptsOnFailed; i++) {
                var result = await DoRequest<CameraResponse>(
                    GetCameraURL(integrator, sessionId, cameraId), (i > 1)
                );

                if (result != null && result.Success)
                    return result;

                await Task.Delay(delayBetweenFailed);
            }

            return null;
        }

        /// <summary>
        /// Any deserialized response is returned, even one without presets. Only a null result
        /// leads to a retry, and request exceptions go straight to the caller.
        /// </summary>
        public async Task<PresetResponse> GetPresets(IThirdPartyCameraIntegrator integrator, string sessionId, string cameraId, int maxAttemptsOnFailed, int delayBetweenFailed) {
            for (var i = 1; i <= maxAttemptsOnFailed; i++) {
                var result = await DoRequest<PresetResponse>(
                     GetPresetsURL(integrator, sessionId, cameraId), (i > 1)
                );

                if (result != null)
                    return result;

                await Task.Delay(delayBetweenFailed);
            }

            return null;
        }

        #endregion


        #region Api Responses
        /// <summary>
        /// JSON shape of the camera list; DataMember names must match the server's keys exactly,
        /// including the capital C of "Cameras".
        /// </summary>
        [DataContract]
        public class CamerasResponse {
            [DataMember(Name = "timezone")]
            public int Timezone { get; set; }

            [DataMember(Name = "name")]
            public string ServerName { get; set; }

            [DataMember(Name = "restricted")]
            public bool Restricted { get; set; }

            [DataMember(Name = "Cameras")]
            public List<Camera> Cameras { get; set; }

            [DataContract]
            public class Camera {
                [DataMember(Name = "id")]
                public string Id { get; set; }
                [DataMember(Name = "name")]
                public string Name { get; set; }
                [DataMember(Name = "state")]
                public int State { get; set; }
                /// <summary>
                /// DoRequestBySite treats the value 1 as a PTZ camera and any other value as fixed.
                /// </summary>
                [DataMember(Name = "ptz")]
                public int PTZ { get; set; }
                [DataMember(Name = "digitalPtz")]
                public List<int> DigitalPtz { get; set; }
                [DataMember(Name = "formats")]
                public List<int> Formats { get; set; }
                [DataMember(Name = "resolution")]
                public Resolutions Resolution { get; set; }
                [DataMember(Name = "quality")]
                public int Quality { get; set; }
                [DataMember(Name = "frameRate")]
                public int FrameRate { get; set; }
                /// <summary>
                /// Disabled cameras are skipped by DoRequestBySite and never reach the database.
                /// </summary>
                [DataMember(Name = "disabled")]
                public bool Disabled { get; set; }

                [DataContract]
                public class Resolutions {
                    [DataMember(Name = "width")]
                    public int Width { get; set; }
                    [DataMember(Name = "height")]
                    public int Height { get; set; }
                }
            }
        }

        /// <summary>
        /// JSON shape of the group list; callers read only Groups, along with each group's id, name
        /// and items.
        /// </summary>
        [DataContract]
        public class GroupResponse {

            [DataMember(Name = "success")]
            public bool Success { get; set; }

            [DataMember(Name = "errorText")]
            public string ErrorText { get; set; }


            [DataMember(Name = "groups")]
            public List<Group> Groups { get; set; }

            [DataContract]
            public class Group {
                [DataMember(Name = "id")]
                public string Id { get; set; }
                [DataMember(Name = "rootServer")]
                public string RootServer { get; set; }
                [DataMember(Name = "name")]
                public string Name { get; set; }
                [DataMember(Name = "description")]
                public string Description { get; set; }
                [DataMember(Name = "parent")]
                public string Parent { get; set; }
                [DataMember(Name = "icon")]
                public int Icon { get; set; }
                /// <summary>
                /// Group members as id, server and type triples; only Type 1 items are looked up as
                /// cameras.
                /// </summary>
                [DataMember(Name = "items")]
                public List<GroupItem> Items { get; set; }

                [DataContract]
                public class GroupItem {
                    [DataMember(Name = "id")]
                    public string Id { get; set; }
                    [DataMember(Name = "server")]
                    public string Server { get; set; }
                    [DataMember(Name = "type")]
                    public int Type { get; set; }
                }
            }
        }


        /// <summary>
        /// JSON shape of the login reply. SessionId is what later requests pass as the s parameter.
        /// </summary>
        [DataContract]
        public class LoginResponse {
            [DataMember(Name = "success")]
            public bool Success { get; set; }

            [DataMember(Name = "errorText")]
            public string ErrorText { get; set; }

            [DataMember(Name = "sessionId", IsRequired = false)]
            public string SessionId { get; set; }

            [DataMember(Name = "token", IsRequired = false)]
            public string token { get; set; }           
        }

        /// <summary>
        /// JSON shape of the server list; each server id is posted as the s field at login.
        /// </summary>
        [DataContract]
        public class ServerListResponse {
            [DataMember(Name = "list")]
            public List<Server> Servers { get; set; }

            /// <summary>
            /// Has no DataMember attribute, so it is never filled from the JSON and keeps false.
            /// </summary>
            public bool CSRF {
                get;
                set;
            }

            [DataContract()]
            public class Server {
                [DataMember(Name = "model")]
                public string Model { get; set; }
                [DataMember(Name = "name")]
                public string Name { get; set; }
                [DataMember(Name = "address")]
                public string Address { get; set; }
                [DataMember(Name = "restricted")]
                public bool Restricted { get; set; }
                [DataMember(Name = "login")]
                public bool Login { get; set; }
                [DataMember(Name = "id")]
                public string Id { get; set; }
                [DataMember(Name = "serial")]
                public string Serial { get; set; }
                [DataMember(Name = "port")]
                public string Port { get; set; }
            }
        }

        /// <summary>
        /// JSON shape of a single camera reply; only Success, Camera.Id and Camera.Name are read.
        /// </summary>
        [DataContract]
        public class CameraResponse {
            [DataMember(Name = "success")]
            public bool Success { get; set; }

            [DataMember(Name = "camera")]
            public CameraSettings Camera { get; set; }
            [DataContract]
            public class CameraSettings {
                /// <summary>
                /// Numeric here, unlike the string id in the camera list, and turned into text for
                /// SourceId.
                /// </summary>
                [DataMember(Name = "cameraId")]
                public int Id { get; set; }

                [DataMember(Name = "name")]
                public string Name { get; set; }

                [DataMember(Name = "format")]
                public int Format { get; set; }

                [DataMember(Name = "framerate")]
                public int FrameRate { get; set; }

                [DataMember(Name = "quality")]
                public int Quality { get; set; }

                [DataMember(Name = "resolution")]
                public Resolutions Resolution { get; set; }
            }

            [DataContract]
            public class Resolutions {
                [DataMember(Name = "width")]
                public int Width { get; set; }
                [DataMember(Name = "height")]
                public int Height { get; set; }
            }

        }

        /// <summary>
        /// JSON shape of a preset reply. Presets is a field rather than a property, and its key
        /// starts with a capital P.
        /// </summary>
        [DataContract]
        public class PresetResponse {
            /// <summary>
            /// May stay null when the reply has no Presets key; DoRequestByGroups checks for that,
            /// and only then grants PTZ abilities.
            /// </summary>
            [DataMember(Name = "Presets")]
            public List<Preset> Presets;

            [DataContract]
            public class Preset {
                /// <summary>
                /// The numeric preset id becomes the text SourceId used to match stored presets.
                /// </summary>
                [DataMember(Name = "id")]
                public int Id { get; set; }
                [DataMember(Name = "name")]
                public string Name { get; set; }
            }
        }
        #endregion
    }
}
