/*
 * Synchronizes cameras from an exacqVision web service into a tenant's camera records, and lists
 * the service's camera groups. Both public entry points first fetch the server list. They then log
 * in to each server with a POST to get a session id, and pass that id as the s= query value to the
 * group, configuration, camera and PTZ preset requests. Each request goes through DoRequest, which
 * reads the JSON body into one of the nested data-contract types, and each Get method wraps it in
 * a retry loop with a fixed delay. Camera data becomes ExacqCamera items that ProcessDeviceResults
 * merges into the database context and the integrator's associated cameras, stamping one sync id
 * on every camera seen in the run.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.CameraIntegration.ExacqV1
{
    /// <summary>
    /// Keeps no state between calls besides the injected services; each sync run makes its own sync
    /// id and sessions. Both entry points set the process-wide ServicePointManager callback, which
    /// then applies to every later HTTPS request in the process, not only to this class's requests.
    /// </summary>
    public class ExacqV1CameraSyncronizer : ICameraSyncronizer
    {
        /// <summary>
        /// Resolves the tenant's MainDatabaseContext at the start of SyncronizeCameras; GetGroups
        /// does not touch the database.
        /// </summary>
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly ILogger<ExacqV1CameraSyncronizer> _log;
        /// <summary>
        /// Source of the LastSynced timestamp written to every camera record processed in a run.
        /// </summary>
        private readonly ITimeProvider _timeProvider;

        public ExacqV1CameraSyncronizer(ILogger<ExacqV1CameraSyncronizer> log,
            ITenantDatabaseLocator dbLocator,
            ITimeProvider timerProvider)
        {
            _log = log;
            _dbLocator = dbLocator;
            _timeProvider = timerProvider;
        }


        /// <summary>
        /// True because GetGroups returns group names and ids, and SyncronizeCameras accepts those
        /// ids in its groups argument.
        /// </summary>
        public bool SupportsGroups => true;

        /// <summary>
        /// Returns name/id pairs of every group reported by every server, sorted by name. Unlike
        /// SyncronizeCameras, a failed login on any one server throws and ends the call, while a
        /// server whose group request fails is skipped. Pairs are not deduplicated, so a group seen
        /// through two servers appears twice.
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetGroups(Guid tenantId, ICameraIntegrator integrator, int maxAttemptsOnFailed = 3,
            int delayBetweenFailed = 1000)
        {
            // Replaces the process-wide certificate validation callback before any HTTPS request
            // is made.
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
            try
            {
                var serverList = await GetServers(integrator, maxAttemptsOnFailed, delayBetweenFailed);
                // GetServers returns null once its retries run out, and that is reported as a
                // failure here.
                if (serverList == null || serverList.Servers.Count == 0)
                    throw new SyncronizeFailedException("Failed to retrieve list of servers.");

                var results = new List<KeyValuePair<string, string>>();
                foreach (var server in serverList.Servers)
                {
                    var loginData = await DoLogin(integrator, server.Id, maxAttemptsOnFailed, delayBetweenFailed);
                    if (loginData == null || !loginData.Success)
                        throw new SyncronizeFailedException("Failed to login to exacq: {0}", loginData?.ErrorText);

                    var groupsData = await GetRemoteGroups(integrator, loginData.SessionId, maxAttemptsOnFailed, delayBetweenFailed);
                    // GetRemoteGroups returns null both on errors and when a server has no groups,
                    // so such servers add nothing to the results.
                    if (groupsData == null || !groupsData.Success) continue;

                    foreach (var group in groupsData.Groups)
                        results.Add(new KeyValuePair<string, string>(group.Name, group.Id));
                }

                return results.OrderBy(a => a.Key).ToList();
            }
            catch (SyncronizeFailedException e)
            {
                // Rethrown as it is so its message reaches the caller; any other exception is
                // wrapped below with the generic InternalError message.
                throw e;
            }
            catch (Exception e)
            {
                throw new SyncronizeFailedException("InternalError", e);
            }
        }

        /// <summary>
        /// Accepts a certificate only when the platform reports no SSL policy errors, so a
        /// self-signed or name-mismatched certificate makes the HTTPS request throw, which the
        /// public methods turn into an InternalError SyncronizeFailedException.
        /// </summary>
        private bool RemoteCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Pulls cameras from every server that accepts the login and merges them into the tenant
        /// database. With a non-empty groups list only cameras in those groups are fetched;
        /// otherwise the whole configuration of each server is read. A server whose login fails is
        /// skipped, and the call fails only if no server accepts it.
        /// </summary>
        public async Task<SyncronizerResult> SyncronizeCameras(Guid tenantId, ICameraIntegrator integrator, int maxAttemptsOnFailed = 3,
            int delayBetweenFailed = 1000, List<string> groups = null)
        {
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
            // Stamped onto every camera touched in this run; the loop after the servers uses it to
            // find associated cameras that no server returned.
            var syncId = Guid.NewGuid().ToString();

            _log.LogDebug("Attempting to syncronize integrator {0} of type {1}", integrator.Name, integrator.IntegratorType);
            try
            {
                var db = await _dbLocator.LocateDatabase(tenantId);

                var serverList = await GetServers(integrator, maxAttemptsOnFailed, delayBetweenFailed);
                if (serverList == null || serverList.Servers.Count == 0)
                    throw new SyncronizeFailedException("Failed to retrieve list of servers.");

                var loginSuccessful = false;
                foreach (var server in serverList.Servers)
                {
                    var loginData = await DoLogin(integrator, server.Id, maxAttemptsOnFailed, delayBetweenFailed);
                    if (loginData == null || !loginData.Success) continue;
                    loginSuccessful = true;
                    if (groups != null && groups.Count > 0)
                        await DoRequestByGroups(db, integrator, loginData.SessionId, server.Id, maxAttemptsOnFailed, delayBetweenFailed, syncId,
                            groups);
                    else
                        await DoRequestBySite(db, integrator, loginData.SessionId, server.Id, maxAttemptsOnFailed, delayBetweenFailed, syncId);
                }

                if (!loginSuccessful)
                    throw new SyncronizeFailedException(
                        "Failed to login to any of the available exacq servers, please check your username/password.");

                // An associated camera whose LastSyncId was not set to this run's id by
                // ProcessDeviceResults was not reported in this run, for example one outside the
                // requested groups, and is marked as failed.
                foreach (var camera in integrator.AssociatedCameras)
                    if (camera.LastSyncId != syncId)
                        camera.SyncFailed = true;

                // Nothing here saves the context; the result carries the integrator and the sync
                // id.
                return new SyncronizerResult
                {
                    Integrator = integrator,
                    SyncId = syncId
                };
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
        /// Builds camera items for each requested group id found on this server. Each group item
        /// costs a camera.web request plus a ptz.web request, and each group's cameras are merged
        /// as one batch.
        /// </summary>
        private async Task DoRequestByGroups(MainDatabaseContext db, ICameraIntegrator integrator, string sessionId, string serverId, int maxAttemptsOnFailed,
            int delayBetweenFailed, string syncId, List<string> groupIds)
        {
            var groupData = await GetRemoteGroups(integrator, sessionId, maxAttemptsOnFailed, delayBetweenFailed);
            // A non-null response always has at least one group, because GetRemoteGroups returns
            // null on an empty list, so the lookup below needs no null check on Groups.
            if (groupData == null)
                return;

            foreach (var grpId in groupIds)
            {
                // Ids not present on this server are skipped silently, which lets the same list of
                // ids be passed to every server.
                var group = groupData.Groups.Where(e => e.Id == grpId).FirstOrDefault();
                if (group == null) continue;

                List<ICameraFromIntegrator> cameras = new List<ICameraFromIntegrator>();
                foreach (var camera in group.Items)
                {
                    if (camera.Type != 1) continue; // Only include Cameras, and not other devices
                    var cameraData = await GetCamera(integrator, sessionId, camera.Id, maxAttemptsOnFailed, delayBetweenFailed);
                    // A camera whose settings cannot be read is left out, and so stays flagged
                    // SyncFailed unless another server or group reports it.
                    if (cameraData == null || !cameraData.Success)
                        continue;

                    var exacqCamera = new ExacqCamera
                    {
                        CameraType = "Camera",
                        UniqueId = camera.Id,
                        DisplayName = cameraData.Camera.Name,
                        SiteName = serverId
                    };

                    // Any preset response with a list marks the camera as a PTZ Camera, even when its
                    // preset list is empty. Here the camera's ptz flag is not checked, unlike
                    // DoRequestBySite.
                    PresetResponse presets = null;
                    // Preset failures are logged at debug level and only drop the PTZ details; the
                    // camera is still added as a plain Camera.
                    try
                    {
                        presets = await GetPresets(integrator, sessionId, camera.Id, maxAttemptsOnFailed, delayBetweenFailed);
                    }
                    catch (Exception e)
                    {
                        _log.LogDebug("No presets read for camera {0}: {1}", camera.Id, e.Message);
                    }
                    if (presets?.Presets != null)
                    {
                        var presetList = new List<string>();
                        // Presets {1, Door} and {2, Lobby} give "1|Door,2|Lobby"; an empty list
                        // gives an empty string but still sets the PTZ type.
                        foreach (var preset in presets.Presets)
                            presetList.Add($"{preset.Id}|{preset.Name}");
                        exacqCamera.PresetList = string.Join(",", presetList);
                        exacqCamera.CameraType = "PTZ Camera";
                    }

                    // Without a resolution the field stays unset here, while DoRequestBySite falls
                    // back to 1920x1080; ConnectionState is also never set on this path.
                    if (cameraData.Camera.Resolution != null)
                        exacqCamera.Resolution = $"{cameraData.Camera.Resolution.Width}x{cameraData.Camera.Resolution.Height}";
                    cameras.Add(exacqCamera);
                }

                ProcessDeviceResults(db, integrator, syncId, cameras);
            }
        }

        /// <summary>
        /// Reads the server's full camera configuration in one config.web request and turns every
        /// enabled camera into an item, fetching presets only for cameras whose ptz value is 1.
        /// Unlike the group path, an exception from GetPresets is not caught here, so it ends the
        /// whole run as an InternalError.
        /// </summary>
        private async Task DoRequestBySite(MainDatabaseContext db, ICameraIntegrator integrator, string sessionId, string serverId,
            int maxAttemptsOnFailed, int delayBetweenFailed, string syncId)
        {
            var sitesData = await GetCameras(integrator, sessionId, maxAttemptsOnFailed, delayBetweenFailed);
            var results = new List<ICameraFromIntegrator>();
            foreach (var camera in sitesData.Cameras)
            {
                // Disabled cameras are left out and therefore end the run flagged SyncFailed if
                // they were associated before.
                if (camera.Disabled) continue;
                var exacqCamera = new ExacqCamera
                {
                    CameraType = "Camera",
                    DisplayName = camera.Name,
                    UniqueId = camera.Id,
                    ConnectionState = camera.State.ToString(),
                    SiteName = serverId
                };

                if (camera.PTZ == 1)
                {
                    var presets = await GetPresets(integrator, sessionId, camera.Id, maxAttemptsOnFailed, delayBetweenFailed);
                    // Any non-null preset response marks the camera as PTZ, even with an empty
                    // preset list; the id|name pairs are joined with commas.
                    if (presets != null)
                    {
                        var presetList = new List<string>();
                        foreach (var preset in presets.Presets)
                            presetList.Add($"{preset.Id}|{preset.Name}");
                        exacqCamera.PresetList = string.Join(",", presetList);
                        exacqCamera.CameraType = "PTZ Camera";
                    }
                }

                // A camera without a resolution object is stored as 1920x1080.
                exacqCamera.Resolution = camera.Resolution != null ? $"{camera.Resolution.Width}x{camera.Resolution.Height}" : "1920x1080";
                results.Add(exacqCamera);
            }

            ProcessDeviceResults(db, integrator, syncId, results);
        }

        /// <summary>
        /// Merges items into the integrator's cameras, matching CameraAddress1 against the item's
        /// UniqueId and taking the first match. Unmatched items become new Camera entities added to
        /// the context in state New; matched ones are overwritten field by field and set to
        /// Updated. Both paths stamp the sync id, the current time and SyncFailed false, which is
        /// what the final pass in SyncronizeCameras checks.
        /// </summary>
        private void ProcessDeviceResults(MainDatabaseContext db, ICameraIntegrator integrator, string syncId, IEnumerable<ICameraFromIntegrator> deviceResults)
        {
            foreach (var result in deviceResults)
            {
                var camera = integrator.AssociatedCameras.Where(a => a.CameraAddress1 == result.UniqueId).FirstOrDefault();
                if (camera == null)
                {
                    // The camera type goes into both CameraType and CameraInfo1, and CameraInfo2
                    // to 4 hold connection state, preset list and resolution. The integrator cast
                    // gives null when it is some other ICameraIntegrator implementation.
                    db.Cameras.Add(new Camera
                    {
                        Name = result.DisplayName.Sanitize('<', '>'),
                        CameraInfo1 = result.CameraType,
                        CameraType = result.CameraType,
                        CameraInfo2 = result.ConnectionState,
                        CameraInfo3 = result.PresetList,
                        CameraInfo4 = result.Resolution,
                        CameraIntegrator = integrator as CameraIntegrator,
                        PartitionId = integrator.PartitionId,
                        LastSynced = _timeProvider.Now(),
                        SyncFailed = false,
                        LastSyncId = syncId,
                        CameraAddress1 = result.UniqueId,
                        CameraAddress2 = result.SiteName,
                        CameraAddress3 = result.SiteUri,
                        CameraState = CameraStates.New
                    });
                }
                else
                {
                    // CameraAddress1 is not reassigned because it is the matching key; the
                    // partition and integrator also keep their existing values.
                    camera.Name = result.DisplayName.Sanitize('<', '>');
                    camera.CameraInfo1 = result.CameraType;
                    camera.CameraInfo2 = result.ConnectionState;
                    camera.CameraInfo3 = result.PresetList;
                    camera.CameraInfo4 = result.Resolution;
                    camera.CameraType = result.CameraType;
                    camera.LastSynced = _timeProvider.Now();
                    camera.SyncFailed = false;
                    camera.LastSyncId = syncId;
                    camera.CameraAddress2 = result.SiteName;
                    camera.CameraAddress3 = result.SiteUri;
                    camera.CameraState = CameraStates.Updated;
                }
            }
        }

        /// <summary>
        /// Sends one HTTP request and deserializes the JSON body into T with
        /// DataContractJsonSerializer. For any method other than GET with a non-empty postData, the
        /// body is written as form-urlencoded ASCII before the response is awaited. Exceptions from
        /// the request or from parsing are not caught here, so each caller's retry loop repeats
        /// only on a null result or a failed flag, not on a thrown error.
        /// </summary>
        public async Task<T> DoRequest<T>(string url, bool isRetry = false, string type = "GET", string postData = null)
        {
            var watch = Stopwatch.StartNew();
            // Only the part before '?' is logged, so the query string, which carries the session
            // id for most URLs here, stays out of the log.
            var logUrl = url?.Split('?')[0];
            _log.LogDebug("{0} Web Request to {1}", isRetry ? "Retrying" : "Doing", logUrl);

            var request = WebRequest.Create(url);
            request.Method = type;
            if (!string.IsNullOrEmpty(postData) && type != "GET")
            {
                request.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                // The request stream is written synchronously and closed before GetResponseAsync,
                // so the whole body is sent before the response is requested.
                var reqStream = request.GetRequestStream();
                var postArray = Encoding.ASCII.GetBytes(postData);
                reqStream.Write(postArray, 0, postArray.Length);
                reqStream.Close();
            }

            var ser = new DataContractJsonSerializer(typeof(T));

            using (var response = await request.GetResponseAsync())
            {
                watch.Stop();

                _log.LogDebug("Completed Web Request to {0} in {1} milliseconds", logUrl, watch.ElapsedMilliseconds);
                // An HTTP error status throws from GetResponseAsync above, so this line only sees
                // successful responses. The response and its stream are disposed after reading.
                using (var stream = response.GetResponseStream())
                    return (T)ser.ReadObject(stream);
            }
        }

        public string GetRootURI(ICameraIntegrator integrator)
        {
            return (integrator.Address != null && !integrator.Address.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase) &&
                !integrator.Address.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase)
                    ? "http://"
                    : "") + integrator.Address;
        }

        public string GetServersURL(ICameraIntegrator integrator)
        {
            // Same path as GetLoginURL; a GET with output=json returns the server list, while
            // DoLogin POSTs to the bare path with output=json in the body.
            return $"{GetRootURI(integrator)}/login.web?output=json";
        }

        public string GetLoginURL(ICameraIntegrator integrator)
        {
            return $"{GetRootURI(integrator)}/login.web";
        }

        public string GetCameraURL(ICameraIntegrator integrator, string sessionId, string cameraId)
        {
            // Asks camera.web for a single camera; GetCamera reads it on the group path.
            return $"{GetRootURI(integrator)}/camera.web?s={sessionId}&camera={cameraId}&output=json";
        }

        public string GetCamerasURL(ICameraIntegrator integrator, string sessionId)
        {
            // config.web returns every camera of the session's server and feeds DoRequestBySite.
            return $"{GetRootURI(integrator)}/config.web?s={sessionId}&output=json";
        }

        public string GetGroupURL(ICameraIntegrator integrator, string sessionId)
        {
            return $"{GetRootURI(integrator)}/groups.web?s={sessionId}&output=json";
        }

        public string GetPresetsURL(ICameraIntegrator integrator, string sessionId, string cameraId)
        {
            // Unlike the other URLs this one carries no output=json parameter; DoRequest still
            // reads its response as JSON.
            return $"{GetRootURI(integrator)}/ptz.web?s={sessionId}&camera={cameraId}";
        }

        /// <summary>
        /// Tries up to maxAttemptsOnFailed times and returns the first response with at least one
        /// server. After an empty list it waits only when the delay is positive; after a null
        /// response it always calls Task.Delay. The delay also runs after the last attempt, so with
        /// 3 attempts and 1000 ms a service that keeps returning an empty list costs about 3
        /// seconds of waiting before null. Zero or fewer attempts return null with no request.
        /// </summary>
        public async Task<ServerListResponse> GetServers(ICameraIntegrator integrator, int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            for (var currentAttempt = 1; currentAttempt <= maxAttemptsOnFailed; currentAttempt++)
            {
                var result =
                    await DoRequest<ServerListResponse>(GetServersURL(integrator), currentAttempt > 1);
                if (result != null && result.Servers.Count > 0)
                    return result;

                if (result != null && result.Servers.Count == 0)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                else
                    await Task.Delay(delayBetweenFailed);
            }

            return null;
        }

        /// <summary>
        /// Builds the form body once and posts it up to maxAttemptsOnFailed times, returning the
        /// first response whose success flag is true. The stored password is Base64 text of UTF-8
        /// bytes; it is decoded, then URL-encoded like the username, so a user name "a b" is sent
        /// as "u=a+b", and a null or empty password sends "p=". Invalid Base64 throws before the
        /// try block and surfaces from the public methods as InternalError; errors from the
        /// requests are logged as warnings and give null.
        /// </summary>
        public async Task<LoginResponse> DoLogin(ICameraIntegrator integrator, string serverId, int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            var postData =
                $"l=1&s={serverId}&u={HttpUtility.UrlEncode(integrator.Username)}&p={(string.IsNullOrEmpty(integrator.Password) ? "" : HttpUtility.UrlEncode(Encoding.UTF8.GetString(Convert.FromBase64String(integrator.Password))))}&output=json&responseVersion=2";
            try
            {
                for (var currentAttempt = 1; currentAttempt <= maxAttemptsOnFailed; currentAttempt++)
                {
                    var result =
                        await DoRequest<LoginResponse>(GetLoginURL(integrator), currentAttempt > 1, "POST", postData);
                    if (result != null && result.Success)
                        return result;
                    await Task.Delay(delayBetweenFailed);
                }
            }
            catch (Exception e)
            {
                _log.LogWarning("Failed to login to exacqVision server: {0}", e.ToString());
                return null;
            }

            return null;
        }

        /// <summary>
        /// Returns the first response with a non-empty groups list. A null groups list is treated
        /// like a null response and always delays before the next attempt, while an empty list
        /// waits only when the delay is positive; either case ends as null after the last attempt.
        /// </summary>
        public async Task<GroupResponse> GetRemoteGroups(ICameraIntegrator integrator, string sessionId, int maxAttemptsOnFailed,
            int delayBetweenFailed)
        {
            for (var currentAttempt = 1; currentAttempt <= maxAttemptsOnFailed; currentAttempt++)
            {
                var result =
                    await DoRequest<GroupResponse>(GetGroupURL(integrator, sessionId), currentAttempt > 1, "GET", null);
                if (result != null && result.Groups?.Count > 0)
                    return result;
                if (result != null && result.Groups?.Count == 0)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                else
                    await Task.Delay(delayBetweenFailed);
            }

            return null;
        }

        /// <summary>
        /// Same retry rules as GetServers, applied to the Cameras list.
        /// </summary>
        public async Task<CamerasResponse> GetCameras(ICameraIntegrator integrator, string sessionId,
            int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            for (var currentAttempt = 1; currentAttempt <= maxAttemptsOnFailed; currentAttempt++)
            {
                var result =
                    await DoRequest<CamerasResponse>(GetCamerasURL(integrator, sessionId), currentAttempt > 1, "GET", null);
                if (result != null && result.Cameras.Count > 0)
                    return result;
                if (result != null && result.Cameras.Count == 0)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                else
                    await Task.Delay(delayBetweenFailed);
            }

            return null;
        }

        /// <summary>
        /// Retries until the success flag is true, waiting delayBetweenFailed after each failed
        /// attempt, including the last one.
        /// </summary>
        public async Task<CameraResponse> GetCamera(ICameraIntegrator integrator, string sessionId, string cameraId,
            int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            for (var currentAttempt = 1; currentAttempt <= maxAttemptsOnFailed; currentAttempt++)
            {
                var result =
                    await DoRequest<CameraResponse>(GetCameraURL(integrator, sessionId, cameraId), currentAttempt > 1, "GET", null);
                if (result != null && result.Success)
                    return result;
                await Task.Delay(delayBetweenFailed);
            }

            return null;
        }

        /// <summary>
        /// Returns the first non-null response, whether or not it lists any presets, so it retries
        /// only when deserialization yields null.
        /// </summary>
        public async Task<PresetResponse> GetPresets(ICameraIntegrator integrator, string sessionId,
            string cameraId,
            int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            for (var currentAttempt = 1; currentAttempt <= maxAttemptsOnFailed; currentAttempt++)
            {
                var result =
                    await DoRequest<PresetResponse>(GetPresetsURL(integrator, sessionId, cameraId), currentAttempt > 1, "GET", null);
                if (result != null)
                    return result;
                await Task.Delay(delayBetweenFailed);
            }

            return null;
        }


        /// <summary>
        /// Shape of the config.web JSON; only id, name, state, ptz, resolution and disabled are
        /// read here.
        /// </summary>
        [DataContract]
        public class CamerasResponse
        {
            [DataMember(Name = "timezone")]
            public int Timezone { get; set; }

            [DataMember(Name = "name")]
            public string ServerName { get; set; }

            [DataMember(Name = "restricted")]
            public bool Restricted { get; set; }

            /// <summary>
            /// The JSON key is capitalised, unlike the other members.
            /// </summary>
            [DataMember(Name = "Cameras")]
            public List<Camera> Cameras { get; set; }

            [DataContract]
            public class Camera
            {
                [DataMember(Name = "id")]
                public string Id { get; set; }

                [DataMember(Name = "name")]
                public string Name { get; set; }

                [DataMember(Name = "state")]
                public int State { get; set; }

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

                [DataMember(Name = "disabled")]
                public bool Disabled { get; set; }

                [DataContract]
                public class Resolutions
                {
                    [DataMember(Name = "width")]
                    public int Width { get; set; }

                    [DataMember(Name = "height")]
                    public int Height { get; set; }
                }
            }
        }

        /// <summary>
        /// Shape of the groups.web JSON; only group id, name and items, and item id and type, are
        /// read here.
        /// </summary>
        [DataContract]
        public class GroupResponse
        {
            [DataMember(Name = "success")]
            public bool Success { get; set; }

            [DataMember(Name = "errorText")]
            public string ErrorText { get; set; }

            [DataMember(Name = "groups")]
            public List<Group> Groups { get; set; }

            [DataContract]
            public class Group
            {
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

                [DataMember(Name = "items")]
                public List<GroupItem> Items { get; set; }

                [DataContract]
                public class GroupItem
                {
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
        /// The session id from this response is passed as the s= parameter of every later request
        /// for that server.
        /// </summary>
        [DataContract]
        public class LoginResponse
        {
            [DataMember(Name = "success")]
            public bool Success { get; set; }

            [DataMember(Name = "errorText")]
            public string ErrorText { get; set; }

            [DataMember(Name = "sessionId", IsRequired = false)]
            public string SessionId { get; set; }

            [DataMember(Name = "token", IsRequired = false)]
            public string token { get; set; }
        }

        [DataContract]
        public class ServerListResponse
        {
            [DataMember(Name = "list")]
            public List<Server> Servers { get; set; }
            /// <summary>
            /// Has no DataMember attribute, so the serializer, which maps only marked members on a
            /// DataContract type, leaves it false.
            /// </summary>
            public bool CSRF { get; set; }

            [DataContract]
            public class Server
            {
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
                /// <summary>
                /// Sent as s= in the login body; both public entry points log in once per listed
                /// server.
                /// </summary>
                [DataMember(Name = "id")]
                public string Id { get; set; }
                [DataMember(Name = "serial")]
                public string Serial { get; set; }
                [DataMember(Name = "port")]
                public string Port { get; set; }
            }
        }

        /// <summary>
        /// Shape of the camera.web JSON; the group path reads its name and resolution.
        /// </summary>
        [DataContract]
        public class CameraResponse
        {
            [DataMember(Name = "success")]
            public bool Success { get; set; }

            [DataMember(Name = "camera")]
            public CameraSettings Camera { get; set; }

            [DataContract]
            public class CameraSettings
            {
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
            public class Resolutions
            {
                [DataMember(Name = "width")]
                public int Width { get; set; }

                [DataMember(Name = "height")]
                public int Height { get; set; }
            }
        }

        /// <summary>
        /// Shape of the ptz.web response; Presets is a field rather than a property, which
        /// DataContractJsonSerializer maps the same way.
        /// </summary>
        [DataContract]
        public class PresetResponse
        {
            /// <summary>
            /// Stays null when the JSON has no Presets key; the group path then treats the camera
            /// as a plain Camera.
            /// </summary>
            [DataMember(Name = "Presets")]
            public List<Preset> Presets;

            [DataContract]
            public class Preset
            {
                [DataMember(Name = "id")]
                public int Id { get; set; }

                [DataMember(Name = "name")]
                public string Name { get; set; }
            }
        }
    }
}
