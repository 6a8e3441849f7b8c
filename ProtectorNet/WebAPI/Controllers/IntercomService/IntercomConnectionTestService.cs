/*
 * Runs a step-by-step intercom connection test for administrators. A GET returns an ordered plan
 * of steps. A POST runs one named step and returns its check result, and another POST relays a
 * browser WebRTC offer to the recording server and returns the answer. All three endpoints load
 * the intercom with the same permission-filtered query and look up an authorized recording session
 * per tenant and recording server. Recording-server steps are forwarded over that server's
 * connection, while the Obsidian and app-push checks run here against the SignalR client and the
 * database.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Obsidian;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Controllers.IntercomService
{
    /// <summary>
    /// Every endpoint exists only while the vendor's Intercom feature flag is on, and any of the
    /// three listed authentication schemes is accepted.
    /// </summary>
    [FeatureGate(VendorFeatureFlags.Intercom)]
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class IntercomConnectionTestService : SydeRo
    {
        /// <summary>
        /// These names are both the step ids returned in the plan and the route values matched in
        /// RunConnectionTestStep, so a step in the plan only runs if its name has a case there.
        /// </summary>
        private const string RecordingServerStep = "RecordingServer";
        private const string IntercomApiStep = "IntercomAPI";
        private const string IntercomSipStep = "IntercomSIP";
        private const string BrowserWebRtcStep = "BrowserWebRTC";
        private const string ObsidianStep = "Obsidian";
        private const string AppPushStep = "AppPush";
        private const string AppWebRtcStep = "AppWebRTC";

        private readonly IRecordingSessionStore _recordingSessionStore;
        private readonly IVendorFeatures _vendorFeatures;
        /// <summary>
        /// Only the client's Connected and Authorized state and its Calls feature are read here;
        /// nothing in this class connects or disconnects it.
        /// </summary>
        private readonly ObsidianSignalRClientV2 _obsidianSignalRClient;
        /// <summary>
        /// Used only to tell whether link credentials exist; the loaded credentials themselves are
        /// never inspected.
        /// </summary>
        private readonly LinkCredentialStore _linkCredentialStore;
        private readonly ObsidianConfig _obsidianConfig;

        public IntercomConnectionTestService(
            IMultiTenantConfigurationManager mtfConfig,
            ITenantDatabaseLocator dbLocator,
            ProtectorNet.ACE.Server.ILinkingManager linkingManager,
            AdminActivity.IAdminActivityFactory adminActivityFactory,
            ProtectorNet.Auth.Abstract.IPrivilegeCache privilegeCache,
            IRecordingSessionStore recordingSessionStore,
            IVendorFeatures vendorFeatures,
            ObsidianSignalRClientV2 obsidianSignalRClient,
            LinkCredentialStore linkCredentialStore,
            ObsidianConfig obsidianConfig
        ) : base(mtfConfig, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _recordingSessionStore = recordingSessionStore;
            _vendorFeatures = vendorFeatures;
            _obsidianSignalRClient = obsidianSignalRClient;
            _linkCredentialStore = linkCredentialStore;
            _obsidianConfig = obsidianConfig;
        }

        /// <summary>
        /// Describes the ordered steps of the intercom connection test.
        /// </summary>
        [HttpGet("/api/Intercoms/{id}/ConnectionTest")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [RequiresAccessToAnyPartition(Permissions.View_Intercoms)]
        public async Task<ActionResult<IntercomConnectionTestPlan>> GetConnectionTest([FromRoute] int id, CancellationToken ct = default)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            // Gives null both when the intercom does not exist and when the session lacks
            // permission to see it, so both cases return the same 404.
            var intercom = await FindIntercom(db, session, id, ct);
            if (intercom == null)
                return ReturnNotFoundError("id", id);

            var integration = intercom.Integration;
            var server = integration.RecordingServer;
            // Null when the recording server is not connected or not authorized, in which case the
            // RecordingServer step is listed with no port.
            var recordingSession = GetRecordingSession(session.TenantId, integration.RecordingServerId);
            _ = Uri.TryCreate(integration.Address, UriKind.Absolute, out var intercomUri);
            _ = Uri.TryCreate(GetObsidianAddress(), UriKind.Absolute, out var obsidianUri);

            // The first argument of each step is the name the POST endpoint accepts, and the
            // trailing array lists the steps it depends on. BrowserWebRTC is listed here but is
            // run through the Offer endpoint, not the step endpoint.
            var plan = new IntercomConnectionTestPlan
            {
                Steps = new List<IntercomConnectionTestStep>
                {
                    new(RecordingServerStep, RecordingServerStep, "WebServer", "SignalR", recordingSession?.Connection.LocalPort?.ToString()),
                    new(IntercomApiStep, RecordingServerStep, "Intercom", intercomUri?.Scheme.ToUpper() ?? "HTTP", intercomUri?.Port.ToString(), new[] { RecordingServerStep }),
                    new(IntercomSipStep, "Intercom", RecordingServerStep, $"SIP {server.SIPService?.Transport?.ToUpper()}", server.SIPService?.BindPort.ToString(), new[] { RecordingServerStep }),
                    new(BrowserWebRtcStep, "Browser", RecordingServerStep, "WebRTC", null, new[] { RecordingServerStep })
                }
            };

            // The Obsidian and mobile-app steps are appended after the four base steps, so the
            // plan's order stays fixed. AppWebRTC depends only on the RecordingServer step, not on
            // Obsidian.
            if (_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.Online))
            {
                plan.Steps.Add(new(ObsidianStep, "WebServer", ObsidianStep, "SignalR", obsidianUri?.Port.ToString()));
                plan.Steps.Add(new(AppPushStep, ObsidianStep, "MobileApp", "Push", null, new[] { ObsidianStep }));
                plan.Steps.Add(new(AppWebRtcStep, "MobileApp", RecordingServerStep, "WebRTC", null, new[] { RecordingServerStep }));
            }

            return Ok(plan);
        }

        /// <summary>
        /// Runs a single step of the intercom connection test.
        /// </summary>
        [HttpPost("/api/Intercoms/{id}/ConnectionTest/{step}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [RequiresAccessToAnyPartition(Permissions.View_Intercoms)]
        public async Task<ActionResult<IntercomCheckResult>> RunConnectionTestStep([FromRoute] int id, [FromRoute] string step)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            var intercom = await FindIntercom(db, session, id);
            if (intercom == null)
                return ReturnNotFoundError("id", id);

            var recordingServerId = intercom.Integration.RecordingServerId;
            // The match is an exact, case-sensitive string comparison, and any unknown name,
            // including BrowserWebRTC, gets a 404 naming the step.
            switch (step)
            {
                case RecordingServerStep:
                    return Ok(CheckRecordingServer(session.TenantId, intercom.Integration.RecordingServer));
                case IntercomApiStep:
                case IntercomSipStep:
                case AppWebRtcStep:
                    // These three checks are carried out by the recording server itself, which
                    // receives the step name unchanged.
                    return Ok(await CheckOnRecordingServer(session.TenantId, recordingServerId, intercom.Id, step));
                case ObsidianStep:
                    return Ok(await CheckObsidian());
                case AppPushStep:
                    return Ok(await CheckAppPush(db, intercom));
                default:
                    return ReturnNotFoundError("step", step);
            }
        }

        /// <summary>
        /// Starts a peer connection between the browser and the recording server
        /// used for the intercom connection test. The browser uses it to verify there is a
        /// working WebRTC path to the recording server.
        /// </summary>
        [HttpPost("/api/Intercoms/{id}/ConnectionTest/BrowserWebRTC/Offer")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [RequiresAccessToAnyPartition(Permissions.View_Intercoms)]
        public async Task<ActionResult<TestPeerConnectionAnswer>> StartBrowserWebRtcTest([FromRoute] int id, [FromBody] TestPeerConnectionRequest request)
        {
            var session = await GetAdminSession();
            using var db = await GetDb();

            var intercom = await FindIntercom(db, session, id);
            if (intercom == null)
                return ReturnNotFoundError("id", id);

            var recordingSession = GetRecordingSession(session.TenantId, intercom.Integration.RecordingServerId);
            // Failures here still return 200, with a Reason code instead of an Answer, so the
            // browser reads the outcome from the body.
            if (recordingSession == null)
                return Ok(new TestPeerConnectionAnswer 
                { 
                    Reason = new("RecordingServerDisconnected") 
                });

            // A new Guid on each call keeps every test peer connection distinct; a null response
            // means the server did not reply.
            var response = await recordingSession.Connection.StartTestPeerConnection(Guid.NewGuid(), request.Offer);
            if (response == null)
                return Ok(new TestPeerConnectionAnswer 
                { 
                    Reason = new("RecordingServerNoReply") 
                });

            // Only an OK result passes the SDP answer through; every other result becomes the same
            // generic failure reason.
            return response.Result switch
            {
                CommandResult.Success => Ok(new TestPeerConnectionAnswer { Answer = response.Answer }),
                _ => Ok(new TestPeerConnectionAnswer 
                { 
                    Reason = new("WebRtcAnswerFailed") 
                })
            };
        }

        /// <summary>
        /// Checks stop at the first failure: no authorized session means offline, and an Outdated
        /// status fails even though the session is authorized.
        /// </summary>
        private IntercomCheckResult CheckRecordingServer(Guid tenantId, RecordingServer server)
        {
            var result = new IntercomCheckResult();
            var recordingSession = GetRecordingSession(tenantId, server.Id);
            if (recordingSession == null)
                return result.Fail("RecordingServerOffline", ("name", server.Name));

            // A null Status makes this pattern false, so a session without status information
            // counts as up to date.
            if (recordingSession.Status?.Connection is Cameras.Common.Recording.ServerConnectionStatus.InvalidVersion)
                return result.Fail("RecordingServerOutdated", ("name", server.Name), ("version", server.Version));

            // The port detail is filled only on success, and only when the connection reports a
            // local port.
            if (recordingSession.Connection.LocalPort.HasValue)
                result.Details["Port"] = recordingSession.Connection.LocalPort.ToString();

            return result.Note("RecordingServerConnected", ("address", server.LastConnectionIP), ("version", server.Version));
        }

        /// <summary>
        /// A null reply from the recording server is reported as no reply rather than as an
        /// exception.
        /// </summary>
        private async Task<IntercomCheckResult> CheckOnRecordingServer(Guid tenantId, int recordingServerId, int intercomId, string step)
        {
            var recordingSession = GetRecordingSession(tenantId, recordingServerId);
            if (recordingSession == null)
                return new IntercomCheckResult().Fail("RecordingServerDisconnected");

            return await recordingSession.Connection.CheckIntercomConnection(intercomId, step)
                ?? new IntercomCheckResult().Fail("RecordingServerNoReply");
        }

        /// <summary>
        /// Conditions are checked in order (link credentials, connection, authorization, Calls
        /// feature), and the first one that is missing decides the failure reason.
        /// </summary>
        private async Task<IntercomCheckResult> CheckObsidian()
        {
            var result = new IntercomCheckResult();
            var address = GetObsidianAddress();

            var credentials = await _linkCredentialStore.Load();
            if (credentials == null)
                return result.Fail("ObsidianNotLinked");
            if (!_obsidianSignalRClient.Connected)
                return result.Fail("ObsidianNotConnected", ("address", address));
            if (!_obsidianSignalRClient.Authorized)
                return result.Fail("ObsidianNotAuthorized", ("address", address));

            var calls = _obsidianSignalRClient.GetFeature<ProtectorNet.Obsidian.Features.Calls>();
            if (calls == null)
                return result.Fail("ObsidianCallsUnavailable");

            return result.Note("ObsidianConnected", ("address", address));
        }

        /// <summary>
        /// The includes serve both callers: the SIP service feeds the plan's SIP step, and
        /// ForwardLists feeds CheckAppPush. Soft-deleted intercoms are excluded along with those
        /// outside the caller's permitted partitions.
        /// </summary>
        private static Task<Intercom> FindIntercom(MainDatabaseContext db, HCCustomSession session, int id, CancellationToken ct = default)
        {
            return db.Intercoms
                .Include(e => e.Integration).ThenInclude(e => e.RecordingServer).ThenInclude(e => e.SIPService)
                .Include(e => e.ForwardLists)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_Intercoms)
                .FirstOrDefaultAsync(x => x.Id == id, ct);
        }

        /// <summary>
        /// Returns a session only if the store has one, it is a RecordingSession and it is
        /// authorized; callers treat null as disconnected or offline.
        /// </summary>
        private RecordingSession GetRecordingSession(Guid tenantId, int recordingServerId)
        {
            return _recordingSessionStore.TryGetSession(tenantId, recordingServerId, out var session)
                && session is RecordingSession recordingSession
                && recordingSession.Authorized
                ? recordingSession
                : null;
        }

        /// <summary>
        /// A non-empty override address always wins over the vendor's portal server.
        /// </summary>
        private string GetObsidianAddress() => string.IsNullOrEmpty(_obsidianConfig.OverridePortalAddress)
            ? _vendorFeatures.ObsidianPortalServer
            : _obsidianConfig.OverridePortalAddress;

        /// <summary>
        /// Collects forward lists reached through apartments linked to the intercom plus the
        /// intercom's own lists, then their users, then those users' mobile credentials. With no
        /// user destinations the result is a Warning rather than a failure.
        /// </summary>
        private static async Task<IntercomCheckResult> CheckAppPush(MainDatabaseContext db, Intercom intercom)
        {
            var result = new IntercomCheckResult();

            var forwardListIds = await db.ForwardLists.FilterSoftDeleted()
                .Where(e => e.Apartments.Any(a =>
                    a.IntercomId == intercom.Id
                    && a.Apartment.DeletedOn == default))
                .Select(e => e.Id)
                .ToListAsync();
            // These lists were loaded with the intercom, so they are filtered in memory by their
            // Deleted flag. An id already found via apartments may be added twice, which the
            // Contains filter below tolerates.
            forwardListIds.AddRange(intercom.ForwardLists.Where(e => !e.Deleted).Select(e => e.Id));

            var userIds = await db.ForwardLists.FilterSoftDeleted()
                .Where(e => forwardListIds.Contains(e.Id))
                .SelectMany(e => e.Numbers)
                .Where(e => e.UserId != null && e.User.DeletedOn == default)
                .Select(e => e.UserId.Value)
                .Distinct()
                .ToListAsync();
            if (userIds.Count == 0)
            {
                // The status is set directly, so this outcome is a Warning and never a failure.
                result.Result = IntercomCheckStatus.Warning;
                result.Reasons.Add(new("NoUserDestinations"));
                return result;
            }

            // Only MobilePhone or ProtectorGo credentials with a push token count, and one user
            // can yield several rows, one per credential.
            var usersWithApp = await db.Users.FilterSoftDeleted()
                .Where(e => userIds.Contains(e.Id))
                .SelectMany(e => e.Cards)
                .FilterSoftDeleted()
                .Where(e => (e.CredentialType == CredentialType.MobileCredential || e.CredentialType == CredentialType.WLMobileCredential)
                    && e.MobileCredential.PushToken != null)
                .Select(e => new
                {
                    UserId = e.UserId.Value,
                    e.MobileCredential.DeviceType,
                    e.MobileCredential.VoipToken
                })
                .ToListAsync();
            // Credentials are counted here, but reachable users are counted distinctly. For
            // example, an Android user 1, an iOS user 2 with a VoIP token and an iOS user 3
            // without one give missingVoipToken 1 and reachableUsers 2.
            var missingVoipToken = usersWithApp.Count(e => e.DeviceType == "ios" && string.IsNullOrEmpty(e.VoipToken));
            var reachableUsers = usersWithApp.Where(e => e.DeviceType != "ios" || !string.IsNullOrEmpty(e.VoipToken)).Select(e => e.UserId).Distinct().Count();

            // With no credentials the check fails outright; with credentials that are all on iOS
            // and lack VoIP tokens, it fails with their count.
            if (usersWithApp.Count == 0)
                return result.Fail("NoUsersWithApp");
            if (reachableUsers == 0)
                return result.Fail("IosWithoutVoipToken", ("count", missingVoipToken));

            // "total" is the number of distinct destination users, so 2 reachable out of 5 shows
            // that some users have no usable app. The VoIP note is added to the same result only
            // when some iOS credentials lack a token.
            result.Note("UsersWithApp", ("count", reachableUsers), ("total", userIds.Count));
            if (missingVoipToken > 0)
                result.Note("IosWithoutVoipToken", ("count", missingVoipToken));

            return result;
        }
    }
}
