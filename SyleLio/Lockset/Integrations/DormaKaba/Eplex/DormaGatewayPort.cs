/*
 * Adapts the vendor's cloud API to the platform's gateway port. Every public method first obtains
 * a client from the session manager, keyed by the integration config id and its JSON, then calls
 * one or more vendor endpoints and maps the vendor payloads into the platform's external DTOs. A
 * single-gateway read falls back to the site listing when the direct read fails, and a site
 * listing that fails with a 404 becomes a site-not-found exception. Deleting a gateway first
 * removes its routers from two vendor collections. Lock status goes through the status requester,
 * and the nested classes hold the firmware, store-status and router payloads.
 */
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Dtos;
using ProtectorNet.Lockset.Abstract.Gateways;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Lockset.Integrations.DormaKaba.Eplex.Htpp;
using Microsoft.Extensions.Logging;
using ProtectorNet.Lockset.Abstract.Exceptions;

namespace ProtectorNet.Lockset.Integrations.DormaKaba.Eplex;

public sealed class DormaGatewayPort : ILocksetGatewayPort
{
    /// <summary>
    /// Every method calls GetOrCreate with the config id and JSON on each call, so no client is
    /// kept in a field of this class.
    /// </summary>
    private readonly DormaSessionManager _sessionManager;
    private readonly DormaStatusRequester _statusRequester;
    private readonly Microsoft.Extensions.Logging.ILogger<DormaGatewayPort> _logger;

    public DormaGatewayPort(
        DormaSessionManager dormaSessionManager,
        DormaStatusRequester statusRequester,
        Microsoft.Extensions.Logging.ILogger<DormaGatewayPort> logger)
    {
        _sessionManager = dormaSessionManager;
        _statusRequester = statusRequester;
        _logger = logger;
    }
    public async Task<IReadOnlyList<ExternalGatewayDto>> ListSiteGatewayAsync(
        string externalSiteId, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        // A null response body becomes an empty list, so callers always receive a list, mapped
        // item by item through ToDto.
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        try
        {
            var gateways = await client.GetAsync<List<GatewayDTO>>(DormaEndpoints.SiteGateways(externalSiteId), ct);
            return (gateways ?? new List<GatewayDTO>()).Select(ToDto).ToList();
        }
        catch (Exception ex) when (ex.Message.Contains("404"))
        {
            // The exception filter means only failures whose message contains "404" are translated
            // here; every other exception propagates unchanged.
            throw new VendorSiteNotFoundException($"Site '{externalSiteId}' not found on Dorma. It may have been deleted on the vendor side.");
        }
    }
    public async Task<ExternalGatewayDto?> GatewayByIdAsync(string externalGatewayId, string externalSiteId, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        try
        {
            // When the vendor returns no body, the result is null rather than an exception, and
            // the fallback below is not used.
            var gateway = await client.GetAsync<GatewayDTO>(DormaEndpoints.Gateway(externalGatewayId), ct);
            return gateway is null ? null : ToDto(gateway);
        }
        catch (Exception ex)
        {
            // Any exception from the direct read, of any kind, leads to the site listing being
            // fetched instead.
            _logger.LogWarning("Single gateway read failed, falling back to the site listing. GatewayId={Gw} Reason={Reason}",
                externalGatewayId, ex.Message);
            // The fallback can itself throw VendorSiteNotFoundException. If the listing lacks a
            // gateway whose ExternalId equals the requested id, null is returned.
            var gateways = await ListSiteGatewayAsync(externalSiteId, integrationConfigId, configJson, ct);
            return gateways.FirstOrDefault(g => g.ExternalId == externalGatewayId);
        }
    }
    /// <summary>
    /// Both IsOnline and IsConnected come from the single Online flag, and Installed is always
    /// true. The name is built from the gateway number; for example, Number 3 gives "Gateway 3".
    /// </summary>
    private static ExternalGatewayDto ToDto(GatewayDTO g) => new()
    {
        ExternalId = g.Id.ToString(),
        ExternalKey = g.Mac,
        Name = $"Gateway {g.Number}",
        IsOnline = g.Online,
        IsConnected = g.Online,
        JoinOn = g.JoinOn,
        ReadyToProgram = g.ReadyToProgram,
        Installed = true,
        TimeZoneId = g.TimeZoneInformation_ID
    };
    public async Task<IReadOnlyList<ExternalLocksetDto>> ListGatewayLocksetsAsync(
        string externalGatewayId, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);

