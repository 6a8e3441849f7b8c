/*
 * Synchronizes a tenant's camera records with a video management server reached through REST
 * endpoints under integrator.Address. Each public operation makes up to maxAttemptsOnFalied
 * attempts: it logs in for a bearer token, issues GET requests for devices, NVRs, resources,
 * streams or the resource-group tree, and then logs off. Synchronization matches each video
 * resource to an associated camera by CameraAddress1 and either updates that camera or adds a new
 * Camera to the tenant database context, stamping it with a fresh sync id. Associated cameras left
 * with any other id are flagged SyncFailed. Group filtering narrows the resource list by walking
 * the group tree before the same processing runs, and the nested classes are the shapes the JSON
 * responses deserialize into.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Serialization;

namespace ProtectorNet.CameraIntegration.Valerus
{
  
    /// <summary>
    /// Keeps no state between calls beyond the injected services, so each call works only with the
    /// token from its own login.
    /// </summary>
    public class ValerusCameraSyncronizer : ICameraSyncronizer
    {
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly ILogger<ValerusCameraSyncronizer> _log;
        private readonly ITimeProvider _timeProvider;

        /// <summary>
        /// These strings are compared with the Type values in the group tree and the ResourceType
        /// values in the resource list; they are how groups are told apart from video and audio
        /// leaves.
        /// </summary>
        private const string VideoResourceType = "VideoSource";
        private const string AudioResourceType = "AudioSource";
        private const string GroupResourceType = "ResourceGroup";

        public ValerusCameraSyncronizer(ILogger<ValerusCameraSyncronizer> log, ITenantDatabaseLocator dbLocator, ITimeProvider timeProvider)
        {
            _log = log;
            _timeProvider = timeProvider;
            _dbLocator = dbLocator;
            _timeProvider = timeProvider;
        }

        /// <summary>
        /// Always true, which tells callers that GetGroups and the groups argument of
        /// SyncronizeCameras can be used with this integration.
        /// </summary>
        public bool SupportsGroups => true;


        /// <summary>
        /// Returns name/id pairs for the group nodes in the server's resource tree, or null once
        /// every attempt has failed; if maxAttemptsOnFalied is zero or negative the loop never runs
        /// and null comes back at once. With the defaults there are up to three tries, with a
        /// one-second wait after each failure.
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetGroups(Guid tenantId, ICameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000)
        {

            for (int r = 0; r < maxAttemptsOnFalied; r++)
            {
                _log.LogInformation("Getting list of Groups. Attempt {0}", r + 1);

                try
                {
                    // Any exception thrown inside the try, including a failure to locate the
                    // tenant database, counts as a failed attempt and is retried.
                    var db = await _dbLocator.LocateDatabase(tenantId);

                    var results = new List<KeyValuePair<string, string>>();

                    var loginResponse = await DoLogin(integrator);
                    // Only the exact status text "Authorized" is accepted; anything else throws,
                    // is logged below and leads to the next attempt.
                    if (loginResponse.Status != "Authorized")
                        throw new Exception("Login Failed. Status was " + loginResponse.Status);

                    var groupTree = await GetGroups(loginResponse.Token, integrator);
                    var resourceList = new List<GroupTreeResponse>();
                    // The walk collects group nodes only, so the root node is removed by its name
                    // on the next line. The results are a list rather than a dictionary, so two
                    // groups with the same name both appear.
                    WalkGroupTreeRecursive(groupTree, resourceList);
                    foreach (var resource in resourceList.Where(a => a.Name != "Resource Tree Root"))
                        results.Add(new KeyValuePair<string,string>(resource.Name, resource.Id));
                    await DoLogoff(loginResponse.Token, integrator);

                    _log.LogInformation("Get Group List Complete");

                    return results;

                }
                catch (Exception e)
                {
                    // The delay also runs after the final failed attempt, before null is returned.
                    _log.LogError(e, "Error getting group list");
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the integrator and the sync id of the attempt that succeeded, or null after all
        /// attempts fail. A null or empty groups list syncs every video resource; otherwise only
        /// resources under the selected groups are processed.
        /// </summary>
        public async Task<SyncronizerResult> SyncronizeCameras(Guid tenantId, ICameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000, List<string> groups = null)
        {
            for (int r = 0; r < maxAttemptsOnFalied; r++)
            {
                _log.LogInformation("Synchronizing cameras. Attempt {0}", r + 1);

                try
                {
                    var db = await _dbLocator.LocateDatabase(tenantId);
                    var loginResponse = await DoLogin(integrator);
                    if (loginResponse.Status != "Authorized")
                        throw new Exception("Login Failed. Status was " + loginResponse.Status);

                    // The four GET calls run one after another, each awaited before the next
                    // starts, and any one failing aborts the whole attempt.
                    var data = new DataContainer()
                    {

                        Devices = await GetDevices(loginResponse.Token, integrator),
                        NVRS = await GetNVR(loginResponse.Token, integrator),
                        Resources = await GetResources(loginResponse.Token, integrator),
                        Streams = await GetStreams(loginResponse.Token, integrator)
                    };
                    // Each attempt creates its own id, so cameras stamped during a failed attempt
                    // are stamped again, or flagged, against the id of the attempt that succeeds.
                    var syncId = Guid.NewGuid().ToString();
                    if (groups != null && groups.Count > 0)
                    {
                        var groupTree = await GetGroups(loginResponse.Token, integrator);
                        await ProcessDeviceResultsByGroup(db, integrator, syncId, data, groups, groupTree, loginResponse.Token);
                    }
                    else
                    {
                        await ProcessDeviceResults(db, integrator, syncId, data, loginResponse.Token);
                    }

                    await DoLogoff(loginResponse.Token, integrator);

                    // An associated camera keeps an older id when its resource was missing from
                    // the server, had no matching streams, or lay outside the selected groups, and
                    // each such camera is marked as failed.
                    foreach (var camera in integrator.AssociatedCameras)
                        if (camera.LastSyncId != syncId)
                            camera.SyncFailed = true;

                    _log.LogInformation("Synchronizing Cameras Complete");

                    return new SyncronizerResult()
                    {
                        Integrator = integrator,
                        SyncId = syncId,
                    };
                }
                catch (Exception e)
                {
                    _log.LogError(e, "Error Synchronizing Cameras");

                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
            }
            return null;
        }

        /// <summary>
        /// Sends a POST with no body. ContentLength is set to zero through the callback because no
        /// request stream is written, and the returned response is not read.
        /// </summary>
        private async Task DoLogoff(string authToken, ICameraIntegrator integrator)
        {
            await DoRequest(authToken, GetLogoffUri(integrator), "POST", null, req =>
            {
                req.ContentLength = 0;
            });
        }

        /// <summary>
        /// Login uses no token. The stored Password holds base64 text; it is decoded as UTF-8,
        /// joined to the user name as "user:password", and that pair is base64-encoded again for
        /// the Password field. For example, user "op" with stored base64 of "pw" gives "op:pw",
        /// sent as "b3A6cHc=".
        /// </summary>
        private async Task<LoginResponse> DoLogin(ICameraIntegrator integrator)
        {
            var request = (HttpWebRequest)WebRequest.Create(GetLoginUri(integrator));
            request.ContentType = "application/json; charset=UTF-8";
            request.Method = "POST";

            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                var newPass = integrator.Username + ":" + Encoding.UTF8.GetString(Convert.FromBase64String(integrator.Password));

                var json = "{\"Username\":\"" + integrator.Username + "\"," +
                           "\"Password\":\"" + Convert.ToBase64String(Encoding.ASCII.GetBytes(newPass)) + "\"}";
                streamWriter.Write(json);

                streamWriter.Flush();
                streamWriter.Close();
            }

            // HttpWebRequest throws a WebException for a non-success HTTP status, and the callers'
            // catch blocks then turn that into a retry.
            var httpResponse = (HttpWebResponse)await request.GetResponseAsync();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var serializer = new JsonSerializer();
                // Json.NET matches property names without regard to case, so "status" and "token"
                // in the reply fill Status and Token.
                var loginResponse = (LoginResponse)serializer.Deserialize(streamReader, typeof(LoginResponse));
                return loginResponse;
            }
        }

        /// <summary>
        /// Returns the root node of the resource-group tree; this private overload is told apart
        /// from the public GetGroups by its parameters.
        /// </summary>
        private async Task<GroupTreeResponse> GetGroups(string token, ICameraIntegrator integrator)
        {
            var uri = integrator.Address + "/AppServer/api/v1/resource-groups/tree";
            return await DoRequest<GroupTreeResponse>(token, uri, "GET");
        }

        /// <summary>
        /// The resource id is placed into the path as is. This call is made only for resources that
        /// report HasPTZ.
        /// </summary>
        private async Task<PresetResponse[]> GetPresets(string token, ICameraIntegrator integrator, string resourceId)
        {
            var uri = integrator.Address + "/AppServer/api/v1/videos/"+ resourceId + "/ptz/presets";
            return await DoRequest<PresetResponse[]>(token, uri, "GET");
        }

        private async Task<StreamResponse[]> GetStreams(string token, ICameraIntegrator integrator)
        {
            var uri = integrator.Address + "/AppServer/api/v1/streams";
            return await DoRequest<StreamResponse[]>(token, uri, "GET");
        }

        private async Task<NvrResponse[]> GetNVR(string token, ICameraIntegrator integrator)
        {
            var uri = integrator.Address + "/AppServer/api/v1/nvrs";
            return await DoRequest<NvrResponse[]>(token, uri, "GET");
        }

        private async Task<ResourceResponse[]> GetResources(string token, ICameraIntegrator integrator)
        {
            var uri = integrator.Address + "/AppServer/api/v1/resources";
            return await DoRequest<ResourceResponse[]>(token, uri, "GET");
        }

        private async Task<DeviceResponse[]> GetDevices(string token, ICameraIntegrator integrator)
        {
            var uri = integrator.Address + "/AppServer/api/v1/devices";
            return await DoRequest<DeviceResponse[]>(token, uri, "GET");
        }


        /// <summary>
        /// A body is written only when content is non-null and the method is not GET. The token
        /// goes in the VII-Authorization header rather than the standard Authorization header. The
        /// callback runs after any body has been written, and HttpWebRequest rejects ContentLength
        /// changes once the request stream has been taken, so callers that adjust it, like
        /// DoLogoff, send no content.
        /// </summary>
        private async Task<HttpWebResponse> DoRequest(string token, string url, string method, object content = null,
            Action<HttpWebRequest> req = null)
        {
            string contentString = content != null && method != "GET" ? JsonConvert.SerializeObject(content) : null;

            var request = (HttpWebRequest)WebRequest.Create(url);
            if (content != null && method != "GET")
                request.ContentType = "application/json; charset=UTF-8";
            request.Method = method;
            request.Headers.Add("VII-Authorization", "Bearer " + token);

            if (!string.IsNullOrEmpty(contentString))
            {
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(contentString);

                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }

            req?.Invoke(request);

            var httpResponse = (HttpWebResponse)await request.GetResponseAsync();
            return httpResponse;
        }


        /// <summary>
        /// Builds the request the same way as the non-generic overload, then reads the whole body
        /// as a string, logs its length and deserializes it into RT. For RT = StreamResponse[], the
        /// type name split on dots ends with "ValerusCameraSyncronizer+StreamResponse[]", which is
        /// what the log shows. An empty body deserializes to null, so the caller fails when it uses
        /// the result and that attempt is retried.
        /// </summary>
        private async Task<RT> DoRequest<RT>(string token, string url, string method, object content = null,
            Action<HttpWebRequest> req = null)
        {
            string contentString = content != null && method != "GET" ? JsonConvert.SerializeObject(content) : null;

            var request = (HttpWebRequest)WebRequest.Create(url);
            if (content != null && method != "GET")
                request.ContentType = "application/json; charset=UTF-8";
            request.Method = method;
            request.Headers.Add("VII-Authorization", "Bearer " + token);

            if (!string.IsNullOrEmpty(contentString))
            {
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(contentString);

                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }

            req?.Invoke(request);

            var httpResponse = (HttpWebResponse)await request.GetResponseAsync();

            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var stringData = streamReader.ReadToEnd();

                _log.LogDebug("Response for {0}: {1} characters", typeof(RT).ToString().Split('.').Last(), stringData.Length);

                var response = JsonConvert.DeserializeObject<RT>(stringData);
                return response;
            }
        }

        /// <summary>
        /// Replaces data.Resources with the resources found under the selected groups, so the
        /// shared processing below sees only those. Streams, NVRs and devices stay unfiltered for
        /// the lookups.
        /// </summary>
        private async Task ProcessDeviceResultsByGroup(MainDatabaseContext db, ICameraIntegrator integrator, string syncId, DataContainer data, List<string> selectedGroups, GroupTreeResponse groupTree, string token)
        {
            var results = new List<ResourceResponse>();
            WalkGroupTreeRecursiveForDevices(data, groupTree, selectedGroups, results);
            data.Resources = results;
            await ProcessDeviceResults(db, integrator, syncId, data, token);
        }

        /// <summary>
        /// Pre-order walk that descends only through group nodes, so groups placed beneath a
        /// non-group node are never reached. Every group node needs a non-null Children list, or
        /// the foreach throws.
        /// </summary>
        private void WalkGroupTreeRecursive(GroupTreeResponse resource, List<GroupTreeResponse> results)
        {
            if (resource.Type == GroupResourceType)
            {
                results.Add(resource);
                foreach (var child in resource.Children)
                    WalkGroupTreeRecursive(child, results);
            }
        }

        /// <summary>
        /// The flag passed to each child tells whether its immediate parent group is selected, not
        /// whether any ancestor is. If group A holds group B and B holds camera X, selecting only A
        /// leaves X out, because B passes false to its children. A leaf is looked up by Id in the
        /// full resource list, and a leaf reached under two selected groups is added once.
        /// </summary>
        private void WalkGroupTreeRecursiveForDevices(DataContainer container, GroupTreeResponse resource, IEnumerable<string> selectedGroups, List<ResourceResponse> results, bool inValidGroup = false)
        {
            if (resource.Type == GroupResourceType)
            {
                foreach (var child in resource.Children)
                    WalkGroupTreeRecursiveForDevices(container, child, selectedGroups, results, selectedGroups.Contains(resource.Id));
            } else if (inValidGroup && (resource.Type == VideoResourceType || resource.Type == AudioResourceType))
                if (!results.Where(a => a.Id == resource.Id && a.ResourceType == resource.Type).Any())
                {
                    var resourceObject = container.Resources.Where(a => a.Id == resource.Id).FirstOrDefault();
                    results.Add(resourceObject);
                }
        }

        /// <summary>
        /// Handles video resources only; audio resources that pass the group filter are skipped
        /// here. A camera is matched by CameraAddress1 equal to the resource id, and the first
        /// match wins.
        /// </summary>
        private async Task ProcessDeviceResults(MainDatabaseContext db, ICameraIntegrator integrator, string syncId, DataContainer data, string token)
        {

            foreach (var resource in data.Resources.Where(a => a.ResourceType == VideoResourceType))
            {
                var matchingDbCamera =
                    integrator.AssociatedCameras.Where(a => a.CameraAddress1 == resource.Id).FirstOrDefault();

                // This query is lazy and is enumerated again inside BuildJsonConfig. Each
                // resource's StreamIds must be non-null for it to run.
                var streams = data.Streams.Where(a => resource.StreamIds.Contains(a.Id));

                var nvr = data.NVRS.Where(a => a.Id == resource.NvrId).FirstOrDefault();

                var device = data.Devices.Where(a => a.Id == resource.DeviceId).FirstOrDefault();

                // Resources with no matching stream are skipped before the device and NVR checks,
                // so a missing device or NVR matters only for resources that do have streams.
                if (!streams.Any())
                    continue;

                // A missing device or NVR throws out of the loop and fails the whole attempt,
                // including cameras already updated during this pass.
                if (device == null)
                    throw new Exception("Device with id " + resource.DeviceId + " not found");

                if (nvr == null)
                    throw new Exception("NVR with id " + resource.NvrId + " not found");

                string ptzConfig = null;
                if (resource.HasPTZ)
                {
                    // A failure to read presets does not stop the sync; it is logged and the
                    // camera is stored with null PTZ presets.
                    try
                    {
                        ptzConfig = await BuildPtzConfig(token, integrator, resource.Id);
                    } catch (Exception e)
                    {
                        _log.LogError(e, "Error building PTZ config");
                        ptzConfig = null;
                    }
                }

                // New cameras start as Unconfigured, while an existing camera is set to Active on
                // every sync that reaches it. The cast gives null for any integrator that is not a
                // CameraIntegrator.
                if (matchingDbCamera == null)
                {
                    db.Cameras.Add(new Camera()
                    {
                        Name = resource.Name,
                        CameraIntegrator = integrator as CameraIntegrator,
                        PartitionId = integrator.PartitionId,
                        LastSynced = _timeProvider.Now(),
                        SyncFailed = false,
                        LastSyncId = syncId,
                        CameraState = CameraStates.Unconfigured,
                        CameraAddress1 = resource.Id,
                        CameraAddress2 = device.Id,
                        CameraInfo1 = resource.HasPTZ ? "PTZ Camera" : "Simple Camera",
                        CameraType = resource.HasPTZ ? "PTZ Camera" : "Simple Camera",
                        CameraInfo3 = ptzConfig,
                        CameraInfo2 = BuildJsonConfig(resource, nvr, streams, data),
                    });
                }
                else
                {
                    matchingDbCamera.Name = resource.Name;
                    matchingDbCamera.LastSynced = _timeProvider.Now();
                    matchingDbCamera.SyncFailed = false;
                    matchingDbCamera.LastSyncId = syncId;
                    matchingDbCamera.CameraState = CameraStates.Active;
                    matchingDbCamera.CameraAddress1 = resource.Id;
                    matchingDbCamera.CameraAddress2 = device.Id;
                    matchingDbCamera.CameraInfo1 = resource.HasPTZ ? "PTZ Camera" : "Simple Camera";
                    matchingDbCamera.CameraInfo3 = ptzConfig;
                    matchingDbCamera.CameraType = resource.HasPTZ ? "PTZ Camera" : "Simple Camera";
                    matchingDbCamera.CameraInfo2 = BuildJsonConfig(resource, nvr, streams, data);
                }

                ptzConfig = null;

            }
        }

        /// <summary>
        /// Produces "token|name" pairs joined by commas; presets (1, "Door") and (2, "Gate") give
        /// "1|Door,2|Gate", and an empty preset array gives an empty string.
        /// </summary>
        private async Task<string> BuildPtzConfig(string token, ICameraIntegrator integrator, string resourceId)
        {
            var presets = await GetPresets(token, integrator, resourceId);

            return string.Join(",",presets.Select(a => a.PresetToken + "|" + a.PresetName));

        }

        private string BuildJsonConfig(ResourceResponse resource, NvrResponse nvr, IEnumerable<StreamResponse> streams, DataContainer data)
        {
            return JsonConvert.SerializeObject(new
            {
                CameraType = resource.ResourceType == VideoResourceType ? "video" : "audio",
                PTZ = resource.HasPTZ,
                Mask = (object)null,
                PTZcontrol = "",
                Streams = streams.Select(a => new
                {
                    ResolutionX = a.ResolutionX,
                    ResolutionY = a.ResolutionY,
                    FPS = a.FPS,
                    NVR = new
                    {
                        UdpUri = a.NvrStreamingInfo.UdpUri,
                        RtspUri = a.NvrStreamingInfo.RtspUri,
                        HttpUri = a.NvrStreamingInfo.HttpUri,
                        User = nvr.Credentials.Username,
                        Password = nvr.Credentials.Password,
                        Transport = "RtspUnicast",
                        Encoding = a.Encoding
                    },
                    DS = new
                    {
                        UdpUri = a.DeviceStreamingInfo.UdpUri,
                        RtspUri = a.DeviceStreamingInfo.RtspUri,
                        HttpUri = a.DeviceStreamingInfo.HttpUri,
                        User = data.Devices.Where(b => a.DeviceStreamingInfo.ServerId == b.Id).First().Credentials.Username,
                        Password = data.Devices.Where(b => a.DeviceStreamingInfo.ServerId == b.Id).First().Credentials.Password,
                        Transport = "RtspUnicast",
                        Encoding = a.Encoding
                    }
                }),
                NVR = new
                {
                    DeviceName = resource.Id,
                    IP = (nvr.EndPoint.Secured ? "https://" : "http://") + nvr.EndPoint.Host + ":" + nvr.EndPoint.Port,
                    Server = nvr.EndPoint.Host,
                    Port = nvr.EndPoint.Port,
                    StreamQuality = 5,
                    StreamSource = "server",
                    Language =  "en - us",
                    PTZSpeed = resource!.PtzSettings != null ? resource.PtzSettings.ZoomSpeed.ToString() : "",
                },
                Transport = "RtspInterleaved",
                ClipResize = true,
                ClipStretchMode = "stretch"
            });
        }

        /// <summary>
        /// The logout and login paths share the /AppServer/api/v1 prefix with the data endpoints
        /// and are appended straight to Address, so Address must not end with a slash.
        /// </summary>
        private string GetLogoffUri(ICameraIntegrator integrator)
        {
            return integrator.Address + "/AppServer/api/v1/logout";
        }

        private string GetLoginUri(ICameraIntegrator integrator)
        {
            return integrator.Address + "/AppServer/api/v1/login";
        }

        /// <summary>
        /// Holds the data fetched during one attempt. The group filter swaps Resources, and the
        /// other three collections serve as lookup tables.
        /// </summary>
        public class DataContainer
        {
            public IEnumerable<StreamResponse> Streams { get; set; }
            public IEnumerable<ResourceResponse> Resources { get; set; }
            public IEnumerable<NvrResponse> NVRS { get; set; }
            public IEnumerable<DeviceResponse> Devices { get; set; }
        }

        /// <summary>
        /// Stream entries are picked for a resource by Id through the resource's StreamIds list.
        /// </summary>
        public class StreamResponse
        {
            public bool Enabled { get; set; }
            // Id of the stream.
            public string Id { get; set; }

            public string Name { get; set; }

            // Stream parameters on the device
            public StreamingInfo DeviceStreamingInfo { get; set; }

            // Stream parameters on the NVR
            public StreamingInfo NvrStreamingInfo { get; set; }

            // Encoding e.g. H.264
            public string Encoding { get; set; }

            // Frames per second
            public double FPS { get; set; }

            // Horizontal resolution
            public int ResolutionX { get; set; }
            // Vertical resolution
            public int ResolutionY { get; set; }

            /// <summary>
            /// ServerId is matched against device ids to find the credentials for the DS entry of
            /// the camera configuration.
            /// </summary>
            public class StreamingInfo
            {
                // URI to use HTTP protocol to receive stream
                public string HttpUri { get; set; }
                // URI to use RTSP protocol to receive stream
                public string RtspUri { get; set; }

                // ID of device which provides stream.
                public string ServerId { get; set; }
                // URI to use UDP protocol to receive stream
                public string UdpUri { get; set; }
            }
        }


        /// <summary>
        /// EndPoint builds the IP, Server and Port fields of the camera configuration, and
        /// Credentials are copied into the NVR entry of each stream.
        /// </summary>
        public class NvrResponse
        {
            public Endpoint EndPoint { get; set; }
            public Credential Credentials { get; set; }
            public string Id { get; set; }

            public class Credential
            {
                public string Username { get; set; }
                public string Password { get; set; }
            }

            public class Endpoint
            {
                public string Host { get; set; }
                public int Port { get; set; }
                public bool Secured { get; set; }

            }
        }

        /// <summary>
        /// Id becomes CameraAddress1 and is the key that ties a server resource to a stored camera;
        /// NvrId and DeviceId must match entries in the NVR and device lists.
        /// </summary>
        public class ResourceResponse
        {
            public string Id { get; set; }
            public string Name { get; set; }

            // Can be "VideoSource" or "AudioSource"
            public string ResourceType { get; set; }

            public string NvrId { get; set; }

            // A list of the streams for this resource.
            public List<string> StreamIds { get; set; }

            /// <summary>
            /// May be null; the configuration then gets an empty PTZSpeed.
            /// </summary>
            public PtzSettingsConfig PtzSettings { get; set; }

            /// <summary>
            /// Decides whether presets are fetched and whether the camera is typed "PTZ Camera" or
            /// "Simple Camera".
            /// </summary>
            public bool HasPTZ { get; set; }

            public string DeviceId { get; set; }

            public class Mask
            {
                public string Id { get; set; }
                public string Name { get; set; }
                public MaskArea Area { get; set; }
                public string Color { get; set; }
            }

            public class MaskArea
            {
                public double Top { get; set; }
                public double Bottom { get; set; }
                public double Left { get; set; }
                public double Right { get; set; }
            }

            public class PtzSettingsConfig
            {
                public double ZoomSpeed { get; set; }
            }
        }

        /// <summary>
        /// Id is matched against both a resource's DeviceId and a stream's ServerId, and it is
        /// stored as CameraAddress2.
        /// </summary>
        public class DeviceResponse
        {
            public CameraCredential Credentials { get; set; }
            public string Id { get; set; }

        }

        public class CameraCredential
        {
            public string Username { get; set; }
            public string Password { get; set; }
        }

        public class CameraEndpoint
        {
            public string Host { get; set; }
            public int Port { get; set; }
            public bool Secured { get; set; }
        }

        /// <summary>
        /// Token is sent with every later request of the same attempt, including logoff.
        /// </summary>
        public class LoginResponse
        {
            public string Status { get; set; }
            public string Token { get; set; }
        }

        /// <summary>
        /// Type separates ResourceGroup nodes from VideoSource and AudioSource leaves; only group
        /// nodes are descended into, and their Children lists must be non-null.
        /// </summary>
        public class GroupTreeResponse
        {
            public List<GroupTreeResponse> Children { get; set; }

            public string Id { get; set; }

            public string Name { get; set; }

            public int? Order { get; set; }

            public string Type { get; set; }
        }

        /// <summary>
        /// Each preset becomes one "token|name" entry in the camera's PTZ configuration.
        /// </summary>
        public class PresetResponse
        {
            public string PresetName { get; set; }
            public string PresetToken { get; set; }
        }
    }
}
