/*
 * Synchronizes cameras from a remote video server into the tenant database by posting XML command
 * envelopes over HTTP and reading XML replies. Each run must first call DoConnect, which supplies
 * the connection id stored in connectionId, and then DoLogin, which sets the loggedIn flag that
 * the view, capability and preset queries check before sending. Devices are listed either under
 * chosen group views or under one fixed camera view. Each live-capable device becomes a
 * MilestoneCamera, which is matched against the integrator's cameras by unique id and then added
 * or updated. DoRequest is the single transport: it serializes the request, deserializes the reply
 * and copies output params onto a typed Data object by property name.
 */
using Newtonsoft.Json;
using ProtectorNet.Cameras.Abstract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using ProtectorNet.Db;
using Microsoft.Extensions.Logging;
using ProtectorNet.MultiTenant.Database;
using Microsoft.Extensions.Logging.Abstractions;
using ProtectorNet.DateHelpers;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using ProtectorNet.Utilities;

namespace ProtectorNet.CameraIntegration.MilestoneV1
{
    /// <summary>
    /// Holds per-run connection state in the connectionId and loggedIn fields, which each sync run
    /// overwrites, so one instance serves one run at a time.
    /// </summary>
    public class MilestoneV1CameraSyncronizer : ICameraSyncronizer
    {
        #region Integrator Specific Models
        /// <summary>
        /// DoRequest sends each member name verbatim through ToString as the command Name, so
        /// renaming a member changes what the server receives; this class uses only Connect, LogIn,
        /// GetViews, GetCapabilities and GetPtzPresets.
        /// </summary>
        public enum MilestoneCommand
        {
            Connect,
            LogIn,
            Disconnect,
            LiveMessage,
            RequestStream,
            ChangeStream,
            CloseStream,
            GetViews,
            GetThumbnail,
            GetThumbnailByTime,
            GetSequences,
            GetPtzPresets,
            StartExport,
            GetExport,
            DeleteExport,
            GetServerStatus,
            GetConfiguration,
            GetOutputsAndEvents,
            GetCapabilities,
            ControlPTZ,
            RequestChallenges,
            SetConfiguration,
            PrepareDownload,
            PrepareUpload,
            GetUploadStatus,
            GetRecordingTime,
            CreatePlaybackController,
            ChangeMultipleStreams,
            CreateInvestigation,
            UpdateInvestigation,
            UpdateInvestigationData,
            CancelInvestigationUpdate,
            GetInvestigation,
            DeleteInvestigation,
            StartInvestigationReport,
            DeleteInvestigationReport,
            GetAllViewsAndCameras,
        }

        /// <summary>
        /// Numeric codes compared against the reply's ErrorCode; MilestoneCommandResponse.Error
        /// turns a defined code into its name, and 17 (SurveillanceServerDown) is the only code the
        /// retry loops treat as retryable.
        /// </summary>
        public enum MilestoneReturnCodes
        {
            NotImplemented = 1,
            NotFullyImplemented = 2,
            BadCommandType = 10,
            BadCommandKind = 11,
            WrongID = 12,
            MissingInputParameter = 13,
            WrongInputParameter = 14,
            InvalidCredentials = 15,
            IncorrectPublicKey = 16,
            SurveillanceServerDown = 17,
            InvalidLicense = 18,
            SecurityError = 19,
            UnknownCameraId = 20,
            UnknownItemId = 21,
            NoPresetsAvailable = 22,
            NotAllowedInThisState = 23,
            FeatureIsDisabled = 24,
            InsufficientUserRights = 25,
            TooManySessions = 26,
            Redirection = 30,
            /// <summary>
            /// Int32.MaxValue - 2 is 2147483645, so the last three members take the three highest
            /// int values in order.
            /// </summary>
            CommandTimedOut = Int32.MaxValue - 2,
            InternalError = 2147483646,
            Unknown = 2147483647
        }

