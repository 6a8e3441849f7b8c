/*
 * Pulls the list of video input channels from a recorder over HTTP and reconciles it with the
 * cameras stored for one integrator in the tenant database. SyncronizeCameras calls GetDeviceList,
 * which sends one Digest-authenticated GET and deserializes the XML body into
 * InputProxyChannelList. Each channel is matched to an existing camera by comparing its id with
 * CameraAddress1. Unmatched channels become new Camera rows and matched ones are refreshed. Every
 * touched camera gets this run's sync id, and associated cameras left without it are flagged as
 * failed. No save call is made in this class.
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
    /// Instances keep no state between calls besides the injected services.
    /// </summary>
    public class HikvisionDVRSyncronizer : ICameraSyncronizer
    {

        /// <summary>
        /// Resolves the per-tenant database that new Camera rows are added to.
        /// </summary>
        readonly ITenantDatabaseLocator _dbLocator;
        readonly ILogger<HikvisionDVRSyncronizer> _log;
        /// <summary>
        /// Supplies LastSynced; it is read once per camera, so stamps within one run can differ
        /// slightly.
        /// </summary>
        readonly ITimeProvider _timeProvider;
       
        public HikvisionDVRSyncronizer(ILogger<HikvisionDVRSyncronizer> log, ITenantDatabaseLocator dbLocator, ITimeProvider timeProvider)
        {
            _log = log;
            _dbLocator = dbLocator;
            _timeProvider = timeProvider;
        }

        /// <summary>
        /// Callers should check this before calling GetGroups, which has no supported path here.
        /// </summary>
        public bool SupportsGroups => false;

        /// <summary>
        /// Throws NotSupportedException on every call, whatever the arguments.
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetGroups(Guid tenantId, ICameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The retry arguments and groups are accepted for the interface but not read here; one
        /// fetch is made, and any failure ends the run.
        /// </summary>
        public async Task<SyncronizerResult> SyncronizeCameras(Guid tenantId, ICameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000, List<string> groups = null)
        {
            // Replaces the process-wide certificate check, so later HTTPS requests that use
            // ServicePointManager accept a server certificate only when it validates with no
            // policy errors.
            ServicePointManager.ServerCertificateValidationCallback = (a, x, c, v) => { return v == SslPolicyErrors.None; };
            // A fresh id per run lets the final loop tell which associated cameras were seen this
            // time.
            var syncId = Guid.NewGuid().ToString();
            _log.LogDebug("Attempting to synchronize integrator {0} of type {1}", integrator.Name, integrator.IntegratorType);
            try
            {
                var db = await _dbLocator.LocateDatabase(tenantId);
                var deviceList = await GetDeviceList(integrator);
                // The device list is fetched before any camera is changed, so a failed request
                // leaves every camera as it was.
                foreach (var syncCam in deviceList.VideoInputChannels)
                {
                    // cameras that are not already in the database will not have
                    // an address attached, as that is what we use to match (until 
                    // we work out how to do this with camera names)
                    var matchingDbCamera = integrator
                        .AssociatedCameras.Where(a => a.CameraAddress1 == syncCam.id.ToString())
                        .FirstOrDefault();

                    // A new row takes the channel id as its name when the device sends an empty
                    // name, so channel 4 with an empty name element is named "4". New rows start
                    // in Unknown state.
                    if (matchingDbCamera == null)
                    {
                        db.Cameras.Add(new Camera()
                        {
                            Name = string.IsNullOrEmpty(syncCam.name)? syncCam.id.ToString(): syncCam.name.Sanitize(),
                            CameraIntegrator = integrator as CameraIntegrator,
                            PartitionId = integrator.PartitionId,
                            LastSynced = _timeProvider.Now(),
                            SyncFailed = false,
                            LastSyncId = syncId,
                            CameraState = CameraStates.Unknown,
                            CameraAddress1 = syncCam.id.ToString(),
                            CameraAddress2 = syncCam.inputPort.ToString(),
                            CameraInfo1 = "Camera",
                            CameraType = "Camera",
                        });
                    }
                    else // camera found, update it
                    {
                        matchingDbCamera.Name = string.IsNullOrEmpty(syncCam.name) ? syncCam.id.ToString() : syncCam.name.Sanitize();
                        matchingDbCamera.LastSynced = _timeProvider.Now();
                        matchingDbCamera.SyncFailed = false;
                        matchingDbCamera.LastSyncId = syncId;
                        // Any channel the device returns is marked Online; videoInputEnabled is
                        // not consulted.
                        matchingDbCamera.CameraState = CameraStates.Online;
                        matchingDbCamera.CameraAddress1 = syncCam.id.ToString();
                        // CameraAddress2 keeps the physical input port, while CameraAddress1 keeps
                        // the channel id used for matching.
                        matchingDbCamera.CameraAddress2 = syncCam.inputPort.ToString();
                        matchingDbCamera.CameraInfo1 = "Camera";
                        matchingDbCamera.CameraType = "Camera";
                    }
                }
                // A camera whose LastSyncId differs from this run's id was not in the device list,
                // so it is flagged failed but not removed.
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
                // Any other error, such as a WebException for a non-success HTTP status or an XML
                // parse error, is wrapped with the code InternalError and keeps the original as
                // its inner exception.
                throw new SyncronizeFailedException("InternalError", ex);
            }

        }

        private async Task<InputProxyChannelList> GetDeviceList(ICameraIntegrator integrator)
        {
            // this is the " /ISAPI/System/Video/inputs/channels" endpoint
            // Can be used for HikVision DVR/HVR or NVR
            // /ISAPI/ContentMgmt/InputProxy/channels is also available for HVR but it does not return camera names or online status
            var request = WebRequest.Create(integrator.Address + "/ISAPI/System/Video/inputs/channels");
            request.Method = "GET";
            CredentialCache credCache = new CredentialCache();
            var uri = new Uri(request.RequestUri.GetLeftPart(UriPartial.Authority));
            // The stored password is Base64 of UTF-8 bytes and is decoded here; a value that is
            // not valid Base64 throws FormatException, which the caller wraps. The credential is
            // offered only for the Digest scheme.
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
        /// The constructor starts with an empty list, so a document with no channel elements yields
        /// zero channels rather than null.
        /// </summary>
        [Serializable]
        [XmlRoot("VideoInputChannelList", Namespace = "")]
        public class InputProxyChannelList
        {
            public InputProxyChannelList() { VideoInputChannels = new List<VideoInputChannel>(); }

            [XmlElement("VideoInputChannel")]
            public List<VideoInputChannel> VideoInputChannels { get; set; }
        }

        /// <summary>
        /// The property names are the XML element names and are matched case-sensitively;
        /// videoFormat, resDesc and videoInputEnabled are parsed but not used by the sync.
        /// </summary>
        public class VideoInputChannel
        {
            public int id { get; set; }
            public int inputPort { get; set; }
            public string name { get; set; }
            public bool videoInputEnabled { get; set; }

            public string videoFormat { get; set; }
            public string resDesc { get; set; }
            //    <id>1</id>
            //    <inputPort>1</inputPort>
            //    <name></name>
            //    <videoFormat>PAL</videoFormat>
            //    <videoInputEnabled>true</videoInputEnabled>
            //    <resDesc>704*576</resDesc>
        }
    }
}
