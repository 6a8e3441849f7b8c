/*
 * Signs in to a remote video server over HTTP, reads its XML responses for groups, sites and
 * devices, and inserts or updates the integrator's third-party camera records from them. Each
 * public entry point starts a fresh cookie container and logs in, so the session cookie lands in
 * that container. Every later request in the same call goes through that container, so login has
 * to come first. Device lists are fetched either per chosen group or per site, then mapped to
 * cameras and merged by device Uri. Cameras not seen in the run are flagged as failed, and saving
 * the database is left to the caller.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.DateHelpers;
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
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace ProtectorNet.CameraIntegration.ValnebexV1
{
    public partial class ValnebexV2CameraSyncronizer : ICameraSyncronizer
    {
        /// <summary>
        /// Supplies the timestamp written to LastSynced on every added or updated camera.
        /// </summary>
        private readonly ITimeProvider _timeProvider;

        /// <summary>
        /// Replaced at the start of GetGroups and SyncronizeCameras and attached to every request.
        /// The session cookie set by the login response is therefore sent on the group, site and
        /// device requests that follow within the same call.
        /// </summary>
        private CookieContainer cookieContainer;
        /// <summary>
        /// Resolves the tenant's database context, to which new cameras are added.
        /// </summary>
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly ILogger<ValnebexV2CameraSyncronizer> _log;

        #region XML Serialized Classes

        /// <summary>
        /// Data element of the login response, holding the server's reported time and version as
        /// plain strings.
        /// </summary>
        public class LoginResponse
        {
            [XmlElement]
            public string ServerTime
            {
                get;
                set;
            }

            [XmlElement]
            public string ServerVersion
            {
                get;
                set;
            }
        }
        
        /// <summary>
        /// Header element shared by every response. Its Result decides whether a call counts as
        /// successful, and the retry loops check it for FailedToConnectToVideoServer.
        /// </summary>
        public class ValnebexResponseHeader
        {
            [XmlElement("Result")]
            public int ResultInt
            {
                get;
                set;
            }

            /// <summary>
            /// Casts the raw integer without validation. A code the enum does not name, such as 7,
            /// comes through as an unnamed value and fails every success check.
            /// </summary>
            public ValnebexReturnCodes Result
            {
                get
                {
                    return (ValnebexReturnCodes)ResultInt;
                }
            }

            [XmlElement]
            public string Description
            {
                get;
                set;
            }

            [XmlElement]
            public int Context
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Generic envelope: the root Response element holds a Header and a Data element whose
        /// content is deserialized as T, for example T = ValnebexSiteDataCollection for the sites
        /// call.
        /// </summary>
        [XmlRoot("Response")]
        public class ValnebexXmlResponse<T>
        {
            [XmlElement]
            public ValnebexResponseHeader Header
            {
                get;
                set;
            }

            [XmlElement]
            public T Data
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Separate envelope for the groups call, because its Data is an array. Response/Data holds
        /// ClusterCollection elements, each with a Groups list of Group elements carrying Name and
        /// Uri attributes.
        /// </summary>
        [XmlRoot("Response")]
        public class GroupsListResponse
        {
            [XmlElement]
            public ValnebexResponseHeader Header
            {
                get;
                set;
            }

            [XmlArray]
            [XmlArrayItem("ClusterCollection", typeof(ValnebexGroupDataCollection))]
            public List<ValnebexGroupDataCollection> Data
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Empty subclasses let the serializer map both the Kollector and the Transmitter element
        /// names onto the one ValnebexSite shape.
        /// </summary>
        public class KollectorSite : ValnebexSite
        {

        }

        public class TransmitterSite : ValnebexSite
        {

        }

        /// <summary>
        /// Name and Uri are read from XML attributes. The Uri is inserted into the per-site devices
        /// path.
        /// </summary>
        public class ValnebexSite
        {
            [XmlAttribute]
            public string Name
            {
                get;
                set;
            }
            [XmlAttribute]
            public string Uri
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Creating the list here means an absent Sites element leaves an empty list, so the site
        /// loop simply does nothing.
        /// </summary>
        public class ValnebexSiteDataCollection
        {
            public ValnebexSiteDataCollection()
            {
                Sites = new List<ValnebexSite>();
            }
            /// <summary>
            /// The element name picks the subclass: Kollector becomes KollectorSite and Transmitter
            /// becomes TransmitterSite, both stored in the same base-typed list.
            /// </summary>
            [XmlArrayItem("Kollector", IsNullable = false, Type = typeof(KollectorSite))]
            [XmlArrayItem("Transmitter", IsNullable = false, Type = typeof(TransmitterSite))]
            public List<ValnebexSite> Sites
            {
                get;
                set;
            }
        }

        public class ValnebexGroup
        {
            [XmlAttribute]
            public string Name
            {
                get;
                set;
            }
            [XmlAttribute]
            public string Uri
            {
                get;
                set;
            }
        }

        /// <summary>
        /// One cluster in the groups response, with a Name attribute and a Groups array whose Group
        /// elements become ValnebexGroup entries.
        /// </summary>
        public class ValnebexGroupDataCollection
        {
            public ValnebexGroupDataCollection()
            {
                Groups = new List<ValnebexGroup>();
            }

            [XmlArrayItem("Group", typeof(ValnebexGroup))]
            [XmlArray("Groups")]
            public List<ValnebexGroup> Groups
            {
                get;
                set;
            }

            [XmlAttribute("Name")]
            public string Name
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Alternative mapping in which a ClusterCollection array holds Groups elements, each read
        /// as a ValnebexGroupDataCollection.
        /// </summary>
        public class ValnebexGroupDataCollectionWrapper
        {
            public ValnebexGroupDataCollectionWrapper()
            {
                ClusterCollection = new List<ValnebexGroupDataCollection>();
            }

            [XmlArray("ClusterCollection")]
            [XmlArrayItem("Groups", typeof(ValnebexGroupDataCollection))]
            public List<ValnebexGroupDataCollection> ClusterCollection
            {
                get;
                set;
            }

        }

        /// <summary>
        /// Each device subclass only fixes the CameraType label passed to the base constructor. The
        /// serializer picks the subclass from the element name, so the label follows the element
        /// the server sent.
        /// </summary>
        public class ValnebexPTZCamera : ValnebexDevice
        {
            public ValnebexPTZCamera() : base("PTZ Camera") { }
        }

        public class ValnebexSimpleCamera : ValnebexDevice
        {
            public ValnebexSimpleCamera() : base("Simple Camera") { }
        }

        public class ValnebexMicrophone : ValnebexDevice
        {
            public ValnebexMicrophone() : base("Microphone") { }
        }

        /// <summary>
        /// CameraType is ignored by the serializer and is read-only, so it can only come from which
        /// subclass was created. For example, a SimpleCamera element yields "Simple Camera".
        /// </summary>
        public abstract class ValnebexDevice
        {
            public ValnebexDevice(string cameraType)
            {
                CameraType = cameraType;
            }

            [XmlAttribute]
            public string Name
            {
                get;
                set;
            }
            [XmlAttribute]
            public string Uri
            {
                get;
                set;
            }
            [XmlAttribute]
            public string ConnectionState
            {
                get;
                set;
            }

            [XmlIgnore]
            public string CameraType { get; }

            /// <summary>
            /// Becomes the camera's server name only in the group path, where no site name is
            /// passed to ParseDeviceResults.
            /// </summary>
            [XmlAttribute]
            public string SiteName
            {
                get;
                set;
            }
        }

        public class ValnebexDeviceDataCollection
        {
            public ValnebexDeviceDataCollection()
            {
                Devices = new List<ValnebexDevice>();
            }

            /// <summary>
            /// Maps the element names PtzCamera, SimpleCamera and Microphone to their subclasses.
            /// The constructor's empty list stays if the Devices element is absent.
            /// </summary>
            [XmlArrayItem("PtzCamera", IsNullable = false, Type = typeof(ValnebexPTZCamera))]
            [XmlArrayItem("SimpleCamera", IsNullable = false, Type = typeof(ValnebexSimpleCamera))]
            [XmlArrayItem("Microphone", IsNullable = false, Type = typeof(ValnebexMicrophone))]
            public List<ValnebexDevice> Devices
            {
                get;
                set;
            }
        }

        #endregion //XML Serialized Classes

        #region Constructor

        public ValnebexV2CameraSyncronizer(ILogger<ValnebexV2CameraSyncronizer> log, ITenantDatabaseLocator dbLocator, ITimeProvider timeProvider)
        {
            _dbLocator = dbLocator;
            _timeProvider = timeProvider;
            _log = log;
        }

        #endregion //Constructor

        /// <summary>
        /// Tells callers that this synchronizer can list groups through GetGroups and accept group
        /// ids in SyncronizeCameras.
        /// </summary>
        public bool SupportsGroups => true;


        /// <summary>
        /// Gets the groups from the Valnebex server
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="integrator"></param>
        /// <param name="maxAttemptsOnFalied"></param>
        /// <param name="delayBetweenFailed"></param>
        /// <returns></returns>
        /// <exception cref="SyncronizeFailedException"></exception>
        public async Task<List<KeyValuePair<string, string>>> GetGroups(Guid tenantId, IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000)
        {
            // A fresh container per call means no cookie from an earlier call carries over; the
            // login below fills it.
            cookieContainer = new CookieContainer();

            try
            {                
                var loginData = await DoLogin(integrator, maxAttemptsOnFalied, delayBetweenFailed);

                // DoLogin returns null only when maxAttemptsOnFalied is below 1 and no attempt
                // runs. A login that fails with a result code still returns a response.
                if (loginData == null)
                {
                    throw new SyncronizeFailedException("Login to Valnebex Nucleus failed");
                }

                var groupsData = await GetRemoteGroups(integrator, maxAttemptsOnFalied, delayBetweenFailed);

                // Groups are returned only when the groups call succeeds. Any other code is logged
                // and thrown as a SyncronizeFailedException.
                if (groupsData.Header.Result == ValnebexReturnCodes.RequestSucceeded)
                {
                    var results = new List<KeyValuePair<string, string>>();
                    // Flattens every cluster's groups into (Name, Uri) pairs and sorts them by
                    // name. For example, cluster A with "Lobby" and cluster B with "Dock" give
                    // Dock first, then Lobby.
                    foreach (var cluster in groupsData.Data)
                    {
                        foreach (var group in cluster.Groups)
                        results.Add(KeyValuePair.Create(group.Name, group.Uri));
                    }                    
                    return results.OrderBy(a=>a.Key).ToList();
                }
                else
                {
                    _log.LogWarning("Failed to Get Group List. Error {0}", groupsData.Header.Result);
                    throw new SyncronizeFailedException($"Failed to Get Group List. Error {groupsData.Header.Result}");
                }

            }
            catch (SyncronizeFailedException ex)
            {
                // The synchronizer's own failures pass through unchanged. Anything else, including
                // network, XML and Base64 errors, is wrapped as "InternalError" with the original
                // exception as inner exception.
                throw ex;
            }
            catch (Exception ex) //Only masking the internal excpetions here
            {
                throw new SyncronizeFailedException("InternalError", ex);
            }
        }



        /// <summary>
        /// Syncronizes the cameras from a Valnebex Nucleus server
        /// </summary>
        /// <param name="integrator"></param>
        /// <param name="maxAttemptsOnFalied"></param>
        /// <param name="delayBetweenFailed"></param>
        /// <param name="groups"></param>
        /// <returns></returns>
        public async Task<SyncronizerResult> SyncronizeCameras(Guid tenantId, IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000, List<string> groups = null)
        {
            // Same fresh cookie container as GetGroups, so this call's login session is the only
            // one used.
            cookieContainer = new CookieContainer();

            // Tag written to LastSyncId on every camera touched in this run. The closing loop uses
            // it to find cameras the server no longer returned.
            string syncId = Guid.NewGuid().ToString();

            _log.LogDebug("Attempting to syncronize integrator {0} of type {1}", integrator.Name, integrator.IntegratorType);
            try
            {
                // Database where new cameras are added. Nothing is saved here; the changed
                // integrator is handed back in the result.
                var db = await _dbLocator.LocateDatabase(tenantId);
                // Login first
                ValnebexXmlResponse<LoginResponse> loginData = await DoLogin(integrator, maxAttemptsOnFalied, delayBetweenFailed);

                if (loginData == null)
                {
                    throw new SyncronizeFailedException("Login to Valnebex Nucleus failed");
                }

                // A non-empty group list switches to per-group device requests. A null or empty
                // list falls back to enumerating every site.
                if (groups != null && groups.Count > 0)
                {
                    // The group path requires a successful login code before any group request is
                    // made.
                    if (loginData.Header.Result != ValnebexReturnCodes.RequestSucceeded)
                        throw new SyncronizeFailedException($"Login to Valnebex Nucleus failed. Error {loginData.Header.Result}");
                    await DoRequestByGroups(db, integrator, maxAttemptsOnFalied, delayBetweenFailed, syncId, groups);
                }
                else
                {
                    await DoRequestBySite(db, integrator, maxAttemptsOnFalied, delayBetweenFailed, syncId);
                }

                //Lastly, update any devices no longer there
                foreach (var camera in integrator.AssociatedCameras)
                {
                    // Runs after either path. Any associated camera whose LastSyncId is not this
                    // run's id was not returned. For example, with groups ["g1"], a camera that
                    // sits only in another group is flagged SyncFailed.
                    if (camera.LastSyncId != syncId)
                    {
                        //This camera didn't get updated, need to mark it as such
                        camera.SyncFailed = true;
                    }
                }
                // Returns the integrator, whose camera objects were changed in place, together
                // with the run id.
                return new SyncronizerResult() { Integrator = integrator, SyncId = syncId };
            }
            catch (SyncronizeFailedException ex)
            {
                // Same exception handling as GetGroups: own failures pass through, and all others
                // are wrapped as "InternalError".
                throw ex;
            }
            catch (Exception ex) //Only masking the internal excpetions here
            {
                throw new SyncronizeFailedException("InternalError", ex);
            }
        }

        /// <summary>
        /// Requests devices for each group id in turn. A failing group is logged or skipped and the
        /// loop moves on, so one group never aborts the sync.
        /// </summary>
        private async Task DoRequestByGroups(MainDatabaseContext db, IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFalied, int delayBetweenFailed, string syncId, List<string> groupIds)
        {
            foreach (var grpId in groupIds)
            {
                ValnebexXmlResponse<ValnebexDeviceDataCollection> deviceData = await GetDevicesByGroup(integrator, grpId, maxAttemptsOnFalied, delayBetweenFailed);
                if (deviceData.Header.Result == ValnebexReturnCodes.RequestSucceeded)
                {
                    // No site name is passed, so each camera's server name comes from the device's
                    // own SiteName attribute, and the group id is stored as SiteUri.
                    List<ICameraFromIntegrator> results = ParseDeviceResults(null, grpId, deviceData);
                    ProcessDeviceResults(db, integrator, syncId, results);
                }
                 else
                {
                    // An empty group is expected and is skipped without a warning.
                    if (deviceData.Header.Result == ValnebexReturnCodes.GroupHasNoDevices)
                        continue;

                    //We are here to ignore any errors.  If a server isn't connected there will be an error of "Site not connected"
                    _log.LogWarning("Failed to Get Device List for Group {0}. Error {1}", grpId, deviceData.Header.Result);
                }
            }
        }

        /// <summary>
        /// Unlike the group path, a failure to list sites throws, while a failure for a single site
        /// is only logged.
        /// </summary>
        private async Task DoRequestBySite(MainDatabaseContext db, IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFalied, int delayBetweenFailed, string syncId)
        {
            //Get the list of all observed sites
            ValnebexXmlResponse<ValnebexSiteDataCollection> sitesData = await GetSites(integrator, maxAttemptsOnFalied, delayBetweenFailed);

            if (sitesData.Header.Result == ValnebexReturnCodes.RequestSucceeded)
            {
                // A successful response with no Data element processes nothing and raises no
                // error.
                if (sitesData.Data != null)
                {
                    foreach (var site in sitesData.Data.Sites)
                    {
                        // Sites are requested one after another, each with its own retry budget,
                        // so the total time grows with the number of sites times the attempts and
                        // delays.
                        ValnebexXmlResponse<ValnebexDeviceDataCollection> deviceData = await GetDevices(integrator, site.Uri, maxAttemptsOnFalied, delayBetweenFailed);
                        if (deviceData.Header.Result == ValnebexReturnCodes.RequestSucceeded)
                        {
                            // For each device
                            List<ICameraFromIntegrator> results = ParseDeviceResults(site.Name, site.Uri, deviceData);
                            ProcessDeviceResults(db, integrator, syncId, results);

                        }
                         else
                        {
                            //We are here to ignore any errors.  If a server isn't connected there will be an error of "Site not connected"
                            _log.LogWarning("Failed to Get Device List for Site {0} with Uri {1}. Error {2}", site.Name, site.Uri, deviceData.Header.Result);
                        }
                    }
                }
            }
             else
            {
                //We're done here, no sites to pull
                _log.LogWarning("Failed to Get Site List. Error {0}", sitesData.Header.Result);
                throw new SyncronizeFailedException($"Failed to Get Site List. Error {sitesData.Header.Result}");
            }
        }

        /// <summary>
        /// Matches on SourceId, which holds the device Uri. A Uri that is new to this
        /// integrator adds a disabled camera; a known one is updated and set to Connected. Saving
        /// is left to the caller.
        /// </summary>
        private void ProcessDeviceResults(MainDatabaseContext db, IThirdPartyCameraIntegrator integrator, string syncId, IEnumerable<ICameraFromIntegrator> deviceResults)
        {
            // Each result is looked up among the integrator's associated cameras by comparing
            // SourceId with the device Uri. If several cameras share that Uri, FirstOrDefault
            // takes the first.
            foreach (var result in deviceResults)
            {
                var existingCam = integrator.AssociatedCameras.Where(a =>
                        a.SourceId == result.UniqueId
                ).FirstOrDefault();

                // ServerName receives the site name, or the device's SiteName in the group path.
                // SourceAddr receives the site Uri, or the group id in the group path.
                if (null == existingCam)
                {
                    // Add
                    db.ThirdPartyCameras.Add(new ThirdPartyCamera()
                    {
                        Name = result.DisplayName.Sanitize('<', '>'),
                        Model = result.CameraType,
                        Data = result.ConnectionState,
                        CameraIntegrator = integrator as Db.CameraIntegrator,
                        PartitionId = integrator.PartitionId,

                        LastSynced = _timeProvider.Now(),
                        SyncFailed = false,
                        LastSyncId = syncId,
                        SourceId = result.UniqueId,
                        ServerName = result.SiteName,
                        SourceAddr = result.SiteUri,

                        CameraState = CameraStates.Disabled
                    });
                }
                else
                {
                    // Update
                    existingCam.Name = result.DisplayName.Sanitize('<', '>');
                    existingCam.Model = result.CameraType;
                    // Data is written only when the matched camera is a ThirdPartyCamera; other
                    // implementations keep their earlier value.
                    if (existingCam is ThirdPartyCamera thirdPartyCamera)
                        thirdPartyCamera.Data = result.ConnectionState;

                    // Stamping the time, clearing SyncFailed and setting LastSyncId keeps the
                    // closing loop in SyncronizeCameras from flagging this camera.
                    existingCam.LastSynced = _timeProvider.Now();
                    existingCam.SyncFailed = false;
                    existingCam.LastSyncId = syncId;
                    existingCam.ServerName = result.SiteName;
                    existingCam.SourceAddr = result.SiteUri;

                    // Updated cameras are set to Connected whatever ConnectionState the server
                    // reports. That value is kept only in Data.
                    existingCam.CameraState = CameraStates.Connected;
                }
            }
        }

        /// <summary>
        /// Maps each device to a ValnebexCamera whose UniqueId is the device Uri, which
        /// ProcessDeviceResults matches against SourceId. A given siteName wins; otherwise the
        /// device's SiteName is used.
        /// </summary>
        private static List<ICameraFromIntegrator> ParseDeviceResults(string siteName, string siteUri, ValnebexXmlResponse<ValnebexDeviceDataCollection> deviceData)
        {
            List<ICameraFromIntegrator> results = new List<ICameraFromIntegrator>();
            foreach (var device in deviceData.Data.Devices)
            {
                results.Add(new ValnebexCamera()
                {
                        CameraType = device.CameraType,
                        DisplayName = device.Name,
                        UniqueId = device.Uri,
                        ConnectionState = device.ConnectionState,
                        SiteName = siteName != null ? siteName : device.SiteName,
                        SiteUri = siteUri
                });
            }

            return results;
        }

        /// <summary>
        /// Logs in with a form-encoded POST to the session endpoint. Cookies from the response are
        /// stored in cookieContainer for the later requests.
        /// </summary>
        private async Task<ValnebexXmlResponse<LoginResponse>> DoLogin(IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFalied, int delayBetweenFailed)
        {
            // Retries only while the server answers FailedToConnectToVideoServer. With 3 attempts,
            // two such answers each wait delayBetweenFailed ms, and the third answer is returned
            // whatever it is. Any other failure code returns at once.
            for (int i = 1; i <= maxAttemptsOnFalied; i++)
            {
                // The stored password is Base64-encoded UTF-8 and is decoded before sending.
                // Both values are URL-encoded, so reserved characters stay inside their form
                // fields.
                ValnebexXmlResponse<LoginResponse> result = await DoRequest<LoginResponse>(GetLoginURI(integrator), i > 1, "POST", "username=" + WebUtility.UrlEncode(integrator.Username) + "&password=" + (string.IsNullOrEmpty(integrator.Password) ? "" : WebUtility.UrlEncode(Encoding.UTF8.GetString(Convert.FromBase64String(integrator.Password)))));
                if (result.Header.Result == ValnebexReturnCodes.RequestSucceeded || i == maxAttemptsOnFalied)
                    return result;
                if (result.Header.Result == ValnebexReturnCodes.FailedToConnectToVideoServer)
                {
                    // A delay of 0 or less retries immediately.
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                 else
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Same retry rule as DoLogin, but the groups response has its own envelope and goes
        /// through DoGroupsRequest.
        /// </summary>
        private async Task<GroupsListResponse> GetRemoteGroups(IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFalied, int delayBetweenFailed)
        {
            for (int i = 1; i <= maxAttemptsOnFalied; i++)
            {
                GroupsListResponse result = await DoGroupsRequest(GetGroupURI(integrator), false);
                if (result.Header.Result == ValnebexReturnCodes.RequestSucceeded || i == maxAttemptsOnFalied)
                    return result;
                if (result.Header.Result == ValnebexReturnCodes.FailedToConnectToVideoServer)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                else
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Same retry rule. The last result is returned even if it failed, so callers always check
        /// Header.Result.
        /// </summary>
        private async Task<ValnebexXmlResponse<ValnebexSiteDataCollection>> GetSites(IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFalied, int delayBetweenFailed)
        {
            for (int i = 1; i <= maxAttemptsOnFalied; i++)
            {
                ValnebexXmlResponse<ValnebexSiteDataCollection> result = await DoRequest<ValnebexSiteDataCollection>(GetSiteURI(integrator));
                if (result.Header.Result == ValnebexReturnCodes.RequestSucceeded || i == maxAttemptsOnFalied)
                    return result;
                if (result.Header.Result == ValnebexReturnCodes.FailedToConnectToVideoServer)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                 else
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Same retry rule for one group's devices, keyed by the group id.
        /// </summary>
        private async Task<ValnebexXmlResponse<ValnebexDeviceDataCollection>> GetDevicesByGroup(IThirdPartyCameraIntegrator integrator, string grpId, int maxAttemptsOnFalied, int delayBetweenFailed)
        {
            for (int i = 1; i <= maxAttemptsOnFalied; i++)
            {
                ValnebexXmlResponse<ValnebexDeviceDataCollection> result = await DoRequest<ValnebexDeviceDataCollection>(GetGroupDeviceURI(integrator, grpId));
                if (result.Header.Result == ValnebexReturnCodes.RequestSucceeded || i == maxAttemptsOnFalied)
                    return result;
                if (result.Header.Result == ValnebexReturnCodes.FailedToConnectToVideoServer)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                 else
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Same retry rule for one site's devices, keyed by the site Uri.
        /// </summary>
        private async Task<ValnebexXmlResponse<ValnebexDeviceDataCollection>> GetDevices(IThirdPartyCameraIntegrator integrator, string siteUri, int maxAttemptsOnFalied, int delayBetweenFailed)
        {
            for (int i = 1; i <= maxAttemptsOnFalied; i++)
            {
                ValnebexXmlResponse<ValnebexDeviceDataCollection> result = await DoRequest<ValnebexDeviceDataCollection>(GetCameraURI(integrator, siteUri));
                if (result.Header.Result == ValnebexReturnCodes.RequestSucceeded || i == maxAttemptsOnFalied)
                    return result;
                if (result.Header.Result == ValnebexReturnCodes.FailedToConnectToVideoServer)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                else
                {
                    return result;
                }
            }

            return null;
        }


        #region private routines

        private string GetRoolURI(IThirdPartyCameraIntegrator integrator)
        {
            return (null != integrator.Address && !integrator.Address.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase) && !integrator.Address.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) ? "http://" : "") +
                                    integrator.Address;
        }

        private string GetLoginURI(IThirdPartyCameraIntegrator integrator)
        {
            return GetRoolURI(integrator) + "/session?type=mobile";
        }

        private string GetGroupURI(IThirdPartyCameraIntegrator integrator)
        {
            return GetRoolURI(integrator) + "/groups";
        }

        private string GetGroupDeviceURI(IThirdPartyCameraIntegrator integrator, string grpId)
        {
            // The group id is appended without escaping; for example, id "7" gives root +
            // "/groups/7/devices".
            return GetRoolURI(integrator) + "/groups/" + grpId + "/devices";
        }

        private string GetSiteURI(IThirdPartyCameraIntegrator integrator)
        {
            return GetRoolURI(integrator) + "/sites";
        }

        private string GetCameraURI(IThirdPartyCameraIntegrator integrator, string siteUri)
        {
            // The site Uri from the sites response is inserted between "/sites/" and "/devices"
            // without escaping.
            return GetRoolURI(integrator) + "/sites/" + siteUri + "/devices";
        }

        /// <summary>
        /// Same request flow as DoRequest, but deserializes into GroupsListResponse.
        /// GetRemoteGroups calls it without a body, so it issues a plain GET.
        /// </summary>
        private async Task<GroupsListResponse> DoGroupsRequest(string url, bool isRetry = false, string type = "GET", string postData = null)
        {
            Stopwatch watch = Stopwatch.StartNew();

            _log.LogDebug("{0} Web Request to {1}", isRetry ? "Retrying" : "Doing", url);

            // WebRequest.Create picks the handler from the URL scheme. The HttpWebRequest cast
            // below relies on an http or https URL, which GetRoolURI's prefix supplies when no
            // scheme is given.
            WebRequest request = WebRequest.Create(url);

            request.Method = type;
            ((HttpWebRequest)request).CookieContainer = this.cookieContainer;

            // A body is written only for non-GET requests that carry data. It has to be written
            // before the response is requested, because the request is sent at that point.
            if ((!string.IsNullOrEmpty(postData) && !"GET".Equals(type)))
            {
                Stream reqStream = request.GetRequestStream();
                byte[] postArray = Encoding.ASCII.GetBytes(postData);
                reqStream.Write(postArray, 0, postArray.Length);
                reqStream.Close();
            }

            XmlSerializer ser;
            ser = new XmlSerializer(typeof(GroupsListResponse));
            using (WebResponse response = await request.GetResponseAsync())
            {
                watch.Stop();
                _log.LogDebug("Completed Web Request to {0} in {1} milliseconds", url, watch.ElapsedMilliseconds);

                return (GroupsListResponse)ser.Deserialize(response.GetResponseStream());
            }
        }

        /// <summary>
        /// Sends one request through the shared cookie container and deserializes the body as a
        /// Response envelope whose Data is of type T. Non-success HTTP statuses make
        /// GetResponseAsync throw a WebException, which the public methods wrap as InternalError.
        /// </summary>
        private async Task<ValnebexXmlResponse<T>> DoRequest<T>(string url, bool isRetry = false, string type = "GET", string postData = null)
        {
            Stopwatch watch = Stopwatch.StartNew();

            _log.LogDebug("{0} Web Request to {1}", isRetry ? "Retrying" : "Doing", url);

            WebRequest request = WebRequest.Create(url);

            request.Method = type;
            ((HttpWebRequest)request).CookieContainer = this.cookieContainer;

            // Only DoLogin posts a body. ASCII encoding is enough because that body is built from
            // URL-encoded values.
            if ((!string.IsNullOrEmpty(postData) && "GET" != type))
            {
                Stream reqStream = request.GetRequestStream();
                byte[] postArray = Encoding.ASCII.GetBytes(postData);
                reqStream.Write(postArray, 0, postArray.Length);
                reqStream.Close();
            }
            // A serializer is built on each call for the closed generic envelope type.
            XmlSerializer ser = new XmlSerializer(typeof(ValnebexXmlResponse<T>));
            
            // Disposing the response closes its stream after deserialization. Malformed XML
            // surfaces as an exception rather than as a header code.
            using (WebResponse response = await request.GetResponseAsync())
            {
                watch.Stop();
                _log.LogDebug("Completed Web Request to {0} in {1} milliseconds", url, watch.ElapsedMilliseconds);

                return (ValnebexXmlResponse<T>)ser.Deserialize(response.GetResponseStream());
            }
        }

        #endregion //private routines
    }
}
