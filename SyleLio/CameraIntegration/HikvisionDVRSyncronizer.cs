/*
 * Synchronizes one tenant's camera records with the video input channels that a recorder reports
 * over its ISAPI HTTP interface. SyncronizeCameras opens the tenant database and fetches the
 * channel list through GetDeviceList. It then adds a camera for each channel with no matching
 * SourceId and refreshes the cameras that do match. Every camera handled in a run is stamped with
 * one shared sync id, so any associated camera still holding an older id is flagged as failed at
 * the end. Group lookup is not offered.
 */
namespace ProtectorNet.CameraIntegration
{
    using Microsoft.Extensions.Logging;
    using ProtectorNet.Cameras.Abstract;
    using ProtectorNet.Utilities;
    public class HikvisionDVRSyncronizer : ICameraSyncronizer
    {
        private readonly MultiTenant.Database.ITenantDatabaseLocator _dbLocator;

        private readonly Microsoft.Extensions.Logging.ILogger<HikvisionDVRSyncronizer> _log;
        private readonly DateHelpers.ITimeProvider _timeProvider;

        public HikvisionDVRSyncronizer(Microsoft.Extensions.Logging.ILogger<HikvisionDVRSyncronizer> log, MultiTenant.Database.ITenantDatabaseLocator dbLocator, DateHelpers.ITimeProvider timeProvider)
        {
            this._log = log;
            this._dbLocator = dbLocator;
            this._timeProvider = timeProvider;
        }

        public bool SupportsGroups => false;

        /// <summary>
        /// This throws NotSupportedException for every call, and SupportsGroups returns false to
        /// match.
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetGroups(Guid tenantId, IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000)
        {
            throw new NotSupportedException();
        }

        // Cameras
        public async Task<SyncronizerResult> SyncronizeCameras(Guid tenantId, IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000, List<string>? groups = null)
        {
            // This single id is stamped on each camera seen in this run, and the final loop uses
            // it to find the cameras that the recorder did not report.
            var syncId = Guid.NewGuid().ToString();
            this._log.LogDebug("Attempting to synchronize integrator {0} of type {1}", integrator.Name, integrator.IntegratorType);

            try
            {
                using (var db = await this._dbLocator.LocateDatabase(tenantId))
                {
                    var deviceList = await GetDeviceList(integrator);
                    foreach (var syncCam in deviceList.VideoInputChannels)
                    {
                        // A match compares the stored SourceId text with the channel id, so
                        // channel id 4 matches SourceId "4". If several cameras share that
                        // SourceId, the first one wins.
                        var matchingDbCamera = integrator.AssociatedCameras.Where(a => a.SourceId == syncCam.id.ToString()).FirstOrDefault();

                        if (matchingDbCamera is null)
                        {
                            // An unmatched channel becomes a new camera in state UNAUTHED. An
                            // empty channel name falls back to the id as text, so id 7 gives the
                            // name "7".
                            db.AllCameras.Add(new Db.ThirdPartyCamera()
                            {
                                Name = string.IsNullOrEmpty(syncCam.name) ? syncCam.id.ToString() : syncCam.name.Sanitize(),
                                CameraIntegrator = integrator as Db.CameraIntegrator,
                                PartitionId = integrator.PartitionId,
                                LastSynced = _timeProvider.Now(),
                                SyncFailed = false,
                                LastSyncId = syncId,
                                CameraState = Cameras.Abstract.Enums.CameraStates.UNAUTHED,
                                SourceId = syncCam.id.ToString(),
                                SourceAddr = syncCam.inputPort.ToString()
                            });
                        }
                        else
                        {
                            matchingDbCamera.Name = string.IsNullOrEmpty(syncCam.name) ? syncCam.id.ToString() : syncCam.name.Sanitize();
                            matchingDbCamera.LastSynced =  _timeProvider.Now();
                            matchingDbCamera.SyncFailed = false;
                            matchingDbCamera.LastSyncId = syncId;
                            // A matched camera is set to AUTHED here, whereas a camera added in
                            // the branch above starts as UNAUTHED.
                            matchingDbCamera.CameraState = Cameras.Abstract.Enums.CameraStates.AUTHED;
                            matchingDbCamera.SourceId = syncCam.id.ToString();
                            matchingDbCamera.SourceAddr = syncCam.inputPort.ToString();
                        }
                    }

                    foreach (var camera in integrator.AssociatedCameras)
                    {
                        // An associated camera whose LastSyncId differs from this run's id was not
                        // in the channel list, so it is flagged SyncFailed. Cameras handled above
                        // already carry this run's id and are not flagged.
                        if (camera.LastSyncId != syncId)
                            camera.SyncFailed = true;
                    }

                    return new SyncronizerResult()
                    {
                        Integrator = integrator,
                        SyncId = syncId
                    };
                }
            }
            catch (SyncronizeFailedException ex)
            {
                // A SyncronizeFailedException is rethrown without being wrapped again.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other error, such as a failed HTTP request or XML that cannot be
                // deserialized, is wrapped with the message InternalError and keeps the original
                // exception as its inner exception.
                throw new SyncronizeFailedException("InternalError", ex);
            }
        }

        /// <summary>
        /// This sends a GET request for the recorder's video input channels using Digest
        /// authentication. The stored password is base64 text, so it is decoded and read as UTF-8
        /// before use.
        /// </summary>
        private async Task<InputProxyChannelList> GetDeviceList(IThirdPartyCameraIntegrator integrator)
        {
            System.Net.WebRequest request = System.Net.WebRequest.Create(integrator.Address + "/ISAPI/System/Video/inputs/channels");

            request.Method = "GET";
            var credCache = new System.Net.CredentialCache();
            credCache.Add(new Uri(request.RequestUri.GetLeftPart(UriPartial.Authority)), "Digest", new System.Net.NetworkCredential(integrator.Username, System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(integrator.Password))));
            request.Credentials = credCache;

            var ser = new System.Xml.Serialization.XmlSerializer(typeof(InputProxyChannelList));

            using (var reader = new System.Xml.XmlTextReader((await request.GetResponseAsync()).GetResponseStream()))
            {
                // With namespaces off, response elements that carry an XML namespace still bind to
                // the empty-namespace root. A null resolver leaves external DTDs and entities
                // unresolved.
                reader.Namespaces = false;
                reader.XmlResolver = null;
                return (InputProxyChannelList)ser.Deserialize(reader);
            }
        }

        [Serializable()]
        [System.Xml.Serialization.XmlRoot("VideoInputChannelList", Namespace = "")]
        public class InputProxyChannelList
        {
            public InputProxyChannelList()
            {
                // The list is created here, so a response with no channel elements yields an empty
                // list and the sync loop runs zero times.
                VideoInputChannels = new List<VideoInputChannel>();
            }

            /// <summary>
            /// Each VideoInputChannel element sits directly under the root with no wrapper element,
            /// and each one becomes one list item.
            /// </summary>
            [System.Xml.Serialization.XmlElement("VideoInputChannel")]
            public List<VideoInputChannel> VideoInputChannels { get; set; }
        }

        /// <summary>
        /// The property names must match the XML element names exactly. A non-numeric id or
        /// inputPort makes deserialization throw, and the caller reports that as InternalError.
        /// </summary>
        public class VideoInputChannel
        {
            public int id { get; set; }
            public int inputPort { get; set; }
            public string name { get; set; }
            public bool videoInputEnabled { get; set; }
            public string videoFormat { get; set; }
            public string resDesc { get; set; }
        }
    }
}