        /// <summary>
        /// DoRequest fills this from the GetCapabilities output params, and each bool is true only
        /// when the param value is "Yes"; Live decides whether a device is imported, and Preset
        /// decides whether presets are fetched and the type is set to "PTZ Camera".
        /// </summary>
        public class CapabilitiesResponse
        {
            public bool ExportAvi { get; set; }
            public bool ExportDatabase { get; set; }
            public bool ExportJpeg { get; set; }
            public bool Live { get; set; }
            public bool Playback { get; set; }
            public bool PTZ { get; set; }
            public bool Preset { get; set; }
            public bool Sequences { get; set; }
        }
        /// <summary>
        /// Filled from Connect output params; only ConnectionId is read, and it is stored for all
        /// later requests.
        /// </summary>
        public class ConnectResponse
        {
            public string ConnectionId { get; set; }
            public int Timeout { get; set; }
            public string ProtocolVersion { get; set; }
            public string PublicKey { get; set; }
            public bool WebSocketSupport { get; set; }
            public bool EulaAccepted { get; set; }
            public bool EnableOemedClients { get; set; }
        }
        /// <summary>
        /// Has no properties, so DoRequest maps nothing onto it; callers of GetViews read the
        /// listed items from Command.SubItems instead.
        /// </summary>
        public class GroupsResponse
        {

        }
        /// <summary>
        /// Filled from LogIn output params; after login only Command.Success is checked and none of
        /// these values is read.
        /// </summary>
        public class LoginResponse
        {
            public bool VideoPush { get; set; }
            public bool Bookmark { get; set; }
            public bool OutputsAndEvents { get; set; }
            public bool Exports { get; set; }
            public bool NativeStreamingAvailable { get; set; }
            public bool NativeStreamingRequired { get; set; }
            public bool TranscodedStreamingAvailable { get; set; }
            public bool NativeStreamingSuggested { get; set; }
            public string Challenge { get; set; }
            public bool CoBranding { get; set; }
            public string ServerDescription { get; set; }
        }
        /// <summary>
        /// GetPtzPresets replaces the Data that DoRequest produced with a new instance built from
        /// the output param values.
        /// </summary>
        public class PresetsResponse
        {
            public List<string> Presets { get; set; }
        }
        #endregion Integartor Specific Models

        #region Integrator Specific Xml Models
        /// <summary>
        /// Serialized as a root "Communication" element; for Connect, ConnectionId is null, so
        /// XmlSerializer omits that element.
        /// </summary>
        [XmlRoot("Communication")]
        public class MilestoneXmlRequest
        {
            [XmlElement]
            public string ConnectionId { get; set; }

            [XmlElement]
            public MilestoneCommandRequest Command { get; set; }
        }

        /// <summary>
        /// SequenceId becomes an attribute, Type and Name become child elements, and InputParams
        /// becomes an InputParams element holding Param elements that carry Name and Value
        /// attributes.
        /// </summary>
        public class MilestoneCommandRequest
        {
            [XmlAttribute("SequenceId")]
            public int SequenceId { get; set; }

            [XmlElement]
            public string Type { get; set; }

            [XmlElement]
            public string Name { get; set; }

            [XmlArray("InputParams"), XmlArrayItem(typeof(MilestoneParam), ElementName = "Param")]
            public List<MilestoneParam> InputParams { get; set; }
        }
        /// <summary>
        /// Shares the "Communication" root with the request; on a successful reply DoRequest
        /// overwrites Data with values mapped from Command.OutputParams.
        /// </summary>
        [XmlRoot("Communication")]
        public class MilestoneXmlResponse<T>
        {
            [XmlElement]
            public MilestoneCommandResponse Command { get; set; }

            public T Data { get; set; }
        }

        public class MilestoneCommandResponse
        {
            [XmlAttribute("SequenceId")]
            public int SequenceId { get; set; }

            [XmlElement]
            public string Name { get; set; }

            [XmlElement]
            public string Type { get; set; }

            [XmlElement]
            public string Result { get; set; }

            [XmlElement]
            public string ErrorString { get; set; }

            [XmlElement]
            public int ErrorCode { get; set; }

            /// <summary>
            /// Compares Result with "ok" ignoring case, so "OK" and "Ok" both count as success.
            /// </summary>
            public bool Success => Result.Equals("ok", StringComparison.CurrentCultureIgnoreCase);
            /// <summary>
            /// Picks the first available message: a non-empty ErrorString, otherwise the enum name
            /// when ErrorCode is a defined MilestoneReturnCodes value, otherwise the raw Result.
            /// For example, ErrorCode 15 with no ErrorString gives "InvalidCredentials", while
            /// ErrorCode 0, which the enum does not define, falls back to Result.
            /// </summary>
            public string Error => ErrorString != null && ErrorString.Length > 0 ? ErrorString : Enum.IsDefined(typeof(MilestoneReturnCodes), ErrorCode) ? Enum.GetName(typeof(MilestoneReturnCodes), ErrorCode) : Result;

