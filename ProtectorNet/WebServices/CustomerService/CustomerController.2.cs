/*
 * Serves customer settings, dealer information, change-tracker clearing and a live status overview
 * over HTTP, scoped to the tenant and customer of the admin session. Most actions first get the
 * tenant database and the admin session, then limit queries to the session's customer or to the
 * sites and partitions that its permissions allow. GetOverview gathers the online panel MAC
 * addresses and, when an Engage gateway exists, the connected lock serial numbers. It then picks
 * one of the private tree builders by mode, and each builder returns a StatusTree rooted at Site
 * nodes. UpdateCustomerSettings normalizes and checks request properties, binds them onto the
 * customer entity, saves, and only then rebuilds the tenant's notification purge schedule.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Common;
using Microsoft.AspNetCore.Authorization;

using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Lang;
using ProtectorNet.Auth.Abstract.Exceptions;
using ProtectorNet.Auth.Abstract;
using System.Linq;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.AdminActivity;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.ACE.Server;
using ProtectorNet.Database.SQL;
using System.Collections.Immutable;
using System.Numerics;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using System.Data;
using Microsoft.FeatureManagement;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.DateHelpers;
using ProtectorNetWebApi.Models;

namespace ProtectorNet.WebServices.CustomerService
{
	/// <summary>
	/// Every dependency below is injected and held for the controller's lifetime. The base
	/// constructor takes the multi-tenant configuration, database locator, linking manager,
	/// activity factory and privilege cache, which the actions use through inherited members.
	/// </summary>
	public class CustomerController : SydeRo
	{
		private readonly ProtectorNet.Licensing.ILicenseDirector _licenseDirector;
		private readonly ProtectorNet.ByteTable.IByteTableDirector _byteTableDirector;
		/// <summary>
		/// Its Connected call yields the panels currently connected for a tenant, and their MAC
		/// addresses decide the online flag on every overview node.
		/// </summary>
		private readonly Controllers.Gen1.Abstract.IPanelStateManager _panelStateManager;
		private readonly WebServerOptions _webServerOptions;
		private readonly ProtectorNet.PanelChangeTracker.IPanelChangeTracker _panelChangeTracker;
		private readonly ProtectorNet.Database.SQL.IDatabaseOperations _databaseOperations;
		private readonly Controllers.Gen1.Abstract.IPanelModelManager _panelModelManager;
		private readonly ProtectorNet.EmailConfig.IEmailConfigManager _emailConfigManager;
		/// <summary>
		/// Holds live state per panel and per door child, and is read to fill the State
		/// dictionaries on panel and door nodes.
		/// </summary>
		private readonly ProtectorNet.StatusManager.Abstract.IStatusTracker _statusTracker;
		/// <summary>
		/// Its Gateway can be null. Each Engage step here is guarded on that, so overviews still
		/// work with no gateway present.
		/// </summary>
		private readonly ProtectorNet.Locksets.Schlage.Common.IEngageLink _engageLink;
		private readonly ProtectorNet.ACE.Server.ITimerScheduler _scheduler;
		/// <summary>
		/// Used only by UpdateCustomerSettings, which cancels and then re-creates the tenant's
		/// purge schedule after a successful save.
		/// </summary>
		private readonly ProtectorNet.Notifications.Helpers.NotificationPurger _notificationPurger;

		public CustomerController(
			ProtectorNet.Locksets.Schlage.Common.IEngageLink engageLink,
			ProtectorNet.CommonActors.IMultiTenantConfigurationManager multiTenantConfigurationManager,
			ProtectorNet.Controllers.Gen1.Abstract.IPanelModelManager panelModelManager,
			ProtectorNet.Database.SQL.IDatabaseOperations databaseOperations,
			ProtectorNet.PanelChangeTracker.IPanelChangeTracker panelChangeTracker,
			WebServerOptions webServerOptions,
			ProtectorNet.Licensing.ILicenseDirector licenseDirector,
			ProtectorNet.EmailConfig.IEmailConfigManager emailConfigManager,
			ProtectorNet.ByteTable.IByteTableDirector byteTableDirector,
			ProtectorNet.Controllers.Gen1.Abstract.IPanelStateManager panelStateManager,
			ITenantDatabaseLocator dbLocator,
			ILinkingManager linkingManager,
			IAdminActivityFactory adminActivityFactory,
			ProtectorNet.StatusManager.Abstract.IStatusTracker statusTracker,
			IPrivilegeCache privilegeCache,
			ProtectorNet.ACE.Server.ITimerScheduler scheduler,
			ProtectorNet.Notifications.Helpers.NotificationPurger notificationPurger
		) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
		{
			this._licenseDirector = licenseDirector;
			this._panelStateManager = panelStateManager;
			this._webServerOptions = webServerOptions;
			this._panelChangeTracker = panelChangeTracker;
			this._databaseOperations = databaseOperations;
			this._panelModelManager = panelModelManager;
			this._statusTracker = statusTracker;
			this._emailConfigManager = emailConfigManager;
			this._byteTableDirector = byteTableDirector;
			this._engageLink = engageLink;
			this._scheduler = scheduler;
			this._notificationPurger = notificationPurger;
		}

		#region CustomerSettings

		[RequiresAccessToAnyPartition(Db.Permissions.ManageCustomerSettings)]
		[Authorize(AuthenticationSchemes = "Cookies,apikey")]
		[HttpGet("/api/Customer")]
		public async Task<ActionResult<GetConfigurationResponse>> GetConfiguration()
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			// The customer is always the session's own customer. The email configuration and LDAP
			// items are loaded eagerly so that the response can be built without further queries.
			var customer = await db.Customers
				.Include(a => a.EmailConfiguration)
				.Include(a => a.LDAPCredentialConfigurationItems)
				.Where(a => a.Id == session.CustomerId)
				.FirstOrDefaultAsync();

			// A missing customer gives a not-found error keyed on CustomerId rather than an empty
			// response.
			if (customer == null) return (ActionResult)ReturnNotFoundError("CustomerId", session.CustomerId);

			var licInfo = await _licenseDirector.GetLicense(session.TenantId, customer, false);

			// The response combines stored customer data with server-wide web options.
			return Ok(new GetConfigurationResponse(customer, _webServerOptions));
		}

		[HttpGet("/api/Customer/Info")]
		public async Task<ActionResult<GetInitialSettingsResponse>> GetDealerInfo()
		{
			var thisApp = System.Reflection.Assembly.GetEntryAssembly();
			string version = new System.Reflection.AssemblyName(thisApp.FullName).Version.ToString();

			// In single-tenant mode only the version is returned. In multi-tenant mode the
			// dealer's contact details and server address from the multi-tenant configuration are
			// added.
			if (!_multiTenantConfigurationManager.MultiTenantMode) return Ok(new GetInitialSettingsResponse(version));
			else
				return Ok(new GetInitialSettingsResponse(version)
				{
					MultiTenant = true,
					ServerAddress = _multiTenantConfigurationManager.ServerAddress,
					DealerName = _multiTenantConfigurationManager.DealerName,
					DealerEmail = _multiTenantConfigurationManager.DealerEmail,
					DealerPhone = _multiTenantConfigurationManager.DealerPhone,
					DealerSite = _multiTenantConfigurationManager.DealerSite
				});
		}
		#endregion CustomerSettings

		[Authorize(AuthenticationSchemes = "Cookies,apikey")]
		[HttpGet("/api/system/overview")]
		[HttpGet("/api/system/overview/ByPrivilege/{Permission}")]
		[HttpGet("/api/system/overview/{Mode}")]
		[HttpGet("/api/system/overview/{Mode}/ByPrivilege/{Permission}")]
		public async Task<ActionResult<GetOverviewResponse<StatusTree>>> GetOverview(
			[FromRoute] Db.Permissions? permission,
			[FromQuery] GetOverview request,
			[FromQuery] List<int>? partitionIds = null,
			[FromRoute] StatusDeviceType mode = StatusDeviceType.System
		)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			// With no permission in the route, sites are filtered by ViewSystemOverview.
			Db.Permissions perm = permission != null ? (Db.Permissions)permission : Db.Permissions.ViewSystemOverview;

			// An unset door type is derived from OnlyManaged: true gives DoorType.Door, so
			// monitored and unmanaged doors are dropped, and false gives DoorType.All.
			if (!request.DoorType.HasValue) request.DoorType = request.OnlyManaged ? DoorType.Door : DoorType.All;

			var psResult = await _panelStateManager.Connected(session.TenantId);
			// MAC addresses are upper-cased here and at every lookup, so the online test ignores
			// case. Panels without a MAC address are skipped.
			var onlineMac = psResult.Where(a => a.MacAddress != null).Select(a => a.MacAddress.ToUpper()).ToList();

			var onlineEngageSerialNumbers = new List<string>();
			// Engage lock serial numbers are appended to the same list, so the builders' online
			// test also matches locks whose status id is a serial number. A separate copy is kept
			// for the lock status push below.
			if (_engageLink.Gateway != null)
			{
				var _onlineEngageSerialNumbers = await _engageLink.Gateway.Connected(session.TenantId);
				onlineEngageSerialNumbers = _onlineEngageSerialNumbers.ToList();

				onlineMac.AddRange(onlineEngageSerialNumbers);
			}

			switch (mode)
			{
				// Every case wraps its tree in the same response type, and only the builder
				// differs.
				case StatusDeviceType.Elevators:
					var foresponse = new GetOverviewResponse<StatusTree>()
					{
						Status = await BuildFloorStatusQuery(db, Request, perm, session, onlineMac, partitionIds)
					};

					return Ok(foresponse);
				case StatusDeviceType.Doors:
					try
					{
						var foResponse = new GetOverviewResponse<StatusTree>()
						{
							Status = await BuildDoorStatusQuery(db, Request, perm, session, request.DoorType.Value, request.OnlyUnmanagedWithStrikes, onlineMac, partitionIds)
						};

						return Ok(foResponse);
					}
					finally
					{
						if (_engageLink.Gateway != null) _ = Task.Run(async () =>
						{
							await _engageLink.SendLockStatus(session.TenantId, onlineEngageSerialNumbers.ToList());
						});
					}

				case StatusDeviceType.Relays:
					var foresponse3 = new GetOverviewResponse<StatusTree>()
					{
						Status = await BuildOutputStatusQuery(db, Request, perm, session, onlineMac, partitionIds)
					};

					return Ok(foresponse3);
				case StatusDeviceType.Panel:
					var foresponse4 = new GetOverviewResponse<StatusTree>()
					{
						Status = await BuildPanelStatusQuery(db, Request, perm, session, onlineMac, partitionIds)
					};

					return Ok(foresponse4);
				case StatusDeviceType.Inputs:
					var foresponse5 = new GetOverviewResponse<StatusTree>()
					{
						Status = await BuildInputStatusQuery(db, Request, perm, session, onlineMac, partitionIds)
					};

					return Ok(foresponse5);
				case StatusDeviceType.AlarmPartitions:
					var foresponse6 = new GetOverviewResponse<StatusTree>()
					{
						Status = await BuildAlarmPartitionQuery(db, Request, perm, session, onlineMac, partitionIds)
					};

					return Ok(foresponse6);
				// System and any mode without its own case end here and produce the combined door
				// and elevator tree, followed by the same lock status push as the Doors case.
				default:
					try
					{
						var foresponse2 = new GetOverviewResponse<StatusTree>()
						{
							Status = await BuildDoorsAndFloorsStatusQuery(db, Request, perm, session, onlineMac, partitionIds)
						};

						return Ok(foresponse2);
					}
					finally
					{
						if (_engageLink.Gateway != null) _ = Task.Run(async () =>
						{
							await _engageLink.SendLockStatus(session.TenantId, onlineEngageSerialNumbers.ToList());
						});
					}
			}
		}

		[Authorize(AuthenticationSchemes = "Cookies,apikey")]
		[RequiresAccessToAnyPartition(Db.Permissions.ClearNotifications)]
		[HttpPost("/api/ChangeTracker/Clear")]
		[HttpPost("/api/ChangeTracker/Clear/{PartitionId}")]
		public async Task<IActionResult> Post(
			[FromRoute] int? partitionId
		)
		{
			var db = await GetDb();
			var session = await GetAdminSession();

			// A given partition must be visible to the session under ClearNotifications. Otherwise
			// the reply is not-found, which does not reveal whether the partition exists.
			if (partitionId != null)
			{
				var hasPartitionAccess = await db.Partitions
					.FilterPartitionByPermission(session, Db.Permissions.ClearNotifications)
					.AnyAsync(p => p.Id == (int)partitionId);

				if (!hasPartitionAccess) return (ActionResult)ReturnNotFoundError("PartitionId", (int)partitionId);

				await _panelChangeTracker.ClearChanges(session.TenantId, session.CustomerId, (int)partitionId);
			}
			else
			{
				// Without a partition id, changes are cleared for every permitted partition that
				// is not soft-deleted, one awaited call at a time. If a call fails, the partitions
				// after it are left uncleared.
				var partitions = await db.Partitions
					.FilterPartitionByPermission(session, Db.Permissions.ClearNotifications)
					.FilterSoftDeleted()
					.ToListAsync();

				foreach (var part in partitions) await _panelChangeTracker.ClearChanges(session.TenantId, session.CustomerId, part.Id);
			}

			return Ok();
		}

		[RequiresAccessToAnyPartition(Db.Permissions.ManageCustomerSettings)]
		[Authorize(AuthenticationSchemes = "Cookies,apikey")]
		[ServiceReturnType(typeof(UpdateCustomerSettingsResponse))]
		[HttpPut("/api/Customer/{Id}")]
		[IgnoreLicenseRequestFilter]
		public async Task<ActionResult<UpdateCustomerSettingsResponse>> UpdateCustomerSettings(
			[FromRoute] int id,
			[FromBody] GenericUpdateRequest request
		)
		{
			var db = await GetDb();
			var session = await GetAdminSession();
			// The entity edited is always the session's customer. The route id is only echoed back
			// in the response.
			Db.Customer result = await db.Customers
				.Include(nameof(Db.Customer.EmailConfiguration))
				.Where(a => a.Id == session.CustomerId)
				.FirstOrDefaultAsync();

			if (result == null)
			{
				var returnResult = await ReturnValidationError(request, new ValidationResult(Validation.CustomerNotFound, new[] { "Id" }));
				return (ActionResult<UpdateCustomerSettingsResponse>)returnResult;
			}

			// Any ServerAddress property clears all stored byte tables for the tenant before any
			// later check runs. The value is then trimmed in place, so the binder sees the trimmed
			// string.
			if (request.Properties.Any(e => e.Name == "ServerAddress"))
			{
				await _byteTableDirector.ClearAllStoredTables(session.TenantId);

				var serverIndex = Array.FindIndex(request.Properties, e => e.Name == "ServerAddress");

				request.Properties[serverIndex].Value = request.Properties[serverIndex].Value.ToString().Trim();
			}

			if (request.Properties.Any(e => e.Name == "WebAddress"))
			{
				// A null or empty WebAddress is passed to the binder unchanged.
				string webAddress = request.Properties.FirstOrDefault(e => e.Name == "WebAddress")?.Value?.ToString();
				if (!string.IsNullOrEmpty(webAddress))
				{
					var index = Array.FindIndex(request.Properties, e => e.Name == "WebAddress");

					if (webAddress.StartsWith("http://"))
					{
						webAddress = webAddress.Replace("http://", "https://");
					}

					if (!webAddress.StartsWith("https://"))
					{
						webAddress = "https://" + webAddress;
					}

					if (webAddress.EndsWith("/"))
					{
						webAddress = webAddress.Substring(0, webAddress.Length - 1);
					}

					request.Properties[index].Value = webAddress;
				}
			}

			if (request.Properties.Any(a => a.Name == nameof(Db.Customer.AccountNumber)))
			{
				// The value must parse as a 64-bit integer, for example "123" or "-5". The parsed
				// number is discarded, and the binder still receives the original value.
				string? accountNumber = request.Properties.First(e => e.Name == "AccountNumber").Value.ToString();
				if (!long.TryParse(accountNumber, out long acct))
				{
					var validationResult = await ReturnValidationError(request, new ValidationResult(Validation.AccountNumberMustBeNumber, new List<string> { nameof(Db.Customer.AccountNumber) }));
					return (ActionResult<UpdateCustomerSettingsResponse>)validationResult;
				}
			}
			


			// Starts from the stored day selection, or from the enum's zero value when none is
			// stored.
			DayOfWeekMultiSelection? days = result.PurgeDay ?? 0;

			if (request.Properties.Any(e => e.Name == "PurgeDay"))
			{
				var val = request.Properties.First(e => e.Name == "PurgeDay").Value.ToString();
				// An unknown name is returned as a validation error. PurgeDay is
				// written to the entity directly, ahead of binding.
				if (!System.Enum.TryParse(val, out DayOfWeekMultiSelection parsedDays))
				{
					var validationResult = await ReturnValidationError(request, new ValidationResult("Purge day is not valid.", new[] { "PurgeDay" }));
					return (ActionResult<UpdateCustomerSettingsResponse>)validationResult;
				}
				days = parsedDays;
				result.PurgeDay = days;

			}
			// Starts from the stored time. An unparsable PurgeTime keeps the stored value without
			// raising an error. Only this local copy changes here, and the entity is left to the
			// binding step.
			DateTime? purgeTime = result.PurgeTime;
			if (request.Properties.Any(e => e.Name == "PurgeTime"))
			{
				if (DateTime.TryParse(request.Properties.First(e => e.Name == "PurgeTime").Value.ToString(), out DateTime newPurgeTime))
					purgeTime = newPurgeTime;
			}

			// A request value overrides the stored flag. The value is cast straight to bool.
			bool IsPurgeNotificationEnabled = request.Properties.Any(e => e.Name == "IsPurgeNotificationEnabled")
				? (bool)request.Properties.First(e => e.Name == "IsPurgeNotificationEnabled").Value
				: result.IsPurgeNotificationEnabled;

			// Auto-purge needs a time, whether it comes from the request or from the stored
			// entity.
			if (IsPurgeNotificationEnabled && purgeTime == null)
			{
				var validationResult = await ReturnValidationError(request, new ValidationResult("Purge time must be specified if Auto Purge is enabled."));
				return (ActionResult<UpdateCustomerSettingsResponse>)validationResult;
			}

			if (IsPurgeNotificationEnabled && days == null)
			{
				var validationResult = await ReturnValidationError(request, new ValidationResult("Purge time must be specified if Auto Purge is enabled."));
				return (ActionResult<UpdateCustomerSettingsResponse>)validationResult;
			}



			// The property name is matched ignoring case. PurgeSetup is stamped with the current
			// UTC time only the first time a notification limit is set, and a later change keeps
			// the original stamp.
			if (request.Properties.Any(e => e.Name.ToLower() == "notificationlimit") && result.PurgeSetup == null)
			{
				result.PurgeSetup = DateTime.UtcNow;
			}

			try
			{
				// Binding errors of type InvalidPropertyValidationException become a validation
				// response carrying the same message and member names. Any other exception
				// propagates.
				await ModelBinder.ModelBinder.Bind<Customer, MainDatabaseContext>(result, request.Properties, db);
			}
			catch (InvalidPropertyValidationException ex)
			{
				var returnResult = await ReturnValidationError(request, new ValidationResult(ex.ValidationResult.ErrorMessage, ex.ValidationResult.MemberNames));
				return (ActionResult<UpdateCustomerSettingsResponse>)returnResult;
			}

			// The modification record is created before entity validation. It is persisted only if
			// the save below runs.
			_adminActivityFactory.Create(
				db,
				result,
				ProtectorNet.CommonActors.ActivityType.Modified
			);

			// When validation fails, nothing is saved and the purge schedule is left unchanged.
			if (Validate(result))
			{
				var changeCount = await db.SaveChangesAsync();

				// The tenant's purge schedule is replaced only once the update has been saved.
				_notificationPurger.CancelTenantSchedule(session.TenantId);
				// The new schedule uses the local day and time values, which reflect the request
				// when it supplied them. When auto-purge is disabled, only the cancellation above
				// takes effect.
				if (IsPurgeNotificationEnabled && days != null && purgeTime != null) _notificationPurger.UpdateTenantSchedule(session.TenantId, (DayOfWeekMultiSelection)days, (DateTime)purgeTime);

				return Ok(new UpdateCustomerSettingsResponse()
				{
					Changes = changeCount,
					Id = id
				});
			}
			// Returns every result gathered by the last Validate call.
			var notvalidResult = await ReturnValidationError(request, LastValidationResults.ToArray());
			return (ActionResult<UpdateCustomerSettingsResponse>)notvalidResult;
		}

		#region GetOverview

		/// <summary>
		/// Builds Site, Panel, Door and Site, Panel, Elevator, Floor branches in one tree, then
		/// adds installed panels that have neither, so every permitted panel appears. Site and
		/// panel nodes are found by linear search over the nodes already added, which shares them
		/// between the door rows and the floor rows.
		/// </summary>
		private async Task<StatusTree> BuildDoorsAndFloorsStatusQuery(
			Db.MainDatabaseContext db,
			HttpRequest request,
			Db.Permissions permission,
			IAdminSession session,
			List<string> onlineMac,
			List<int>? partitionIds
		)
		{
			var partone = db.Sites
				.FilterSoftDeleted()
				.FilterActorByPermission(session, permission);

			// A null or empty partition list means no partition filter.
			if (partitionIds != null && partitionIds.Count > 0) partone = partone.Where(e => partitionIds.Contains(e.PartitionId));

			var siteIds = await partone.Select(a => a.Id).ToListAsync();

			// Both raw queries run on the context's own connection and are limited to the
			// permitted site ids.
			var doorResults = await _databaseOperations.QueryDoorStatusEntries(db.Database.GetDbConnection(), siteIds);
			var floorResults = await _databaseOperations.QueryFloorStatusEntries(db.Database.GetDbConnection(), siteIds);

			var result = new StatusTree();
			foreach (var item in doorResults)
			{
				// Each row is also checked per door. A site that fails every check gets no node.
				if (!session.HasPermission(item.PartitionId, item.DoorId, Db.Permissions.ViewDoor, Db.Permissions.ViewSystemOverview)) continue;

				var siteNode = result.Nodes.Where(a => a.Id == item.SiteId).FirstOrDefault();
				if (siteNode == null)
				{
					siteNode = new StatusNode("Site", item.SiteId, item.SiteName);
					result.Nodes.Add(siteNode);
				}

				// The panel's online flag is fixed by the first row that creates its node.
				bool online = onlineMac.Contains(item.PanelStatusId.ToUpper());

				// OfType keeps a non-panel node with an equal id from being taken as the panel.
				var panelNode = siteNode.Nodes.Where(a => a.Id == item.PanelId).OfType<PanelStatusNode>().FirstOrDefault();
				if (panelNode == null)
				{
					var panelModel = await _panelModelManager.FindPanelModel(item.PanelModel);

					panelNode = new PanelStatusNode("Panel", item.PanelId, item.PanelName, panelModel.FirmwareDeviceType, item.FirmwareOutOfDate, online, item.PanelStatusId);
					var panelStatus = _statusTracker.Get(session.TenantId, ProtectorNet.StatusManager.Abstract.StatusEntityCategory.Panel, item.PanelId) as Controllers.Gen1.Status.PanelStatusEntity;
					// The state map is null when the tracker holds no entity for the panel or
					// holds one of another type. Otherwise each state key maps to its current
					// value.
					panelNode.State = panelStatus == null ? null : panelStatus.States.ToDictionary(e => e.Key, e => e.Value.Value);
					siteNode.Nodes.Add(panelNode);
				}

				// The door's live state is found under its panel by the door's index on that
				// panel.
				var doorStatus = _statusTracker.GetChild(session.TenantId, ProtectorNet.StatusManager.Abstract.StatusEntityCategory.Panel, item.PanelId, ProtectorNet.StatusManager.Abstract.StatusEntityCategory.Door, item.DoorIndex) as Controllers.Gen1.Status.DoorStatusEntity;
				var doorNode = new StatusNode(item.DoorType, item.DoorId, item.DoorName, online, item.Cameras, item.DoorStatusId)
				{
					State = doorStatus == null ? null : doorStatus.States.ToDictionary(e => e.Key, e => e.Value.Value)
				};
				panelNode.Nodes.Add(doorNode);
			}

			foreach (var item in floorResults)
			{
				if (!session.HasPermission(item.PartitionId, item.ElevatorId, Db.Permissions.ViewElevator, Db.Permissions.ViewSystemOverview)) continue;

				var siteNode = result.Nodes.Where(a => a.Id == item.SiteId).FirstOrDefault();
				if (siteNode == null)
				{
					siteNode = new StatusNode("Site", item.SiteId, item.SiteName);
					result.Nodes.Add(siteNode);
				}

				bool online = onlineMac.Contains(item.PanelStatusId.ToUpper());

				var panelNode = siteNode.Nodes.Where(a => a.Id == item.PanelId).OfType<PanelStatusNode>().FirstOrDefault();
				if (panelNode == null)
				{
					var panelModel = await _panelModelManager.FindPanelModel(item.PanelModel);

					panelNode = new PanelStatusNode("Panel", item.PanelId, item.PanelName, panelModel.FirmwareDeviceType, item.FirmwareOutOfDate, online, item.PanelStatusId);
					var panelStatus = _statusTracker.Get(session.TenantId, ProtectorNet.StatusManager.Abstract.StatusEntityCategory.Panel, item.PanelId) as Controllers.Gen1.Status.PanelStatusEntity;
					panelNode.State = panelStatus == null ? null : panelStatus.States.ToDictionary(e => e.Key, e => e.Value.Value);
					siteNode.Nodes.Add(panelNode);
				}

				// Floors sharing an elevator id under one panel are grouped under a single
				// Elevator node.
				var elevatorNode = panelNode.Nodes.Where(a => a.Id == item.ElevatorId).FirstOrDefault();
				if (elevatorNode == null)
				{
					elevatorNode = new StatusNode("Elevator", item.ElevatorId, item.ElevatorName, online, item.Cameras);
					panelNode.Nodes.Add(elevatorNode);
				}

				var floorNode = new StatusNode("Floor", item.FloorId, item.FloorName, online, 0, item.FloorStatusId);
				elevatorNode.Nodes.Add(floorNode);
			}

			// Takes the ids of second-level nodes, which are all panels, so the query below
			// returns only panels not yet in the tree.
			var panelIdsUsed = result.Nodes.SelectMany(a => a.Nodes).Select(a => a.Id).ToList();

			var panels = await partone.Include(a => a.Panels).ThenInclude(a => a.Site)
				.SelectMany(a => a.Panels).FilterSoftDeleted()
				.Where(a => a.Installed)
				.Where(a => !panelIdsUsed.Contains(a.Id))
				.ToListAsync();

			foreach (var panel in panels)
			{
				// Each extra panel is checked under the same permission pair that the input,
				// output and panel trees use.
				if (!session.HasPermission(panel.PartitionId, panel.Id, Db.Permissions.ViewInput, Db.Permissions.ViewSystemOverview)) continue;

				var siteNode = result.Nodes.Where(a => a.Id == panel.SiteId).FirstOrDefault();
				if (siteNode == null)
				{
					siteNode = new StatusNode("Site", panel.SiteId, panel.Site.Name);
					result.Nodes.Add(siteNode);
				}

				// A panel without a MAC address is always offline here.
				bool online = panel.PanelMacAddress != null && onlineMac.Contains(panel.PanelMacAddress.ToUpper());

				var panelNode = siteNode.Nodes.Where(a => a.Id == panel.Id).OfType<PanelStatusNode>().FirstOrDefault();
				if (panelNode == null)
				{
					var panelModel = await _panelModelManager.FindPanelModel(panel.PanelModel);

					panelNode = new PanelStatusNode("Panel", panel.Id, panel.Name, panelModel.FirmwareDeviceType, panel.FirmwareOutOfDate, online, panel.PanelMacAddress);
					var panelStatus = _statusTracker.Get(session.TenantId, ProtectorNet.StatusManager.Abstract.StatusEntityCategory.Panel, panel.Id) as Controllers.Gen1.Status.PanelStatusEntity;
					panelNode.State = panelStatus == null ? null : panelStatus.States.ToDictionary(e => e.Key, e => e.Value.Value);
					siteNode.Nodes.Add(panelNode);
				}
			}
			return result;
		}

		/// <summary>
		/// Builds Site, Panel, Input branches from the raw input status query. Panel nodes here
		/// carry no live state, and inputs carry no camera count.
		/// </summary>
		private async Task<StatusTree> BuildInputStatusQuery(
			Db.MainDatabaseContext db,
			HttpRequest request,
			Db.Permissions permission,
			IAdminSession session,
			List<string> onlineMac,
			List<int>? partitionIds
		)
		{
			var partone = db.Sites
				.FilterSoftDeleted()
				.FilterActorByPermission(session, permission);

			if (partitionIds != null && partitionIds.Count > 0) partone = partone.Where(e => partitionIds.Contains(e.PartitionId));

			var siteIds = await partone.Select(a => a.Id).ToListAsync();

			var results = await _databaseOperations.QueryAuxInputStatusEntries(db.Database.GetDbConnection(), siteIds);

			var result = new StatusTree();

			foreach (var sNode in results)
			{
				// Rows are filtered per panel, so every input on a permitted panel is shown.
				if (!session.HasPermission(sNode.PartitionId, sNode.PanelId, Db.Permissions.ViewInput, Db.Permissions.ViewSystemOverview)) continue;
				var rNode = result.Nodes.Where(a => a.Id == sNode.SiteId).FirstOrDefault();
				if (rNode == null)
				{
					var prNode = new StatusNode("Site", sNode.SiteId, sNode.SiteName);
					rNode = prNode;
					result.Nodes.Add(prNode);
				}

				bool online = onlineMac.Contains(sNode.PanelStatusId.ToUpper());

				var pNode = rNode.Nodes?.Where(a => a.Id == sNode.PanelId).OfType<PanelStatusNode>().FirstOrDefault();
				if (pNode == null)
				{
					var panelModel = await _panelModelManager.FindPanelModel(sNode.PanelModel);

					var ppNode = new PanelStatusNode("Panel", sNode.PanelId, sNode.PanelName, panelModel.FirmwareDeviceType, sNode.FirmwareOutOfDate, online, sNode.PanelStatusId);
					pNode = ppNode;
					rNode.Nodes.Add(ppNode);
				}

				var iNode = new StatusNode("Input", sNode.InputId, sNode.InputName, online, 0, sNode.InputStatusId);
				pNode.Nodes.Add(iNode);
			}
			return result;
		}

		/// <summary>
		/// Mirrors the input tree for outputs, using the output status query and the same per-panel
		/// permission check.
		/// </summary>
		private async Task<StatusTree> BuildOutputStatusQuery(
			Db.MainDatabaseContext db,
			HttpRequest request,
			Db.Permissions permission,
			IAdminSession session,
			List<string> onlineMac,
			List<int>? partitionIds
		)
		{
			var partone = db.Sites
				.FilterSoftDeleted()
				.FilterActorByPermission(session, permission);

			if (partitionIds != null && partitionIds.Count > 0) partone = partone.Where(e => partitionIds.Contains(e.PartitionId));

			var siteIds = await partone.Select(a => a.Id).ToListAsync();

			var results = await _databaseOperations.QueryAuxOutputStatusEntries(db.Database.GetDbConnection(), siteIds);

			var result = new StatusTree();

			foreach (var sNode in results)
			{
				if (!session.HasPermission(sNode.PartitionId, sNode.PanelId, Db.Permissions.ViewInput, Db.Permissions.ViewSystemOverview)) continue;
				var rNode = result.Nodes.Where(a => a.Id == sNode.SiteId).FirstOrDefault();
				if (rNode == null)
				{
					var prNode = new StatusNode("Site", sNode.SiteId, sNode.SiteName);
					rNode = prNode;
					result.Nodes.Add(prNode);
				}

				bool online = onlineMac.Contains(sNode.PanelStatusId.ToUpper());

				var pNode = rNode.Nodes?.Where(a => a.Id == sNode.PanelId).OfType<PanelStatusNode>().FirstOrDefault();
				if (pNode == null)
				{
					var panelModel = await _panelModelManager.FindPanelModel(sNode.PanelModel);

					var ppNode = new PanelStatusNode("Panel", sNode.PanelId, sNode.PanelName, panelModel.FirmwareDeviceType, sNode.FirmwareOutOfDate, online, sNode.PanelStatusId);
					pNode = ppNode;
					rNode.Nodes.Add(ppNode);
				}

				var iNode = new StatusNode("Output", sNode.OutputId, sNode.OutputName, online, 0, sNode.OutputStatusId);
				pNode.Nodes.Add(iNode);
			}
			return result;
		}

		/// <summary>
		/// Builds one Site, Panel level from a single projected query. Sites are sorted by
		/// partition name and then by site name, and each site label reads "Site - Partition".
		/// </summary>
		private async Task<StatusTree> BuildPanelStatusQuery(
			Db.MainDatabaseContext db,
			HttpRequest request,
			Db.Permissions permission,
			IAdminSession session,
			List<string> onlineMac,
			List<int>? partitionIds
		)
		{

			var partone = db.Sites
				.FilterActorByPermission(session, permission)
				.FilterSoftDeleted();

			if (partitionIds != null && partitionIds.Count > 0) partone = partone.Where(a => partitionIds.Contains(a.PartitionId));

			var sites = await partone
				.Select(a => new
				{
					a.PartitionId,
					a.Id,
					Name = a.Name + " - " + a.Partition.Name,
					Type = "Site",
					PartitionName = a.Partition.Name,
					Nodes = a.Panels
						.Where(b => b.DeletedOn == null && b.Installed)
						.Select(c => new
						{
							c.Id,
							c.Name,
							StatusId = c.PanelMacAddress,
							Type = "Panel",
							c.FirmwareOutOfDate,
							Online = onlineMac.Contains(c.PanelMacAddress.ToUpper()),
							c.PanelModel
						})
						.ToList()
				})
				.OrderBy(a => a.PartitionName)
				.ThenBy(a => a.Name)
				.ToListAsync();

			var result = new StatusTree();

			foreach (var sNode in sites)
			{
				// The filter is lazy, so the permission checks run once for Count and again in the
				// loop below.
				var allowedPanels = sNode.Nodes.Where(e => session.HasPermission(sNode.PartitionId, e.Id, Db.Permissions.ViewInput, Db.Permissions.ViewSystemOverview));
				// Sites with no permitted panels are left out of the tree.
				if (allowedPanels.Count() == 0) continue;

				var siteNode = new StatusNode(sNode.Type, sNode.Id, sNode.Name);
				result.Nodes.Add(siteNode);

				foreach (var panel in allowedPanels)
				{
					var panelModel = await _panelModelManager.FindPanelModel(panel.PanelModel);

					var panelNode = new PanelStatusNode(panel.Type, panel.Id, panel.Name, panelModel.FirmwareDeviceType, panel.FirmwareOutOfDate, panel.Online, panel.StatusId);
					siteNode.Nodes.Add(panelNode);
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a flat Site, Door tree with no panel level, keeping rows that pass the door type
		/// filter and the per-door permission check.
		/// </summary>
		private async Task<StatusTree> BuildDoorStatusQuery(
			Db.MainDatabaseContext db,
			HttpRequest request,
			Db.Permissions permission,
			IAdminSession session,
			DoorType types,
			bool onlyUnmanagedWithStrikes,
			List<string> onlineMac,
			List<int>? partitionIds
		)
		{
			var partone = db.Sites
				.FilterSoftDeleted()
				.FilterActorByPermission(session, permission);

			if (partitionIds != null && partitionIds.Count > 0) partone = partone.Where(e => partitionIds.Contains(e.PartitionId));

			var siteIds = await partone.Select(a => a.Id).ToListAsync();

			var queryResults = await _databaseOperations.QueryDoorStatusEntries(db.Database.GetDbConnection(), siteIds);

			var result = new StatusTree();
			foreach (var item in queryResults)
			{
				if (!CheckDoorType(types, item.DoorType)) continue;
				if (!session.HasPermission(item.PartitionId, item.DoorId, Db.Permissions.ViewDoor, Db.Permissions.ViewSystemOverview)) continue;
				if (item.DoorType == nameof(DoorStatus.UnmanagedDoor))
				{
					if (onlyUnmanagedWithStrikes)
					{
						// The number after the last "::" in the status id is taken as the door's
						// index on its panel, so an id ending in "::3" gives index 3. When that
						// part is not a number, the door is kept.
						if (int.TryParse(item.DoorStatusId.Split("::").Last(), out var indexOnPanel))
						{
							// An unmanaged door is kept only if a relay on the same panel at that
							// index is configured as a dead bolt. This costs one database query
							// per unmanaged door.
							if (!await db.IORelayConfigurationItems.AnyAsync(e => e.ParentPanelId == item.PanelId && e.IndexOnPanel == indexOnPanel && ((Db.RelayUsage)e.RelayUsageVal == Db.RelayUsage.DeadBolt))) continue;
						}
					}
				}

				var siteNode = result.Nodes.Where(a => a.Id == item.SiteId).FirstOrDefault();
				if (siteNode == null)
				{
					var psite = new StatusNode("Site", item.SiteId, item.SiteName);
					siteNode = psite;
					result.Nodes.Add(psite);
				}

				bool online = onlineMac.Contains(item.PanelStatusId.ToUpper());

				var child = _statusTracker.GetChild(session.TenantId, ProtectorNet.StatusManager.Abstract.StatusEntityCategory.Panel, item.PanelId, ProtectorNet.StatusManager.Abstract.StatusEntityCategory.Door, item.DoorIndex) as Controllers.Gen1.Status.DoorStatusEntity;

				var kNode = new StatusNode(item.DoorType, item.DoorId, item.DoorName, online, item.Cameras, item.DoorStatusId)
				{
					State = child == null ? null : child.States.ToDictionary(e => e.Key, e => e.Value.Value)
				};

				siteNode.Nodes.Add(kNode);
			}
			return result;
		}

		/// <summary>
		/// Builds Site, AlarmPanel trees, with each alarm panel holding its partitions and zones
		/// side by side. Every node here is marked offline.
		/// </summary>
		private async Task<StatusTree> BuildAlarmPartitionQuery(
			Db.MainDatabaseContext db,
			HttpRequest request,
			Db.Permissions permission,
			IAdminSession session,
			List<string> onlineMac,
			List<int>? partitionIds
		)
		{
			var partone = db.Sites
				.FilterSoftDeleted()
				.FilterActorByPermission(session, permission);

			if (partitionIds != null && partitionIds.Count > 0) partone = partone.Where(e => partitionIds.Contains(e.PartitionId));

			var siteIds = await partone.Select(a => a.Id).ToListAsync();

			// Alarm panels are listed for every permitted site without a per-panel check. The
			// per-item permission checks below apply to partitions and zones.
			var renbelixAlarmPanels = await db.RENBELIXAlarmPanels
				.FilterSoftDeleted()
				.Where(p => siteIds.Contains(p.SiteId))
				.ToListAsync();

			var result = new StatusTree();
			foreach (var alarmPanel in renbelixAlarmPanels)
			{
				var siteNode = result.Nodes.Where(a => a.Id == alarmPanel.SiteId).FirstOrDefault();
				if (siteNode == null)
				{
					// The site name is read by a separate synchronous query the first time each
					// site is seen.
					var psite = new StatusNode("Site", alarmPanel.SiteId, partone.Where(s => s.Id == alarmPanel.SiteId).Select(s => s.Name).Single());
					siteNode = psite;
					result.Nodes.Add(psite);
				}

				bool online = false;

				var alarmPanelNode = new StatusNode("AlarmPanel", alarmPanel.Id, alarmPanel.Name, online, 0, alarmPanel.IntegrationId);
				siteNode.Nodes.Add(alarmPanelNode);

				// Only enabled, non-deleted partitions that the session may view or arm are listed
				// for this panel.
				var alarmPartitions = await db.AlarmPartitions
					.Include(p => p.PartitionZones)
					.FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId, e => e.Id, Db.Permissions.ViewAlarmSystem, Db.Permissions.ArmAlarmSystem)
					.FilterSoftDeleted()
					.Where(p => alarmPanel.Id == p.AlarmPanelId && p.Enable)
					.ToListAsync();

				foreach (var alarmPartition in alarmPartitions)
				{
					// Status ids join the panel's integration id, the kind and the system index
					// with "::".
					string statusId = $"{alarmPanel.IntegrationId}::AlarmPartition::{alarmPartition.SystemIndex}";
					var alarmPartitionNode = new StatusNode("AlarmPartition", alarmPartition.Id, alarmPartition.Name, online, 0, statusId);
					alarmPanelNode.Nodes.Add(alarmPartitionNode);
				}

				// Zones are reached through the partitions the session may see, made distinct, and
				// then limited to this panel. The query runs synchronously when the loop
				// enumerates it.
				var alarmZones = db.AlarmPartitions
					.FilterSoftDeleted()
					.FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId, e => e.Id, Db.Permissions.ViewAlarmSystem, Db.Permissions.ArmAlarmSystem)
					.SelectMany(e => e.PartitionZones)
					.Select(e => e.AlarmZone)
					.Distinct()
					.Where(p => alarmPanel.Id == p.AlarmPanelId);

				foreach (var alarmZone in alarmZones)
				{
					string statusId = $"{alarmPanel.IntegrationId}::AlarmZone::{alarmZone.SystemIndex}";
					var alarmZoneNode = new StatusNode("AlarmZone", alarmZone.Id, alarmZone.Name, online, 0, statusId);
					alarmPanelNode.Nodes.Add(alarmZoneNode);
				}

			}
			return result;
		}

		/// <summary>
		/// Builds the Site, Panel, Elevator, Floor branches alone, using the same grouping and
		/// per-elevator checks as the combined tree, but without panel state.
		/// </summary>
		private async Task<StatusTree> BuildFloorStatusQuery(
			Db.MainDatabaseContext db,
			HttpRequest request,
			Db.Permissions permission,
			IAdminSession session,
			List<string> onlineMac,
			List<int>? partitionIds
		)
		{
			var partone = db.Sites
				.FilterSoftDeleted()
				.FilterActorByPermission(session, permission);

			if (partitionIds != null && partitionIds.Count > 0) partone = partone.Where(e => partitionIds.Contains(e.PartitionId));

			var siteIds = await partone.Select(a => a.Id).ToListAsync();

			var elevatorStatus = await _databaseOperations.QueryFloorStatusEntries(db.Database.GetDbConnection(), siteIds);

			var result = new StatusTree();
			foreach (var item in elevatorStatus)
			{
				if (!session.HasPermission(item.PartitionId, item.ElevatorId, Db.Permissions.ViewElevator, Db.Permissions.ViewSystemOverview)) continue;

				var siteNode = result.Nodes.Where(a => a.Id == item.SiteId).FirstOrDefault();
				if (siteNode == null)
				{
					var psite = new StatusNode("Site", item.SiteId, item.SiteName);
					siteNode = psite;
					result.Nodes.Add(psite);
				}

				bool online = onlineMac.Contains(item.PanelStatusId.ToUpper());

				var panelNode = siteNode.Nodes?.Where(a => a.Id == item.PanelId).OfType<PanelStatusNode>().FirstOrDefault();
				if (panelNode == null)
				{
					var panelModel = await _panelModelManager.FindPanelModel(item.PanelModel);

					var ppanelNode = new PanelStatusNode("Panel", item.PanelId, item.PanelName, panelModel.FirmwareDeviceType, item.FirmwareOutOfDate, online, item.PanelStatusId);
					panelNode = ppanelNode;
					siteNode.Nodes.Add(ppanelNode);
				}

				var elevatorNode = panelNode.Nodes.Where(a => a.Id == item.ElevatorId).FirstOrDefault();
				if (elevatorNode == null)
				{
					var pelevatorNode = new StatusNode("Elevator", item.ElevatorId, item.ElevatorName, online, item.Cameras);
					elevatorNode = pelevatorNode;
					panelNode.Nodes.Add(pelevatorNode);
				}

				var floorNode = new StatusNode("Floor", item.FloorId, item.FloorName, online, 0, item.FloorStatusId);
				elevatorNode.Nodes.Add(floorNode);
			}
			return result;
		}

		#endregion GetOverview

		/// <summary>
		/// Matches a door type name against the requested flags. When All is set, every type
		/// passes. Monitored and unmanaged doors pass with Monitored, and standard doors and
		/// Schlage locks pass with Door. For example, Door with "SchlageLock" passes, while Door
		/// with "MonitoredDoor" does not.
		/// </summary>
		private bool CheckDoorType(DoorType allowedTypes, string doorType)
		{
			if (allowedTypes.HasFlag(CommonActors.DoorType.All)) return true;
			switch (doorType)
			{
				case nameof(DoorStatus.MonitoredDoor):
					return allowedTypes.HasFlag(CommonActors.DoorType.Monitored);
				case nameof(DoorStatus.UnmanagedDoor):
					return allowedTypes.HasFlag(CommonActors.DoorType.Monitored);
				case nameof(DoorStatus.Door):
					return allowedTypes.HasFlag(CommonActors.DoorType.Door);
				case nameof(DoorStatus.SchlageLock):
					return allowedTypes.HasFlag(CommonActors.DoorType.Door);
			}
			// Any door type name not listed above is excluded unless All is set.
			return false;
		}
	}
}