        var locks = await client.GetAsync<List<LockDTO>>(DormaEndpoints.GatewayLocks(externalGatewayId), ct);
        // Both a null and an empty vendor list return the shared empty array instead of allocating
        // a list.
        if (locks is null || locks.Count == 0) return Array.Empty<ExternalLocksetDto>();

        // Each lock becomes a DTO named from its number (Number 12 gives "Lock 12"), and only the
        // Accepted flag is carried over as state.
        return locks.Select(l => new ExternalLocksetDto
        {
            ExternalId = l.Id.ToString(),
            Name = $"Lock {l.Number}",
            IsAccepted = l.Accepted
        }).ToList();
    }

    /// <summary>
    /// Posts an identification command and builds the DTO from the answer. IsOnline, IsConnected
    /// and Installed are set to true without reading any flag, and null text fields in Metadata are
    /// replaced by empty strings while Node and BuildDate pass through as they are.
    /// </summary>
    public async Task<ExternalGatewayDto?> GatewayDetailAsync(string externalGatewayId, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        try
        {
            var ident = await client.PostAsync<GatewayIdentificationDTO>(
                DormaEndpoints.GatewayIdentification(externalGatewayId), new CommandOnlyRequest(), ct);

            return new ExternalGatewayDto
            {
                ExternalId = ident.Id.ToString(),
                ExternalKey = ident.MacAddress ?? string.Empty,
                Name = $"Gateway {ident.Node}",
                IsOnline = true,
                IsConnected = true,
                Installed = true,
                Metadata = new Dictionary<string, object?>
                {
                    ["FirmwareVersion"] = ident.FirmwareVersion ?? "",
                    ["FirmwareBootVersion"] = ident.FirmwareBootVersion ?? "",
                    ["AvrVersion"] = ident.AvrVersion ?? "",
                    ["Node"] = ident.Node,
                    ["IpAddress"] = ident.IpAddress ?? "",
                    ["MacAddress"] = ident.MacAddress ?? "",
                    ["BuildDate"] = ident.BuildDate
                }
            };
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    public async Task<List<GatewayTopologyDto>> GatewayTopology(string externalGatewayId, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        // Topology is read by posting a command rather than by a GET. Each item is copied field by
        // field, keeping the parent id and parent node so callers can rebuild the radio tree.
        var topology = await client.PostAsync<List<GatewayTopologyItemDTO>>(
            DormaEndpoints.GatewayTopology(externalGatewayId), new CommandOnlyRequest(), ct);

        return topology.Select(i => new GatewayTopologyDto
        {
            ExternalId = i.Id,
            ParentExternalId = i.ParentId,
            DeviceType = i.DeviceType,
            Node = i.Node,
            ParentNode = i.ParentNode,
            Decibels = i.Decibels,
            SignalStrength = i.SignalStrength
        }).ToList();
    }

    public async Task SetGatewayProgrammingModeAsync(SetGatewayProgrammingModeRequest request, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        var gwId = request.ExternalGatewayId;

        // Only JoinOn and JoinOff are handled; any other mode reaches the NotSupportedException
        // below.
        if (request.Mode == GatewayProgrammingMode.JoinOn)
        {
            // A missing duration defaults to 10 minutes: null gives 10, and 30 gives 30.
            var duration = request.DurationMinutes ?? 10;
            await client.PostAsync(DormaEndpoints.GatewayJoinOn(gwId), new JoinOnRequest { Duration = duration }, ct);
            return;
        }

        if (request.Mode == GatewayProgrammingMode.Off)
        {
            await client.PostAsync(DormaEndpoints.GatewayJoinOff(gwId), new CommandOnlyRequest(), ct);
            return;
        }

        throw new NotSupportedException($"Unsupported mode: {request.Mode}");
    }

    /// <summary>
    /// Builds a new request that forces JoinOn whatever Mode the caller set, copying only the
    /// gateway id and duration.
    /// </summary>
    public Task JoinOnAsync(SetGatewayProgrammingModeRequest request, int integrationConfigId, string configJson, CancellationToken ct = default)
        => SetGatewayProgrammingModeAsync(new SetGatewayProgrammingModeRequest
        {
            ExternalGatewayId = request.ExternalGatewayId,
            Mode = GatewayProgrammingMode.JoinOn,
            DurationMinutes = request.DurationMinutes
        }, integrationConfigId, configJson, ct);

    public async Task AcceptGatewayLocksetAsync(string externalGatewayId, string externalLocksetId, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        // Acceptance is addressed by the lock id alone and sends a PUT with no body.
        await client.PutAsync(DormaEndpoints.LockAccept(externalLocksetId), ct);
    }

    public async Task DeleteLocksetAsync(string externalGatewayId, string externalLocksetId, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        // The lock is removed by its own id through the vendor's lock endpoint.
        await client.DeleteAsync(DormaEndpoints.Lock(externalLocksetId), ct);
    }

    public async Task DeleteGatewayAsync(string externalGatewayId, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        try
        {
            // Router ids are gathered from two vendor collections so each router can be deleted
            // from every collection that holds it before the gateway itself is deleted.
            var routers = await client.GetAsync<List<DormaRouterDto>>(
                DormaEndpoints.GatewayRouters(externalGatewayId), ct);

            // "%24filter" is the URL-encoded form of "$filter", an OData query that selects
            // ProcRouters whose Gateway_ID equals this gateway.
            var procRouters = await client.GetAsync<List<DormaRouterDto>>(
                $"api/v1/ProcRouters?%24filter=(Gateway_ID eq guid'{externalGatewayId}')", ct);

            // Either listing may be null. Blank ids are dropped and duplicates merged; for
            // example, routers {A,B} and procRouters {B,C} give A, B and C.
            var allRouterIds = (routers ?? new())
                .Concat(procRouters ?? new())
                .Select(r => r.Id)
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .Distinct()
                .ToList();

            // Continuing that example, A is deleted only from the public routers, B from both
            // collections, and C only from ProcRouters. Any failed delete stops the loop, so the
            // gateway delete below is not sent.
            foreach (var routerId in allRouterIds)
            {
                var procRouter = procRouters?.FirstOrDefault(r => r.Id == routerId);
                var publicRouter = routers?.FirstOrDefault(r => r.Id == routerId);

                if (procRouter is not null)
                    await client.DeleteAsync($"api/v1/ProcRouters('{routerId}')", ct);

                if (publicRouter is not null)
                    await client.DeleteAsync(DormaEndpoints.GatewayRouter(routerId), ct);
            }

            // The gateway delete is sent only after every router delete has completed.
            await client.DeleteAsync(DormaEndpoints.Gateway(externalGatewayId), ct);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    public async Task SetGatewayDateTimeAsync(string externalGatewayId, string timezoneId, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        try
        {
            // Sends the vendor time-zone id with the command. The typed CommandResultDTO result is
            // awaited but not inspected.
            await client.PostAsync<CommandResultDTO>(
                DormaEndpoints.GatewaySetDateTime(externalGatewayId),
                new GatewaySetDateTimeRequest { TimeZoneInformation_ID = timezoneId },
                ct);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    public async Task<IReadOnlyList<DormaTimezoneDto>> GetTimezonesAsync(int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        // Unlike the other listings, this result is returned as received, with no replacement for
        // a null body.
        return await client.GetAsync<List<DormaTimezoneDto>>("api/v1/Enums/TimeZones", ct);
    }

    public async Task<LockStatusDto?> GetLockStatusAsync(
        Guid tenantId, int integrationConfigId, string externalLocksetId, string configJson, CancellationToken ct = default)
    {
        // The requester takes configJson before the lock id, an order that differs from this
        // method's own parameters.
        return await _statusRequester.ReadLockStatusAsync(tenantId, integrationConfigId, configJson, externalLocksetId, 0, ct);
    }

    public async Task SetLockDateTimeAsync(string externalLocksetId, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        // The lock id is URL-escaped here because the path is built inline rather than through
        // DormaEndpoints. The body is CommandEmptyRequest, not the CommandOnlyRequest used by the
        // gateway commands.
        await client.PostAsync(
            $"api/v1/Locks/{Uri.EscapeDataString(externalLocksetId)}/SetDateTime",
            new CommandEmptyRequest(),
            ct);
    }

    public async Task<IReadOnlyList<FirmwareFileDto>> ListFirmwaresAsync(int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        var result = await client.GetAsync<List<DormaFirmwareDto>>("api/v1/Firmware", ct);
        // A null list becomes empty, the Guid id is turned into text, and null id, version or type
        // become empty strings.
        return (result ?? new()).Select(f => new FirmwareFileDto
        {
            Id = f.Id?.ToString() ?? string.Empty,
            Version = f.Version ?? string.Empty,
            Type = f.Type ?? string.Empty
        }).ToList();
    }

    public async Task<FirmwareFileDto> UploadFirmwareAsync(Stream fileStream, string fileName, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        // Sends one multipart part named "file" with the given file name and an octet-stream
        // content type. Disposing the StreamContent at the end of the method also disposes the
        // caller's stream.
        using var content = new System.Net.Http.MultipartFormDataContent();
        using var fileContent = new System.Net.Http.StreamContent(fileStream);
        fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
        content.Add(fileContent, "file", fileName);
        var result = await client.PostMultipartAsync<DormaFirmwareDto>("api/v1/Firmware", content, ct);
        // Null fields in the vendor reply become empty strings, the same way ListFirmwaresAsync
        // maps them.
        return new FirmwareFileDto
        {
            Id = result.Id?.ToString() ?? string.Empty,
            Version = result.Version ?? string.Empty,
            Type = result.Type ?? string.Empty
        };
    }

    public async Task DeleteFirmwareAsync(string firmwareId, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        // Firmware is deleted by its vendor id; no gateway is involved.
        await client.DeleteAsync(DormaEndpoints.FirmwareById(firmwareId), ct);
    }

    public async Task TriggerFirmwareUpdateAsync(string gatewayExternalId, string firmwareId, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        // The body is an anonymous object whose only member is firmwareId, serialized by the
        // client.
        await client.PostAsync(
            DormaEndpoints.GatewayUpdateFirmware(gatewayExternalId),
            new { firmwareId },
            ct);
    }

    public async Task<FirmwareStoreStatusDto> GetFirmwareStoreStatusAsync(string gatewayExternalId, int integrationConfigId, string configJson, CancellationToken ct = default)
    {
        var client = _sessionManager.GetOrCreate(integrationConfigId, configJson);
        var result = await client.GetAsync<DormaFirmwareStoreStatusDto>(
            DormaEndpoints.GatewayFirmwareStoreStatus(gatewayExternalId), ct);
        result ??= new DormaFirmwareStoreStatusDto();
        // GatewayId comes from the argument, not from the response. A null Status becomes "Idle",
        // and Percent is an int, so it is never null.
        return new FirmwareStoreStatusDto
        {
            GatewayId = gatewayExternalId,
            Status = result.Status ?? "Idle",
            Percent = result.Percent,
            Error = result.Error
        };
    }

    /// <summary>
    /// The vendor's firmware record; every field is nullable, and the mappers above replace nulls
    /// with empty strings.
    /// </summary>
    internal sealed class DormaFirmwareDto
    {
        public Guid? Id { get; set; }
        public string? Version { get; set; }
        public string? Type { get; set; }
    }

    /// <summary>
    /// The vendor's firmware store progress for one gateway, read by GetFirmwareStoreStatusAsync.
    /// </summary>
    internal sealed class DormaFirmwareStoreStatusDto
    {
        public string? Status { get; set; }
        public int Percent { get; set; }
        public string? Error { get; set; }
    }
    /// <summary>
    /// Router record used by both router listings in DeleteGatewayAsync; only Id is used there, and
    /// blank ids are filtered out before any delete.
    /// </summary>
    internal sealed class DormaRouterDto
    {
        public string Id { get; set; }
        public string? Gateway_ID { get; set; }
    }
}
