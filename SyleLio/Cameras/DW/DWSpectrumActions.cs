/*
 * Adapts a tenant's DW Spectrum cameras to the platform's camera-integrator contract. Proxy
 * requests get a bearer token from a DWSpectrumAPI login, and when the remote side rejects a token
 * only the session that token came from is dropped. Each camera operation first loads the camera
 * record from the tenant's database and returns null, or does nothing, when the record is missing.
 * It then calls DWSpectrumAPI on a path built from the camera's ServiceUrl: first with maxRetries
 * set to 0, then again with the default retries if that attempt returns null or throws. The class
 * keeps only the database locator, and each call builds its own DWSpectrumAPI instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Enums;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.DW.DTOs;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using CameraIntegratorType = ProtectorNet.Cameras.Abstract.CameraIntegratorType;

namespace ProtectorNet.Cameras.DW
{
    /// <summary>
    /// DW Spectrum VMS integration. Scoped socket (<see cref="ICameraIntegratorActions"/>) +
    /// proxy operator.
    /// </summary>
    public class DWSpectrumActions : ICameraIntegratorActions
    {
        /// <summary>
        /// Resolves the tenant's database on every call. Since this is the only state the class
        /// keeps, one instance can serve requests for any tenant.
        /// </summary>
        private readonly ITenantDatabaseLocator _databaseLocator;
        public CameraIntegratorType Type => CameraIntegratorType.DWSpectrum;
        public bool RequiresProxy => true;

        public DWSpectrumActions(ITenantDatabaseLocator databaseLocator)
        {
            _databaseLocator = databaseLocator;
        }

        #region proxy operator (tunnel)

        /// <summary>
        /// Logs in with the integrator's settings and sets the resulting token as a Bearer
        /// Authorization header on the outgoing request. On a failed login it returns false and
        /// leaves the request untouched, so the caller knows the request has no credentials.
        /// </summary>
        public async Task<bool> PrepareProxyRequest(System.Net.Http.HttpRequestMessage request, IThirdPartyCameraIntegrator integrator)
        {
            var api = new DWSpectrumAPI(integrator);
            if (!await api.Login()) return false;
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", api.AuthToken);
            return true;
        }

        /// <summary>
        /// Passes the raw token from the rejected request's Authorization header. If the request
        /// had no such header, null is passed on. The work is synchronous; the completed task
        /// exists only to match the async contract.
        /// </summary>
        public Task InvalidateProxySession(System.Net.Http.HttpRequestMessage rejected, IThirdPartyCameraIntegrator integrator)
        {
            // Only drop the cache entry this exact token produced — see DWSpectrumAPI.Invalidate.
            DWSpectrumAPI.Invalidate(integrator, rejected.Headers.Authorization?.Parameter);
            return Task.CompletedTask;
        }

        #endregion

        #region scoped-control socket

        /// <summary>
        /// Asks the VMS for a stream ticket and copies its token and lifetime into a
        /// StreamCredential. A null ticket or an empty token gives null, never a credential without
        /// a token.
        /// </summary>
        public async Task<StreamCredential?> CreateStreamCredential(IThirdPartyCameraIntegrator integrator)
        {
            var ticket = await new DWSpectrumAPI(integrator).CreateTicket();
            if (ticket == null || string.IsNullOrEmpty(ticket.Token)) return null;
            return new StreamCredential { Token = ticket.Token, ExpiresInS = ticket.ExpiresInS };
        }

        #endregion

        #region environment-agnostic operations

        /// <summary>
        /// Returns null for an unknown camera but an empty list when no attempt yields a reply, so
        /// callers can tell a missing camera from a camera with no recordings. An exception thrown
        /// by either RecordedTimePeriods call is not caught here and reaches the caller.
        /// </summary>
        public async Task<List<RecordingRange>> GetRecordingRange(Guid tenantId, int cameraIntegratorId, int cameraId, int profileId, string motionRegions = null)
        {
            var mainDatabase = await _databaseLocator.GetOrCreateTenantDatabaseAsync(tenantId);
            var camera = await DatabaseUtilities.GetCameraAsync(mainDatabase, cameraIntegratorId, cameraId);
            if (camera == null) return null;

            // Try to get cloud path first, then fallback to local path
            var cloudPath = camera.ServiceUrl + DWSpectrumAPI.GetCloudCameraRecordingDatesAPiPath;
            // Both paths share the camera's ServiceUrl as their base and differ only in the API
            // path constant appended to it.
            var localPath = camera.ServiceUrl + DWSpectrumAPI.GetCameraRecordingDatesAPiPath;

            // First attempt with cloud path (no retry, fail fast)
            var response = await new DWSpectrumAPI(camera)
                .RecordedTimePeriods(profileId, cameraId, 0, 0, cloudPath, null, true, maxRetries: 0);

            // If cloud path fails, try local server path
            if (response == null)
            {
                // Only a null response triggers the local attempt; this message is written at
                // Information level.
                Utilities.Logger.LogForAgentPanel(Microsoft.Extensions.Logging.LogLevel.Information,
                   "DWSpectrumActions:GetRecordingRange",
                   $"Cloud path failed for camera {cameraId}, trying local server path",
                   tenantId, cameraId);

                // The local attempt uses the API's default retry count and leaves off the trailing
                // true argument that the cloud attempt passed.
                response = await new DWSpectrumAPI(camera)
                    .RecordedTimePeriods(profileId, cameraId, 0, 0, localPath, null);
            }

            // Covers both a null response after both attempts and a response that arrived without
            // a Reply.
            if (response?.Reply == null)
                return new List<RecordingRange>();

            // camera.TimeZone must be an ID the host system recognises. FindSystemTimeZoneById
            // throws for an unknown ID and for null, and that exception would reach the caller.
            var tz = TimeZoneInfo.FindSystemTimeZoneById(camera.TimeZone);
            // Flattens the periods of every reply entry into one list. StartTime is in Unix epoch
            // milliseconds, and the stop time is start plus Duration milliseconds. A Duration of
            // -1 is treated as open-ended and closed at the current UTC time. For example, a start
            // of 1000000 with a Duration of 60000 gives a stop 60 seconds after the start, and
            // both are then converted from UTC into the camera's zone.
            return response.Reply
                .SelectMany(e => e.Periods)
                .Select(e => new RecordingRange
                {
                    StartTime = TimeZoneInfo.ConvertTimeFromUtc(DateTimeOffset.FromUnixTimeMilliseconds(e.StartTime).UtcDateTime, tz),
                    StopTime = TimeZoneInfo.ConvertTimeFromUtc(e.Duration == -1 ? DateTime.UtcNow : DateTimeOffset.FromUnixTimeMilliseconds(e.StartTime).UtcDateTime.AddMilliseconds(e.Duration), tz)
                })
                .ToList();
        }

        /// <summary>
        /// Tells GetSnapshotAsync whether analytics are wanted, which is true when type is anything
        /// other than None. A null snapshotTime is passed through unchanged to both attempts.
        /// </summary>
        public async Task<SnapshotResponse> GetSnapshot(Guid tenantId, int cameraIntegratorId, int cameraId, DateTime? snapshotTime, int? profileId, AnalyticsType type)
        {
            var mainDatabase = await _databaseLocator.GetOrCreateTenantDatabaseAsync(tenantId);
            var camera = await DatabaseUtilities.GetCameraAsync(mainDatabase, cameraIntegratorId, cameraId);
            if (camera == null) return null;

            // Try to get cloud path first, then fallback to local path
            var cloudPath = camera.ServiceUrl + DWSpectrumAPI.GetCameraSnapshotApiPath;
            var localPath = camera.ServiceUrl + DWSpectrumAPI.GetCameraSnapshotApiPath;

            // First attempt with cloud path (no retry, fail fast)
            var response = await new DWSpectrumAPI(camera)
                 .GetSnapshotAsync(profileId, cameraId, snapshotTime, false, null, cloudPath, type != AnalyticsType.None, maxRetries: 0);

            // If cloud path fails, try local server path
            if (response == null)
            {
                Utilities.Logger.LogForAgentPanel(Microsoft.Extensions.Logging.LogLevel.Information, "DWSpectrumActions:GetSnapshot", $"cloud path failed for camera :{cameraId}, trying local server path", tenantId, cameraId);
                // Uses the same arguments as the cloud attempt, except that maxRetries is left at
                // the API's default.
                response = await new DWSpectrumAPI(camera)
                     .GetSnapshotAsync(profileId, cameraId, snapshotTime, false, null, localPath, type != AnalyticsType.None);
                Utilities.Logger.LogForAgentPanel(Microsoft.Extensions.Logging.LogLevel.Information, "DWSpectrumActions:GetSnapshot", $"found snapshot on local server path :{cameraId}", tenantId, cameraId);

            }
            // Null here means neither attempt produced an image, so the method returns null
            // instead of a SnapshotResponse with no picture.
            if (response is null)
            {
                Utilities.Logger.LogForAgentPanel(Microsoft.Extensions.Logging.LogLevel.Information, "DWSpectrumActions:GetSnapshot", $"no Snapshot found for camera :{cameraId}", tenantId, cameraId);

                return null;
            }
            // The picture from whichever attempt answered, carried as Base64 text as SnapshotResponse holds it.
            return new SnapshotResponse
            {
                Result = CommandResult.Success,
                Snapshot = Convert.ToBase64String(response)
            };
        }

        /// <summary>
        /// Unlike the read methods, this fallback is driven by exceptions: the local attempt runs
        /// when the cloud call throws. If the local call also throws, the error is logged and
        /// rethrown. A missing camera returns silently.
        /// </summary>
        public async Task MoveToPreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetToken, int? profileId)
        {
            var mainDatabase = await _databaseLocator.GetOrCreateTenantDatabaseAsync(tenantId);
            var camera = await DatabaseUtilities.GetCameraAsync(mainDatabase, cameraIntegratorId, cameraId);
            if (camera == null) return;

            // Try cloud path first, fallback to local server path (same pattern as all other DW operations)
            var cloudPath = camera.ServiceUrl + DWSpectrumAPI.GoToPresetPath;
            var localPath = camera.ServiceUrl + DWSpectrumAPI.GoToPresetPath;

            try
            {
                // First attempt with cloud path (no retry, fail fast)
                await new DWSpectrumAPI(camera)
                    .GoToPreset(profileId, presetToken, cloudPath, maxRetries: 0);
            }
            catch (Exception ex)
            {
                Utilities.Logger.LogForAgentPanel(Microsoft.Extensions.Logging.LogLevel.Information,
                    "DWSpectrumActions:MoveToPreset",
                    $"Cloud path failed for camera {cameraId}: {ex.Message}, trying local server path",
                    tenantId, cameraId);

                try
                {
                    await new DWSpectrumAPI(camera)
                        .GoToPreset(profileId, presetToken, localPath);
                }
                catch (Exception localEx)
                {
                    Utilities.Logger.LogForAgentPanel(Microsoft.Extensions.Logging.LogLevel.Error,
                        "DWSpectrumActions:MoveToPreset",
                        $"Local path also failed for camera {cameraId}: {localEx.Message}",
                        tenantId, cameraId);
                    // Rethrows the local exception with its stack trace intact. The cloud
                    // exception survives only in the earlier log message.
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns whatever DWSpectrumAPI.AddPreset gives back from the first attempt that does not
        /// throw. The result is null only when the camera is missing or the API itself returns
        /// null.
        /// </summary>
        public async Task<string> AddPreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetName, int? profileId)
        {
            var mainDatabase = await _databaseLocator.GetOrCreateTenantDatabaseAsync(tenantId);
            var camera = await DatabaseUtilities.GetCameraAsync(mainDatabase, cameraIntegratorId, cameraId);
            if (camera == null) return null;

            // Try cloud path first, fallback to local server path (same pattern as all other DW operations)
            var cloudPath = camera.ServiceUrl + DWSpectrumAPI.AddPresetPath;
            var localPath = camera.ServiceUrl + DWSpectrumAPI.AddPresetPath;

            try
            {
                // First attempt with cloud path (no retry, fail fast)
                return await new DWSpectrumAPI(camera)
                    .AddPreset(profileId, presetName, cloudPath, maxRetries: 0);
            }
            catch (Exception ex)
            {
                Utilities.Logger.LogForAgentPanel(Microsoft.Extensions.Logging.LogLevel.Information,
                    "DWSpectrumActions:AddPreset",
                    $"Cloud path failed for camera {cameraId}: {ex.Message}, trying local server path",
                    tenantId, cameraId);

                try
                {
                    return await new DWSpectrumAPI(camera)
                        .AddPreset(profileId, presetName, localPath);
                }
                catch (Exception localEx)
                {
                    Utilities.Logger.LogForAgentPanel(Microsoft.Extensions.Logging.LogLevel.Error,
                        "DWSpectrumActions:AddPreset",
                        $"Local path also failed for camera {cameraId}: {localEx.Message}",
                        tenantId, cameraId);
                    // Rethrows the local failure, so a caller never gets a value when both
                    // attempts throw.
                    throw;
                }
            }
        }

        /// <summary>
        /// Follows the same cloud-then-local exception pattern as MoveToPreset and passes the token
        /// of the preset to remove.
        /// </summary>
        public async Task RemovePreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetToken, int? profileId)
        {
            var mainDatabase = await _databaseLocator.GetOrCreateTenantDatabaseAsync(tenantId);
            var camera = await DatabaseUtilities.GetCameraAsync(mainDatabase, cameraIntegratorId, cameraId);
            if (camera == null) return;

            // Try cloud path first, fallback to local server path (same pattern as all other DW operations)
            var cloudPath = camera.ServiceUrl + DWSpectrumAPI.RemovePresetPath;
            var localPath = camera.ServiceUrl + DWSpectrumAPI.RemovePresetPath;

            try
            {
                // First attempt with cloud path (no retry, fail fast)
                await new DWSpectrumAPI(camera)
                    .RemovePreset(profileId, presetToken, cloudPath, maxRetries: 0);
            }
            catch (Exception ex)
            {
                Utilities.Logger.LogForAgentPanel(Microsoft.Extensions.Logging.LogLevel.Information,
                    "DWSpectrumActions:RemovePreset",
                    $"Cloud path failed for camera {cameraId}: {ex.Message}, trying local server path",
                    tenantId, cameraId);

                try
                {
                    await new DWSpectrumAPI(camera)
                        .RemovePreset(profileId, presetToken, localPath);
                }
                catch (Exception localEx)
                {
                    Utilities.Logger.LogForAgentPanel(Microsoft.Extensions.Logging.LogLevel.Error,
                        "DWSpectrumActions:RemovePreset",
                        $"Local path also failed for camera {cameraId}: {localEx.Message}",
                        tenantId, cameraId);
                    // The cloud exception is only logged; the local exception is the one the
                    // caller sees.
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends presetName to the SetPresetPath endpoint through DWSpectrumAPI.AddPreset and
        /// discards its return value. Failure handling matches MoveToPreset: log, try the local
        /// path, then log and rethrow.
        /// </summary>
        public async Task UpdatePreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetToken, string presetName, int? profileId)
        {
            var mainDatabase = await _databaseLocator.GetOrCreateTenantDatabaseAsync(tenantId);
            var camera = await DatabaseUtilities.GetCameraAsync(mainDatabase, cameraIntegratorId, cameraId);
            if (camera == null) return;

            // Try cloud path first, fallback to local server path (same pattern as all other DW operations)
            var cloudPath = camera.ServiceUrl + DWSpectrumAPI.SetPresetPath;
            var localPath = camera.ServiceUrl + DWSpectrumAPI.SetPresetPath;

            try
            {
                // First attempt with cloud path (no retry, fail fast)
                await new DWSpectrumAPI(camera)
                    .AddPreset(profileId, presetName, cloudPath, maxRetries: 0);
            }
            catch (Exception ex)
            {
                Utilities.Logger.LogForAgentPanel(Microsoft.Extensions.Logging.LogLevel.Information,
                    "DWSpectrumActions:UpdatePreset",
                    $"Cloud path failed for camera {cameraId}: {ex.Message}, trying local server path",
                    tenantId, cameraId);

                try
                {
                    await new DWSpectrumAPI(camera)
                        .AddPreset(profileId, presetName, localPath);
                }
                catch (Exception localEx)
                {
                    Utilities.Logger.LogForAgentPanel(Microsoft.Extensions.Logging.LogLevel.Error,
                        "DWSpectrumActions:UpdatePreset",
                        $"Local path also failed for camera {cameraId}: {localEx.Message}",
                        tenantId, cameraId);
                    throw;
                }
            }
        }

        /// <summary>
        /// Always returns a faulted task instead of throwing on the spot, so the
        /// NotSupportedException only surfaces when the caller awaits or inspects the task.
        /// </summary>
        public Task TriggerRecording(Guid tenantId, int cameraIntegratorId, int cameraId, int preBuffer, int postBuffer, int? profileId) => Task.FromException(new NotSupportedException());

        #endregion
    }
}
