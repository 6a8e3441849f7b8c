/*
 * Holds live recording sessions keyed by their connection id. Every lookup except the one by
 * connection id scans all sessions and returns the first match.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Cameras.Abstract.Recording;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace ProtectorNet.Cameras.Recording;

public class RecordingSessionStore : IRecordingSessionStore
{
    private readonly ILogger<RecordingSessionStore> _logger;

    private readonly ConcurrentDictionary<string, IRecordingSession> _session = new();

    public RecordingSessionStore(ILogger<RecordingSessionStore> logger)
    {
        _logger = logger;
    }

    public bool TryGetSessionByConnectionId(string connectionId, out IRecordingSession session) =>
        _session.TryGetValue(connectionId, out session);

    public bool TryGetSessionByPublicKey(string publicKey, out IRecordingSession session)
    {
        session = _session.Values.FirstOrDefault(e => e.PublicKey == publicKey);
        return session != null;
    }

    public bool TryGetSession(Guid tenantId, int cameraIntegratorId, out IRecordingSession session)
    {
        session = _session.Values.FirstOrDefault(e => e.TenantId == tenantId && e.Id == cameraIntegratorId);
        return session != null;
    }

    public bool TryGetSessionByCallId(Guid tenantId, Guid callId, out IRecordingSession session)
    {
        // Call ownership is asked of each session's Calls service. The tenant check follows, so a
        // session of another tenant holding the call is skipped.
        session = _session.Values.FirstOrDefault(e => e.Calls.TryGetCall(callId, out _) && e.TenantId == tenantId);
        return session != null;
    }

    /// <summary>
    /// Returns false and keeps the stored session if the connection id is already present.
    /// </summary>
    public bool TryAddSession(IRecordingSession session) =>
        _session.TryAdd(session.Connection.ConnectionId, session);

    public bool TryRemoveSession(IRecordingSession session) =>
        _session.TryRemove(session.Connection.ConnectionId, out _);
}
