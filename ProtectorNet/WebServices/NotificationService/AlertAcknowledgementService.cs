/*
 * Two endpoints handle administrator alerts. The acknowledge endpoint finds a stored notification
 * by GUID or numeric id and checks that the caller may still acknowledge it. It then records the
 * acknowledgement, removes the caller's requirement, logs the activity, saves, pushes an
 * "alertAck" event to eligible connections and fires the acknowledgement trigger. The
 * active-alerts endpoint starts from the caller's unacknowledged notification ids and narrows them
 * by filter, route id, partition scope, partition and type. It counts and pages the result, then
 * maps each record to a view with per-administrator metadata and a generated message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.AdminActivity;
using ProtectorNet.ACE.Server;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Notifications;

namespace ProtectorNet.WebServices.NotificationService
{
	/// <summary>
	/// A request authenticated by any one of the three listed schemes reaches these endpoints.
	/// </summary>
	[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
	public class AlertAcknowledgementService : SydeRo
	{
		private readonly IHubContext<NotificationHub> _hub;
		private readonly IRuleMetadataManager _ruleMetadataManager;
		private readonly INotificationMetadataProcessor _notificationMetadataProcessor;
		private readonly IDatabaseOperations _databaseOperations;
		private readonly Notifications.MessageGenerator _messageGenerator;
		private readonly IRealtimeSessionStore _realtimeSessionStore;

		/// <summary>
		/// _linkingManager and _adminActivityFactory, used by the acknowledge endpoint, are not
		/// assigned here; they are inherited from SydeRo.
		/// </summary>
		public AlertAcknowledgementService(
			IMultiTenantConfigurationManager multiTenantConfigurationManager,
			ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager,
			INotificationMetadataProcessor notificationMetadataProcessor, IRuleMetadataManager ruleMetadataManager, IDatabaseOperations databaseOperations,
			Notifications.MessageGenerator messageGenerator, IRealtimeSessionStore realtimeSessionStore, IHubContext<NotificationHub> hub, IAdminActivityFactory adminActivityFactory, ProtectorNet.Auth.Abstract.IPrivilegeCache privilegeCache)
			: base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
		{
			_ruleMetadataManager = ruleMetadataManager;
			_notificationMetadataProcessor = notificationMetadataProcessor;
			_databaseOperations = databaseOperations;
			_messageGenerator = messageGenerator;
			_realtimeSessionStore = realtimeSessionStore;
			_hub = hub;
		}

		[HttpPut("/api/Alerts/{notificationId}/Acknowledge")]
		public async Task<ActionResult<GenericLongUpdateResponse>>
			AcknowledgeAlert([FromRoute] string notificationId, [FromBody] AcknowledgeAlert request)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			IQueryable<StoredNotification> query = db.StoredNotifications.Include(e => e.AlertNotification).ThenInclude(e => e.AlertRule);
			// The GUID parse is tried first: "42" fails it and matches Id 42, and "abc" fails both
			// parses and returns a validation error.
			if (Guid.TryParse(notificationId, out var uniqueId))
			{
				query = query.Where(e => e.UniqueId == uniqueId);
			}
			else if (long.TryParse(notificationId, out var id))
			{
				query = query.Where(e => e.Id == id);
			}
			else
			{
				return await ReturnValidationError("NotificationId must be either an Id(long) or UniqueId(GUID)");
			}
			// Only this repeated AlertNotification include adds the Acknowledgements and
			// Administrator path; the device-specific notifications are eager-loaded so the
			// message generator can use them.
			query = query
				.Include(e => e.AlertNotification).ThenInclude(e => e.Acknowledgements)
				.ThenInclude(e => e.Administrator)
				.Include(e => e.CameraNotification)
				.Include(e => e.CameraNotificationAssociation)
				.Include(e => e.PanelNotification)
				.Include(e => e.UserNotification)
				.Include(e => e.DoorNotification)
				.Include(e => e.ReaderNotification)
				.Include(e => e.CardNotification)
				.Include(e => e.ElevatorNotification)
				.Include(e => e.FloorNotification)
				.Include(e => e.ActionPlanNotification)
				.Include(e => e.InputNotification)
				.Include(e => e.OutputNotification)
				.Include(e => e.MessageNotification)
				.Include(e => e.AreaNotification);

			var notification = await query.FirstOrDefaultAsync();
			if (notification == null)
			{
				return await ReturnValidationError(request, new[] { new ValidationResult(Validation.RecordNotFound) });
			}
			// A stored notification without an alert part is answered the same as a missing
			// record.
			var alertNotification = notification.AlertNotification;
			if (alertNotification == null)
			{
				return await ReturnValidationError(request, new[] { new ValidationResult(Validation.RecordNotFound) });
			}

			// Each entry is read for an AdministratorId, a RequirementId and a PartitionId. The
			// list is fetched before the requirement is deleted, so it still includes the caller's
			// own requirement.
			var acknowledgers =
				await _databaseOperations.QueryAlertAcknowledgersList(db.Database.GetDbConnection(),
					alertNotification.NotificationId);

			// Only administrators listed as acknowledgers for this alert may acknowledge it.
			if (!acknowledgers.Any(e => e.AdministratorId == session.AdministratorId))
			{
				return await ReturnValidationError(request, new[] { new ValidationResult(Validation.AlertAckNoPermission) });
			}

			// A null ExpiresOn means the alert never expires; the comparison is made in UTC.
			if (alertNotification.ExpiresOn.HasValue && alertNotification.ExpiresOn.Value < DateTime.UtcNow)
			{
				return await ReturnValidationError(request, new[] { new ValidationResult("Alert has expired and can no longer be acknowledged") });
			}

			// First cannot throw, because the permission check proved a match exists. If the
			// caller has several requirements, the first one listed is the one removed.
			var ackedRequirement = acknowledgers.First(e => e.AdministratorId == session.AdministratorId);
			// Even a caller who still holds a requirement is rejected if an acknowledgement row
			// for this alert and administrator already exists.
			var existing = db.AlertAcknowledgements.FirstOrDefault(e =>
				e.AlertNotificationId == alertNotification.NotificationId && e.AdministratorId == session.AdministratorId);
			if (existing != null)
			{
				return await ReturnValidationError(request, new[] { new ValidationResult(Validation.AlertAlreadyAcked) });
			}

			var alertAck = new AlertAcknowledgement
			{
				AcknowledgedOn = DateTime.UtcNow,
				Message = request.Message,
				AdministratorId = session.AdministratorId,
				AlertNotificationId = alertNotification.NotificationId
			};
			// The new row is only tracked until SaveChangesAsync below. The requirement delete on
			// the next line runs straight away over the raw connection.
			db.AlertAcknowledgements.Add(alertAck);
			await _databaseOperations.DeleteAlertRequirement(db.Database.GetDbConnection(),
				ackedRequirement.RequirementId);

			var admin = await db.Administrators.Where(e => e.Id == session.AdministratorId).FirstOrDefaultAsync();
			// The activity record stores the route value exactly as given, GUID or number, plus
			// the message.
			_adminActivityFactory.Create(db, admin, ActivityType.AcknowledgedAlert,
				new[] { notificationId.ToString(), request.Message });

			await db.SaveChangesAsync();

			// Only sessions in the tenant and in the partition of the acknowledged requirement are
			// notified.
			var connectedAdmins = await _realtimeSessionStore.GetSessionsByPartition(session.TenantId, ackedRequirement.PartitionId);
			foreach (var connectedAdmin in connectedAdmins)
			{
				// Connected administrators with no requirement on this alert get no event.
				var userReqs = acknowledgers.Where(e => e.AdministratorId == connectedAdmin.Id);
				if (!userReqs.Any())
				{
					continue;
				}

				// A connection with an empty scope list receives events for every partition. For
				// partition 5, scopes [] or [3,5] are included and [3] is excluded.
				var scopedConnections = connectedAdmin.Connections
					.Where(e => e?.PartitionScopes?.Count() == 0 || e?.PartitionScopes?.Contains(ackedRequirement.PartitionId) == true)
					.Select(e => e.ConnectionId)
					.ToList();
				if (!scopedConnections.Any())
				{
					continue;
				}
				// Because the list still holds the deleted requirement, it is excluded by id. An
				// acknowledger whose only requirement was removed gets false; another
				// administrator holding their own requirement gets true.
				var canAck = userReqs.Any(e => e.RequirementId != ackedRequirement.RequirementId);
				// The payload is the saved acknowledgement entity, the acknowledger's full name
				// and that recipient's canAck flag.
				await _hub.Clients
					.Clients(scopedConnections)
					.SendAsync("alertAck", alertAck, session.FullName, canAck);
			}

			var msg = await _messageGenerator.ConvertToOld(session.TenantId, notification, session.Language);
			// The trigger uses the notification's partition and the message generated in the
			// caller's language.
			await _linkingManager.TriggerAlert(session.TenantId, notification.PartitionId, ProtectorNet.ACE.Triggers.AlertTriggers.Acknowledged,
				request.Message, session, notification, msg.Message);
			// The returned Id is the alert notification id; Changes is always 1 on success.
			return new GenericLongUpdateResponse { Id = alertNotification.NotificationId, Changes = 1 };
		}

		[HttpGet("/api/Alerts/Active")]
		[HttpGet("/api/Alerts/Active/{notificationId}")]
		public async Task<ActionResult<GenericPagedResponse<AlertNotificationView>>> QueryActiveAlerts([FromQuery] QueryActiveAlerts request, [FromRoute] string notificationId)
		{
			using var db = await GetDb();
			var session = await GetAdminSession();

			// Every later filter only narrows this set of notifications the caller has not yet
			// acknowledged.
			var notificationIds = await _databaseOperations.QueryUnacknowledgedAlerts(db.Database.GetDbConnection(), session.AdministratorId);
			var query = db.StoredNotifications.OptionalFilter(request.Filter);
			// A GUID outside the set yields an empty page. A numeric id outside the set, such as
			// "17", falls through to the format error instead.
			if (!string.IsNullOrEmpty(notificationId))
			{
				if (Guid.TryParse(notificationId, out var uniqueId))
				{
					query = query.Where(e => notificationIds.Contains(e.Id) && e.UniqueId == uniqueId);
				}
				else if (long.TryParse(notificationId, out var id) && notificationIds.Contains(id))
				{
					query = query.Where(e => e.Id == id);
				}
				else
				{
					return await ReturnValidationError("Unknown format of NotificationId, can be either Id(long) or UniqueId(GUID)");
				}
			}
			else
			{
				query = query.Where(e => notificationIds.Contains(e.Id));
			}
			// An empty session scope leaves every partition visible.
			if (session.PartitionScope.Any())
			{
				query = query.Where(e => session.PartitionScope.Contains(e.PartitionId));
			}
			if (request.PartitionId.HasValue)
			{
				query = query.Where(e => e.PartitionId == request.PartitionId.Value);
			}
			// A null or empty type list applies no type filter.
			if (request.NotificationTypes?.Count > 0)
			{
				query = query.Where(e => request.NotificationTypes.Contains(e.StateType));
			}
			query = query.Include(e => e.AlertNotification).ThenInclude(e => e.AlertRule)
				.Include(e => e.AlertNotification).ThenInclude(e => e.Acknowledgements)
				.ThenInclude(e => e.Administrator)
				.Include(e => e.CameraNotification)
				.Include(e => e.CameraNotificationAssociation)
				.Include(e => e.PanelNotification)
				.Include(e => e.UserNotification)
				.Include(e => e.DoorNotification)
				.Include(e => e.ReaderNotification)
				.Include(e => e.CardNotification)
				.Include(e => e.ElevatorNotification)
				.Include(e => e.FloorNotification)
				.Include(e => e.ActionPlanNotification)
				.Include(e => e.InputNotification)
				.Include(e => e.OutputNotification)
				.Include(e => e.MessageNotification)
				.Include(e => e.AreaNotification);
			// The count runs after all filters but before paging, so TotalRecords covers every
			// match, not just the current page.
			var total = query.Count();
			// This default applies only when the request gives no ordering: AlertPriority
			// ascending, then oldest UtcTime first.
			var orderBy = new List<OrderByDefinition>
			{
				new(OrderByDirection.Asc, $"{nameof(StoredNotification.AlertNotification)}.{nameof(AlertNotification.AlertRule)}.{nameof(AlertRule.AlertPriority)}"),
				new(OrderByDirection.Asc, nameof(StoredNotification.UtcTime))
			};
			var records = await query.HandlePagination(request.PageNumber, request.PerPage, request.OrderByDefintion ?? orderBy).ToListAsync();

			// Rule metadata is loaded once and reused for every record on the page.
			var metadataRules = await _ruleMetadataManager.GetRules(session.TenantId);
			// The projection is lazy and runs only when alerts.ToList() builds the response; each
			// record gets its message by waiting on ConvertToOld.
			var alerts = records.Select(e =>
			{
				var metadata = _notificationMetadataProcessor.Process(session.TenantId, metadataRules, e);
				var notification = _messageGenerator.ConvertToOld(session.TenantId, e, session.Language).Result;
				// Metadata keeps only entries keyed "_system" or the caller's id, flattened and
				// de-duplicated. HasSnapshot falls back from the association to the camera
				// notification, then to false. UserId and SourceId default to 0 when absent.
				return new AlertNotificationView
				{
					Id = e.Id,
					Date = e.UtcTime,
					NotificationType = e.StateType,
					StateValues = e.StateVal,
					PartitionId = e.PartitionId,
					Metadata = metadata.Results
						.Where(f => f.Key == "_system" ||
									f.Key == session.AdministratorId.ToString())
						.SelectMany(f => f.Value).Distinct()
						.ToList(),
					UserId = e.UserNotification?.UserId ?? 0,
					Message = notification?.Message,
					SourceType = notification?.SourceType,
					SourceId = notification?.SourceId ?? 0,
					SourceName = notification?.SourceName,
					AlertRuleId = e.AlertNotification.AlertRuleId,
					AlertPriority = e.AlertNotification.AlertRule.AlertPriority,
					RequiresMessage = e.AlertNotification.AlertRule.RequiresMessage,
					AlertMessage = e.AlertNotification.AlertRule.Message,
					ExpiresOn = e.AlertNotification.ExpiresOn,
					CameraAssociationDevice = e.CameraNotificationAssociation?.CameraAssociationDevice,
					CameraAssociationTime = e.CameraNotificationAssociation?.CameraAssociationTime,
					HasSnapshot = e.CameraNotificationAssociation?.HasSnapshot ?? e.CameraNotification?.HasSnapshot ?? false,
					Acknowledgements = e.AlertNotification.Acknowledgements.Select(f => new AlertAcknowledgmentView
					{
						AcknowledgedOn = f.AcknowledgedOn,
						AdministratorId = f.AdministratorId,
						Administrator = f.Administrator.Name,
						Message = f.Message
					}).ToList()
				};
			});

			// Results holds only the current page, while TotalRecords is the pre-paging count.
			return new GenericPagedResponse<AlertNotificationView>(new PagedResultSet<AlertNotificationView>
			{
				TotalRecords = total,
				Results = alerts.ToList()
			});
		}
	}
}
