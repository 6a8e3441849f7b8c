/*
 * Builds limiter keys from an integration key plus a gateway or lockset id; the gw and lk segments
 * keep the two kinds apart when the ids match.
 */
using ProtectorNet.Lockset.Abstract;

namespace ProtectorNet.Lockset.IntegrationWorker.Queue;

public static class GatewayScopeKey
{
    public static string ForGateway(IntegrationKey integrationKey, ExternalRef gatewayExternalId)
        => $"{integrationKey.Value}:gw:{gatewayExternalId.Value}";

    public static string ForLockset(IntegrationKey integrationKey, string locksetExternalId)
        => $"{integrationKey.Value}:lk:{locksetExternalId}";
}
