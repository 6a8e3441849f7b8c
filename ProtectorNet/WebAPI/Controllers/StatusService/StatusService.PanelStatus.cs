/*
 * Returns a paged list of the live status of panels and alarm devices. It starts from the
 * status-device rows the admin session may view, then narrows them by optional route site or
 * partition, filter text, health, online state and type. Health and connection state come from the
 * tenant's status tracker, not from the database rows, and are matched back to rows by entity ID
 * within the same category. Alarm devices are dropped unless a vendor feature flag is set. The
 * resulting query is handed to the shared paging helper, which maps each row with the panel record
 * populator.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebServices;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.CommonActors;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Controllers.Gen1.Status;

namespace ProtectorNet.WebAPI.Controllers.StatusService;

public partial class StatusService : SydeRo
{
    /// <summary>
    /// Gets the status of one or more panels.
    /// </summary>
    /// <param name="siteId">If specified, returns the status of all panels for the given site.</param>
    /// <param name="partitionId">If specified, returns the status of all panels for the given partition.</param>
    /// <param name="request">The paging, grouping, filtering, health, connection and type options for the query.</param>
    /// <returns>An <see cref="IActionResult"/> describing the result of the request. If successful, this will contain a
    /// paged result of <see cref="PanelStatusRecord"/> objects, which describes the requested page of panels.</returns>
    [HttpGet("/api/Status/Panels")]
    [HttpGet("/api/Status/Panels/BySite/{siteId}")]
    [HttpGet("/api/Status/Panels/ByPartition/{partitionId}")]
    public async Task<IActionResult> QueryPanelStatus(
        [FromRoute] int? siteId,
        [FromRoute] int? partitionId,
        [FromQuery] StatusPagedRequest<PanelStatusRecord> request,
        CancellationToken ct = default)
    {
        // The session supplies both the permission check and the tenant ID that scopes every
        // status-tracker lookup below.
        var session = await GetAdminSession();
        using var db = await GetDb();
        // A null GroupBy is allowed; any category other than Partition or Site is rejected before
        // any query is built.
        if (request.GroupBy is not null &&
            request.GroupBy != StatusEntityCategory.Partition &&
            request.GroupBy != StatusEntityCategory.Site)
        {
            return await ReturnValidationError(request, new[] { new ValidationResult("GroupBy must be Partition or Site") });
        }
        // The permission filter is applied first, so every later filter can only narrow the set
        // the caller is allowed to see.
        var rawQuery = db.StatusDevices
            .FilterStatusDevicesByPermission(session, Permissions.View_Status)
            .OptionalFilter(request.Filter);
        // Each route template binds at most one of these IDs; the plain route binds neither and so
        // spans all permitted sites.
        if (siteId.HasValue)
            rawQuery = rawQuery.Where(e => e.SiteId == siteId.Value);
        if (partitionId.HasValue)
            rawQuery = rawQuery.Where(e => e.PartitionId == partitionId.Value);
        if (request.Health is not null)
        {
            // Separate ID sets per category, combined with a category check on each row, keep a
            // panel ID from matching an alarm row that has the same number.
            var panelHealth = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.Panel, request.Health)
                .Select(e => e.EntityId);
            var alarmHealth = GetEntitiesByHealth(session.TenantId, StatusEntityCategory.AlarmPanel, request.Health)
                .Select(e => e.EntityId);
            if (request.Health == HealthStatus.Healthy)
            {
                rawQuery = rawQuery.Where(e =>
                    ((int)e.Category == (int)StatusEntityCategory.Panel && panelHealth.Contains(e.Id))
                    || ((int)e.Category == (int)StatusEntityCategory.AlarmPanel && alarmHealth.Contains(e.Id)));
            }
            else
            {
                rawQuery = rawQuery.Where(e =>
                    ((int)e.Category == (int)StatusEntityCategory.Panel && !panelHealth.Contains(e.Id))
                    || ((int)e.Category == (int)StatusEntityCategory.AlarmPanel && !alarmHealth.Contains(e.Id)));
            }
        }
        if (request.Online is not null)
        {
            // A device counts as online only if it has a Connection state whose value equals the
            // Online name. A device with no Connection entry is treated as offline, so
            // Online=false returns it and Online=true does not.
            var panelsOnline = _statusTracker.GetEntitiesByCategory(session.TenantId, StatusEntityCategory.Panel)
                .Where(e => e.States.TryGetValue("Connection", out var state) && state.Value == ConnectionStatus.Online.ToString())
                .Select(e => e.EntityId);
            var alarmsOnline = _statusTracker.GetEntitiesByCategory(session.TenantId, StatusEntityCategory.AlarmPanel)
                .Where(e => e.States.TryGetValue("Connection", out var state) && state.Value == ConnectionStatus.Online.ToString())
                .Select(e => e.EntityId);
            if (request.Online.Value)
            {
                rawQuery = rawQuery.Where(e =>
                    ((int)e.Category == (int)StatusEntityCategory.Panel && panelsOnline.Contains(e.Id))
                    || ((int)e.Category == (int)StatusEntityCategory.AlarmPanel && alarmsOnline.Contains(e.Id)));
            }
            else
            {
                rawQuery = rawQuery.Where(e =>
                    ((int)e.Category == (int)StatusEntityCategory.Panel && !panelsOnline.Contains(e.Id))
                    || ((int)e.Category == (int)StatusEntityCategory.AlarmPanel && !alarmsOnline.Contains(e.Id)));
            }
        }
        // This runs after the health and online filters, so even with the flag off, alarm rows can
        // still match those filters first and are only removed here.
        if (!_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.RENBELIX))
            rawQuery = rawQuery.Where(e => (int)e.Category != (int)StatusEntityCategory.AlarmPanel);

        // Null or empty Type means no type filter; otherwise the match is exact on the stored
        // type.
        if (!string.IsNullOrEmpty(request.Type))
            rawQuery = rawQuery.Where(e => e.Type == request.Type);

        return await PaginateStatusAsync(session, rawQuery, request, PopulatePanelStatusRecord, ct);
    }

    /// <summary>
    /// One panel or alarm panel row with its live state: its display type, its online state from
    /// the source of its kind (the alarm panel's tracked connection, the Engage gateway link, the
    /// DSR connection, the lockset-integration gateway store, else the panel login), its health
    /// and the states of the features it has.
    /// </summary>
    private async Task<PanelStatusRecord> PopulatePanelStatusRecord(StatusDevice e)
    {
        var session = await GetAdminSession();
        int? integrationConfigId = null;
        string externalDeviceId = null;
        var statusEntity = _statusTracker.Get(session.TenantId, e.Category, e.Id);

        // Alarm panel rows hold the AlarmPanelType number as text; panel rows hold the model.
        var type = e.Category switch
        {
            StatusEntityCategory.Panel => PanelStatusEntity.MapPanelModel(e.Type).ToString(),
            StatusEntityCategory.AlarmPanel => Enum.GetName(typeof(AlarmPanelType), int.Parse(e.Type)),
            _ => ""
        };

        var online = false;
        if (e.Category == StatusEntityCategory.AlarmPanel)
            online = statusEntity?.States.TryGetValue("Connection", out var connection) == true && connection.Value == ConnectionStatus.Online.ToString();
        else if (type == "EngageGateway")
        {
            if (_engageLink.Gateway is not null)
                online = await _engageLink.Gateway.IsGatewayConnected(session.TenantId, e.Identifier.PadLeft(32, '0'));
        }
        else if (type == "AssaDSR")
            online = _odysseyDSRLink.GetDSRConnection(session.TenantId, e.Identifier) is not null;
        else if (type == "LocksetIntegration")
        {
            // The gateway device whose ExternalKey, without ':' and '-', is the panel identifier.
            using var db = await GetDb();
            var gateway = db.LocksetIntegrationDevices
                .Where(d => d.EntityType == "Gateway" && d.DeletedOn == null)
                .Join(db.LocksetIntegrationConfigs, d => d.IntegrationConfigId, c => c.Id, (d, c) => new { d, c })
                .AsEnumerable()
                .FirstOrDefault(x => x.d.ExternalKey?.Replace(":", "")?.Replace("-", "")?.ToUpperInvariant() == e.Identifier.ToUpperInvariant());
            if (gateway is not null)
            {
                integrationConfigId = gateway.d.IntegrationConfigId;
                externalDeviceId = gateway.d.ExternalEntityId;
                online = _store.GetGateway(session.TenantId, new Lockset.Abstract.IntegrationKey(gateway.c.IntegrationKey), gateway.d.ExternalEntityId)?.IsOnline ?? false;
            }
        }
        else
            online = await _panelStateManager.IsLoggedIn(e.Identifier);

        var features = default(PanelFeatures);
        if (statusEntity is PanelStatusEntity panelStatusEntity)
            panelStatusEntity.TryGetFeatures(ref features);

        return new PanelStatusRecord
        {
            Id = e.Id,
            Name = e.Name,
            Description = e.Description,
            Category = e.Category,
            Type = type,
            StatusId = e.Identifier,
            Health = statusEntity?.GetHealthSummary(true) ?? HealthStatus.Unknown,
            Online = online,
            State = statusEntity?.States.Where(s => s.Value.Feature == null || statusEntity.HasFeature(s.Value.Feature.Value)).ToDictionary(s => s.Key, s => s.Value.Value),
            ParentId = e.SiteId,
            PartitionId = e.PartitionId,
            Features = features,
            IntegrationConfigId = integrationConfigId,
            ExternalDeviceId = externalDeviceId
        };
    }
}
