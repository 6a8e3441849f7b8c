/*
 * Reconciles the IP channels proxied by a recorder with the cameras stored for one integrator in
 * the tenant database. SyncronizeCameras sends two Digest-authenticated GETs, one for the channel
 * list and one for per-channel online status, and deserializes both XML bodies. Each channel is
 * matched by its id against CameraAddress1 of the integrator's cameras. Unmatched channels become
 * new Camera rows, and matched ones are refreshed with a state taken from the status list. Every
 * touched camera gets this run's sync id, and associated cameras left without it are flagged as
 * failed. Grouping is not supported, and no save call is made in this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using Microsoft.Extensions.Logging;
using ProtectorNet.Cameras.Abstract;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.DateHelpers;
using ProtectorNet.Utilities;

namespace ProtectorNet.CameraIntegration
{
    /// <summary>
    /// Instances keep no state between calls besides the injected services, so one instance can
    /// serve several integrators in turn.
    /// </summary>
    public class HikvisionSyncronizer : ICameraSyncronizer
    {

        readonly ITenantDatabaseLocator _dbLocator;
        readonly ILogger<HikvisionSyncronizer> _log;
        /// <summary>
        /// Supplies LastSynced; it is read once per camera, so stamps within one run can differ
        /// slightly.
        /// </summary>
        readonly ITimeProvider _timeProvider;
       
        public HikvisionSyncronizer(ILogger<HikvisionSyncronizer> log, ITenantDatabaseLocator dbLocator, ITimeProvider timeProvider)
        {
            _log = log;
            _dbLocator = dbLocator;
            _timeProvider = timeProvider;
        }

        /// <summary>
        /// Callers should check this before GetGroups, which throws NotSupportedException on every
        /// call.
        /// </summary>
        public bool SupportsGroups => false;

        public async Task<List<KeyValuePair<string, string>>> GetGroups(Guid tenantId, ICameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The retry arguments and groups are accepted for the interface but not read; each request
        /// is made once, and any failure ends the run.
        /// </summary>
        public async Task<SyncronizerResult> SyncronizeCameras(Guid tenantId, ICameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000, List<string>? groups = null)
        {
            // Replaces the process-wide certificate check, so later HTTPS requests that use
            // ServicePointManager accept a server certificate only when it validates with no
            // policy errors.
            ServicePointManager.ServerCertificateValidationCallback = (a, x, c, v) => { return v == SslPolicyErrors.None; };
            // A fresh id per run lets the final loop tell which associated cameras were seen this
            // time.
            var syncId = Guid.NewGuid().ToString();
            _log.LogDebug("Attempting to syncronize integrator {0} of type {1}", integrator.Name, integrator.IntegratorType);
            try
            {
                var db = await _dbLocator.LocateDatabase(tenantId);
                var deviceList = await GetDeviceList(integrator);
                // Both lists are fetched before any camera is changed, so a failure in either
                // request leaves every camera as it was.
                var statusList = await GetDeviceStatusList(integrator);
                foreach (var syncCam in deviceList.InputProxyChannels)
                {
                    // cameras that are not already in the database will not have
                    // an address attached, as that is what we use to match (until 
                    // we work out how to do this with camera names)
                    var matchingDbCamera = integrator
                        .AssociatedCameras.Where(a => a.CameraAddress1 == syncCam.id.ToString())
                        .FirstOrDefault();

                    // A new row is named after the channel's IP address when its name is empty. It
                    // starts in Unknown state whatever the status list says. If a channel has no
                    // sourceInputPortDescriptor element, reading ipAddress throws, and the whole
                    // run ends as InternalError.
                    if (matchingDbCamera == null)
                    {
                        db.Cameras.Add(new Camera()
                        {
                            Name = string.IsNullOrEmpty(syncCam.name)? syncCam.sourceInputPortDescriptor.ipAddress : syncCam.name.Sanitize(),
                            CameraIntegrator = integrator as CameraIntegrator,
                            PartitionId = integrator.PartitionId,
                            LastSynced = _timeProvider.Now(),
                            SyncFailed = false,
                            LastSyncId = syncId,
                            CameraState = CameraStates.Unknown,
                            CameraAddress1 = syncCam.id.ToString(),
                            CameraAddress2 = syncCam.sourceInputPortDescriptor.ipAddress,
                            CameraInfo1 = "PTZ Camera",
                            CameraType = "PTZ Camera",
                        });
                    }
                    else // camera found, update it
                    {
                        matchingDbCamera.Name = string.IsNullOrEmpty(syncCam.name) ? syncCam.sourceInputPortDescriptor.ipAddress : syncCam.name.Sanitize();
                        matchingDbCamera.LastSynced = _timeProvider.Now();
                        matchingDbCamera.SyncFailed = false;
                        matchingDbCamera.LastSyncId = syncId;
                        // The state is Online only when the status list holds an entry with the
                        // same id and online true. For example, channel 2 with an entry of online
                        // false, or with no entry at all, becomes Unknown.
                        matchingDbCamera.CameraState = statusList.InputProxyChannelsStatus.Any(s => s.id == syncCam.id && s.online) ? CameraStates.Online : CameraStates.Unknown;
                        matchingDbCamera.CameraAddress1 = syncCam.id.ToString();
                        // CameraAddress2 keeps the proxied camera's IP address, while
                        // CameraAddress1 keeps the channel id used for matching.
                        matchingDbCamera.CameraAddress2 = syncCam.sourceInputPortDescriptor.ipAddress;
                        matchingDbCamera.CameraInfo1 = "PTZ Camera";
                        matchingDbCamera.CameraType = "PTZ Camera";
                    }
                }
                // A camera whose LastSyncId differs from this run's id was not returned by the
                // recorder, so it is flagged failed but not removed.
                foreach (var camera in integrator.AssociatedCameras)
                {
                    // if a camera hasn't been updated in this sync run, set it to failed
                    if (camera.LastSyncId != syncId)
                        camera.SyncFailed = true;
                }
                return new SyncronizerResult() { Integrator = integrator, SyncId = syncId };
            }
            catch (SyncronizeFailedException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other error, such as a WebException for a non-success status, a Base64
                // FormatException from the password or an XML parse error, is wrapped with the
                // code InternalError and keeps the original as its inner exception.
                throw new SyncronizeFailedException("InternalError", ex);
            }

        }

        /// <summary>
        /// Sends one GET and deserializes the body; any network, HTTP or XML error propagates to
        /// SyncronizeCameras.
        /// </summary>
        private async Task<InputProxyChannelList> GetDeviceList(ICameraIntegrator integrator)
        {
            // this is the " /ISAPI/ContentMgmt/InputProxy/channels" endpoint
            // Can only be used for HikVision HVR device
            var request = WebRequest.Create(integrator.Address + "/ISAPI/ContentMgmt/InputProxy/channels");
            request.Method = "GET";
            CredentialCache credCache = new CredentialCache();
            // GetLeftPart(Authority) keeps only the scheme, host and port, so the Digest
            // credential matches requests under that host.
            var uri = new Uri(request.RequestUri.GetLeftPart(UriPartial.Authority));
            // The stored password is Base64 of UTF-8 bytes and is decoded for each request.
            credCache.Add(
                uri,
                "Digest",
                new NetworkCredential(integrator.Username, Encoding.UTF8.GetString(Convert.FromBase64String(integrator.Password)))
            );
            request.Credentials = credCache;

            XmlSerializer ser = new XmlSerializer(typeof(InputProxyChannelList));
            var response = await request.GetResponseAsync();
            using (XmlTextReader reader = new XmlTextReader(response.GetResponseStream()))
            {
                // With namespace handling off, a default xmlns sent by the device is ignored, so
                // the empty-namespace root and element names still match.
                reader.Namespaces = false;
                return (InputProxyChannelList)ser.Deserialize(reader);
            }
        }

        /// <summary>
        /// Repeats the request pattern of GetDeviceList against the status endpoint and
        /// deserializes it into InputProxyChannelStatusList.
        /// </summary>
        private async Task<InputProxyChannelStatusList> GetDeviceStatusList(ICameraIntegrator integrator)
        {
            // this is the " /ISAPI/ContentMgmt/InputProxy/channels/status" endpoint 
            // Can only be used for HikVision HVR device
            var request = WebRequest.Create(integrator.Address + "/ISAPI/ContentMgmt/InputProxy/channels/status");
            request.Method = "GET";
            CredentialCache credCache = new CredentialCache();
            var uri = new Uri(request.RequestUri.GetLeftPart(UriPartial.Authority));
            credCache.Add(
                uri,
                "Digest",
                new NetworkCredential(integrator.Username, Encoding.UTF8.GetString(Convert.FromBase64String(integrator.Password)))
            );
            request.Credentials = credCache;

            XmlSerializer ser = new XmlSerializer(typeof(InputProxyChannelStatusList));
            var response = await request.GetResponseAsync();
            using (XmlTextReader reader = new XmlTextReader(response.GetResponseStream()))
            {
                reader.Namespaces = false;
                return (InputProxyChannelStatusList)ser.Deserialize(reader);
            }
        }

        /// <summary>
        /// The property names are the XML element names and are matched case-sensitively; only id,
        /// name and sourceInputPortDescriptor.ipAddress feed the sync.
        /// </summary>
        public class InputProxyChannel
        {
            public int id { get; set; }
            public string name { get; set; }
            public SourceInputPortDescriptor sourceInputPortDescriptor { get; set; }

            /// <summary>
            /// Mirrors the nested descriptor element; the remaining fields are parsed but not read
            /// by this class.
            /// </summary>
            public class SourceInputPortDescriptor
            {
                public string proxyProtocol { get; set; }
                public string addressingFormatType { get; set; }
                public string ipAddress { get; set; }
                public int managePortNo { get; set; }
                public int srcInputPort { get; set; }
                public string userName { get; set; }
                public string connMode { get; set; }
                public string streamType { get; set; }
                public string deviceId { get; set; }
            }
        }

        

        /// <summary>
        /// The constructor starts with an empty list, so a document with no channel elements yields
        /// zero channels rather than null.
        /// </summary>
        [Serializable]
        [XmlRoot("InputProxyChannelList", Namespace = "")]
        public class InputProxyChannelList
        {
            public InputProxyChannelList() { InputProxyChannels = new List<InputProxyChannel>(); }

            [XmlElement("InputProxyChannel", Namespace = "")]
            public List<InputProxyChannel> InputProxyChannels { get; set; }
        }

        /// <summary>
        /// Entries are joined to channels by id; online is true only when the element's text parses
        /// as true.
        /// </summary>
        public class InputProxyChannelStatus
        {
            public int id { get; set; }
            public bool online { get; set; }
        }

        /// <summary>
        /// The constructor starts with an empty list, so a status document with no entries leaves
        /// every updated camera in Unknown state.
        /// </summary>
        [Serializable]
        [XmlRoot("InputProxyChannelStatusList", Namespace = "")]
        public class InputProxyChannelStatusList
        {
            public InputProxyChannelStatusList() { InputProxyChannelsStatus = new List<InputProxyChannelStatus>(); }

            [XmlElement("InputProxyChannelStatus", Namespace = "")]
            public List<InputProxyChannelStatus> InputProxyChannelsStatus { get; set; }
        }
    }
}