            [XmlArray("OutputParams"), XmlArrayItem(typeof(MilestoneParam), ElementName = "Param")]
            public List<MilestoneParam> OutputParams { get; set; }

            /// <summary>
            /// Holds the children of the requested view; GetGroups reads them as groups and
            /// ParseDeviceResults reads them as devices.
            /// </summary>
            [XmlArray("SubItems"), XmlArrayItem(ElementName = "Item")]
            public List<MilestoneItem> SubItems { get; set; }

            [XmlArray("Items"), XmlArrayItem(ElementName = "Item")]
            public List<MilestoneItem> Items { get; set; }
        }



        /// <summary>
        /// One name/value pair; DoRequest matches output params to Data properties by exact,
        /// case-sensitive Name.
        /// </summary>
        public class MilestoneParam
        {
            [XmlAttribute]
            public string Name { get; set; }

            [XmlAttribute]
            public string Value { get; set; }
        }

        /// <summary>
        /// A recursive node whose Items nest further Item elements, though this class reads only
        /// the top level of SubItems.
        /// </summary>
        public class MilestoneItem
        {
            [XmlAttribute]
            public string Type { get; set; }

            [XmlAttribute]
            public string Name { get; set; }

            [XmlAttribute]
            public string Id { get; set; }

            [XmlArray("Items"), XmlArrayItem("Item")]
            public List<MilestoneItem> Items { get; set; }
        }
        #endregion

        #region vars
        /// <summary>
        /// GetGroups passes this as the ViewId whose sub-items it lists as groups.
        /// </summary>
        private const string ROOT_VIEW = "00000000-0000-0000-0000-000000000000";

        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly ILogger<MilestoneV1CameraSyncronizer> _log;
        private readonly ITimeProvider _timeProvider;

        /// <summary>
        /// Readonly and set to 1 in the constructor, so every request carries SequenceId 1.
        /// </summary>
        private readonly int sequenceId;
        /// <summary>
        /// GetGroups and SyncronizeCameras set this from the Connect reply, and DoRequest attaches
        /// it to every command except Connect; it keeps the previous run's value until the next
        /// Connect overwrites it.
        /// </summary>
        private string connectionId;
        /// <summary>
        /// DoLogin sets this to the final login outcome, and GetViews, GetCameras, GetCapabilities
        /// and GetPtzPresets throw while it is false; nothing resets it between runs.
        /// </summary>
        private bool loggedIn;
        #endregion

        public MilestoneV1CameraSyncronizer(ILogger<MilestoneV1CameraSyncronizer> log, ITenantDatabaseLocator dbLocator, ITimeProvider timeProvider)
        {
            sequenceId = 1;
            loggedIn = false;

            _timeProvider = timeProvider;
            _log = log;
            _dbLocator = dbLocator;
        }

        public bool SupportsGroups => false;

        /// <summary>
        /// Connects, logs in and lists the sub-items of ROOT_VIEW as name/id pairs. A failed or
        /// null reply at any step throws SyncronizeFailedException with the server's Error text, or
        /// with a null error when all attempts returned nothing.
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetGroups(Guid tenantId, ICameraIntegrator integrator, int maxAttemptsOnFailed = 3, int delayBetweenFailed = 1000)
        {
            try
            {
                //First a synchronous call to Connect is needed. 
                var connectData = await DoConnect(integrator, maxAttemptsOnFailed, delayBetweenFailed);
                if (connectData == null || !connectData.Command.Success)
                {
                    throw new SyncronizeFailedException("Failed to connect to server, error: {0}", connectData?.Command?.Error);
                }
                // Must be stored before DoLogin, which throws while connectionId is null and
                // otherwise sends it in the envelope.
                connectionId = connectData.Data.ConnectionId;

                var loginData = await DoLogin(integrator, maxAttemptsOnFailed, delayBetweenFailed);
                if (loginData == null || !loginData.Command.Success)
                {
                    throw new SyncronizeFailedException("Failed to login to server, error: {0}", loginData?.Command?.Error);
                }

                var groupsData = await GetViews(integrator, ROOT_VIEW, maxAttemptsOnFailed, delayBetweenFailed);
                if (groupsData == null || !groupsData.Command.Success)
                {
                    throw new SyncronizeFailedException("Failed to retrieve list of groups: {0}", groupsData?.Command?.Error);
                }

                var results = new List<KeyValuePair<string, string>>();
                // Each sub-item becomes a pair with the display name as key and the id as value;
                // DoRequestByGroups sends these ids as ViewId when SyncronizeCameras receives them
                // in its groups list.
                foreach (var group in groupsData.Command.SubItems)
                {
                    results.Add(new KeyValuePair<string, string>(group.Name, group.Id));
                }

                // Sorting by key orders the groups by display name using the default string
                // comparison.
                return results.OrderBy(a => a.Key).ToList();
            }
            catch (SyncronizeFailedException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                // Any other exception, such as a FormatException from decoding the stored password
                // in DoLogin, is rethrown as a SyncronizeFailedException with "InternalError",
                // with the original exception passed along.
                throw new SyncronizeFailedException("InternalError", e);
            }

        }

