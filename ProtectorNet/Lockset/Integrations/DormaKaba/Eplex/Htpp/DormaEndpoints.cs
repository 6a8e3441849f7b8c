/*
 * Builds the relative paths of the vendor's v1 REST API. Fixed resources are constants, and
 * per-entity paths are small functions that insert the given id, MAC or lock number into the text
 * unchanged. Callers escape ids first, as DormaStatusRequester does with Uri.EscapeDataString. The
 * paths carry no leading slash.
 */
namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;

/// <summary>Dorma eplex API endpoint path'leri. Burada sadece endpoint string'leri durur.</summary>
public static class DormaEndpoints
{
    /// <summary>
    /// The site collection path; Site(id) below addresses one member of it.
    /// </summary>
    public const string Sites = "api/v1/Sites";
    public static string Site(string id) => $"api/v1/Sites/{id}";

    public const string CertificateCA = "api/v1/Certificates/ca";
    public const string Certificates = "api/v1/Certificates";

    public const string Firmware = "api/v1/Firmware";
    public static string FirmwareById(string id) => $"api/v1/Firmware/{id}";

    public const string Availability = "api/v1/Availability";
    public const string Version = "api/v1/Version";

    public const string Connections = "api/v1/Connections";

    /// <summary>
    /// Lists gateways nested under one site. The Gateway paths below are top-level and keyed by
    /// gateway id.
    /// </summary>
    public static string SiteGateways(string id) => $"api/v1/Sites/{id}/Gateways";

    public static string Gateway(string id) => $"api/v1/Gateways/{id}";
    /// <summary>
    /// Finds a gateway by MAC address instead of by id; the MAC text goes into the path unchanged.
    /// </summary>
    public static string GatewayByMac(string mac) => $"api/v1/Gateways/MAC/{mac}";
    public static string GatewayLocks(string id) => $"api/v1/Gateways/{id}/Locks";
    /// <summary>
    /// Unlike its neighbours, this path sits under Routers rather than Gateways and takes a router
    /// id.
    /// </summary>
    public static string GatewayRouter(string routerId) => $"api/v1/Routers/{routerId}";
    public static string GatewayRouters(string id) => $"api/v1/Gateways/{id}/Routers";
    public static string GatewayAcceptancePending(string id) => $"api/v1/Gateways/{id}/AcceptancePending";
    public static string GatewayJoinOn(string id) => $"api/v1/Gateways/{id}/JoinOn";
    public static string GatewayJoinOff(string id) => $"api/v1/Gateways/{id}/JoinOff";
    /// <summary>
    /// RequestGatewayStatusAsync posts to this path with an escaped gateway id.
    /// </summary>
    public static string GatewayStatus(string id) => $"api/v1/Gateways/{id}/Status";
    public static string GatewayIdentification(string id) => $"api/v1/Gateways/{id}/Identification";
    public static string GatewaySetDateTime(string id) => $"api/v1/Gateways/{id}/SetDateTime";
    public static string GatewayUpdateFirmware(string id) => $"api/v1/Gateways/{id}/UpdateFirmware";
    public static string GatewayFirmwareStoreStatus(string id) => $"api/v1/Gateways/{id}/FirmwareStoreStatus";
    public static string GatewayTopology(string id) => $"api/v1/Gateways/{id}/Topology";
    /// <summary>
    /// These gateway-scoped lock actions take an integer lock number on the gateway, while the Lock
    /// paths further down take a lock id string. For example, GatewayLockPulse("GW1", 3) gives
    /// api/v1/Gateways/GW1/Lock/3/Pulse.
    /// </summary>
    public static string GatewayLockPulse(string gwId, int number) =>
        $"api/v1/Gateways/{gwId}/Lock/{number}/Pulse";
    public static string GatewayLockLock(string gwId, int number) =>
        $"api/v1/Gateways/{gwId}/Lock/{number}/Lock";
    public static string GatewayLockUnlock(string gwId, int number) =>
        $"api/v1/Gateways/{gwId}/Lock/{number}/Unlock";
    public static string GatewayLockLockdown(string gwId, int number) =>
        $"api/v1/Gateways/{gwId}/Lock/{number}/Lockdown";
    /// <summary>
    /// Takes no gateway id and builds a Locks path from a number. For example, 5 gives
    /// api/v1/Locks/5/SetDateTime, the same text LockSetDateTime gives for the string "5".
    /// </summary>
    public static string GatewayLockSetDateTime(int number) =>
        $"api/v1/Locks/{number}/SetDateTime";

    public static string Lock(string id) => $"api/v1/Locks/{id}";
    public static string LockAccept(string id) => $"api/v1/Locks/{id}/Accept";
    public static string LockConfigure(string id) => $"api/v1/Locks/{id}/Configure";
    /// <summary>
    /// ReadLockStatusAsync calls this with an escaped lock id, so "A 1" becomes
    /// api/v1/Locks/A%201/Status.
    /// </summary>
    public static string LockStatus(string id) => $"api/v1/Locks/{id}/Status";
    public static string LockSetDateTime(string id) => $"api/v1/Locks/{id}/SetDateTime";
    public static string LockPulse(string id) => $"api/v1/Locks/{id}/Pulse";
    public static string LockLock(string id) => $"api/v1/Locks/{id}/Lock";
    public static string LockUnlock(string id) => $"api/v1/Locks/{id}/Unlock";
    public static string LockLockdown(string id) => $"api/v1/Locks/{id}/Lockdown";
    public static string LockCancelLockdown(string id) => $"api/v1/Locks/{id}/CancelLockdown";
    public static string LockEmergencyPassage(string id) => $"api/v1/Locks/{id}/EmergencyPassage";
    public static string LockUpdateSettings(string id) => $"api/v1/Locks/{id}/UpdateLockSettings";
    public static string LockUpdateSchedules(string id) => $"api/v1/Locks/{id}/UpdateLockSchedules";
    public static string LockUpdateHolidays(string id) => $"api/v1/Locks/{id}/UpdateLockHolidays";
    public static string LockAddCredentials(string id) => $"api/v1/Locks/{id}/AddLockCredentials";
    public static string LockRemoveCredentials(string id) => $"api/v1/Locks/{id}/RemoveLockCredentials";
    public static string LockAudits(string id) => $"api/v1/Locks/{id}/Audits";
}
