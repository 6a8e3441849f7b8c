/*
 * Lets camera actions reach a recording server that is connected for a tenant: snapshots, presets,
 * triggered recordings and recording ranges. Each method first finds the live RecordingSession for
 * the tenant and integrator pair in the shared store. If none is found, it throws "Recording
 * Server is offline". Otherwise it forwards the call over that session's connection. A missing
 * profile id is sent as 0. Preset and trigger replies go through EnsureValidResult, which turns
 * anything that is not Successful into an exception. Snapshot and range replies are returned
 * directly.
 */
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Common;
using ProtectorNet.Cameras.Common.Enums;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.CommonActors;
using CameraIntegratorType = ProtectorNet.Cameras.Abstract.CameraIntegratorType;
using ProtectorNet.Lang;

namespace ProtectorNet.Cameras.Recording
{
    public class RecordingActions : ICameraIntegratorActions
    {
        private IRecordingSessionStore _store;

        public RecordingActions(IRecordingSessionStore store)
        {
            _store = store;
        }

        public CameraIntegratorType Type => CameraIntegratorType.RecordingServer;

        /// <summary>
        /// Unlike the preset methods, the snapshot reply is not checked, so a null or failed reply
        /// reaches the caller as it is.
        /// </summary>
        public async Task<SnapshotResponse?> GetSnapshot(
            Guid tenantId,
            int cameraIntegratorId,
            int cameraId,
            DateTime? snapshotTime,
            int? profileId,
            AnalyticsType analyticsType)
        {
            var session = GetSession(tenantId, cameraIntegratorId);
            if (session == null)
                throw new ArgumentException("Recording Server is offline");

            return await session.Connection.RetrieveSnapshot(cameraId, profileId ?? 0, snapshotTime, analyticsType);
        }

        /// <summary>
        /// Returns the id of the new preset that the server reports. A successful reply is expected
        /// to contain that id.
        /// </summary>
        public async Task<string> AddPreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetName, int? profileId)
        {
            var session = GetSession(tenantId, cameraIntegratorId);
            if (session == null)
                throw new ArgumentException("Recording Server is offline");

            var res = await session.Connection.AddPreset(cameraId, profileId ?? 0, presetName);
            EnsureValidResult(res);
            return res.Id!;
        }

        /// <summary>
        /// Updates the preset name identified by presetToken. Failures come back as exceptions from
        /// EnsureValidResult.
        /// </summary>
        public async Task UpdatePreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetToken, string presetName, int? profileId)
        {
            var session = GetSession(tenantId, cameraIntegratorId);
            if (session == null)
                throw new ArgumentException("Recording Server is offline");

            var res = await session.Connection.UpdatePreset(cameraId, profileId ?? 0, presetToken, presetName);
            EnsureValidResult(res);
        }

        /// <summary>
        /// Removes the preset identified by presetToken. Failures come back as exceptions from
        /// EnsureValidResult.
        /// </summary>
        public async Task RemovePreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetToken, int? profileId)
        {
            var session = GetSession(tenantId, cameraIntegratorId);
            if (session == null)
                throw new ArgumentException("Recording Server is offline");

            var res = await session.Connection.RemovePreset(cameraId, profileId ?? 0, presetToken);
            EnsureValidResult(res);
        }

        /// <summary>
        /// Asks the server to move the camera to the stored preset position.
        /// </summary>
        public async Task MoveToPreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetToken, int? profileId)
        {
            var session = GetSession(tenantId, cameraIntegratorId);
            if (session == null)
                throw new ArgumentException("Recording Server is offline");

            var res = await session.Connection.GotoPreset(cameraId, profileId ?? 0, presetToken);
            EnsureValidResult(res);
        }

        /// <summary>
        /// preBuffer and postBuffer are passed through unchanged, and the meaning of their units is
        /// left to the recording server.
        /// </summary>
        public async Task TriggerRecording(Guid tenantId, int cameraIntegratorId, int cameraId, int preBuffer, int postBuffer, int? profileId)
        {
            var session = GetSession(tenantId, cameraIntegratorId);
            if (session == null)
                throw new ArgumentException("Recording Server is offline");

            var res = await session.Connection.TriggerRecording(cameraId, profileId ?? 0, preBuffer, postBuffer);
            EnsureValidResult(res);
        }

        /// <summary>
        /// Unlike the other methods, profileId is required here and is not replaced with 0. A null
        /// reply throws, while an empty list is returned as it is.
        /// </summary>
        public async Task<List<RecordingRange>> GetRecordingRange(Guid tenantId,
            int cameraIntegratorId, int cameraId, int profileId, string motionRegions = "")
        {
            var session = GetSession(tenantId, cameraIntegratorId);
            if (session == null)
                throw new ArgumentException("Recording Server is offline");

            var ranges = await session.Connection.GetRecordingRanges(cameraId, profileId, motionRegions);
            if (ranges == null)
                throw new InvalidOperationException("No Recording Ranges received");

            return ranges;
        }

        /// <summary>
        /// Returns null both when the store has no session for the pair and when the stored session
        /// is a different IRecordingSession type, so callers treat both cases as offline.
        /// </summary>
        private RecordingSession GetSession(Guid tenantId, int cameraIntegratorId)
        {
            if (_store.TryGetSession(tenantId, cameraIntegratorId, out IRecordingSession sessionFromStore))
            {
                if (sessionFromStore is RecordingSession session)
                    return session;
            }
            return null;
        }

        /// <summary>
        /// A null reply is reported as the server being offline. Any result other than Successful
        /// throws with the server's message if one was given, and otherwise with the name of the
        /// result value, so a bare failure code still produces readable text.
        /// </summary>
        private void EnsureValidResult(RecordingServerResult res)
        {
            if (res is null)
                throw new Exception(Validation.RecordingServerOffline);
            if (res.Result == CommandResult.Successful)
                return;
            if (!string.IsNullOrEmpty(res.Message))
                throw new Exception(res.Message);
            throw new Exception(res.Result.ToString());
        }
    }
}
