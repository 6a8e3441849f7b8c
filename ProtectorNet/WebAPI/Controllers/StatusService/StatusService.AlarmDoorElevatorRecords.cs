/*
 * Builds status records for alarm partitions, alarm zones, doors and elevators by joining a
 * database row's fields with the live status entity that _statusTracker holds for the session's
 * tenant. Each method finds that entity as a child of a panel, by category and index. It copies
 * the entity's states into a flat dictionary, takes its health summary, and sets Online from the
 * alarm panel connection, the panel login state or the lockset gateway. Each StatusId joins a
 * panel identifier, an entity kind and an index with "::". When no entity is found, State stays
 * null and Health falls back to Unknown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Alarm.Abstract.Status;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.StatusService
{
    #region Controller
    
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public partial class StatusService : SydeRo
    {
	    private async Task<AlarmPartitionStatusRecord> GetAlarmPartitionStatusRecord(HCCustomSession session, AlarmDevice row)
	    {
		    // The partition is looked up under the alarm panel row.ParentId at position
		    // IndexOnPanel. The panel comes from the partition's parent, so a missing partition
		    // also leaves the panel null.
		    var partition = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.AlarmPanel, row.ParentId,
			    StatusEntityCategory.AlarmPartition, row.IndexOnPanel) as AlarmPartitionStatusEntity;
		    var panel = partition?.Parent as AlarmPanelStatusEntity;

		    var record = new AlarmPartitionStatusRecord
		    {
			    Id = row.Id,
			    Name = row.Name,
			    Category = row.Category,
			    ParentId = row.ParentId,
			    Type = row.Type,
			    Index = row.IndexOnPanel,
			    StatusId = $"{row.ParentId}::AlarmPartition::{row.IndexOnPanel}"
		    };
		    record.Health = partition?.GetHealthSummary(true) ?? HealthStatus.Unknown;
		    // Each state key maps to the inner Value of its state object; with no partition the
		    // whole dictionary is null, not empty.
		    record.State = partition?.States.ToDictionary(e => e.Key, e => e.Value.Value);
		    // A null panel compares unequal to Online, so a missing partition or panel reports
		    // offline rather than throwing.
		    record.Online = panel?.Connection == ConnectionStatus.Online;
		    record.PartitionId = row.PartitionId;
		    return record;
	    }

	    private async Task<AlarmPartitionStatusRecord> GetAlarmZoneStatusRecord(HCCustomSession session, AlarmDevice row)
	    {
		    // Same lookup as for partitions but under the AlarmZone category, so a zone and a
		    // partition with equal indexes on one panel stay distinct.
		    var zone = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.AlarmPanel, row.ParentId,
			    StatusEntityCategory.AlarmZone, row.IndexOnPanel) as AlarmZoneStatusEntity;
		    var panel = zone?.Parent as AlarmPanelStatusEntity;

		    var record = new AlarmPartitionStatusRecord
		    {
			    Id = row.Id,
			    Name = row.Name,
			    Category = row.Category,
			    Type = row.Type,
			    Index = row.IndexOnPanel,
			    StatusId = $"{row.ParentId}::AlarmZone::{row.IndexOnPanel}"
		    };
		    record.Health = zone?.GetHealthSummary(true) ?? HealthStatus.Unknown;
		    record.State = zone?.States.ToDictionary(e => e.Key, e => e.Value.Value);
		    record.Online = panel?.Connection == ConnectionStatus.Online;
		    record.PartitionId = row.PartitionId;
		    record.ParentId = row.ParentId;
		    return record;
	    }

	    private async Task<DoorStatusRecord> GetDoorStatusRecord(HCCustomSession session, DoorStatusDevice e)
	    {
		    // Chooses the tracker index. Non-Schlage doors with IndexOnPanel use it. A Monitored
		    // door without one uses Id + 64, so Id 5 gives 69. Everything else, including every
		    // SchlageLock, uses Id.
		    var index = e.Id;
		    if (e.IndexOnPanel.HasValue && e.Type != "SchlageLock")
			    index = e.IndexOnPanel.Value;
		    else if (e.Type == DoorType.Monitored.ToString())
			    index = e.Id + 64;

		    var door = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, e.ParentId,
			    StatusEntityCategory.Door, index) as DoorStatusEntity;

		    var record = new DoorStatusRecord
		    {
			    Id = e.Id,
			    Name = e.Name,
			    Category = e.Category,
			    Description = e.Description,
			    ParentId = e.ParentId,
			    IndexOnPanel = e.IndexOnPanel,
			    PanelMacAddress = e.Identifier,
			    Cameras = e.Cameras,
			    Online = await _panelStateManager.IsLoggedIn(e.Identifier),
			    State = door?.States.ToDictionary(s => s.Key, s => s.Value.Value),
			    Health = door?.GetHealthSummary(true) ?? HealthStatus.Unknown,
			    PartitionId = e.PartitionId
		    };

		    // Managed doors on the POE-Aperio-2D, -4D or -8D panel types become Aperio.
		    // Unrecognised type strings fall back to Managed.
		    record.Type = e.Type switch
		    {
			    "Managed" => e.PanelType == "POE-Aperio-2D" || e.PanelType == "POE-Aperio-4D" || e.PanelType == "POE-Aperio-8D"
				    ? DoorEntityType.Aperio
				    : DoorEntityType.Managed,
			    "Unmanaged" => DoorEntityType.Unmanaged,
			    "Monitored" => DoorEntityType.Monitored,
			    "SchlageLock" => DoorEntityType.EngageLockset,
			    _ => DoorEntityType.Managed
		    };

		    // Monitored doors key on Id + 64 and locksets on Id, whatever IndexOnPanel holds.
		    // Managed and Aperio doors share the Door kind.
		    record.StatusId = record.Type switch
		    {
			    DoorEntityType.Managed => $"{record.PanelMacAddress}::Door::{record.IndexOnPanel}",
			    DoorEntityType.Aperio => $"{record.PanelMacAddress}::Door::{record.IndexOnPanel}",
			    DoorEntityType.Unmanaged => $"{record.PanelMacAddress}::UnmanagedDoor::{record.IndexOnPanel}",
			    DoorEntityType.Monitored => $"{record.PanelMacAddress}::MonitoredDoor::{record.Id + 64}",
			    DoorEntityType.EngageLockset => $"{record.PanelMacAddress}::SchlageLockset::{record.Id}",
			    _ => $"{record.PanelMacAddress}::{record.Type}::{record.Id}"
		    };

		    // For locksets the gateway connection replaces the panel login result, but only when a
		    // gateway exists. The identifier is left-padded with zeros to 32 characters, so "1A2B"
		    // gets 28 leading zeros.
		    if (record.Type == DoorEntityType.EngageLockset && _engageLink.Gateway != null)
		    {
			    record.Online = await _engageLink.Gateway.IsGatewayConnected(session.TenantId,
				    record.PanelMacAddress.PadLeft(32, '0'));
		    }

		    return record;
	    }

	    private async Task<ElevatorStatusRecord> GetElevatorStatusRecord(HCCustomSession session, ElevatorStatusDevice e)
	    {
		    // Elevators are keyed by their database Id, not by a panel index.
		    var elevator = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, e.ParentId,
			    StatusEntityCategory.Elevator, e.Id);

		    var record = new ElevatorStatusRecord
		    {
			    Id = e.Id,
			    Name = e.Name,
			    Description = e.Description,
			    Category = e.Category,
			    Type = e.Type,
			    ParentId = e.ParentId,
			    PanelMacAddress = e.Identifier,
			    Cameras = e.Cameras,
			    Online = await _panelStateManager.IsLoggedIn(e.Identifier),
			    State = elevator?.States.ToDictionary(s => s.Key, s => s.Value.Value),
			    Health = elevator?.GetHealthSummary(true) ?? HealthStatus.Unknown,
			    StatusId = $"{e.Identifier}::Elevator::{e.Id}",
			    Floors = new List<FloorStatusRecord>(),
			    PartitionId = e.PartitionId
		    };

		    foreach (var floor in e.Floors)
		    {
			    // Expander and relay numbers are 1-based, with 8 relays per expander. Expander 2,
			    // relay 3 gives (1 * 8) + 2 = 10.
			    var index = (floor.ExpanderIndex - 1) * 8 + (floor.RelayIndex - 1);
			    // The floor entity is fetched or added under the elevator by index and floor type.
			    // When the elevator is null this is skipped, and the floor reports Unknown health.
			    var floorEntity = elevator?.GetOrAddChild(_statusTracker, StatusEntityCategory.Floor, index, floor.Type) as FloorStatusEntity;

			    record.Floors.Add(new FloorStatusRecord
			    {
				    Id = floor.Id,
				    Name = floor.Name,
				    Category = floor.Category,
				    Type = floor.Type,
				    ParentId = floor.ParentId,
				    FloorNumber = floor.FloorNumber,
				    IndexOnPanel = index,
				    PanelMacAddress = e.Identifier,
				    Online = record.Online,
				    StatusId = $"{e.Identifier}::Floor::{index}",
				    State = floorEntity?.States.ToDictionary(s => s.Key, s => s.Value.Value),
				    Health = floorEntity?.GetHealthSummary(true) ?? HealthStatus.Unknown,
				    PartitionId = e.PartitionId
			    });
		    }

		    return record;
	    }
    }
    #endregion
}
