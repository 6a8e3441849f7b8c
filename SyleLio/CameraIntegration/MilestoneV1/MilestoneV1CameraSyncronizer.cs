/*
 * Pulls the camera inventory of a video management server into a tenant database, using an
 * XML-over-HTTP command protocol. Every public operation first sends Connect and stores the
 * returned connection id, then sends LogIn. Only after a successful login do the view, capability
 * and preset queries run, and each of them checks the loggedIn flag first. All commands go through
 * DoRequest, which serialises a Communication envelope, posts it, deserialises the reply and
 * copies its output parameters into a typed Data object by property name. Parsed cameras are
 * merged into the integrator's associated cameras by SourceId, and a per-run sync id marks which
 * ones were seen; connection id and login flag are per-instance state that each call overwrites.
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
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace ProtectorNet.CameraIntegration.MilestoneV1
{
    /// <summary>
    /// One instance holds one server session at a time, because connectionId and loggedIn live on
    /// the instance and are not passed between the calls.
    /// </summary>
    public class MilestoneV1CameraSyncronizer : ICameraSyncronizer
    {
        /// <summary>
        /// Sent as the ViewId in GetGroups; the SubItems of the view it returns become the
        /// selectable groups.
        /// </summary>
        private const string ROOT_VIEW = "00000000-0000-0000-0000-000000000000";

        private readonly ILogger<MilestoneV1CameraSyncronizer> _log;
        private readonly ITimeProvider _timeProvider;
        private readonly ITenantDatabaseLocator _dbLocator;
        /// <summary>
        /// Set to 1 in the constructor and never changed in this class, so every request carries
        /// SequenceId 1.
        /// </summary>
        private readonly int sequenceId;

        /// <summary>
        /// Taken from the Connect reply. DoRequest attaches it to every command except Connect, and
        /// DoLogin refuses to run while it is null.
        /// </summary>
        private string? connectionId;
        /// <summary>
        /// Set by DoLogin from the reply it returns. GetViews, GetCameras, GetCapabilities and
        /// GetPtzPresets throw SyncronizeFailedException while it is false.
        /// </summary>
        private bool loggedIn;

        public MilestoneV1CameraSyncronizer(
            ILogger<MilestoneV1CameraSyncronizer> log,
            ITenantDatabaseLocator dbLocator,
            ITimeProvider timeProvider
        )
        {
            sequenceId = 1;
            loggedIn = false;

            _timeProvider = timeProvider;
            _log = log;
            _dbLocator = dbLocator;
        }

        #region ICameraIntegration

        /// <summary>
        /// Reports no group support; SyncronizeCameras still accepts a list of group ids and uses
        /// it when one is passed.
        /// </summary>
        public bool SupportsGroups => false;

        /// <summary>
        /// Connects, logs in and lists the SubItems of ROOT_VIEW as name/id pairs, sorted by name
        /// with the default string comparer. Duplicate names stay as separate entries.
        /// </summary>
        public async Task<List<KeyValuePair<string, string>>> GetGroups(
            Guid tenantId,
            IThirdPartyCameraIntegrator integrator,
            int maxAttemptsOnFailed = 3,
            int delayBetweenFailed = 1000
        )
        {
            // A SyncronizeFailedException is passed on unchanged. Any other exception, such as a
            // password that is not valid Base64, is wrapped as an "InternalError"
            // SyncronizeFailedException with the original as its inner exception.
            try
            {
                // Connect
                var connectData = await DoConnect(integrator, maxAttemptsOnFailed, delayBetweenFailed);

                if (connectData == null || !connectData.Command.Success)
                    throw new SyncronizeFailedException("Failed to connect to server, error: {0}", connectData?.Command?.Error);

                // Must be stored before DoLogin, which throws while connectionId is null and
                // otherwise sends it with the login command.
                connectionId = connectData.Data.ConnectionId;

                var loginData = await DoLogin(integrator, maxAttemptsOnFailed, delayBetweenFailed);

                if (loginData == null || !loginData.Command.Success)
                    throw new SyncronizeFailedException("Failed to login to server, error: {0}", loginData?.Command?.Error);

                // View Groups
                var groupsData = await GetViews(integrator, ROOT_VIEW, maxAttemptsOnFailed, delayBetweenFailed);

                if (groupsData == null || !groupsData.Command.Success)
                    throw new SyncronizeFailedException("Failed to retrieve list of groups: {0}", groupsData?.Command?.Error);

                var results = new List<KeyValuePair<string, string>>();

                // Key is the display name and Value is the item id, so a caller can show the names
                // and pass the ids back into SyncronizeCameras as groups.
                foreach (var group in groupsData.Command.SubItems)
                    results.Add(new KeyValuePair<string, string>(group.Name, group.Id));

                return results.OrderBy(a => a.Key).ToList();
            }
            catch (SyncronizeFailedException e)
            {
                throw e;
            }
            catch (Exception ex)
            {
                throw new SyncronizeFailedException("InternalError", ex);
            }
        }

        /// <summary>
        /// Runs one sync pass: it opens the tenant database, connects and logs in, fetches devices
        /// either per group or for the whole site, and merges them. It then flags every associated
        /// camera this pass did not touch. The returned SyncronizerResult carries the sync id, so
        /// callers can tell which cameras were refreshed.
        /// </summary>
        public async Task<SyncronizerResult> SyncronizeCameras(
            Guid tenantId,
            IThirdPartyCameraIntegrator integrator,
            int maxAttemptsOnFailed = 3,
            int delayBetweenFailed = 1000,
            List<string>? groups = null
        )
        {
            // A new id is made for each run. ProcessDeviceResults stamps it onto every camera it
            // adds or updates, and the cleanup loop below uses it to tell cameras seen in this run
            // from missing ones.
            var syncId = Guid.NewGuid().ToString();

            _log.LogDebug("Attempting to syncronize integrator {0} of type {1}", integrator.Name, integrator.IntegratorType);

            try
            {
                // The tenant's context lives only for this pass. ProcessDeviceResults adds new
                // cameras to it, and it is disposed when the block ends; the caller's context, which
                // tracks the integrator, finds them as added and saves them.
                using (var db = await _dbLocator.LocateDatabase(tenantId))
                {
                    // Connect
                    var connectData = await DoConnect(integrator, maxAttemptsOnFailed, delayBetweenFailed);

                    if (connectData == null || !connectData.Command.Success)
                        throw new SyncronizeFailedException("Failed to connect to Milestone, error: {0}", connectData?.Command?.Error);

                    connectionId = connectData.Data.ConnectionId;

                    var loginData = await DoLogin(integrator, maxAttemptsOnFailed, delayBetweenFailed);

                    if (loginData == null || !loginData.Command.Success)
                        throw new SyncronizeFailedException("Failed to login to Milestone, error: {0}", loginData?.Command?.Error);

                    // A null or empty list selects the whole-site path. For example, groups
                    // ["id1"] queries only that view, while an empty list behaves like null.
                    if (groups != null && groups.Count > 0)
                        // We're syncronizing specific CCTV groups
                        await DoRequestByGroups(db, integrator, maxAttemptsOnFailed, delayBetweenFailed, syncId, groups);
                    else
                        // We're syncronizing everything
                        await DoRequestBySite(db, integrator, maxAttemptsOnFailed, delayBetweenFailed, syncId);

                    /** Cleanup any that aren't in the list **/
                    foreach (var camera in integrator.AssociatedCameras)
                        if (camera.LastSyncId != syncId)
                            camera.SyncFailed = true;

                    return new SyncronizerResult
                    {
                        Integrator = integrator,
                        SyncId = syncId
                    };
                }
            }
            catch (SyncronizeFailedException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new SyncronizeFailedException("InternalError", ex);
            }
        }

        /// <summary>
        /// Queries each group id in turn with GetViews and merges its SubItems. The first group
        /// that fails aborts the remaining groups with SyncronizeFailedException, but groups
        /// processed before it have already been merged into the context.
        /// </summary>
        private async Task DoRequestByGroups(MainDatabaseContext db, IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFailed, int delayBetweenFailed, string syncId, List<string> groupIds)
        {
            foreach (var grpId in groupIds)
            {
                // Group
                var deviceData = await GetViews(integrator, grpId, maxAttemptsOnFailed, delayBetweenFailed);

                if (deviceData == null || !deviceData.Command.Success)
                    throw new SyncronizeFailedException("Failed to retrieve cameras for " + grpId + ": " + deviceData?.Command?.Error);

                var results = await ParseDeviceResults(integrator, maxAttemptsOnFailed, delayBetweenFailed, deviceData);

                ProcessDeviceResults(db, integrator, syncId, results);
            }
        }

        /// <summary>
        /// On the whole-site path, a single GetCameras call supplies the device list. Each device
        /// is then parsed and merged the same way as on the group path.
        /// </summary>
        private async Task DoRequestBySite(MainDatabaseContext db, IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFailed, int delayBetweenFailed, string syncId)
        {
            /** Syncronize by entire site **/

            // Cameras
            var cameraData = await GetCameras(integrator, maxAttemptsOnFailed, delayBetweenFailed);

            if (cameraData == null || !cameraData.Command.Success)
                throw new SyncronizeFailedException("Failed to retrieve Milestone cameras, error: {0}", cameraData?.Command?.Error);

            var results = await ParseDeviceResults(integrator, maxAttemptsOnFailed, delayBetweenFailed, cameraData);

            ProcessDeviceResults(db, integrator, syncId, results);
        }

        /// <summary>
        /// Merges parsed cameras into the integrator using the first associated camera with the
        /// same SourceId. Unknown ids add the parsed object itself to db.AllCameras, and known ones
        /// are updated in place. An associated camera whose runtime type is not ThirdPartyCamera is
        /// matched but left untouched.
        /// </summary>
        private void ProcessDeviceResults(MainDatabaseContext db, IThirdPartyCameraIntegrator integrator, string syncId, IEnumerable<ThirdPartyCamera> deviceResults)
        {
            foreach(var result in deviceResults)
            {
                var cam = integrator.AssociatedCameras
                    .Where(a => a.SourceId == result.SourceId)
                    .FirstOrDefault();

                if (cam == null)
                {
                    // Completely new camera, add it!
                    cam = result;
                    cam.Name = result.Name.Sanitize('<', '>');

                    // A newly found camera starts Offline. CreatedOn, LastSynced and LastUpdated
                    // are all set from one UtcNow reading, and the camera gets the current syncId
                    // just as an updated camera does.
                    cam.CameraState = CameraStates.Offline;
                    cam.LastSyncId = syncId;
                    cam.SyncFailed = false;
                    cam.CreatedOn = _timeProvider.UtcNow();
                    cam.LastSynced = cam.CreatedOn;
                    cam.LastUpdated = cam.CreatedOn;
                    // The integrator and its partition are the camera's, as the other syncronizers set them.
                    result.CameraIntegrator = integrator as CameraIntegrator;
                    result.PartitionId = integrator.PartitionId;

                    db.AllCameras.Add(cam as ThirdPartyCamera);
                }
                else if (cam is ThirdPartyCamera)
                {
                    // Existing camera, update it

                    var model = cam as ThirdPartyCamera;

                    // The name is passed through Sanitize with '<' and '>'. The other descriptive
                    // fields and Abilities are copied straight from the parsed result.
                    cam.Name = result.Name.Sanitize('<', '>');
                    cam.Manufacturer = result.Manufacturer;
                    cam.Model = result.Model;
                    cam.SerialNumber = result.SerialNumber;
                    cam.FirmwareVersion = result.FirmwareVersion;
                    cam.Abilities = result.Abilities;

                    // Sync preset data
                    if (result.PTZPresets != null)
                    {
                        // Preset sync makes the stored list mirror the parsed one by SourceId.
                        // With stored {A, B} and parsed {B, C}, A is removed, B keeps its object
                        // but takes the new name, and C is added. ParseDeviceResults always
                        // supplies a list, so a camera that reports no presets ends with none
                        // stored.
                        if (model.PTZPresets != null)
                        {
                            // Remove old ones
                            var toRemove = model.PTZPresets.Where(e => !result.PTZPresets.Any(f => f.SourceId == e.SourceId)).ToList();

                            // toRemove is materialised with ToList first, because removing from
                            // PTZPresets while the Where query still enumerates it would
                            // invalidate the enumeration.
                            foreach (var preset in toRemove)
                                model.PTZPresets.Remove(preset);
                        }
                        else
                            model.PTZPresets = new List<CameraPreset>();

                        // Update existing and add new
                        foreach (var preset in result.PTZPresets)
                        {
                            var matchedPreset = model.PTZPresets.FirstOrDefault(e => e.SourceId == preset.SourceId);

                            if (matchedPreset == null)
                                model.PTZPresets.Add(preset);
                            else
                                matchedPreset.Name = preset.Name;
                        }
                    }

                    // Update Last Synced and Clear Sync Failed/Last Failure
                    cam.LastSynced = _timeProvider.UtcNow();
                    // Clearing SyncFailed and setting LastSyncId keeps the cleanup after this pass
                    // from flagging the camera. A camera found again is marked Online, while a new
                    // one starts Offline.
                    cam.SyncFailed = false;
                    cam.LastSyncId = syncId;
                    cam.CameraState = CameraStates.Online;
                }
            }
        }

        /// <summary>
        /// Internal method for parsing device results from Milestone
        /// </summary>
        private async Task<List<ThirdPartyCamera>> ParseDeviceResults(IThirdPartyCameraIntegrator integrator, int maxAttemptsOnFailed, int delayBetweenFailed, MilestoneXmlResponse<GroupsResponse> deviceData)
        {
            // Makes one GetCapabilities request per sub item, plus one GetPtzPresets request for
            // each device whose Preset capability is true. Devices without the Live capability are
            // dropped here and never reach ProcessDeviceResults. An associated camera that no
            // longer reports live view is therefore left for the cleanup to flag.
            var results = new List<ThirdPartyCamera>();

            foreach (var device in deviceData.Command.SubItems)
            {
                var abilities = await GetCapabilities(integrator, device.Id, maxAttemptsOnFailed, delayBetweenFailed);

                if (abilities?.Data == null || !abilities.Data.Live)
                    // This device can't live stream, no point in syncing it
                    continue;

                var presetList = new List<CameraPreset>();

                // Only the Preset capability decides PTZ handling; the PTZ flag is not read. A
                // null or failed preset reply is tolerated and leaves presetList empty.
                if (abilities.Data.Preset)
                {
                    var presets = await GetPtzPresets(integrator, device.Id, maxAttemptsOnFailed, delayBetweenFailed);

                    if (presets != null && presets.Command.Success)
                        foreach (var preset in presets.Data.Presets)
                            presetList.Add(new CameraPreset
                            {
                                SourceId = preset,
                                Name = preset
                            });
                }

                // When Preset is true, Abilities becomes PTZAbsolute | PTZRelative | PTZPreset;
                // otherwise it is None. Each preset string serves as both SourceId and Name, so a
                // preset renamed on the server shows up as one removed and one added.
                results.Add(new ThirdPartyCamera
                {
                    Name = device.Name,
                    SourceId = device.Id,
                    Abilities = abilities.Data.Preset ? CameraAbilities.PTZAbsolute | CameraAbilities.PTZRelative | CameraAbilities.PTZPreset : CameraAbilities.None,
                    PTZPresets = presetList
                });
            }

            return results;
        }

        #endregion

        #region URLs

        public string GetRootURI(IThirdPartyCameraIntegrator integrator)
            => ((integrator.Address != null &&
                    !integrator.Address.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase) &&
                    !integrator.Address.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase)
                ) ? "http://" : "") + integrator.Address;

        /// <summary>
        /// Every command is posted to this single endpoint; the command name travels inside the XML
        /// body.
        /// </summary>
        public string GetCommURI(IThirdPartyCameraIntegrator integrator)
            => GetRootURI(integrator) + "/XProtectMobile/Communication";

        #endregion

        #region Communications

        /// <summary>
        /// Sends Connect, which carries no connection id, and retries only when the reply is null
        /// or reports SurveillanceServerDown. With maxAttemptsOnFailed = 3, two such failures cost
        /// two delays, and the third reply is returned whatever it is, including null. Any other
        /// error is returned at once, and a non-positive attempt count skips the loop and returns
        /// null.
        /// </summary>
        private async Task<MilestoneXmlResponse<ConnectResponse>> DoConnect(
            IThirdPartyCameraIntegrator integrator,
            int maxAttemptsOnFailed,
            int delayBetweenFailed
        )
        {
            var inputParams = new List<MilestoneParam>
            {
                new MilestoneParam { Name = "ProcessingMessage", Value="false" }
            };

            for (int i = 1; i <= maxAttemptsOnFailed; i++)
            {
                // isRetry is true from the second attempt on and only changes the wording of the
                // log line in DoRequest.
                var result = await DoRequest<ConnectResponse>(GetCommURI(integrator), MilestoneCommand.Connect, inputParams, i > 1);

                if ((result == null || result.Command.ErrorCode == (int)MilestoneReturnCodes.SurveillanceServerDown) && maxAttemptsOnFailed != i)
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
        /// Decodes the stored password from Base64 as UTF-8 before sending it, so an invalid value
        /// throws before any request is made. Unlike DoConnect, any unsuccessful reply is retried,
        /// not just SurveillanceServerDown. On the last attempt, an unsuccessful reply is returned,
        /// while a null reply falls out of the loop and returns null.
        /// </summary>
        private async Task<MilestoneXmlResponse<LoginResponse>?> DoLogin(
            IThirdPartyCameraIntegrator integrator,
            int maxAttemptsOnFailed,
            int delayBetweenFailed
        )
        {
            if (connectionId == null)
                throw new SyncronizeFailedException("You must connect to server before logging in");

            var loginParams = new List<MilestoneParam>
            {
                new MilestoneParam { Name = "Username", Value = integrator.Username },
                new MilestoneParam { Name = "Password", Value = Encoding.UTF8.GetString(Convert.FromBase64String(integrator.Password)) },
                new MilestoneParam { Name = "ProcessingMessage", Value="false" }
            };

            for (int i = 1; i <= maxAttemptsOnFailed; i++)
            {
                var result = await DoRequest<LoginResponse>(GetCommURI(integrator), MilestoneCommand.LogIn, loginParams, i > 1);

                if (result == null || (!result.Command.Success && i != maxAttemptsOnFailed))
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);

                    continue;
                }

                // The flag mirrors only the returned reply, so a failed final attempt clears a
                // login left over from an earlier call on this instance. A null final reply never
                // gets here and leaves the flag unchanged.
                loggedIn = result.Command.Success;

                return result;
            }

            return null;
        }

        /// <summary>
        /// Lists the sub items of one view. The loop returns on success or on the last attempt,
        /// waits and retries only for SurveillanceServerDown, and returns any other failure at
        /// once. With three attempts, two server-down replies followed by WrongID yield the WrongID
        /// reply after two delays.
        /// </summary>
        private async Task<MilestoneXmlResponse<GroupsResponse>> GetViews(
            IThirdPartyCameraIntegrator integrator,
            string viewId,
            int maxAttemptsOnFailed,
            int delayBetweenFailed
        )
        {
            if (!loggedIn)
                throw new SyncronizeFailedException("You must logged in before requesting views.");

            var viewParams = new List<MilestoneParam>
            {
                new MilestoneParam { Name = "ViewId", Value = viewId },
                new MilestoneParam { Name = "ProcessingMessage", Value="false" }
            };

            for (int i = 1; i <= maxAttemptsOnFailed; i++)
            {
                var result = await DoRequest<GroupsResponse>(GetCommURI(integrator), MilestoneCommand.GetViews, viewParams, i > 1);

                if (result != null && (result.Command.Success || i == maxAttemptsOnFailed))
                    return result;

                if (result == null || result.Command.ErrorCode == (int)MilestoneReturnCodes.SurveillanceServerDown)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                else
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Uses the same retry pattern and the same GetViews command as GetViews, but with a fixed
        /// ViewId instead of one supplied by the caller. DoRequestBySite treats the SubItems of
        /// that view as the site's full device list.
        /// </summary>
        private async Task<MilestoneXmlResponse<GroupsResponse>> GetCameras(
            IThirdPartyCameraIntegrator integrator,
            int maxAttemptsOnFailed,
            int delayBetweenFailed
        )
        {
            if (!loggedIn)
                throw new SyncronizeFailedException("You must logged in before requesting views.");

            var cameraParams = new List<MilestoneParam>
            {
                new MilestoneParam { Name = "ViewId", Value = "bb16cc8f-a2c5-44f8-9d20-6e9ac57806f5" },
                new MilestoneParam { Name = "ProcessingMessage", Value="false" }
            };

            for (int i = 1; i <= maxAttemptsOnFailed; i++)
            {
                var result = await DoRequest<GroupsResponse>(GetCommURI(integrator), MilestoneCommand.GetViews, cameraParams, i > 1);

                if (result != null && (result.Command.Success || i == maxAttemptsOnFailed))
                    return result;

                if (result == null || result.Command.ErrorCode == (int)MilestoneReturnCodes.SurveillanceServerDown)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                else
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Fetches the capability flags of one camera, and DoRequest maps each output value onto
        /// the matching bool of CapabilitiesResponse. Retries follow the GetViews pattern.
        /// </summary>
        private async Task<MilestoneXmlResponse<CapabilitiesResponse>> GetCapabilities(
            IThirdPartyCameraIntegrator integrator,
            string cameraId,
            int maxAttemptsOnFailed,
            int delayBetweenFailed
        )
        {
            if (!loggedIn)
                throw new SyncronizeFailedException("You must be logged in to request camera capabilities.");

            var cameraParams = new List<MilestoneParam>
            {
                new MilestoneParam { Name = "CameraId", Value = cameraId },
                new MilestoneParam { Name = "ProcessingMessage", Value="false" }
            };

            for (int i = 1; i <= maxAttemptsOnFailed; i++)
            {
                var result = await DoRequest<CapabilitiesResponse>(GetCommURI(integrator), MilestoneCommand.GetCapabilities, cameraParams, i > 1);

                if (result != null && (result.Command.Success || i == maxAttemptsOnFailed))
                    return result;

                if (result == null || result.Command.ErrorCode == (int)MilestoneReturnCodes.SurveillanceServerDown)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                else
                    return result;
            }

            return null;
        }

        /// <summary>
        /// When a successful reply is returned through the first branch, Presets is rebuilt from the Value
        /// of every output parameter, in reply order and whatever the parameter names are. For
        /// example, values P1 and P2 yield the list P1, P2, replacing anything DoRequest's name
        /// matching set.
        /// </summary>
        private async Task<MilestoneXmlResponse<PresetsResponse>> GetPtzPresets(
            IThirdPartyCameraIntegrator integrator,
            string cameraId,
            int maxAttemptsOnFailed,
            int delayBetweenFailed
        )
        {
            if (!loggedIn)
                throw new SyncronizeFailedException("You must be logged in to request camera capabilities.");

            var cameraParams = new List<MilestoneParam>
            {
                new MilestoneParam { Name = "CameraId", Value = cameraId },
                new MilestoneParam { Name = "ProcessingMessage", Value="false" }
            };

            for (int i = 1; i <= maxAttemptsOnFailed; i++)
            {
                var result = await DoRequest<PresetsResponse>(GetCommURI(integrator), MilestoneCommand.GetPtzPresets, cameraParams, i > 1);

                if (result != null && (result.Command.Success || i == maxAttemptsOnFailed))
                {
                    if (!result.Command.Success)
                        return result;

                    result.Data.Presets = new List<string>();

                    foreach (var param in result.Command.OutputParams)
                        result.Data.Presets.Add(param.Value);

                    return result;
                }

                if (result == null || result.Command.ErrorCode == (int)MilestoneReturnCodes.SurveillanceServerDown)
                {
                    if (delayBetweenFailed > 0)
                        await Task.Delay(delayBetweenFailed);
                }
                else
                    return result;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Core transport: builds the Communication envelope, posts it as UTF-8 XML followed by a
        /// blank line, and deserialises the reply into MilestoneXmlResponse&lt;T&gt;. Any exception
        /// is logged and turned into a null return, whether it comes from the network, an HTTP
        /// error status, malformed XML or a failed conversion. DoConnect and DoLogin retry on that
        /// null.
        /// </summary>
        private async Task<MilestoneXmlResponse<T>?> DoRequest<T>(string url, MilestoneCommand command, List<MilestoneParam>? inputParams = null, bool isRetry = false)
            where T: new()
        {
            try
            {
                var sw = Stopwatch.StartNew();

                _log.LogDebug("{0} web request to {1} for {2}", isRetry ? "Retrying" : "Doing", url, command.ToString());

                // ConnectionId stays null for Connect, and XmlSerializer omits a null element, so
                // only later commands carry the stored id. Command.Name is the enum member name;
                // for example, MilestoneCommand.GetPtzPresets is sent as "GetPtzPresets".
                var request = new MilestoneXmlRequest
                {
                    ConnectionId = (int)command != (int)MilestoneCommand.Connect ? connectionId : null,
                    Command = new MilestoneCommandRequest
                    {
                        SequenceId = sequenceId,
                        Name = command.ToString(),
                        Type = "Request",
                        InputParams = inputParams
                    }
                };

                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/xml; charset=UTF-8";

                // UTF8Encoding(false) keeps a byte order mark out of the request body.
                var writer = new StreamWriter(httpWebRequest.GetRequestStream(), new UTF8Encoding(false));

                var serializer = new XmlSerializer(typeof(MilestoneXmlRequest));
                serializer.Serialize(writer, request);

                // The two CRLF pairs are written after the XML and before Close, which flushes the
                // writer and ends the request body.
                writer.Write("\r\n\r\n");
                writer.Close();

                // Login requests are logged as "[redacted]" because their InputParams hold the
                // decoded password; all other requests are logged in full as JSON.
                _log.LogDebug("Request: {0}", command == MilestoneCommand.LogIn ? "[redacted]" : Newtonsoft.Json.JsonConvert.SerializeObject(request));

                var responser = new XmlSerializer(typeof(MilestoneXmlResponse<T>));
                using var response = await httpWebRequest.GetResponseAsync();
                using var responseStream = response.GetResponseStream();

                var xmlResponse = (MilestoneXmlResponse<T>)responser.Deserialize(responseStream);

                _log.LogDebug("Response: {0}", Newtonsoft.Json.JsonConvert.SerializeObject(xmlResponse));

                // A failed reply is returned without Data being populated here, so callers check
                // Command.Success before relying on Data.
                if (!xmlResponse.Command.Success)
                    return xmlResponse;

                // Success, let's populate a preconfigured T with the return response.
                var props = typeof(T).GetProperties();

                // A new T is filled by name. Each output parameter whose Name equals a public
                // property of T sets that property, and parameters with no matching property are
                // skipped.
                xmlResponse.Data = new T();

                foreach (var param in xmlResponse.Command.OutputParams)
                {
                    var prop = props.FirstOrDefault(e => e.Name == param.Name);

                    if (prop == null)
                        continue;

                    // A bool property is true only for the exact value "Yes", so "yes" or "true"
                    // give false. Other types go through Convert.ChangeType, so Timeout "30"
                    // becomes the int 30, and a value that cannot convert throws into the catch
                    // below, making the whole call return null.
                    if (prop.PropertyType == typeof(bool))
                        prop.SetValue(xmlResponse.Data, param.Value == "Yes");
                    else
                        prop.SetValue(xmlResponse.Data, Convert.ChangeType(param.Value, prop.PropertyType));
                }

                // Elapsed time is logged only on the success path; failed replies return earlier
                // and exceptions skip this.
                sw.Stop();
                _log.LogDebug("Completed Web Request to {0} in {1} milliseconds", url, sw.ElapsedMilliseconds);

                return xmlResponse;
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "Failed to Perform Web Request: {0}", ex.Message);

                // Only the immediate inner exception's message is logged, at Debug level.
                if (ex.InnerException != null)
                    _log.LogDebug("Inner: {0}", ex.InnerException.Message);

                return null;
            }
        }

        #region Classes

        /// <summary>
        /// Target for GetCapabilities output: each bool is set from the parameter of the same name,
        /// and ParseDeviceResults reads only Live and Preset.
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
        /// Filled from the Connect reply. GetGroups and SyncronizeCameras read ConnectionId from
        /// it, and DoRequest converts Timeout to an int.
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
        /// DoRequest still builds an empty instance on success, so Data is non-null but holds no
        /// values.
        /// </summary>
        public class GroupsResponse
        {
            // Nothing, we need to just read SubItems or Items.
        }

        /// <summary>
        /// Filled from the LogIn reply by property name; the sync code checks only Command.Success
        /// and reads none of these values.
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
        /// Presets is set by GetPtzPresets from raw output values, not by DoRequest's name
        /// matching.
        /// </summary>
        public class PresetsResponse
        {
            public List<string> Presets { get; set; }
        }

        #region Request Classes

        /// <summary>
        /// Root element of every outgoing message; MilestoneXmlResponse uses the same Communication
        /// root name for replies.
        /// </summary>
        [XmlRoot(ElementName = "Communication")]
        public class MilestoneXmlRequest
        {
            [XmlElement]
            public string ConnectionId { get; set; }
            [XmlElement]
            public MilestoneCommandRequest Command { get; set; }
        }

        /// <summary>
        /// SequenceId is written as an attribute of the command element. InputParams becomes an
        /// InputParams element holding one Param element per entry, each with Name and Value
        /// attributes.
        /// </summary>
        public class MilestoneCommandRequest
        {
            [XmlAttribute]
            public int SequenceId { get; set; }
            [XmlElement]
            public string Type { get; set; }
            [XmlElement]
            public string Name { get; set; }
            [XmlArray("InputParams"), XmlArrayItem(Type = typeof(MilestoneParam), ElementName = "Param")]
            public List<MilestoneParam> InputParams { get; set; }
        }

        #endregion

        #region Response Classes

        /// <summary>
        /// DoRequest assigns Data after deserialisation, and only when Command reports success.
        /// </summary>
        [XmlRoot(ElementName = "Communication")]
        public class MilestoneXmlResponse<T>
        {
            [XmlElement]
            public MilestoneCommandResponse Command { get; set; }
            public T Data { get; set; }
        }

        /// <summary>
        /// SubItems and Items are both mapped, but the sync code reads only SubItems.
        /// </summary>
        public class MilestoneCommandResponse
        {
            [XmlAttribute]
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
            /// Result is compared with "ok" ignoring case, so "OK" and "Ok" both count as success
            /// and any other text counts as failure.
            /// </summary>
            public bool Success => Result.Equals("ok", StringComparison.CurrentCultureIgnoreCase);
            /// <summary>
            /// Prefers a non-empty ErrorString, then the MilestoneReturnCodes name for ErrorCode,
            /// then Result. For example, an empty ErrorString with ErrorCode 17 gives
            /// "SurveillanceServerDown". A missing ErrorCode deserialises as 0, which is not
            /// defined, so Result is shown.
            /// </summary>
            public string Error
            {
                get
                {
                    if (ErrorString != null && ErrorString.Length > 0)
                        return ErrorString;
                    else if (Enum.IsDefined(typeof(MilestoneV1CameraSyncronizer.MilestoneReturnCodes), ErrorCode))
                        return Enum.GetName(typeof(MilestoneV1CameraSyncronizer.MilestoneReturnCodes), ErrorCode);
                    else
                        return Result;
                }
            }
            [XmlArray("OutputParams"), XmlArrayItem(Type = typeof(MilestoneParam), ElementName = "Param")]
            public List<MilestoneParam> OutputParams { get; set; }
            [XmlArray("SubItems"), XmlArrayItem(ElementName = "Item")]
            public List<MilestoneItem> SubItems { get; set; }
            [XmlArray("Items"), XmlArrayItem(ElementName = "Item")]
            public List<MilestoneItem> Items { get; set; }
        }

        /// <summary>
        /// One Name/Value pair, held as XML attributes and used both for request InputParams and
        /// for reply OutputParams.
        /// </summary>
        public class MilestoneParam
        {
            [XmlAttribute]
            public string Name { get; set; }
            [XmlAttribute]
            public string Value { get; set; }
        }

        /// <summary>
        /// Items nest recursively, so a view can hold sub-views; the sync code uses only the Id and
        /// Name of the SubItems it receives.
        /// </summary>
        public class MilestoneItem
        {
            [XmlAttribute]
            public string Type { get; set; }
            [XmlAttribute]
            public string Name { get; set; }
            [XmlAttribute]
            public string Id { get; set; }
            [XmlArray("Items"), XmlArrayItem(ElementName = "Item")]
            public List<MilestoneItem> Items { get; set; }
        }

        #endregion

        /// <summary>
        /// The member name is sent verbatim as the command name, so renaming a member changes what
        /// the server receives. The numeric values matter only for DoRequest's comparison against
        /// Connect.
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
            GetAllViewsAndCameras
        }

        /// <summary>
        /// https://doc.developer.milestonesys.com/html/index.html?base=baseurl/Appendix_E___Connect_HttpStatusCode_and_HttpStatusDescription.html&tree=tree_4.html
        /// </summary>
        public enum MilestoneReturnCodes
        {
            /// <summary>
            /// Values after an explicit number continue by one, so NotFullyImplemented is 2,
            /// WrongID is 12, SurveillanceServerDown is 17 and TooManySessions is 26.
            /// </summary>
            NotImplemented = 1,
            NotFullyImplemented,
            BadCommandType = 10,
            BadCommandKind,
            WrongID,
            MissingInputParameter,
            WrongInputParameter,
            InvalidCredentials,
            IncorrectPublicKey,
            /// <summary>
            /// DoConnect, GetViews, GetCameras, GetCapabilities and GetPtzPresets treat this code
            /// as transient; they return every other failure without retrying.
            /// </summary>
            SurveillanceServerDown,
            InvalidLicense,
            SecurityError,
            UnknownCameraId,
            UnknownItemId,
            NoPresetsAvailable,
            NotAllowedInThisState,
            FeatureIsDisabled,
            InsufficientUserRights,
            TooManySessions,
            Redirection = 30,
            CommandTimedOut = int.MaxValue - 2,
            InternalError = 2147483646,
            Unknown = 2147483647
        }

        #endregion
    }
}
