/*
 * Each tenant-scoped action opens the tenant's main database through the locator, loads the
 * third-party camera by its local id, builds a new ValerusAPI from that camera's integrator and
 * logs in before it makes one call with the camera's Valerus id. The proxy and stream-credential
 * methods skip the database and work straight from the integrator passed in. The class keeps no
 * session state: its only field is the database locator, and any reuse of tokens is left to
 * ValerusAPI. The tenant-scoped actions report failures by throwing, while the proxy and stream
 * methods report them as false or null.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Enums;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Cameras.Valerus.DTOs;
using ProtectorNet.CommonActors;
using CameraIntegratorType = ProtectorNet.Cameras.Abstract.CameraIntegratorType;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace ProtectorNet.Cameras.Valerus
{
    public class ValerusCameraActions : ICameraIntegratorActions
    {
        private readonly ITenantDatabaseLocator _databaseLocator;
        public CameraIntegratorType Type => CameraIntegratorType.Valerus;

        public bool RequiresProxy => true;

        public ValerusCameraActions(ITenantDatabaseLocator databaseLocator)
        {
            _databaseLocator = databaseLocator;
        }

        /// <summary>
        /// Logs in with a fresh client for the integrator and, on success, stamps the request with
        /// that client's token; a failed login returns false and leaves the request headers as they
        /// were.
        /// </summary>
        public async Task<bool> PrepareProxyRequest(HttpRequestMessage request,
            IThirdPartyCameraIntegrator integrator)
        {
            var client = new ValerusAPI(integrator);
            if (!await client.Login())
                return false;

            // Removing first leaves exactly one VII-Authorization value, because adding alone
            // would append to any token already on the request; TryAddWithoutValidation adds the
            // custom header and its Bearer value without format checks.
            request.Headers.Remove("VII-Authorization");
            request.Headers.TryAddWithoutValidation("VII-Authorization", $"Bearer {client.AuthToken}");
            return true;
        }

        /// <summary>
        /// Completes synchronously: it reads the token that the rejected request was sent with and
        /// hands it to ValerusAPI.Invalidate for this integrator.
        /// </summary>
        public Task InvalidateProxySession(HttpRequestMessage rejected, IThirdPartyCameraIntegrator integrator)
        {
            // Only the first header value is used, with the "Bearer " prefix stripped so the raw
            // token is passed in the same form PrepareProxyRequest wrote it; if the header is
            // absent, nothing is invalidated.
            if (rejected.Headers.TryGetValues("VII-Authorization", out var values))
                ValerusAPI.Invalidate(integrator, values.FirstOrDefault()?.Replace("Bearer ", ""));
            return Task.CompletedTask;
        }

        public async Task<StreamCredential> CreateStreamCredential(IThirdPartyCameraIntegrator integrator)
        {
            var client = new ValerusAPI(integrator);
            // Uses KeepAlive rather than Login, and a failure returns null instead of throwing, so
            // callers must check for null.
            if (!await client.KeepAlive())
                return null;

            // The credential carries the client's current token and its expiry in seconds, both as
            // the client reports them.
            return new StreamCredential
            {
                Token = client.AuthToken,
                ExpiresInS = client.AuthTokenExpiresInS
            };
        }

        /// <summary>
        /// Sends a Create PTZ command carrying only the preset name and returns the preset token
        /// parsed from the response body; a failed login or a non-success response throws with the
        /// status and body in the message.
        /// </summary>
        public async Task<string> AddPreset(Guid tenantId, int cameraIntegratorId, int cameraId,
            string presetName, int? profileId)
        {
            using var ctx = await _databaseLocator.LocateDatabase(tenantId);
            var camera = await ctx.ThirdPartyCameras.Include(c => c.CameraIntegrator).FirstOrDefaultAsync(c => c.Id == cameraId);

            var api = new ValerusAPI((IThirdPartyCameraIntegrator)camera.CameraIntegrator);
            if (!await api.Login())
                throw new Exception("Failed to login to valerus.");

            // The API is addressed with the camera's Valerus id (its SourceId), not the local
            // cameraId used for the database lookup.
            return await api.CreatePreset(camera.SourceId, presetName);
        }

        /// <summary>
        /// Logs in, fetches the recording sources for the camera and profile, and shifts each range
        /// from UTC into the integrator's time zone.
        /// </summary>
        public async Task<List<RecordingRange>> GetRecordingRange(Guid tenantId, int cameraIntegratorId,
            int cameraId, int profileId, string motionRegions = null)
        {
            using var ctx = await _databaseLocator.LocateDatabase(tenantId);
            var camera = await ctx.ThirdPartyCameras.Include(c => c.CameraIntegrator).FirstOrDefaultAsync(c => c.Id == cameraId);

            var api = new ValerusAPI((IThirdPartyCameraIntegrator)camera.CameraIntegrator);
            if (!await api.Login())
                throw new Exception("Failed to login to valerus.");

            var sources = await api.GetSourceRecordings(camera.SourceId);
            var tz = SystemTimeZoneHelper.FindTimeZoneByStandardName(camera.CameraIntegrator.TimeZone);
            return sources.ConvertAll(e => new RecordingRange
            {
                StartTime = TimeZoneInfo.ConvertTimeFromUtc(e.StartTime, tz),
                StopTime = TimeZoneInfo.ConvertTimeFromUtc(e.EndTime.Year == 9999 ? DateTime.UtcNow : e.EndTime, tz)
            });
        }

        public async Task<SnapshotResponse> GetSnapshot(Guid tenantId, int cameraIntegratorId, int cameraId,
            DateTime? snapshotTime, int? profileId, AnalyticsType type)
        {
            using var ctx = await _databaseLocator.LocateDatabase(tenantId);
            var camera = await ctx.ThirdPartyCameras.Include(c => c.CameraIntegrator).FirstOrDefaultAsync(c => c.Id == cameraId);

            var api = new ValerusAPI((IThirdPartyCameraIntegrator)camera.CameraIntegrator);
            if (!await api.Login())
                throw new Exception("Failed to login to valerus.");

            // The recorder gives its current picture of the camera; the bytes are carried as
            // Base64 text, as SnapshotResponse holds them.
            var response = await api.RetrieveSnapshot(camera.SourceId);
            return new SnapshotResponse
            {
                Result = CommandResult.Success,
                Snapshot = Convert.ToBase64String(response)
            };
        }

        public async Task TriggerRecording(Guid tenantId, int cameraIntegratorId, int cameraId, int preBuffer, int postBuffer, int? profileId)
        {
            throw new NotSupportedException();
        }

        public async Task MoveToPreset(Guid tenantId, int cameraIntegratorId, int cameraId,
            string presetToken, int? profileId)
        {
            using var ctx = await _databaseLocator.LocateDatabase(tenantId);
            var camera = await ctx.ThirdPartyCameras.Include(c => c.CameraIntegrator).FirstOrDefaultAsync(c => c.Id == cameraId);

            var api = new ValerusAPI((IThirdPartyCameraIntegrator)camera.CameraIntegrator);
            if (!await api.Login())
                throw new Exception("Failed to login to valerus.");

            await api.GoToPreset(camera.SourceId, presetToken);
        }

        public async Task RemovePreset(Guid tenantId, int cameraIntegratorId, int cameraId,
            string presetToken, int? profileId)
        {
            using var ctx = await _databaseLocator.LocateDatabase(tenantId);
            var camera = await ctx.ThirdPartyCameras.Include(c => c.CameraIntegrator).FirstOrDefaultAsync(c => c.Id == cameraId);

            var api = new ValerusAPI((IThirdPartyCameraIntegrator)camera.CameraIntegrator);
            if (!await api.Login())
                throw new Exception("Failed to login to valerus.");

            // Removal identifies the preset by its token alone.
            await api.RemovePreset(camera.SourceId, presetToken);
        }

        public async Task UpdatePreset(Guid tenantId, int cameraIntegratorId, int cameraId,
            string presetToken, string presetName, int? profileId)
        {
            using var ctx = await _databaseLocator.LocateDatabase(tenantId);
            var camera = await ctx.ThirdPartyCameras.Include(c => c.CameraIntegrator).FirstOrDefaultAsync(c => c.Id == cameraId);

            var api = new ValerusAPI((IThirdPartyCameraIntegrator)camera.CameraIntegrator);
            if (!await api.Login())
                throw new Exception("Failed to login to valerus.");

            // SetPreset receives both the token that selects the preset and the new name.
            await api.SetPreset(camera.SourceId, presetToken, presetName);
        }
    }
}
