/*
 * Builds live status records for a tenant's panels and doors by combining database rows with
 * in-memory status-tracker entities and per-device connection checks. Panel resolves one device's
 * display type, then picks an online check by category or type: tracked connection state, gateway
 * link, DSR connection, lockset-integration gateway store, or panel login. Doors filters the
 * tenant's door rows by the include flags and the site, partition and parent ids. It then builds
 * each record in its own async step, deriving the tracker index, state, features, type, StatusId
 * and per-type online overrides.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.StatusService;

public partial class StatusService: SydeRo
{
    private async Task<PanelStatusRecord> Panel(Db.StatusDevice e)
    {
        int? integrationIntegrationConfigId = null;
        string integrationExternalDeviceId = null;
        // The tracker may return null for an untracked device, so every later use of statusEntity
        // is null-conditional and falls back to defaults.
        var statusEntity = _statusTracker.Get(session.TenantId, e.Category, e.Id);

        // Integrated panels store a number in Type, so int.Parse throws on non-numeric text, and
        // Enum.GetName yields null for a number AlarmPanelType does not define. Categories other
        // than these two get an empty type and so fall through to the panel-login check.
        var type = e.Category switch
        {
            StatusEntityCategory.Panels => PanelStatusEntity.MapPanelModel(e.Type).ToString(),
            StatusEntityCategory.IntegratedPanel => Enum.GetName(typeof(AlarmPanelType), int.Parse(e.Type)),
            _ => ""
        };

        var online = false;

        // Online only when a "Connection" state exists and its value equals the name of
        // ConnectionStatus.Online; a missing entity or state leaves it false.
        if(e.Category == StatusEntityCategory.IntegratedPanel)
            online = statusEntity?.States.TryGetValue("Connection", out var con)?? false ? con.Value == ConnectionStatus.Online.ToString() : false;
        else if (type == "EngageGateway")
        {
            // The identifier is left-padded with zeros to 32 characters, so "1A2B" is sent as 28
            // zeros followed by "1A2B"; without a gateway link the panel stays offline.
            if (_engageLink.Gateway is not null) online = await _engageLink.Gateway.IsGatewayConnected(session.TenantId, e.Identifier.PadLeft(32, '0'));
        }
        else if (type == "AssaDSR")
        {
            var dsrConnection = _odysseyDSRLink.GetDSRConnection(session.TenantId, e.Identifier);
            // For DSR panels, having a connection object at all counts as online.
            if (dsrConnection is not null) online = true;
        }
        else if (type == "LocksetIntegration")
        {
            // Only non-deleted gateway devices are considered. After AsEnumerable the match runs
            // in memory: ExternalKey "aa:bb-cc" becomes "AABBCC" and matches identifier "aabbcc".
            // The first match wins.
            var dr = db.LocksetIntegrationDevices
                .Where(d => d.EntityType == nameof(Lockset.Abstract.LocksetIntegrationDeviceType.Gateway) && d.DeletedOn == null)
                .Join(db.LocksetIntegrationConfigs, d => d.IntegrationConfigId, c => c.Id, (d, c) => new { d, c })
                .AsEnumerable()
                .FirstOrDefault(x => x.d.ExternalKey?.Replace(":", "")?.Replace("-", "")?.ToUpperInvariant() == e.Identifier.ToUpperInvariant());

            if (dr is not null)
            {
                // These two ids are filled only when a matching gateway row is found; otherwise
                // the record carries nulls.
                integrationIntegrationConfigId = dr.d?.IntegrationConfigId;
                integrationExternalDeviceId = dr.d?.ExternalEntityId;
                var apiKey = new Lockset.Abstract.IntegrationKey(dr.c.IntegrationKey);
                var gateway = _store.GetGateway(session.TenantId, apiKey, dr.d.ExternalEntityId);
                // The gateway comes from the store by tenant, integration key and external id; if
                // none is found, the panel reads as offline.
                online = gateway?.IsOnline ?? false;
            }
        }
        else
            online = await _panelStateManager.IsLoggedIn(e.Identifier);

        // Features stay at the default, with no flags set, unless the entity is a
        // PanelStatusEntity that supplies them.
        var features = default(PanelFeatures);

        if (statusEntity is PanelStatusEntity panelStatusEntity)
            panelStatusEntity.TryGetFeatures(ref features);

        // State keeps only entries without a feature or whose feature the entity has, and is null
        // when there is no entity. Health includes child entities.
        var result = new PanelStatusRecord
        {
            Id = e.Id,
            Name = e.Name,
            Description = e.Description,
            Category = e.Category,
            Type = type,
            StatusId = e.Identifier,
            Health = statusEntity?.GetHealthSummary(includeChilds: true) ?? HealthStatus.Unknown,
            Online = online,
            State = statusEntity?.States.Where(e => e.Value.Feature == null || statusEntity.HasFeature(e.Value.Feature.Value)).ToDictionary(e => e.Key, e => e.Value.Value),

            ParentId = e.SiteId,
            PartitionId = e.PartitionId,

            Features = features,
            
            IntegrationConfigId = integrationIntegrationConfigId,
            ExternalDeviceId = integrationExternalDeviceId
        };
        return result;
    }

    [HttpGet, StatusForEntities, Authorize(Policy = PermissionNames.Status.Doors.Read)]
    public async Task<IEnumerable<DoorStatusRecord>> Doors(int? sid, int? aid, int? tid, bool includeManaged = true, bool includeUnManaged = true, bool includeMonitored = true, bool includeSchlage = true, bool includeAssa = true, bool includeTorneTra = true, bool includeLocksetIntegration = true)
    {
        var db = SessionGetter.GetDbForCurrentSession<Db.MainDatabaseContext>();
        // Each door type is returned only when its flag is true, and all flags default to true.
        // Types not listed here are never returned.
        var query = db
           .DoorStatusDevices
           .Where(d => d.TenantId == session.TenantId)
           .Where(d => (d.Type == DoorEntityTypeString.Door && includeManaged)
                    || (d.Type == DoorEntityTypeString.Unmanaged && includeUnManaged)
                    || (d.Type == DoorEntityTypeString.Monitored && includeMonitored)
                    || (d.Type == DoorEntityTypeString.SchlageLock && includeSchlage)
                    || (d.Type == DoorEntityTypeString.AssaLock && includeAssa)
                    || (d.Type == DoorEntityTypeString.TorneTra && includeTorneTra)
                    || (d.Type == DoorEntityTypeString.LocksetIntegration && includeLocksetIntegration));

        // The default filter keeps every row. tid takes precedence and matches on ParentId, or on
        // site and partition together. aid with sid matches a site-and-partition pair or the
        // door's own Id. aid alone matches SiteId or Id. sid alone matches PartitionId. Every
        // non-default branch also requires the Doors category.
        System.Linq.Expressions.Expression<Func<Db.DoorStatusDevice, bool>> predicate = x => x != null;
        if (tid is not null)
            predicate = s => ((s != null && s.Category == StatusEntityCategory.Doors) && (s.ParentId == tid || (s.ParentId == aid && s.PartitionId == sid)));
        else if (aid is not null && sid is not null)
            predicate = s => (s != null && s.Category == StatusEntityCategory.Doors) && ((s.SiteId == aid && s.PartitionId == sid) || s.Id == aid);
        else if (aid is not null)
            predicate = s => (s != null && s.Category == StatusEntityCategory.Doors) && ((s.SiteId == aid) || s.Id == aid);
        else if (sid is not null)
            predicate = s => (s != null && s.Category == StatusEntityCategory.Doors) && s.PartitionId == sid;

        query = query.Where(predicate);

        // Access points are fetched for the first non-null of sid, aid and tid. When all three are
        // null, the comparison is against a null PanelId.
        var panelId =sid ?? aid ?? tid;
        // Bypass, trigger and passage-mode access points are excluded, so they never report as DSR
        // door status.
        var dsrLocksets = db
            .DSRAccessPoints
            .AsNoTracking()
            .Where(dp => !dp.IsBypass && !dp.Trigger && !dp.IsPasageMode)
            .Where(dp => dp.PanelId == panelId)
            .ToList();

        var finalQuery = query;

        // AsEnumerable runs the query, and each row becomes its own async step producing one
        // DoorStatusRecord.
        var tasks = finalQuery.AsEnumerable().Select(async e =>
        {
            var id = e.Id;
            var isDSRDoorOnline = false;

            // Panel-wired doors are tracked under their index on the panel. Monitored doors
            // without an index use Id + 64, so Id 3 becomes 67. Lock-type doors keep their Id.
            if (e.IndexOnPanel.HasValue && e.Type != "SchlageLock" && e.Type != "AssaLock" && e.Type != "EvoSaffire" && e.Type != "TorneTra" && e.Type != "LocksetIntegration")
                id = e.IndexOnPanel.Value;
            else if (e.Type == DoorType.Monitored.ToString())
                id = e.Id + 64;

            if (e.Type == "AssaLock")
            {
                // An AssaLock door is online only when its parent panel is tracked and an access
                // point with the door's Id exists; otherwise isDSRDoorOnline stays false.
                var devicePanel = _statusTracker.Get(session.TenantId, StatusEntityCategory.Panels, e.ParentId);
                if(devicePanel is not null)
                {
                    var dsr = dsrLocksets.FirstOrDefault(d => d.Id == id);
                    if(dsr is not null)
                        isDSRDoorOnline = await _dsrAccessPointLink.AddUpdateDoorStatus(session.TenantId, devicePanel, dsr);
                }
            }

            // Door status is a child of the parent panel, keyed by the id computed above; the cast
            // gives null for a non-door entity.
            var statusEntity = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panels, e.ParentId, StatusEntityCategory.Doors, id) as DoorStatusEntity;
            var doorStatusRecord = new DoorStatusRecord
            {
                Id = e.Id,
                Name = e.Name,
                Category = e.Category,
                Description = e.Description,
                Online = await _panelStateManager.IsLoggedIn(e.Identifier),
                ParentId = e.ParentId,
                IndexOnPanel = e.IndexOnPanel,
                PanelMacAddress = e.Identifier,
                State = statusEntity?.States.Where(e => e.Value.Feature == null || statusEntity.HasFeature(e.Value.Feature.Value)).ToDictionary(e => e.Key, e => e.Value.Value),
                Health = statusEntity?.GetHealthSummary(true) ?? (e.Type == "LocksetIntegration" ? HealthStatus.Healthy : HealthStatus.Unknown),
                PartitionId = e.PartitionId,
                Cameras = e.Cameras,
            };

            var features = default(DoorFeatures);
            // Features are assigned only when the entity reports them.
            if (statusEntity?.TryGetFeatures(ref features) ?? false)
                doorStatusRecord.Features = features;

            // "Managed" doors on the three POE-Aperio panel models become Aperio, and unrecognised
            // type strings map to Managed.
            doorStatusRecord.Type = e.Type switch
            {
                "Managed" => e.PanelType is "POE-Aperio-2D" or "POE-Aperio-4D" or "POE-Aperio-8D" ? DoorEntityType.Aperio : DoorEntityType.Managed,
                "Unmanaged" => DoorEntityType.Unmanaged,
                "Monitored" => DoorEntityType.Monitored,
                "SchlageLock" => DoorEntityType.SchlageLock,
                "AssaLock" => DoorEntityType.AssaLock,
                "EvoSaffire" => DoorEntityType.EvoSaffire,
                "TorneTra" => DoorEntityType.TorneTra,
                "LocksetIntegration" => DoorEntityType.LocksetIntegration,
                _ => DoorEntityType.Managed
            };

            //for monitored door
            if (doorStatusRecord.Type == DoorEntityType.Monitored)
                doorStatusRecord.Features = DoorFeatures.Relays;

            doorStatusRecord.AssaLockStatus = e.AssaLockTypes;

            // StatusId joins the panel identifier, a type tag and a number. Managed, Aperio and
            // Unmanaged doors use IndexOnPanel, Monitored doors use Id + 64 (Id 5 gives
            // "...::MonitoredDoor::69"), and the rest use Id.
            doorStatusRecord.StatusId = doorStatusRecord.Type switch
            {
                DoorEntityType.Managed => $"{doorStatusRecord.PanelMacAddress}::Door::{doorStatusRecord.IndexOnPanel}",
                DoorEntityType.Aperio => $"{doorStatusRecord.PanelMacAddress}::Door::{doorStatusRecord.IndexOnPanel}",
                DoorEntityType.Unmanaged => $"{doorStatusRecord.PanelMacAddress}::UnmanagedDoor::{doorStatusRecord.IndexOnPanel}",
                DoorEntityType.Monitored => $"{doorStatusRecord.PanelMacAddress}::MonitoredDoor::{doorStatusRecord.Id + 64}",
                DoorEntityType.SchlageLock => $"{doorStatusRecord.PanelMacAddress}::SchlageLockset::{doorStatusRecord.Id}",
                DoorEntityType.AssaLock => $"{doorStatusRecord.PanelMacAddress}::AssaLockset::{doorStatusRecord.Id}",
                DoorEntityType.EvoSaffire => $"{doorStatusRecord.PanelMacAddress}::EvoSaffire::{doorStatusRecord.Id}",
                DoorEntityType.TorneTra => $"{doorStatusRecord.PanelMacAddress}::TorneTra::{doorStatusRecord.Id}",
                DoorEntityType.LocksetIntegration => $"{doorStatusRecord.PanelMacAddress}::LocksetIntegration::{doorStatusRecord.Id}",
                _ => $"{doorStatusRecord.PanelMacAddress}::{doorStatusRecord.Type}::{doorStatusRecord.Id}"
            };

            // Per-type overrides run last, so they replace the panel-login Online value.
            // SchlageLock keeps that value when no gateway link exists.
            switch (doorStatusRecord.Type)
            {
                case DoorEntityType.SchlageLock when _engageLink.Gateway is not null:
                    doorStatusRecord.Online = await _engageLink.Gateway.IsGatewayConnected(session.TenantId, doorStatusRecord.PanelMacAddress.PadLeft(32, '0'));
                    break;
                case DoorEntityType.AssaLock:
                    doorStatusRecord.Online = isDSRDoorOnline;
                    break;
                case DoorEntityType.TorneTra:
                    doorStatusRecord.Online = true;
                    doorStatusRecord.Health = HealthStatus.Healthy;
                    break;
                case DoorEntityType.Aperio:
                    // Aperio adds Relays and Locks to any features the entity already reported.
                    doorStatusRecord.Features |= DoorFeatures.Relays | DoorFeatures.Locks;
                    break;
                case DoorEntityType.EvoSaffire:
                    doorStatusRecord.Online = true;
                    break;
                case DoorEntityType.LocksetIntegration:
                    doorStatusRecord.Online = true;
                    break;
            }

            return doorStatusRecord;
        });

        // The records from the per-door tasks are gathered into the returned list.
        return await tasks.LinqToListAsync();
    }
}
