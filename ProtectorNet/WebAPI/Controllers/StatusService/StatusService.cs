/*
 * Serves status data for a tenant-aware access-control API. The definition endpoint turns every
 * cached status metadata entry into a response item and resolves a localized display name for each
 * one. The debug endpoint resolves the admin session and the tenant database first. It then
 * confirms that the panel exists and that the admin may edit it, and only after that reads live
 * status from the status tracker, keyed by tenant, category and panel id. The constructor assigns
 * all injected services to readonly fields once.
 */
using System.Collections;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.AdminActivity;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Recording.Status;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using ProtectorNet.WebServices;
using IntercomConnectionStatus=ProtectorNet.Cameras.Recording.Status.IntercomConnectionStatus;

namespace ProtectorNet.WebAPI.Controllers.StatusService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public partial class StatusService : SydeRo
{
	private readonly IPanelStateManager _panelStateManager;
	private readonly IStatusTracker _statusTracker;
	private readonly IEngageLink _engageLink;
	private readonly IHealthTracker _healthTracker;
	private readonly IOdysseyDSRLink _odysseyDSRLink;
	private readonly IDSRAccessPointLink _dsrAccessPointLink;
	private readonly ProtectorNet.CommonActors.IVendorFeatures _vendorFeatures;
	private readonly IDeviceFeatureCache _featureTracker;
	private readonly IRecordingSessionStore _recordingSessionStore;
	private readonly LocksetIntegrationStatusStore _store;

	/// <summary>
	/// Passes the services shared with other endpoints to the base class and keeps the
	/// status-specific ones in fields.
	/// </summary>
	public StatusService
	(
		CommonActors.IMultiTenantConfigurationManager mtConfigManager,
		ITenantDatabaseLocator dbLocator,
		ProtectorNet.ACE.Server.ILinkingManager linkingManager,
		IAdminActivityFactory adminActivityFactory,
		IPanelStateManager panelStateManager,
		IStatusTracker statusTracker,
		IPrivilegeCache privilegeCache,
		IEngageLink engageLink,
		IHealthTracker healthTracker,
		IOdysseyDSRLink odysseyDSRLink,
		IDSRAccessPointLink dsrAccessPointLink,
		IRecordingSessionStore recordingSessionStore,
		CommonActors.IVendorFeatures vendorFeatures,
		IDeviceFeatureCache featureTracker,
		LocksetIntegrationStatusStore store
	) :
		base(mtConfigManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
	{
		_panelStateManager = panelStateManager;
		_statusTracker = statusTracker;
		_engageLink = engageLink;
		_healthTracker = healthTracker;
		_odysseyDSRLink = odysseyDSRLink;
		_dsrAccessPointLink = dsrAccessPointLink;
		_recordingSessionStore = recordingSessionStore;
		_vendorFeatures = vendorFeatures;
		_featureTracker = featureTracker;
		_store = store;
	}

	[HttpGet("/api/Status/Definition")]
	public ActionResult<List<StatusMetadataResponse>> QueryStatusDefinition()
	{
		var states = StatusMetadataCache.GetStates();
		var response = new List<StatusMetadataResponse>();

		foreach (var metadata in states)
		{
			// The display name is looked up under the key "Prop_" plus the Id, so an Id of X reads
			// "Prop_X". When the resource manager returns null, the raw Id is used as the name.
			var state = new StatusMetadataResponse
			{
				Id = metadata.Id,
				Name = PropName.ResourceManager.GetString($"Prop_{metadata.Id}") ?? metadata.Id,
				Category = metadata.Category,
				Persist = metadata.Persist,
				Criticals = metadata.Criticals,
				Feature = metadata.FeatureStr,
				SupportedTypes = metadata.SupportedTypes,
				VariableType = metadata.VariableType.Name,
				Warning = metadata.Warning,
				WarningMinValue = metadata.WarningMinValue,
				CriticalMinValue = metadata.CriticalMinValue,
				WarningMaxValue = metadata.WarningMaxValue,
				Values = metadata.GetLocalizedValues()
			};
			response.Add(state);
		}

		// An empty metadata cache still gives a 200 response, with an empty list.
		return Ok(response);
	}

	[SwaggerNotDocumented]
	[HttpGet("/api/Status/Panel/{panelId}/Debug")]
	public async Task<IActionResult> QueryPanelStatusDebug
	(
		[FromRoute] int panelId,
		[FromQuery] bool critical = false,
		CancellationToken ct = default
	)
	{
		// The session supplies both the permission scope for the query and the tenant id for the
		// status lookup.
		var session = await GetAdminSession();
		var db = await GetDb();

		try
		{
			// Walks from non-soft-deleted sites to their non-soft-deleted panels. It keeps only
			// panels the session may edit, so a panel the admin cannot edit looks the same as one
			// that doesn't exist.
			var record = await db.Sites.FilterSoftDeleted()
								.SelectMany(a => a.Panels)
								.FilterSoftDeleted()
								.FilterActorByPermission(session, Permissions.Edit_Sites)
								.Where(a => a.Id == panelId)
								.FirstOrDefaultAsync();

			// The 404 body carries the requested panel id.
			if (record == null) return new NotFoundObjectResult(panelId);

			// The panel record only gates access. The returned data comes from the tracker, which
			// may hold nothing for this panel.
			var panelStatus = _statusTracker.Get(session.TenantId, StatusEntityCategory.Panel, panelId);

			// With critical false, the predicate is always true and every child is returned. With
			// true, only Critical children are kept. A null panel status gives null for both
			// properties, still inside a 200 response.
			var result = new
			{
				Panel = panelStatus,
				Children = panelStatus?.Children.Where(e => !critical || e.Health == HealthStatus.Critical)
			};

			return Ok(result);
		}
		finally
		{
			// The context is disposed on every exit path, including the 404 return and query
			// exceptions.
			db?.Dispose();
		}
	}

	/// <summary>
	/// A null status, or any value the switch does not list, yields an empty list. Each entity's
	/// summary is computed with the argument true.
	/// </summary>
	private IEnumerable<IStatusEntity> GetEntitiesByHealth(Guid tenantId, StatusEntityCategory category, HealthStatus? status)
	{
		if (status is null) return new List<IStatusEntity>();

		var entities = _statusTracker.GetEntitiesByCategory(tenantId, category);

		return status switch
		{
			HealthStatus.Healthy => entities.Where(e => e.GetHealthSummary(true) == HealthStatus.Healthy),
			HealthStatus.Warning => entities.Where(e => e.GetHealthSummary(true) == HealthStatus.Healthy || e.GetHealthSummary(true) == HealthStatus.Critical),
			HealthStatus.Critical => entities.Where(e => e.GetHealthSummary(true) == HealthStatus.Healthy || e.GetHealthSummary(true) == HealthStatus.Warning),
			HealthStatus.Unknown => entities.Where(e => e.GetHealthSummary(true) != HealthStatus.Unknown),
			_ => new List<IStatusEntity>()
		};
	}
}
