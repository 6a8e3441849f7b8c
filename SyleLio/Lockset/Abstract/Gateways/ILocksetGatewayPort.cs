/*
 * Vendor gateway contract for listing and reading gateways and their locksets, pairing, deleting,
 * time settings and firmware. Every call takes the config id and its connection JSON, and
 * cancellation defaults to none.
 */
using ProtectorNet.Lockset.Abstract.Models;

namespace ProtectorNet.Lockset.Abstract.Gateways;

public interface ILocksetGatewayPort
{
    Task<IReadOnlyList<ExternalGatewayDto>> ListSiteGatewayAsync(string externalSiteId,                  int integrationConfigId, string configJson, CancellationToken ct = default);

    /// <summary>
    /// Unlike GatewayDetailAsync, this lookup also needs the external site that the gateway belongs
    /// to.
    /// </summary>
    Task<ExternalGatewayDto>                GatewayByIdAsync(string externalGatewayId, string externalSiteId, int integrationConfigId, string configJson, CancellationToken ct = default);

    Task<IReadOnlyList<ExternalLocksetDto>> ListGatewayLocksetsAsync(string externalGatewayId,            int integrationConfigId, string configJson, CancellationToken ct = default);

    Task<ExternalGatewayDto>                GatewayDetailAsync(string externalGatewayId, int integrationConfigId, string configJson, CancellationToken ct = default);

    /// <summary>
    /// Lacks the Async suffix but still returns a Task, so it must be awaited.
    /// </summary>
    Task<List<GatewayTopologyDto>>          GatewayTopology(string externalGatewayId, int integrationConfigId, string configJson, CancellationToken ct = default);

    Task SetGatewayProgrammingModeAsync(SetGatewayProgrammingModeRequest request, int integrationConfigId, string configJson, CancellationToken ct = default);

    /// <summary>
    /// Shares its request type with SetGatewayProgrammingModeAsync.
    /// </summary>
    Task JoinOnAsync(SetGatewayProgrammingModeRequest request, int integrationConfigId, string configJson, CancellationToken ct = default);

    /// <summary>
    /// AcceptGatewayLocksetAsync and DeleteLocksetAsync both address a lockset through its
    /// gateway's id together with the lockset id.
    /// </summary>
    Task AcceptGatewayLocksetAsync(string externalGatewayId, string externalLocksetId, int integrationConfigId, string configJson, CancellationToken ct = default);

    Task DeleteLocksetAsync(string externalGatewayId, string externalLocksetId,         int integrationConfigId, string configJson, CancellationToken ct = default);

    Task DeleteGatewayAsync(string externalGatewayId,                                   int integrationConfigId, string configJson, CancellationToken ct = default);

    /// <summary>
    /// The only call here that takes a tenant id, placed before the config id, with the lockset id
    /// after it.
    /// </summary>
    Task<LockStatusDto>                     GetLockStatusAsync(Guid tenantId, int integrationConfigId, string externalLocksetId, string configJson, CancellationToken ct = default);

    Task<IReadOnlyList<DormaTimezoneDto>>   GetTimezonesAsync(           int integrationConfigId, string configJson, CancellationToken ct = default);
    /// <summary>
    /// Setting a gateway's time takes a timezone id, while setting a lock's time takes none.
    /// </summary>
    Task                                    SetGatewayDateTimeAsync(     string externalGatewayId, string timezoneId, int integrationConfigId, string configJson, CancellationToken ct = default);
    Task                                    SetLockDateTimeAsync(        string externalLocksetId,                    int integrationConfigId, string configJson, CancellationToken ct = default);

    Task<IReadOnlyList<FirmwareFileDto>>    ListFirmwaresAsync(          int integrationConfigId, string configJson, CancellationToken ct = default);
    /// <summary>
    /// Reads the file from the given stream and returns the stored firmware's record.
    /// </summary>
    Task<FirmwareFileDto>                   UploadFirmwareAsync(Stream fileStream, string fileName, int integrationConfigId, string configJson, CancellationToken ct = default);
    Task                                    DeleteFirmwareAsync(         string firmwareId, int integrationConfigId, string configJson, CancellationToken ct = default);
    /// <summary>
    /// Firmware ids are strings, as in DeleteFirmwareAsync, and each update targets one gateway.
    /// </summary>
    Task                                    TriggerFirmwareUpdateAsync(  string gatewayExternalId, string firmwareId, int integrationConfigId, string configJson, CancellationToken ct = default);
    Task<FirmwareStoreStatusDto>            GetFirmwareStoreStatusAsync( string gatewayExternalId, int integrationConfigId, string configJson, CancellationToken ct = default);

}
