/*
 * Holds the open sessions. A session can be found by tenant and panel, by connection id or by
 * public key. Every method follows the Try pattern and returns false on failure.
 */
using System;

namespace ProtectorNet.Alarm.Abstract.SignalR;

public interface IDSCSessionStore
{
    bool TryGetSession(Guid tenantId, int alarmPanelId, out IDSCSession session);
    bool TryGetSessionByConnectionId(string connectionId, out IDSCSession session);
    bool TryGetSessionByPublicKey(string publicKey, out IDSCSession session);
    bool TryAddSession(IDSCSession session);
    bool TryRemoveSession(IDSCSession session);
}
