/*
 * Each camera integration implements this contract for preset control, triggered recording,
 * snapshots and recording ranges, identified by its Type. CameraActionFactory registers one
 * implementation per Type. The proxy and stream-credential members have default bodies, so an
 * implementation needing neither overrides nothing.
 */
using CameraIntegratorType = ProtectorNet.Cameras.Abstract.CameraIntegratorType;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Common.Recording;
using System.Net.Http;

namespace ProtectorNet.Cameras.Common
{
    public interface ICameraIntegratorActions
    {
        CameraIntegratorType Type { get; }
        Task<string> AddPreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetName, int? profileId);
        Task UpdatePreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetToken, string presetName, int? profileId);
        Task RemovePreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetToken, int? profileId);
        Task MoveToPreset(Guid tenantId, int cameraIntegratorId, int cameraId, string presetToken, int? profileId);
        Task TriggerRecording(Guid tenantId, int cameraIntegratorId, int cameraId, int preBuffer, int postBuffer, int? profileId);
        Task<SnapshotResponse> GetSnapshot(Guid tenantId, int cameraIntegratorId, int cameraId, DateTime? snapshotTime, int? profileId, Enums.AnalyticsType analytics);
        /// <summary>
        /// motionRegions defaults to an empty string here, while
        /// IRecordingConnection.GetRecordingRanges defaults it to null.
        /// </summary>
        Task<List<RecordingRange>> GetRecordingRange(Guid tenantId, int cameraIntegratorId, int cameraId, int profileId, string motionRegions = "");

        /// <summary>
        /// By default no proxy is needed. PrepareProxyRequest reports success without touching the
        /// request, InvalidateProxySession does nothing and CreateStreamCredential yields null,
        /// meaning no credential.
        /// </summary>
        bool RequiresProxy => false;
        Task<bool> PrepareProxyRequest(HttpRequestMessage request, IThirdPartyCameraIntegrator integrator) => Task.FromResult(true);
        Task InvalidateProxySession(HttpRequestMessage rejected, IThirdPartyCameraIntegrator integrator) => Task.CompletedTask;
        Task<StreamCredential?> CreateStreamCredential(IThirdPartyCameraIntegrator integrator) => Task.FromResult<StreamCredential?>(null);
    }
}