        /// <summary>
        /// Runs a full sync stamped with a fresh syncId: connect, log in, import devices by group
        /// views when groups is non-empty or from the camera view otherwise, then flag the
        /// associated cameras that this run did not touch. A null or empty groups list takes the
        /// site-wide path.
        /// </summary>
        public async Task<SyncronizerResult> SyncronizeCameras(Guid tenantId, ICameraIntegrator integrator, int maxAttemptsOnFailed = 3, int delayBetweenFailed = 1000, List<string> groups = null)
        {
            // Every camera that this run creates or updates gets LastSyncId set to this value, and
            // the closing loop uses it to find the cameras that were not refreshed.
            var syncId = Guid.NewGuid().ToString();
            _log.LogDebug("Attempting to syncronize integrator {0} of type {1}", integrator.Name, integrator.IntegratorType);

            try
            {
                // ProcessDeviceResults adds new Camera rows to this tenant database context.
                var db = await _dbLocator.LocateDatabase(tenantId);

                //First a synchronous call to Connect is needed. 
                var connectData = await DoConnect(integrator, maxAttemptsOnFailed, delayBetweenFailed);
                if (connectData == null || !connectData.Command.Success)
                {
                    throw new SyncronizeFailedException("Failed to connect to Milestone, error: {0}", connectData?.Command?.Error);
                }
                connectionId = connectData.Data.ConnectionId;

                var loginData = await DoLogin(integrator, maxAttemptsOnFailed, delayBetweenFailed);
                if (loginData == null || !loginData.Command.Success)
                {
                    throw new SyncronizeFailedException("Failed to login to Milestone, error: {0}", loginData?.Command?.Error);
                }
                if (groups != null && groups.Count > 0)
                {
                    await DoRequestByGroups(db, integrator, maxAttemptsOnFailed, delayBetweenFailed, syncId, groups);
                }
                else
                {
                    await DoRequestBySite(db, integrator, maxAttemptsOnFailed, delayBetweenFailed, syncId);
                }

                // A camera keeps an older LastSyncId when no listed device matched its
                // CameraAddress1, or when its device was skipped for lacking live capability. For
                // example, if the server lists A and B and the integrator has A, B and C, only C
                // gets SyncFailed = true.
                foreach (var camera in integrator.AssociatedCameras)
                {
                    if (camera.LastSyncId != syncId)
                    {
                        camera.SyncFailed = true;
                    }
                }

                return new SyncronizerResult { Integrator = integrator, SyncId = syncId };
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
        /// Fetches each group's view in list order and imports its sub-items. The first group whose
        /// request fails stops the run with an exception, and the changes already made for earlier
        /// groups stay on the context.
        /// </summary>
        private async Task DoRequestByGroups(MainDatabaseContext db, ICameraIntegrator integrator, int maxAttemptsOnFailed, int delayBetweenFailed, string syncId, List<string> groupIds)
        {

            foreach (var grpId in groupIds)
            {
                var deviceData = await GetViews(integrator, grpId, maxAttemptsOnFailed, delayBetweenFailed);
                if (deviceData == null || !deviceData.Command.Success)
                {
                    throw new SyncronizeFailedException("Failed to retrieve cameras for " + grpId + ": " + deviceData?.Command?.Error);
                }
                var results = await ParseDeviceResults(integrator, maxAttemptsOnFailed, delayBetweenFailed, deviceData);
                ProcessDeviceResults(db, integrator, syncId, results);
            }


        }
        /// <summary>
        /// Lists the devices under the single fixed camera view and imports them in one pass.
        /// </summary>
        private async Task DoRequestBySite(MainDatabaseContext db, ICameraIntegrator integrator, int maxAttemptsOnFailed, int delayBetweenFailed, string syncId)
        {

            var cameraData = await GetCameras(integrator, maxAttemptsOnFailed, delayBetweenFailed);
            if (cameraData == null || !cameraData.Command.Success)
            {
                throw new SyncronizeFailedException("Failed to retrieve Milestone cameras, error: {0}", cameraData?.Command?.Error);
            }
            var results = await ParseDeviceResults(integrator, maxAttemptsOnFailed, delayBetweenFailed, cameraData);
            ProcessDeviceResults(db, integrator, syncId, results);
        }

        /// <summary>
        /// Matches each device to an associated camera where CameraAddress1 equals UniqueId. An
        /// unmatched device becomes a new Camera in state Searching, and a matched one is refreshed
        /// and set Active. CameraAddress1 is never changed on an existing camera because it is the
        /// match key.
        /// </summary>
        private void ProcessDeviceResults(MainDatabaseContext db, ICameraIntegrator integrator, string syncId, IEnumerable<MilestoneCamera> deviceResults)
        {
            foreach (var result in deviceResults)
            {
                var asscCamera = integrator.AssociatedCameras.Where(a => a.CameraAddress1 == result.UniqueId).FirstOrDefault();
                if (asscCamera == null)
                {
                    // Stores the type in both CameraInfo1 and CameraType, the connection state in
                    // CameraInfo2 and the comma-joined preset list in CameraInfo3; the site name
                    // and URI go to CameraAddress2 and CameraAddress3.
                    var newCamera = new Camera
                    {
                        Name = result.DisplayName.Sanitize('<', '>'),
                        CameraInfo1 = result.CameraType,
                        CameraType = result.CameraType,
                        CameraInfo2 = result.ConnectionState,
                        CameraInfo3 = result.PresetList,
                        CameraIntegrator = integrator as CameraIntegrator,
                        PartitionId = integrator.PartitionId,

                        LastSynced = _timeProvider.Now(),
                        SyncFailed = false,
                        LastSyncId = syncId,
                        CameraAddress1 = result.UniqueId,
                        CameraAddress2 = result.SiteName,
                        CameraAddress3 = result.SiteUri,
                        CameraState = CameraStates.Searching

                    };
                    db.Cameras.Add(newCamera);
                }
                else
                {
                    // Uses the same field mapping as a new camera, except that the state becomes
                    // Active instead of Searching.
                    asscCamera.Name = result.DisplayName.Sanitize('<', '>');
                    asscCamera.CameraInfo1 = result.CameraType;
                    asscCamera.CameraInfo2 = result.ConnectionState;
                    asscCamera.CameraInfo3 = result.PresetList;
                    asscCamera.CameraType = result.CameraType;
                    asscCamera.LastSynced = _timeProvider.Now();
                    asscCamera.SyncFailed = false;
                    asscCamera.LastSyncId = syncId;
                    asscCamera.CameraAddress2 = result.SiteName;
                    asscCamera.CameraAddress3 = result.SiteUri;
                    asscCamera.CameraState = CameraStates.Active;
                }
            }
        }

        /// <summary>
        /// For each sub-item, sends one capability request and keeps only live-capable devices; a
        /// null result or missing Data also skips the device. A device with Preset gets one extra
        /// preset request, and each preset is written as "name|name" and joined with commas, so
        /// presets Door and Gate give "Door|Door,Gate|Gate". A preset-capable device gets the type
        /// "PTZ Camera", and any other device keeps the item's Type.
        /// </summary>
        private async Task<List<MilestoneCamera>> ParseDeviceResults(ICameraIntegrator integrator, int maxAttemptsOnFailed, int delayBetweenFailed, MilestoneXmlResponse<GroupsResponse> deviceData)
        {
            var results = new List<MilestoneCamera>();
            foreach (var device in deviceData.Command.SubItems)
            {
                var abilities = await GetCapabilities(integrator, device.Id, maxAttemptsOnFailed, delayBetweenFailed);
                if (abilities?.Data == null || !abilities.Data.Live)
                {
                    continue;
                }

                var presetList = new List<string>();
                if (abilities.Data.Preset)
                {
                    var presets = await GetPtzPresets(integrator, device.Id, maxAttemptsOnFailed, delayBetweenFailed);
                    // A failed preset request leaves the list empty, but the camera is still
                    // imported.
                    if (presets != null && presets.Command.Success)
                    {
                        foreach (var preset in presets.Data.Presets)
                        {
                            presetList.Add($"{preset}|{preset}");
                        }
                    }
                }

                results.Add(new MilestoneCamera
                {
                    CameraType = abilities.Data.Preset ? "PTZ Camera" : device.Type,
                    DisplayName = device.Name,
                    UniqueId = device.Id,
                    PresetList = String.Join(",", presetList)
                });
            }

            return results;
        }

        public string GetRootURI(ICameraIntegrator integrator)
        {
            return $"{(integrator.Address != null && !integrator.Address.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase) && !integrator.Address.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) ? "http://" : "")}{integrator.Address}";
        }

        public string GetCommURI(ICameraIntegrator integrator)
        {
            // Every command is posted to this one path under the root URI.
            return $"{GetRootURI(integrator)}/XProtectMobile/Communication";
        }



        /// <summary>
        /// Sends Connect and retries after the delay while the reply is null or carries ErrorCode
        /// 17, until maxAttemptsOnFailed is reached; any other reply, success or failure, returns
        /// at once. With 3 attempts that never reach the server, attempts 1 and 2 wait and attempt
        /// 3 returns null. With maxAttemptsOnFailed of 0 or less, no request is sent and null is
        /// returned.
        /// </summary>
        private async Task<MilestoneXmlResponse<ConnectResponse>> DoConnect(ICameraIntegrator integrator, int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            var inputParams = new List<MilestoneParam>
            {
                new MilestoneParam{Name="ProcessingMessage", Value="false"}
            };
            for (var x = 1; x <= maxAttemptsOnFailed; x++)
            {
                // isRetry only changes the wording of the debug log.
                var result = await DoRequest<ConnectResponse>(GetCommURI(integrator), MilestoneCommand.Connect, inputParams, x > 1);
                if ((result == null || result.Command.ErrorCode == 17) && maxAttemptsOnFailed != x)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                    continue;
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Sends LogIn with the username and the stored password, which is kept as Base64 and
        /// decoded to UTF-8 text here; an invalid Base64 value throws FormatException before any
        /// request is sent. Unlike Connect, this retries any failed reply, not only ErrorCode 17.
        /// </summary>
        private async Task<MilestoneXmlResponse<LoginResponse>> DoLogin(ICameraIntegrator integrator, int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            if (connectionId == null)
                throw new SyncronizeFailedException("You must connect to server before logging in");
            var loginParams = new List<MilestoneParam>
            {
                new MilestoneParam{Name="Username", Value=integrator.Username},
                new MilestoneParam{Name="Password", Value=Encoding.UTF8.GetString(Convert.FromBase64String(integrator.Password))},
                new MilestoneParam{Name="ProcessingMessage", Value="false"}
            };
            for (var x = 1; x <= maxAttemptsOnFailed; x++)
            {
                var result = await DoRequest<LoginResponse>(GetCommURI(integrator), MilestoneCommand.LogIn, loginParams, x > 1);
                // On the last attempt a failed reply is returned and sets loggedIn to false, while
                // a null reply still continues and the loop ends with null.
                if (result == null || (!result.Command.Success && x != maxAttemptsOnFailed))
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                    continue;
                }
                loggedIn = result.Command.Success;
                return result;
            }
            return null;
        }
        /// <summary>
        /// Requests the sub-items of viewId. A success returns at once, and so does any non-null
        /// reply on the last attempt. Null replies and ErrorCode 17 are retried after the delay,
        /// while any other error code returns immediately without a retry.
        /// </summary>
        private async Task<MilestoneXmlResponse<GroupsResponse>> GetViews(ICameraIntegrator integrator, string viewId, int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            if (!loggedIn)
                throw new SyncronizeFailedException("You must logged in before requesting views.");
            var viewParams = new List<MilestoneParam>
            {
                new MilestoneParam{Name="ViewId", Value=viewId},
                new MilestoneParam{Name="ProcessingMessage", Value="false"}
            };
            for (var x = 1; x <= maxAttemptsOnFailed; x++)
            {
                var result = await DoRequest<GroupsResponse>(GetCommURI(integrator), MilestoneCommand.GetViews, viewParams, x > 1);
                // Do not Retry if server successfully returned an error code that is NOT retryable
                if (result != null && (result.Command.Success || x == maxAttemptsOnFailed))
                    return result;
                if (result == null || result.Command.ErrorCode == 17)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                    continue;
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Follows the same retry rules as GetViews, but always sends the fixed camera-listing
        /// ViewId.
        /// </summary>
        private async Task<MilestoneXmlResponse<GroupsResponse>> GetCameras(ICameraIntegrator integrator, int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            if (!loggedIn)
                throw new SyncronizeFailedException("You must logged in before requesting views.");
            var cameraParams = new List<MilestoneParam>
            {
                new MilestoneParam{Name="ViewId", Value="bb16cc8f-a2c5-44f8-9d20-6e9ac57806f5"}, // This is for cameras
                new MilestoneParam{Name="ProcessingMessage", Value="false"}
            };
            for (var x = 1; x <= maxAttemptsOnFailed; x++)
            {
                var result = await DoRequest<GroupsResponse>(GetCommURI(integrator), MilestoneCommand.GetViews, cameraParams, x > 1);
                // Do not Retry if server successfully returned an error code that is NOT retryable
                if (result != null && (result.Command.Success || x == maxAttemptsOnFailed))
                    return result;
                if (result == null || result.Command.ErrorCode == 17)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                    continue;
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Follows the same retry rules as GetViews; on success, Data holds the capability flags
        /// that DoRequest mapped from the output params.
        /// </summary>
        private async Task<MilestoneXmlResponse<CapabilitiesResponse>> GetCapabilities(ICameraIntegrator integrator, string cameraId, int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            if (!loggedIn)
                throw new SyncronizeFailedException("You must be logged in to request camera capabilities.");
            var cameraParams = new List<MilestoneParam>
            {
                new MilestoneParam{Name="CameraId", Value=cameraId},
                new MilestoneParam{Name="ProcessingMessage", Value="false"}
            };
            for (var x = 1; x <= maxAttemptsOnFailed; x++)
            {
                var result = await DoRequest<CapabilitiesResponse>(GetCommURI(integrator), MilestoneCommand.GetCapabilities, cameraParams, x > 1);
                // Do not Retry if server successfully returned an error code that is NOT retryable
                if (result != null && (result.Command.Success || x == maxAttemptsOnFailed))
                    return result;
                if (result == null || result.Command.ErrorCode == 17)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                    continue;
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Follows the same retry rules as GetViews. On success, and also for a non-null failure on
        /// the last attempt, Data is rebuilt from the output param values, one preset per param,
        /// and a reply with no output params gives an empty list.
        /// </summary>
        private async Task<MilestoneXmlResponse<PresetsResponse>> GetPtzPresets(ICameraIntegrator integrator, string cameraId, int maxAttemptsOnFailed, int delayBetweenFailed)
        {
            if (!loggedIn)
                throw new SyncronizeFailedException("You must be logged in to request camera capabilities.");
            var cameraParams = new List<MilestoneParam>
            {
                new MilestoneParam{Name="CameraId", Value=cameraId},
                new MilestoneParam{Name="ProcessingMessage", Value="false"}
            };
            for (var x = 1; x <= maxAttemptsOnFailed; x++)
            {
                var result = await DoRequest<PresetsResponse>(GetCommURI(integrator), MilestoneCommand.GetPtzPresets, cameraParams, x > 1);
                // Do not Retry if server successfully returned an error code that is NOT retryable
                if (result != null && (result.Command.Success || x == maxAttemptsOnFailed))
                {
                    // Each output param's Value becomes a preset whatever its Name, replacing
                    // whatever DoRequest mapped by property name.
                    result.Data = new PresetsResponse { Presets = new List<string>() };
                    foreach (var param in result.Command.OutputParams ?? new List<MilestoneParam>())
                    {
                        result.Data.Presets.Add(param.Value);
                    }
                    return result;
                }
                if (result == null || result.Command.ErrorCode == 17)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                    continue;
                }
                return result;
            }
            return null;
        }






        /// <summary>
        /// Posts one command envelope as XML and returns the parsed reply, or null when anything
        /// throws, including network errors, HTTP error statuses and XML that does not deserialize;
        /// callers treat null as retryable. On a successful reply, output params are copied onto a
        /// new T by exact property name.
        /// </summary>
        private async Task<MilestoneXmlResponse<T>> DoRequest<T>(string url, MilestoneCommand command, List<MilestoneParam> inputParams = null, bool isRetry = false) where T : new()
        {
            try
            {
                var stopWatch = Stopwatch.StartNew();
                _log.LogDebug("{0} web request to {1} for {2}", isRetry ? "Retrying" : "Doing", url, command.ToString());

                // Connect has no connection id yet, so null is sent and the element is left out;
                // every other command reuses the stored connectionId.
                var request = new MilestoneXmlRequest
                {
                    ConnectionId = command == MilestoneCommand.Connect ? null : connectionId,
                    Command = new MilestoneCommandRequest
                    {
                        SequenceId = sequenceId,
                        Name = command.ToString(),
                        Type = "Request",
                        InputParams = inputParams
                    }
                };

                var httpRequest = (HttpWebRequest)WebRequest.Create(url);

                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/xml; charset=UTF-8";

                // UTF8Encoding(false) writes no byte-order mark ahead of the UTF-8 body that the
                // content type declares.
                var writer = new StreamWriter(httpRequest.GetRequestStream(), new UTF8Encoding(false));

                var ser = new XmlSerializer(typeof(MilestoneXmlRequest));

                ser.Serialize(writer, request);
                // Two CRLF pairs are appended after the serialized XML document.
                writer.Write("\r\n\r\n");
                // Closing the writer flushes and closes the request stream, which must happen
                // before GetResponseAsync sends the request.
                writer.Close();

                // For LogIn only the command name is logged, so the username and password do not
                // reach the debug log.
                _log.LogDebug("Request: {0}", command == MilestoneCommand.LogIn ? command.ToString() : JsonConvert.SerializeObject(request));

                var deRequest = new XmlSerializer(typeof(MilestoneXmlResponse<T>));
                // HttpWebRequest throws WebException for non-success HTTP statuses, which lands in
                // the catch below and yields null.
                var xmlResponse = await httpRequest.GetResponseAsync();
                MilestoneXmlResponse<T> response;
                using (xmlResponse)
                using (var xmlStream = xmlResponse.GetResponseStream())
                {
                    xmlResponse = null;

                    response = (MilestoneXmlResponse<T>)deRequest.Deserialize(xmlStream);
                }
                _log.LogDebug("Response: {0}", JsonConvert.SerializeObject(response));

                // A failed reply returns without mapping Data, and callers read only Command.Error
                // or ErrorCode from it.
                if (!response.Command.Success)
                {
                    return response;
                }

                // Each output param whose Name equals a property of T is converted and assigned,
                // and unknown names are skipped. Bool properties get true only for the exact value
                // "Yes", so "yes" or "true" give false. Other types use Convert.ChangeType, so for
                // example Timeout "30" becomes int 30, and a value that cannot be converted throws
                // into the catch, making the whole reply null.
                var oProps = typeof(T).GetProperties();
                response.Data = new T();

                foreach (var param in response.Command.OutputParams)
                {
                    var oProp = oProps.FirstOrDefault(e => e.Name == param.Name);
                    if (oProp == null)
                        continue;
                    if (oProp.PropertyType == typeof(bool))
                        oProp.SetValue(response.Data, param.Value == "Yes");
                    else
                        oProp.SetValue(response.Data, Convert.ChangeType(param.Value, oProp.PropertyType));
                    oProp = null;
                }

                stopWatch.Stop();
                _log.LogDebug("Completed Web Request to {0} in {1} milliseconds", url, stopWatch.ElapsedMilliseconds);

                return response;
            }
            catch (Exception e)
            {
                // Logs the exception and, at debug level, the inner message, then returns null
                // instead of rethrowing.
                _log.LogError(e, "Failed to Perform Web Request: {0}", e.Message);
                if(e.InnerException != null)
                    _log.LogDebug("Inner: {0}", e.InnerException.Message);
                return null;
            }
        }

    }
}
