/*
 * Ties one IDSCConnection to the tenant, server, panel and customer it serves. Login takes a
 * server id, a secret and an IP address and returns a RENBELIXLoginResult. Authorized, PublicKey,
 * TimeZone and Name describe the session's state.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.CommonActors;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Alarm.Abstract.SignalR;

public interface IDSCSession
{
    IDSCConnection Connection { get; }

    Guid TenantId { get; }
    int RENBELIXServerId { get; }
    int AlarmPanelId { get; }
    int CustomerId { get; }

    bool Authorized { get; }

    string PublicKey { get; set; }
    string TimeZone { get; set; }
    string Name { get; set; }

    Task<RENBELIXLoginResult> Login(int renbelixServerId, string secret, string ipAddress);

    void Close();
}

/// <summary>
/// The outcome of Login. Success is 0 and each failure has its own value, so a caller can tell an
/// unknown server from a bad key or a bad secret. Error is the general case.
/// </summary>
public enum RENBELIXLoginResult
{
    Success,
    InvalidServer,
    AlreadyAuthorized,
    InvalidPublicKey,
    InvalidSecret,
    Error,
    Ok = Success,
    RENBELIXServerNotFound = InvalidServer,
    AlreadyLoggedIn = AlreadyAuthorized,
    InvalidAuthenticationKey = InvalidPublicKey,
    InvalidPassword = InvalidSecret,
    CriticalError = Error
}
