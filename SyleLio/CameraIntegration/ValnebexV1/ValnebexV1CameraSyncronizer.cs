using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.CameraIntegration.ValnebexV1
{
    public class ValnebexV1CameraSyncronizer : ICameraSyncronizer
    {
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly ILogger<ValnebexV1CameraSyncronizer> _log;
        private readonly ITimeProvider _timeProvider;
        
        public ValnebexV1CameraSyncronizer(ILogger<ValnebexV1CameraSyncronizer> log,
            ITenantDatabaseLocator dbLocator,
            ITimeProvider timeProvider)
        {
            _log = log;
            _timeProvider = timeProvider;
            _dbLocator = dbLocator;
            _timeProvider = timeProvider;
        }

        /// <summary>
        /// Valnebex does not need to sync groups
        /// </summary>
        public bool SupportsGroups => false;

        public async Task<List<KeyValuePair<string, string>>> GetGroups(Guid tenantId, ICameraIntegrator integrator,
            int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000)
        {
            // Valnebex does not support getting groups.
            return new List<KeyValuePair<string, string>>();
        }


        /// <summary>
        ///     Entry point for PTZ syncronization
        ///     related activities.
        ///     Executes syncronization functions depending
        ///     on the camera type.
        /// </summary>
        /// <param name="tenantId">The Unique id of the tenant</param>
        /// <param name="integrator">The integrator to process syncronization</param>
        /// <param name="maxAttemptsOnFalied">The number of attempted retries to make on failure</param>
        /// <param name="delayBetweenFailed">Amount of time to delay between retry</param>
        /// <param name="groups">Optional set of groups in which to sync. Pass null to sync everything.</param>
        public async Task<SyncronizerResult> SyncronizeCameras(Guid tenantId, ICameraIntegrator integrator,
            int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000, List<string> groups = null)

        {
            var syncId = Guid.NewGuid().ToString();

            // Parse out the url.
            _log.LogDebug("Attempting to synchronize integrator {0} of type {1}", integrator.Name, integrator.IntegratorType);

            try
            {
                // Ensure that we return the right location for our database.
                MainDatabaseContext db = await _dbLocator.LocateDatabase(tenantId);

                // Attempt to discover site. The Site
                var sitesData = await GetSites(integrator, maxAttemptsOnFalied, delayBetweenFailed);
                if (sitesData.Header.Result == ValnebexReturnCodes.RequestSucceeded)
                {
                    // Iterate over each site and locate the devices.
                    if (sitesData.Data != null)
                        foreach (var site in sitesData.Data.Sites)
                        {
                            // Attempt to process devices in the site.
                            var deviceData = await GetDevices(integrator, site.Uri, maxAttemptsOnFalied, delayBetweenFailed);

                            // if successful, capture the devices
                            if (deviceData.Header.Result == ValnebexReturnCodes.RequestSucceeded)
                            {
                                //we need to isolate this into results so we can create as an atomic action.
                                //and not leave the context in an unsyncronized/error state.
                                var dataResults = ParseDeviceResults(site.Name, site.Uri, deviceData);
                                ProcessDeviceResults(db, integrator, syncId, dataResults);
                            }
                            else // not sucessful. Log error message.
                            {
                                _log.LogWarning("Failed to Get Device List for Site {0} with Uri {1}. Error {2}",
                                    site.Name, site.Uri, deviceData.Header.Result);
                            }
                        }
                }
                else // Not successful. Log the error message.
                {
                    _log.LogWarning("Failed to Get Site List. Error {0}", sitesData.Header.Result);
                    // Something bad happened.
                    throw new SyncronizeFailedException($"Failed to Get Site List. Error {sitesData.Header.Result}");
                }


                // Finally, determine sync state of all cameras associated with integrator.
                foreach (var camera in integrator.AssociatedCameras)
                    if (camera.LastSyncId != syncId)
                        camera.SyncFailed = true;


                return new SyncronizerResult {Integrator = integrator, SyncId = syncId};
            }
            catch (SyncronizeFailedException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Anything that is not a syncronize failed exception, will
                //be presented as that type.
                //Intended to prevent users from viewing network exceptions.
                throw new SyncronizeFailedException("InternalError", ex);
            }
        }

        /// <summary>
        /// Inserts and updates the cameras in the context, but
        /// doesn't save changes to the db.
        /// </summary>
        /// <param name="db">The DB context</param>
        /// <param name="integrator">The integrator to sync</param>
        /// <param name="syncId">The sync id associated with the request</param>
        /// <param name="deviceResults">The cameras to iterate over</param>
        private void ProcessDeviceResults(MainDatabaseContext db, ICameraIntegrator integrator, string syncId, IEnumerable<ICameraFromIntegrator> deviceResults)
        {
            foreach (var result in deviceResults)
            {
                var dl = integrator.AssociatedCameras.Where(a => a.CameraAddress1 == result.UniqueId).FirstOrDefault();
                if (dl == null)
                    db.Cameras.Add(new Camera {Name = result.DisplayName,
                        CameraInfo1 = result.CameraType,
                        CameraType = result.CameraType,
                        CameraInfo2 = result.ConnectionState,
                        CameraIntegrator = integrator as CameraIntegrator,
                        PartitionId = integrator.PartitionId,
                        LastSynced = _timeProvider.Now(),
                        SyncFailed = false,
                        LastSyncId = syncId,
                        CameraAddress1 = result.UniqueId,
                        CameraAddress2 = result.SiteName,
                        CameraAddress3 = result.SiteUri,
                        CameraState = CameraStates.New
                        }); // update the database with the names of the devices
                else
                {
                    dl.Name = result.DisplayName;
                    dl.CameraInfo1 = result.CameraType;
                    dl.CameraInfo2 = result.ConnectionState;
                    dl.CameraType = result.CameraType;
                    dl.LastSynced = _timeProvider.Now();
                    dl.SyncFailed = false;
                    dl.LastSyncId = syncId;
                    dl.CameraAddress2 = result.SiteName;
                    dl.CameraAddress3 = result.SiteUri;
                    dl.CameraState = CameraStates.Enabled;                        
                }
            }            
        }

        #region Support Methods
        /// <summary>
        /// Parse the cameras into a list of ICameraFromIntegrator
        /// </summary>
        /// <param name="siteName"></param>
        /// <param name="siteUri"></param>
        /// <param name="deviceData"></param>
        private List<ICameraFromIntegrator> ParseDeviceResults(string siteName, string siteUri,
            ValnebexXmlResponse<ValnebexDeviceDataCollection> deviceData)
        {
            var cameras = new List<ICameraFromIntegrator>();
            foreach (var z in deviceData.Data.Devices)
                cameras.Add(new ValnebexCamera
                {
                    CameraType = z.CameraType,
                    DisplayName = z.Name,
                    UniqueId = z.Uri,
                    ConnectionState = z.ConnectionState,
                    SiteName = siteName,
                    SiteUri = siteUri
                });
            return cameras;
        }

        /// <summary>
        ///     Returns a list of sites per the ValnebexIntegration site
        /// </summary>
        /// <param name="integrator"></param>
        /// <param name="maxAttemptsOnFalied"></param>
        /// <param name="delayBetweenFailed"></param>
        /// <returns></returns>
        private async Task<ValnebexXmlResponse<ValnebexSiteDataCollection>> GetSites(ICameraIntegrator integrator,
            int maxAttemptsOnFalied, int delayBetweenFailed)
        {
            // 1.0 Get Site URI
            for (var attempt = 1; attempt <= maxAttemptsOnFalied; attempt++)
            {
                var result = await DoRequest<ValnebexSiteDataCollection>(GetSiteURI(integrator));

                //2.0 If success is explicitly success, we are done.
                if (result.Header.Result == ValnebexReturnCodes.RequestSucceeded ||
                    attempt == maxAttemptsOnFalied) // Also, if we are on the very last attempt, stop.
                    return result;
                if (result.Header.Result == ValnebexReturnCodes.FailedToConnectToVideoServer)
                {
                    // Delay on connect failed to video server error
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed); // Delay between requests
                }
                else
                {
                    return result; // Any other code besides occasional failed to connect to video server needs to
                }
                //    be returned. Ie. Access to an image device denied.
            }

            return null;
        }

        /// <summary>
        ///     Returns the devices of a site
        /// </summary>
        /// <param name="integrator"></param>
        /// <param name="siteUri"></param>
        /// <param name="maxAttemptsOnFalied"></param>
        /// <param name="delayBetweenFailed"></param>
        /// <returns></returns>
        private async Task<ValnebexXmlResponse<ValnebexDeviceDataCollection>> GetDevices(ICameraIntegrator integrator,
            string siteUri,
            int maxAttemptsOnFalied, int delayBetweenFailed)
        {
            for (var attempt = 1; attempt <= maxAttemptsOnFalied; attempt++)
            {
                var result = await DoRequest<ValnebexDeviceDataCollection>(GetCameraURI(integrator, siteUri));
                if (result.Header.Result == ValnebexReturnCodes.RequestSucceeded ||
                    attempt == maxAttemptsOnFalied) // Also, if we are on the last attempt, fail
                    return result;
                if (result.Header.Result == ValnebexReturnCodes.FailedToConnectToVideoServer)
                {
                    // Delay on failed to connect to server
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                else
                {
                    return result; // Any other code besides occasional failed to connect to video server needs to be returned. Ie. Access to an image device denied.
                }
            }

            return null;
        }

        private string GetRoolURI(ICameraIntegrator integrator)
        {
            // Ensure that there is at least http on the call to builder
            return (integrator.Address != null &&
                    !integrator.Address.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase) && !integrator.Address.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase)
                ? "http://"
                : "") + integrator.Address;

        }

        /// <summary>
        ///     Returns the URI that lists the sites of the integrator
        /// </summary>
        /// <param name="integrator"></param>
        /// <returns></returns>
        private string GetSiteURI(ICameraIntegrator integrator)
        {
            string password = null;
            if (integrator.Password != null)
            {
                // Password is stored as a base 64 encoded string. Must be decoded before being sent.
                var data = Convert.FromBase64String(integrator.Password);
                password = Encoding.UTF8.GetString(data);
            }

            return $"{GetRoolURI(integrator)}/integration/list-sites?username={Uri.EscapeDataString(integrator.Username ?? "")}&password={Uri.EscapeDataString(password ?? "")}";
        }

        /// <summary>
        ///     Get the URL for Valnebex cameras
        /// </summary>
        /// <param name="integrator"></param>
        /// <returns></returns>
        private string GetCameraURI(ICameraIntegrator integrator, string siteUri)
        {
            string password = null;
            if (integrator.Password != null)
            {
                // Password is stored as a base 64 encoded string. Must be decoded before being sent.
                var data = Convert.FromBase64String(integrator.Password);
                password = Encoding.UTF8.GetString(data);
            }
            return $"{GetRoolURI(integrator)}/integration/list-devices?username={Uri.EscapeDataString(integrator.Username ?? "")}&password={Uri.EscapeDataString(password ?? "")}&siteuri={Uri.EscapeDataString(siteUri ?? "")}";
        }

        /// <summary>
        ///     Performs a web request to get the body of the response parsed into a T
        /// </summary>
        /// <param name="url"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        private async Task<ValnebexXmlResponse<T>> DoRequest<T>(string url, bool isRetry = false)
        {
            var watch = Stopwatch.StartNew();

            // The query holds the credentials, so it is kept out of the log.
            var loggedUrl = url.Split('?')[0];
            _log.LogDebug("{0} Web Request to {1}", isRetry ? "Retrying" : "Doing", loggedUrl);

            var request = WebRequest.Create(url);

            // The certificate callback is set on this request only and does not affect other
            // connections made by the process; it accepts the certificate only when it passes validation.
            if (request is HttpWebRequest httpRequest)
                httpRequest.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == System.Net.Security.SslPolicyErrors.None;

            var ser = new XmlSerializer(typeof(ValnebexXmlResponse<T>));
            using (var response = await request.GetResponseAsync())
            {
                watch.Stop();
                _log.LogDebug("Completed Web Request to {0} in {1} milliseconds", loggedUrl, watch.ElapsedMilliseconds);

                using (var stream = response.GetResponseStream())
                {
                    return (ValnebexXmlResponse<T>) ser.Deserialize(stream);
                }
            }
        }
        #endregion

        #region Support Classes
        /// <summary>
        ///     Represents the header for a valnebex
        ///     return value
        /// </summary>
        public class ValnebexResponseHeader
        {
            /// <summary>
            ///     Gets or sets the return code (raw integer).
            /// </summary>
            [XmlElement("Result")]
            public int ResultInt { get; set; }
            
            /// <summary>
            /// Gets the return code as an enumeration.
            /// </summary>
            public ValnebexReturnCodes Result => (ValnebexReturnCodes) ResultInt;

            [XmlElement] public string Description { get; set; }

            [XmlElement] public int Context { get; set; }
        }

        /// <summary>
        ///     Represents a Valnebex response with its header and data
        /// </summary>
        [XmlRoot("Response")]
        public class ValnebexXmlResponse<T>
        {
            [XmlElement] public ValnebexResponseHeader Header { get; set; }
            [XmlElement] public T Data { get; set; }
        }

        /// <summary>
        ///     Represents a site
        /// </summary>
        public class ValnebexSite
        {
            [XmlAttribute] public string Name { get; set; }

            [XmlAttribute] public string Uri { get; set; }
        }

        /// <summary>
        ///     Represents a collection of sites as parsed from Valnebex. This structure is the Sites element.
        /// </summary>
        public class ValnebexSiteDataCollection
        {
            public ValnebexSiteDataCollection()
            {
                Sites = new List<ValnebexSite>();
            }

            [XmlArrayItem("LiveSite", IsNullable = false)]
            public List<ValnebexSite> Sites { get; set; }
        }

        /// <summary>
        ///     Device - PTZ Camera
        /// </summary>
        public class ValnebexPTZCamera:ValnebexDevice
        {
            public ValnebexPTZCamera() : base("PTZ Camera")
            {
            }
        }
        /// <summary>
        ///     Device - Simple Camera
        /// </summary>
        public class ValnebexSimpleCamera:ValnebexDevice
        {
            public ValnebexSimpleCamera() : base("Simple Camera")
            {
            }
        }
        /// <summary>
        ///     Device - Microphone
        /// </summary>
        public class ValnebexMicrophone:ValnebexDevice
        {
            public ValnebexMicrophone() : base("Microphone")
            {
            }
        }

        /// <summary>
        ///     Represents a Valnebex Device. Use as the base class for specific
        ///     devices.
        /// </summary>
        public abstract class ValnebexDevice
        {
            public ValnebexDevice(string cameraType)
            {
                CameraType = cameraType;
            }

            [XmlAttribute]
            public string Name { get; set; }

            [XmlAttribute]
            public string Uri { get; set; }

            [XmlAttribute]
            public string ConnectionState { get; set; }

            /// <summary>
            /// Gets the camera type for this camera
            /// </summary>
            [XmlIgnore]
            public string CameraType { get; }
        }


        /// <summary>
        ///     Represents a collection of devices as parsed from Valnebex. This structure is the Devices element.
        /// </summary>
        public class ValnebexDeviceDataCollection
        {
            public ValnebexDeviceDataCollection()
            {
                Devices = new List<ValnebexDevice>();
            }
            
            [XmlArrayItem("PtzCamera", IsNullable = false, Type = typeof(ValnebexPTZCamera))]
            [XmlArrayItem("SimpleCamera", IsNullable = false, Type = typeof(ValnebexSimpleCamera))]
            [XmlArrayItem("Microphone", IsNullable = false, Type = typeof(ValnebexMicrophone))]
            public List<ValnebexDevice> Devices { get; set; }
        }

        /// <summary>
        ///     Valnebex Return Codes
        /// </summary>
        public enum ValnebexReturnCodes
        {
            /// <summary>
            ///     Request Succeeded.
            /// </summary>
            RequestSucceeded,

            /// <summary>
            ///     Request Timed Out.
            /// </summary>
            RequestTimedOut,

            /// <summary>
            ///     Server busy.
            /// </summary>
            ServerBusy,

            /// <summary>
            ///     Undefined Error.
            /// </summary>
            UndefinedError,

            /// <summary>
            ///     Failed to Authenticate.
            /// </summary>
            UserNotAuthorized,

            /// <summary>
            ///     Failed to Connect to Video Server.
            /// </summary>
            FailedToConnectToVideoServer,

            /// <summary>
            ///     Exception when executing request.
            /// </summary>
            ExceptionWhenExecutingRequest = 100,

            /// <summary>
            ///     Response is Empty.
            /// </summary>
            ResponseIsEmpty,
            
            /// <summary>
            ///     The Site List is Empty.
            /// </summary>
            SiteListIsEmpty = 1000,

            /// <summary>
            ///     The site has no devices.
            /// </summary>
            SiteHasNoDevices,

            /// <summary>
            ///     Invalid password was provided.
            /// </summary>
            InvalidPassword,

            /// <summary>
            ///     Invalid username was provided.
            /// </summary>
            InvalidUser
        }
        #endregion
    }
}
