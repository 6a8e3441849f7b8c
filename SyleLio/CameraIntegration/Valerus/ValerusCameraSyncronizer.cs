/*
 * Pulls cameras from a video management server over its REST API and writes them into one tenant's
 * database. Each public entry point locates the tenant database, logs in for a bearer token, makes
 * calls that all send that token, then logs off. The whole sequence is retried up to a set number
 * of attempts, with a delay between them. For a camera sync, devices, recorders, resources and
 * streams are first gathered into one DataContainer and can be narrowed to resources under chosen
 * groups. Each video resource that has streams is then matched by SourceId to an existing camera
 * or added as a new one. Every run stamps the cameras it touches with a fresh sync id, and the
 * integrator's cameras left without that id are flagged as failed.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Valerus;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Microsoft.EntityFrameworkCore;
using System.IO;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.CameraIntegration.Valerus
{
    /// <summary>
    /// Keeps no per-run state in fields: everything for one run travels through method parameters
    /// and the DataContainer, so each call stands on its own.
    /// </summary>
    public class ValerusCameraSyncronizer : ICameraSyncronizer
    {
        private readonly ILogger _log;
        private readonly ITimeProvider _timeProvider;
        private readonly ITenantDatabaseLocator _dbLocator;

        /// <summary>
        /// These strings are compared with == against tree node Type and resource ResourceType, so
        /// matching is ordinal and case-sensitive.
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
        /// Tells callers that GetGroups works and that SyncronizeCameras accepts a group filter.
        /// </summary>
        public bool SupportsGroups => true;
        /// <summary>
        /// Returns name/id pairs (key is the group name, value its id) for group nodes reachable
        /// from the root through other group nodes. Duplicate names are kept as separate entries.
        /// Returns null when every attempt fails, and also when maxAttemptsOnFalied is zero or
        /// less, because the loop then never runs.
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetGroups(Guid tenantId, IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000)
        {
            for (int attempt = 0; attempt < maxAttemptsOnFalied; attempt++)
            {
                _log.LogInformation("Getting list of Groups. Attempt {0}", attempt + 1);
                try
                {
                    using (await _dbLocator.LocateDatabase(tenantId))
                    {
                        var results = new List<KeyValuePair<string, string>>();
                        var loginResponse = await DoLogin(integrator);
                        // Any status other than exactly "Authorized" throws, so the catch below
                        // logs it and the attempt counts as used.
                        if (loginResponse.Status != "Authorized") throw new Exception("Login Failed. Status was " + loginResponse.Status);

                        var groupTree = await GetGroups(loginResponse.Token, integrator);

                        var resourceList = new List<GroupTreeResponse>();
                        // The walk adds the root itself when it is a group node, which is why the
                        // root is filtered out by its name on the next line.
                        WalkGroupTreeRecursive(groupTree, resourceList);

                        foreach (var resource in resourceList.Where(a => a.Name != "Resource Tree Root"))
                            results.Add(new KeyValuePair<string, string>(resource.Name, resource.Id));

                        // Logoff is reached only after the list is built; an exception anywhere
                        // above jumps straight to the catch.
                        await DoLogoff(loginResponse.Token, integrator);
                        _log.LogInformation("Get Group List Complete");
                        return results;
                    }

                }
                catch (Exception e)
                {
                    _log.LogError(e, "Error getting group list");
                    // The delay also follows the last failed attempt before null is returned. With
                    // the defaults of 3 attempts and 1000 ms, a run that always fails waits about
                    // 3 seconds in total.
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
            }

            return null;
        }

        /// <summary>
        /// A null or empty groups list syncs every video resource; a non-empty list keeps only
        /// resources sitting directly under one of those group ids. Returns null when all attempts
        /// fail or none are allowed.
        /// </summary>
        public async Task<SyncronizerResult> SyncronizeCameras(Guid tenantId, IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000, List<string> groups = null)
        {
            for (int attempt = 0; attempt < maxAttemptsOnFalied; attempt++)
            {
                _log.LogInformation("Synchronizing cameras. Attempt {0}", attempt+1);
                try
                {
                    using (var db = await _dbLocator.LocateDatabase(tenantId))
                    {
                        
                        var loginResponse = await DoLogin(integrator);
                        if (loginResponse.Status != "Authorized") throw new Exception("Login Failed. Status was " + loginResponse.Status);

                        // The four GETs run one after another, each awaited before the next
                        // starts. Any of them failing throws, and the whole attempt restarts from
                        // login.
                        var data = new DataContainer()
                        {
                            Devices = await GetDevices(loginResponse.Token, integrator),
                            NVRS = await GetNVR(loginResponse.Token, integrator),
                            Resources = await GetResources(loginResponse.Token, integrator),
                            Streams = await GetStreams(loginResponse.Token, integrator)
                        };

                        // A new id is made for each attempt. Cameras created or updated in this
                        // attempt carry it, and the loop below uses it to find cameras this run
                        // did not reach.
                        string syncId = Guid.NewGuid().ToString();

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

                        // An associated camera missing this id, because its resource vanished, had
                        // no streams, lay outside the chosen groups or was not a ThirdPartyCamera,
                        // is only flagged; its record is kept.
                        foreach (var camera in integrator.AssociatedCameras)
                            if (camera.LastSyncId != syncId) camera.SyncFailed = true;

                        _log.LogInformation("Synchronizing Cameras Complete");
                        return new SyncronizerResult()
                        {
                            Integrator = integrator,
                            SyncId = syncId,
                        };
                    }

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
        /// Sends a bodyless POST. ContentLength is set to zero through the callback so the request
        /// states an empty body, and the returned response is not read.
        /// </summary>
        private async Task DoLogoff(string authToken, IThirdPartyCameraIntegrator integrator)
        {
            await DoRequest(authToken, GetLogoffUri(integrator), "POST", null, req =>
            {
                req.ContentLength = 0;
            });
        }

        /// <summary>
        /// Posts a JSON body with Username and the value from ValerusAPI.EncodeCredentials and
        /// reads back status and token. The request stream must be written and closed before the
        /// response is requested.
        /// </summary>
        private async Task<LoginResponse> DoLogin(IThirdPartyCameraIntegrator integrator)
        {
            var request = (HttpWebRequest)WebRequest.Create(GetLoginUri(integrator));
            request.ContentType = "application/json; charset=UTF-8";
            request.Method = "POST";

            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {

                var json = JsonConvert.SerializeObject(new
                {
                    Username = integrator.Username,
                    Password = ValerusAPI.EncodeCredentials(integrator),
                });

                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            // HttpWebRequest throws WebException for error HTTP statuses, so a rejected login
            // surfaces in the caller's retry loop rather than as a LoginResponse.
            var httpResponse = (HttpWebResponse)await request.GetResponseAsync();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var serializer = new JsonSerializer();
                // Newtonsoft matches JSON names to properties without regard to case. Missing
                // fields stay null, and a null Status then fails the "Authorized" check.
                var st = (LoginResponse)serializer.Deserialize(streamReader, typeof(LoginResponse));
                return st;
            }
        }

        /// <summary>
        /// Returns the whole resource-group tree as a single root node with nested Children.
        /// </summary>
        private async Task<GroupTreeResponse> GetGroups(string token, IThirdPartyCameraIntegrator integrator)
        {
            return await this.DoRequest<GroupTreeResponse>(token, integrator.Address + "/AppServer/api/v1/resource-groups/tree", "GET");
        }

        /// <summary>
        /// Presets are fetched per video resource id, one request for each PTZ camera.
        /// </summary>
        private async Task<PresetResponse[]> GetPresets(string token, IThirdPartyCameraIntegrator integrator, string resourceId)
        {
            return await this.DoRequest<PresetResponse[]>(token, integrator.Address + "/AppServer/api/v1/videos/" + resourceId +"/ptz/presets", "GET");
        }

        private async Task<StreamResponse[]> GetStreams(string token, IThirdPartyCameraIntegrator integrator)
        {
            return await this.DoRequest<StreamResponse[]>(token, integrator.Address + "/AppServer/api/v1/streams", "GET");
        }

        private async Task<NvrResponse[]> GetNVR(string token, IThirdPartyCameraIntegrator integrator)
        {
            return await DoRequest<NvrResponse[]>(token, integrator.Address + "/AppServer/api/v1/nvrs", "GET");
        }

        private async Task<ResourceResponse[]> GetResources(string token, IThirdPartyCameraIntegrator integrator)
        {
            return await DoRequest<ResourceResponse[]>(token, integrator.Address + "/AppServer/api/v1/resources", "GET");
        }

        private async Task<DeviceResponse[]> GetDevices(string token, IThirdPartyCameraIntegrator integrator)
        {
            return await DoRequest<DeviceResponse[]>(token, integrator.Address + "/AppServer/api/v1/devices", "GET");
        }

        /// <summary>
        /// Returns the raw response for calls whose body is not needed. A JSON body is written only
        /// when content is non-null and the method is not GET. The optional callback runs last,
        /// just before the response is requested, so it can still set headers on bodyless requests.
        /// </summary>
        private async Task<HttpWebResponse> DoRequest(string token, string url, string method, dynamic content = null, Action<HttpWebRequest> req = null)
        {
            var contentString = content != null && method != "GET" ? JsonConvert.SerializeObject(content) : null;

            var request = (HttpWebRequest) WebRequest.Create(url);
            if (content != null && method != "GET") request.ContentType = "application/json; charset=UTF-8";
            request.Method = method;
            // Every call after login authenticates with this custom header carrying "Bearer " plus
            // the login token.
            request.Headers.Add("VII-Authorization","Bearer " + token);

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

            return (HttpWebResponse)await request.GetResponseAsync();
        }

        /// <summary>
        /// Same request building as the untyped overload, but it reads the whole body into a string
        /// and deserialises it into RT with Newtonsoft.
        /// </summary>
        private async Task<RT> DoRequest<RT>(string token, string url, string method, dynamic content = null, Action<HttpWebRequest> req = null)
        {
            var contentString = content != null && method != "GET" ? JsonConvert.SerializeObject(content) : null;

            var request = (HttpWebRequest)WebRequest.Create(url);
            if (content != null && method != "GET") request.ContentType = "application/json; charset=UTF-8";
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

            var httpResponse = (HttpWebResponse) await request.GetResponseAsync();

            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var stringData = streamReader.ReadToEnd();


                // Logs only the short type name. For example
                // "SyleLio.CameraIntegration.Valerus.ValerusCameraSyncronizer+StreamResponse[]"
                // split on '.' leaves "ValerusCameraSyncronizer+StreamResponse[]".
                _log.LogDebug("Response for {0}: {1} characters", typeof(RT).ToString().Split('.').Last(), stringData.Length);
                return JsonConvert.DeserializeObject<RT>(stringData);
            }

        }

        /// <summary>
        /// Replaces data.Resources with the group-filtered list and then runs the normal
        /// processing. Audio resources the walk collects are dropped there, because only video
        /// resources are processed.
        /// </summary>
        private async Task ProcessDeviceResultsByGroup(MainDatabaseContext db, IThirdPartyCameraIntegrator integrator, string syncId, DataContainer data, List<string> selectedGroups, GroupTreeResponse groupTree, string token)
        {

            var results = new List<ResourceResponse>();
            WalkGroupTreeRecursiveForDevices(data, groupTree, selectedGroups, results);

            data.Resources = results;
            await ProcessDeviceResults(db, integrator, syncId, data, token);
        }

        /// <summary>
        /// Collects group nodes only and descends only through group nodes. A non-group node is
        /// ignored together with everything under it.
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
        /// Group membership is not inherited: each child is told only whether its immediate parent
        /// group is selected. With groups A containing B containing a camera, selecting A does not
        /// pick the camera, while selecting B does.
        /// </summary>
        private void WalkGroupTreeRecursiveForDevices(DataContainer container, GroupTreeResponse resource, IEnumerable<string> selectedGroups, List<ResourceResponse> results, bool inValidGroup = false)
        {

            if (resource.Type == GroupResourceType)
            {
                foreach (var child in resource.Children)
                    WalkGroupTreeRecursiveForDevices(container, child, selectedGroups, results, selectedGroups.Contains(resource.Id));
            }
            else
            {
                if (inValidGroup && (resource.Type == VideoResourceType || resource.Type == AudioResourceType))
                {
                    // A resource can hang under several selected groups; checking Id and type
                    // keeps it in the results once.
                    if (!results.Where(a => a.Id == resource.Id && a.ResourceType == resource.Type).Any())
                    {
                        // The tree node carries only id, name and type, so the full resource
                        // record is looked up from the fetched list by id.
                        var found = container.Resources.Where(a => a.Id == resource.Id).FirstOrDefault();
                        results.Add(found);
                    }
                }
            }
        }

        /// <summary>
        /// Handles only video resources, resolving each one's streams, recorder and device from the
        /// fetched lists by id. A missing device or recorder throws, and the whole attempt is
        /// retried.
        /// </summary>
        private async Task ProcessDeviceResults(MainDatabaseContext db, IThirdPartyCameraIntegrator integrator, string syncId, DataContainer data, string token)
        {
            foreach (var resource in data.Resources.Where(a => a.ResourceType == VideoResourceType))
            {

                var matchingDbCamera = integrator.AssociatedCameras.Where(a => a.SourceId == resource.Id).FirstOrDefault();
                // The chosen streams keep the order of data.Streams, not the order of
                // resource.StreamIds.
                var streams = data.Streams.Where(a => resource.StreamIds.Contains(a.Id)).ToList();
                var nvr = data.NVRS.Where(a => a.Id == resource.NvrId).FirstOrDefault();
                var device = data.Devices.Where(a => a.Id == resource.DeviceId).FirstOrDefault();

                // A skipped resource's existing camera keeps its old sync id, so it is flagged
                // SyncFailed after the loop.
                if (!streams.Any()) continue; // We dont want cameras without any streams, these are probably ghost cameras that should come through an audio resource

                if (device == null)
                    throw new Exception("Device with id " + resource.DeviceId + " not found");

                if (nvr == null)
                    throw new Exception("NVR with id " + resource.NvrId + " not found");

                List<CameraPreset> ptzConfig = null;
                // Presets are requested only for PTZ resources. On error ptzConfig stays null,
                // which SyncPresets treats as "leave stored presets as they are".
                if (resource.HasPTZ)
                {
                    try
                    {
                        ptzConfig = await BuildPtzConfig(token, integrator, resource.Id);
                    }
                    catch (Exception ex)
                    {
                        _log.LogError(ex, "Error building PTZ config");
                        ptzConfig = null; //we shouldnt kill device setup because of an error here
                    }

                }

                if (matchingDbCamera == null)
                {
                    // A new camera gets PTZ, Zoom and Focus abilities when the resource has PTZ
                    // and None otherwise. It takes the fetched presets as they are, which may be
                    // null, and the same JSON config an update would build.
                    db.AllCameras.Add(new ThirdPartyCamera()
                    {
                        Name = resource.Name,
                        CameraIntegrator = integrator as CameraIntegrator,
                        PartitionId = integrator.PartitionId,
                        LastSynced = _timeProvider.Now(),
                        SyncFailed = false,
                        LastSyncId = syncId,
                        CameraState = ProtectorNet.Cameras.Abstract.Enums.CameraStates.NotAssociated,

                        SourceId = resource.Id,
                        SourceAddr = device.Id,
                        Manufacturer = device.Vendor,
                        Model = device.Model,
                        FirmwareVersion = device.Version,

                        Abilities = resource.HasPTZ ? ProtectorNet.Cameras.Abstract.Enums.CameraAbilities.PTZ | ProtectorNet.Cameras.Abstract.Enums.CameraAbilities.Zoom | ProtectorNet.Cameras.Abstract.Enums.CameraAbilities.Focus : ProtectorNet.Cameras.Abstract.Enums.CameraAbilities.None,

                        PTZPresets = ptzConfig,
                        Data = BuildJsonConfig(resource, nvr, streams, data),
                    });
                }
                else
                {
                    // Only ThirdPartyCamera instances are updated. Any other camera type with a
                    // matching SourceId is left unchanged and is later flagged failed.
                    if (matchingDbCamera is ThirdPartyCamera valerusDeviceCam)
                    {
                        matchingDbCamera.Name = resource.Name;
                        matchingDbCamera.LastSynced = _timeProvider.Now();
                        matchingDbCamera.SyncFailed = false;
                        matchingDbCamera.LastSyncId = syncId;
                        matchingDbCamera.CameraState = ProtectorNet.Cameras.Abstract.Enums.CameraStates.Unassociated;

                        matchingDbCamera.SourceId = resource.Id;
                        matchingDbCamera.SourceAddr = device.Id;
                        matchingDbCamera.Manufacturer = device.Vendor;
                        matchingDbCamera.Model = device.Model;
                        matchingDbCamera.FirmwareVersion = device.Version;

                        matchingDbCamera.Abilities = resource.HasPTZ ? ProtectorNet.Cameras.Abstract.Enums.CameraAbilities.PTZ | ProtectorNet.Cameras.Abstract.Enums.CameraAbilities.Zoom | ProtectorNet.Cameras.Abstract.Enums.CameraAbilities.Focus : ProtectorNet.Cameras.Abstract.Enums.CameraAbilities.None;

                        // Presets are merged before Data is rebuilt. With a null ptzConfig the
                        // stored presets stay untouched.
                        await SyncPresets(db, valerusDeviceCam, ptzConfig);

                        valerusDeviceCam.Data = BuildJsonConfig(resource, nvr, streams, data);
                    }
                }
            }
        }

        /// <summary>
        /// Null means the presets could not be read, so nothing changes. Otherwise saved presets
        /// (Id not 0) whose SourceId is missing from the new list are deleted straight in the
        /// database with ExecuteDeleteAsync, without waiting for a save. Incoming presets then
        /// either rename the stored preset with the same SourceId or are added. Example: stored p1
        /// and p2, incoming p2 renamed and p3, gives p1 deleted, p2 renamed, p3 added.
        /// </summary>
        private static async Task SyncPresets(MainDatabaseContext db, ThirdPartyCamera camera, List<CameraPreset> presets)
        {
            if (presets == null) return;

            if (camera.PTZPresets == null) camera.PTZPresets = new List<CameraPreset>();
            // Presets with Id 0 have not been saved yet, so they are left out of the delete.
            var stale = camera.PTZPresets.Where(e => e.Id != 0 && presets.All(p => p.SourceId != e.SourceId)).Select(e => e.Id).ToList();
            if (stale.Count > 0)
                await db.Set<CameraPreset>().Where(e => stale.Contains(e.Id)).ExecuteDeleteAsync();

            foreach (var preset in presets)
            {
                var existing = camera.PTZPresets.FirstOrDefault(e => e.SourceId == preset.SourceId);
                if (existing == null) camera.PTZPresets.Add(preset);
                else existing.Name = preset.Name;
            }
        }

        /// <summary>
        /// Maps each preset token to SourceId and each preset name to Name, keeping the server's
        /// order. An empty array yields an empty list, and SyncPresets then deletes every saved
        /// preset of the camera.
        /// </summary>
        private async Task<List<CameraPreset>> BuildPtzConfig(string token, IThirdPartyCameraIntegrator integrator, string resourceId)
        {
            var response = new List<CameraPreset>();

            var presets = await GetPresets(token, integrator, resourceId);

            foreach (var preset in presets)
            {
                response.Add(new CameraPreset
                {
                    SourceId = preset.PresetToken,
                    Name = preset.PresetName,
                });
            }

            return response;
        }

        private string BuildJsonConfig(ResourceResponse resource, NvrResponse nvr, IEnumerable<StreamResponse> streams, DataContainer data)
        {
            return JsonConvert.SerializeObject(new
            {
                StreamMediaType = resource.ResourceType == VideoResourceType ? "video" : "audio",
                IsPTZ = resource.HasPTZ,
                InternetGateway = (string) null,
                SelectLiveStreamBy = "",

                LiveStreams = streams.Select(a => new
                {
                    Width = a.ResolutionX,
                    Height = a.ResolutionY,
                    FPS = a.FPS,

                    NVR = new
                    {
                        UdpUri = a.NvrStreamingInfo.UdpUri,
                        RtspUri = a.NvrStreamingInfo.RtspUri,
                        HttpUri = a.NvrStreamingInfo.HttpUri,
                        Username = nvr.Credentials.Username,
                        Password = nvr.Credentials.Password,
                        Transport = "RtspUnicast",
                        Encoding = a.Encoding,
                    },

                    Device = new
                    {
                        UdpUri = a.DeviceStreamingInfo.UdpUri,
                        RtspUri = a.DeviceStreamingInfo.RtspUri,
                        HttpUri = a.DeviceStreamingInfo.HttpUri,
                        Username = data.Devices.Where(b => a.DeviceStreamingInfo.ServerId == b.Id).First().Credentials.Username,
                        Password = data.Devices.Where(b => a.DeviceStreamingInfo.ServerId == b.Id).First().Credentials.Password,
                        Transport = "RtspUnicast",
                        Encoding = a.Encoding,
                    },
                }),
                System = new {
                    ResourceId = resource.Id, 
                    AppServerUri = (nvr.EndPoint.Secured ? "https://" : "http://") + nvr.EndPoint.Host + ":" + nvr.EndPoint.Port,
                    NVRHost = nvr.EndPoint.Host,
                    NVRPort = nvr.EndPoint.Port,
                    PTZPriorityLevel = 5,
                    TimeZoneIanaName = "server",
                    Language = "en - us",
                    PTZZoomSpeed = (resource.PtzSettings != null ? resource.PtzSettings.ZoomSpeed.ToString() : ""),
                },
                PlaybackTransport = "RtspInterleaved",
                ShowAnalytics = true,
                AspectRatio = "stretch",
            });
        }



        /// <summary>
        /// integrator.Address is joined to the path as-is, so it must hold scheme and host with no
        /// trailing slash.
        /// </summary>
        private string GetLogoffUri(IThirdPartyCameraIntegrator integrator)
        {
            return integrator.Address + "/AppServer/api/v1/logout";
        }

        private string GetLoginUri(IThirdPartyCameraIntegrator integrator)
        {
            return integrator.Address + "/AppServer/api/v1/login";
        }

        /// <summary>
        /// Holds one run's fetched data. The properties are IEnumerable so the group filter can
        /// swap Resources for its narrowed list.
        /// </summary>
        public class DataContainer
        {
            public IEnumerable<StreamResponse> Streams { get; set; }
            public IEnumerable<ResourceResponse> Resources { get; set; }
            public IEnumerable<NvrResponse> NVRS { get; set; }
            public IEnumerable<DeviceResponse> Devices { get; set; }
        }

        /// <summary>
        /// One entry from the streams endpoint. Resources link to it by Id through StreamIds, and
        /// it carries address sets both for the recorder and for the device directly.
        /// </summary>
        public class StreamResponse
        {
            public bool Enabled { get; set; }
            public string Id { get; set; }
            public string Name { get; set; }
            public StreamingInfo DeviceStreamingInfo { get; set; }
            public StreamingInfo NvrStreamingInfo { get; set; }
            public string Encoding { get; set; }
            public double FPS { get; set; }
            public int ResolutionX { get; set; }
            public int ResolutionY { get; set; }

            /// <summary>
            /// ServerId is matched against DeviceResponse.Id to find the credentials for the Device
            /// block of the stream config.
            /// </summary>
            public class StreamingInfo
            {
                public string HttpUri { get; set; }
                public string RtspUri { get; set; }
                public string ServerId { get; set; }
                public string UdpUri { get; set; }
            }
        }

        /// <summary>
        /// One recorder. Resources link to it by NvrId, its endpoint forms AppServerUri, and its
        /// credentials are copied into every stream's NVR block.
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
        /// One server resource. ResourceType tells video from audio, and NvrId, DeviceId and
        /// StreamIds link it to the other fetched lists.
        /// </summary>
        public class ResourceResponse
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string ResourceType { get; set; }
            public string NvrId { get; set; }
            public List<string> StreamIds { get; set; }

            public PtzSettingsConfig PtzSettings { get; set; }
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
        /// One physical device. Its Id is stored as the camera's SourceAddr and matched against
        /// stream ServerId, and its vendor, model and version fill the camera record.
        /// </summary>
        public class DeviceResponse
        {
            public CameraCredential Credentials { get; set; }

            public string Id { get; set; }
            public string Model { get; set; }
            public string Vendor { get; set; }
            public string Version { get; set; }
        }

        /// <summary>
        /// Credentials of a device, copied into the Device block of every stream that points at it.
        /// </summary>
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
        /// Status must be exactly "Authorized" for a run to go on, and Token is sent in the
        /// VII-Authorization header of every later call.
        /// </summary>
        public class LoginResponse
        {
            public string Status { get; set; }
            public string Token { get; set; }
        }

        /// <summary>
        /// One node of the resource-group tree. Type tells group nodes, which have Children, from
        /// video and audio leaf nodes.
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
        /// PresetToken becomes the preset's SourceId and is the key used to match stored presets on
        /// each sync.
        /// </summary>
        public class PresetResponse
        {
            public string PresetName { get; set; }
            public string PresetToken { get; set; }
        }

    }
}
