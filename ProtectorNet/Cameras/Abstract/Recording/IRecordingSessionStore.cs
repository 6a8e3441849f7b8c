/*
 * A registry of live recording sessions, found by tenant and integrator, by connection ID, by
 * public key, or by tenant and call ID. Each method reports success as a bool.
 */
using System;

namespace ProtectorNet.Cameras.Abstract.Recording
{
    public interface IRecordingSessionStore
    {
        bool TryGetSession(Guid tenantId, int cameraIntegratorId, out IRecordingSession session);
        bool TryGetSessionByConnectionId(string connectionId, out IRecordingSession session);
        bool TryGetSessionByPublicKey(string publicKey, out IRecordingSession session);
        bool TryGetSessionByCallId(Guid tenantId, Guid callId, out IRecordingSession session);
        bool TryAddSession(IRecordingSession session);
        bool TryRemoveSession(IRecordingSession session);
    }
}
