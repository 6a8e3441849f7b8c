/*
 * Builds the live status records for alarm partitions, alarm zones and camera recording
 * integrators by pairing a database device row with the matching entity held by the status
 * tracker. Partitions and zones are found as children of their alarm panel, keyed by the row's
 * ParentId and IndexOnPanel. Their online flag comes from the parent panel's connection. Camera
 * integrators are found directly by their own id, and their online flag comes from whether the
 * recording session store holds a session for them. When the tracker has no matching entity,
 * Health falls back to Warning and State is null. The methods are marked async but contain no
 * await, so each one runs synchronously and returns an already completed task.
 */
using ProtectorNet.WebServices;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FeatureManagement.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.ACE;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Email;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.Health;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Obsidian;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.StatusManager;
using ProtectorNet.WebAPI.Common;
using Newtonsoft.Json;
using ProtectorNet.Controllers;
using ProtectorNet.Cameras;
using ProtectorNet.Cameras.Recording;
using ProtectorNet.TaskManager;
using Microsoft.FeatureManagement;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Reports;
using ProtectorNet.Notifications;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Recording.Status;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.Alarm.Abstract.Status;
using ConnectionStatus = ProtectorNet.StatusManager.Abstract.Enums.ConnectionStatus;

namespace ProtectorNet.WebAPI.Controllers.StatusService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public partial class StatusService : SydeRo
{
		/// <summary>
		/// Only the session's TenantId is used; everything else comes from the row. ParentId is
		/// treated as the panel id and IndexOnPanel as the partition's position on that panel. The
		/// same pair forms the StatusId, so panel 12, index 3 gives "12::AlarmPartition::3".
		/// </summary>
		private async Task<AlarmPartitionStatusRecord> GetAlarmPartitionStatusAsync(HCCustomSession session, AlarmDevice row)
		{
			// The lookup goes from the tenant to the AlarmPanel entity with this ParentId, then to
			// its AlarmPartition child at IndexOnPanel. The as cast yields null when nothing is
			// found or the child is of another type. Every later use goes through ?., so a missing
			// entity never throws here.
			AlarmPartitionStatusEntity statusEntity = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.AlarmPanel, row.ParentId, StatusEntityCategory.AlarmPartition, row.IndexOnPanel) as AlarmPartitionStatusEntity;
			// The panel is reached through the partition entity's Parent rather than by a separate
			// lookup. If the partition entity is null, this is null too. Online then compares null
			// with ConnectionStatus.Online, which C# evaluates to false, so an untracked partition
			// always reports offline.
			AlarmPanelStatusEntity alarmPanelStatusEntity = statusEntity?.Parent as AlarmPanelStatusEntity;
			// GetHealthSummary is called with true, and a missing entity gives
			// HealthStatus.Warning. State keeps a tracked state when its Feature has no value, or
			// when the entity HasFeature for that value. For example, a state tied to a feature
			// the partition lacks is dropped, so only states the partition supports reach the
			// record. Each kept entry maps its key to the raw State.Value, not to the State
			// object.
			return new AlarmPartitionStatusRecord
			{
				Id = row.Id,
				Name = row.Name,
				Category = row.Category,
				ParentId = row.ParentId,
				Type = row.Type,
				Index = row.IndexOnPanel,
				StatusId = $"{row.ParentId}::AlarmPartition::{row.IndexOnPanel}",
				Health = statusEntity?.GetHealthSummary(true) ?? HealthStatus.Warning,
				State = statusEntity?.States.Where((KeyValuePair<string, State> e) => !e.Value.Feature.HasValue || statusEntity.HasFeature(e.Value.Feature.Value)).ToDictionary((KeyValuePair<string, State> e) => e.Key, (KeyValuePair<string, State> e) => e.Value.Value),
				Online = alarmPanelStatusEntity?.Connection == ConnectionStatus.Online,
				PartitionId = row.PartitionId
			};
		}

		/// <summary>
		/// This builds the record for one alarm zone row. It returns the same
		/// AlarmPartitionStatusRecord type, with the same fields, as the partition method. The
		/// StatusId uses the AlarmZone segment, so panel 12, index 5 gives "12::AlarmZone::5". A
		/// zone and a partition at the same index on the same panel are told apart only by that
		/// category segment and the child category used in the lookup.
		/// </summary>
		private async Task<AlarmPartitionStatusRecord> GetAlarmZoneStatusAsync(HCCustomSession session, AlarmDevice row)
		{
			// The lookup mirrors the partition lookup but asks the panel for its AlarmZone child
			// at IndexOnPanel. A missing or differently typed child again becomes null through the
			// as cast.
			AlarmZoneStatusEntity statusEntity = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.AlarmPanel, row.ParentId, StatusEntityCategory.AlarmZone, row.IndexOnPanel) as AlarmZoneStatusEntity;
			// As with partitions, Online reflects the parent panel's connection. It is false
			// whenever the zone entity or its parent panel is missing, or the panel is in any
			// state other than Online.
			AlarmPanelStatusEntity alarmPanelStatusEntity = statusEntity?.Parent as AlarmPanelStatusEntity;
			// The feature filter matches the partition record's filter, so zone states tied to
			// unsupported features are left out. A missing entity gives Warning health and a null
			// State. ParentId is set last here but holds the same panel id that was used for the
			// lookup and the StatusId.
			return new AlarmPartitionStatusRecord
			{
				Id = row.Id,
				Name = row.Name,
				Category = row.Category,
				Type = row.Type,
				Index = row.IndexOnPanel,
				StatusId = $"{row.ParentId}::AlarmZone::{row.IndexOnPanel}",
				Health = statusEntity?.GetHealthSummary(true) ?? HealthStatus.Warning,
				State = statusEntity?.States.Where((KeyValuePair<string, State> e) => !e.Value.Feature.HasValue || statusEntity.HasFeature(e.Value.Feature.Value)).ToDictionary((KeyValuePair<string, State> e) => e.Key, (KeyValuePair<string, State> e) => e.Value.Value),
				Online = alarmPanelStatusEntity?.Connection == ConnectionStatus.Online,
				PartitionId = row.PartitionId,
				ParentId = row.ParentId
			};
		}

		/// <summary>
		/// This builds the record for one camera integrator row. The integrator is a top-level
		/// tracker entity keyed only by its own Id, with no parent panel or index. An integrator
		/// with Id 7 therefore gets StatusId "CameraIntegrator::7".
		/// </summary>
		private async Task<CameraIntegratorStatusRecord> GetCameraIntegratorStatusAsync(HCCustomSession session, CameraIntegratorDevice row)
		{
			// This uses Get with the CameraIntegrator category and row.Id instead of the two-level
			// GetChild lookup. If no entity exists or it is of another type, the result is null
			// and the fallbacks below apply.
			CameraIntegratorStatusEntity statusEntity = _statusTracker.Get(session.TenantId, StatusEntityCategory.CameraIntegrator, row.Id) as CameraIntegratorStatusEntity;
			// Online comes only from TryGetSession for this tenant and integrator id, and the
			// session found is discarded. Because of this, Online does not depend on the tracker,
			// so an integrator can show Online with Warning health when the tracker holds no
			// entity for it. Unlike the alarm records, State copies every tracked state's value
			// with no feature filtering. State is null when the entity is missing.
			return new CameraIntegratorStatusRecord
			{
				Id = row.Id,
				Name = row.Name,
				Category = row.Category,
				Type = row.Type,
				StatusId = $"CameraIntegrator::{row.Id}",
				Online = _recordingSessionStore.TryGetSession(session.TenantId, row.Id, out var _),
				Health = statusEntity?.GetHealthSummary(true) ?? HealthStatus.Warning,
				State = statusEntity?.States.ToDictionary((KeyValuePair<string, State> e) => e.Key, (KeyValuePair<string, State> e) => e.Value.Value),
				PartitionId = row.PartitionId
			};
		}
}
