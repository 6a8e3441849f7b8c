/*
 * Serves two alert endpoints for the current admin session: one pages through notifications the
 * administrator has not yet acknowledged, and one records an acknowledgement. The query path gets
 * unacknowledged IDs from the database operations helper and narrows them by route ID, partition
 * scope, request partition and notification types. It then loads related entities, pages with
 * priority-then-time ordering, and shapes each row with rule metadata and a generated message. The
 * acknowledge path checks existence, requirement, expiry and duplicates, stores the
 * acknowledgement with an activity record, deletes the satisfied requirement, then signals
 * connected administrators over SignalR.
 */
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using ProtectorNet.RealTime;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.RealTime.Abstract;
using System.ComponentModel;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.NotificationService
{
    /// <summary>
    /// Requests must authenticate through either the Cookies or the apikey scheme.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Alert Acknowledgement Service", "Query and acknowledge alert notifications")]
    public class AlertAcknowledgementService : SydeRo
    {
        /// <summary>
        /// Used only by AcknowledgeAlert to push the alertAck event to specific connection IDs.
        /// </summary>
        private readonly IHubContext<NotificationHub> _hub;
        private readonly IRuleMetadataManager _ruleMetadataManager;
        /// <summary>
        /// Evaluates tenant rules against a stored notification; its Results are keyed by "_system"
        /// or by an administrator ID string.
        /// </summary>
        private readonly INotificationMetadataProcessor _notificationMetadataProcessor;
        private readonly IDatabaseOperations _databaseOperations;
        private readonly MessageGenerator _messageGenerator;
        /// <summary>
        /// Supplies the realtime sessions for a partition, whose connections become the push
        /// targets after an acknowledgement.
        /// </summary>
        private readonly IRealtimeSessionStore _realtimeSessionStore;

        /// <summary>
        /// Passes the tenant, linking, activity and privilege services to the base class and keeps
        /// the rest for the two endpoints.
        /// </summary>
        public AlertAcknowledgementService(IMultiTenantConfigurationManager multiTenantConfigurationManager,
                                            ITenantDatabaseLocator dbLocator,
                                            ILinkingManager linkingManager,
                                            INotificationMetadataProcessor notificationMetadataProcessor,
                                            IRuleMetadataManager ruleMetadataManager,
                                            IDatabaseOperations databaseOperations,
                                            MessageGenerator messageGenerator,
                                            IRealtimeSessionStore realtimeSessionStore,
                                            IHubContext<NotificationHub> hub,
                                            IAdminActivityFactory adminActivityFactory,
                                            IPrivilegeCache privilegeCache) :
            base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _ruleMetadataManager = ruleMetadataManager;
            _notificationMetadataProcessor = notificationMetadataProcessor;
            _databaseOperations = databaseOperations;
            _messageGenerator = messageGenerator;
            _realtimeSessionStore = realtimeSessionStore;
            _hub = hub;
        }

        /// <summary>
        /// Both routes bind here: on the bare route notificationId is null and every unacknowledged
        /// alert for the administrator is eligible, while on the ID route the result holds at most
        /// that one notification.
        /// </summary>
        [HttpGet("/api/Alerts/Active")]
        [HttpGet("/api/Alerts/Active/{NotificationId}")]
        public async Task<ActionResult<GenericPagedResponse<AlertNotificationView>>> QueryActiveAlerts(
            [FromQuery] QueryActiveAlerts request,
            [FromRoute] long? notificationId)
        {
            // The session must be resolved before any filtering, since its administrator, tenant
            // and partition scope drive every later step.
            var db = await GetDb();

            var session = await GetAdminSession();

            // Get query of unacknowledged alerts
            var notificationIds = await _databaseOperations.QueryUnacknowledgedAlerts(db.Database.GetDbConnection(), session.AdministratorId);

            // If specific notification identifier provided remove all other identifiers
            if (notificationId.HasValue)
                notificationIds = notificationIds.Where(e => e == notificationId.Value);

            // Starts from stored notifications whose ID is in the unacknowledged set, then applies
            // request.Filter through OptionalFilter.
            var query = db.StoredNotifications.Where(e => notificationIds.Contains(e.Id))
                                              .OptionalFilter(request.Filter);

            // An empty PartitionScope means no partition restriction; otherwise only notifications
            // in the session's partitions remain.
            if (session.PartitionScope.Any())
                query = query.Where(e => session.PartitionScope.Contains(e.PartitionId));

            // The request partition can only narrow the session scope, never widen it, because
            // both Where clauses apply together.
            if (request.PartitionId.HasValue)
                query = query.Where(e => e.PartitionId == request.PartitionId.Value);

            // The null-conditional comparison is false for a null list, so a missing or empty
            // NotificationTypes list applies no type filter.
            if (request.NotificationTypes?.Count > 0)
                query = query.Where(e => request.NotificationTypes.Contains(e.StateType));

            // Eager loading is needed because the projection below reads the rule, the
            // acknowledgements with their administrator names and the per-source notification
            // records; the string paths reach the nested navigations.
            query = query.Include(e => e.AlertNotification)
                         .Include("AlertNotification.AlertRule")
                         .Include("AlertNotification.Acknowledgements")
                         .Include("AlertNotification.Acknowledgements.Administrator")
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

            // Counted before paging, so the total covers every matching alert rather than only the
            // returned page.
            var totalRecords = query.Count();

            // Used only when the request gives no ordering: highest alert priority first, then
            // newest first, so an alert with priority 5 at 09:00 comes before one with priority 3
            // at 10:00.
            var defaultOrderBy = new List<OrderByDefinition>()
            {
                new(OrderByDirection.Desc, "AlertNotification.AlertRule.AlertPriority"),
                new(OrderByDirection.Desc, "UtcTime"),
            };

            // Only the requested page is loaded from the database.
            var notifications = await query.HandlePagination(request.PageNumber, request.PerPage, request.OrderByDefintion ?? defaultOrderBy)
                                           .ToListAsync();

            // Rules are fetched once per request for the tenant and reused for every row.
            var metadataRules = await _ruleMetadataManager.GetRules(session.TenantId);

            var results = notifications.Select(e =>
            {
                // Only the "_system" entries and those keyed by the current administrator's ID are
                // kept from this result below.
                var ruleResult = _notificationMetadataProcessor.Process(session.TenantId, metadataRules, e);

                // ConvertToOld returns a task; Wait blocks inside the synchronous Select so that
                // Result can be read while building the view.
                var notification = _messageGenerator.ConvertToOld(session.TenantId, e);

                // Wait for methods to complete and get message & source
                notification.Wait();

                // A null generated result leaves Message, SourceType and SourceName null and
                // SourceId 0, and UserId is 0 without a user notification; AlertNotification and
                // its AlertRule are dereferenced directly, so each row must carry both. Metadata
                // merges system and own entries and drops duplicates.
                return new AlertNotificationView
                {
                    Id = e.Id,
                    Date = e.UtcTime,
                    NotificationType = e.StateType,
                    StateValues = e.StateVal,
                    PartitionId = e.PartitionId,
                    Metadata = ruleResult.Results.Where(f => f.Key == "_system" || f.Key == session.AdministratorId.ToString())
                                                 .SelectMany(f => f.Value)
                                                 .Distinct()
                                                 .ToList(),
                    UserId = e.UserNotification?.UserId ?? 0,
                    Message = notification.Result?.Message,
                    SourceType = notification.Result?.SourceType,
                    SourceId = notification.Result?.SourceId ?? 0,
                    SourceName = notification.Result?.SourceName,
                    AlertRuleId = e.AlertNotification.AlertRuleId,
                    AlertPriority = e.AlertNotification.AlertRule.AlertPriority,
                    AlertMessage = e.AlertNotification.AlertRule.Message,
                    ExpiresOn = e.AlertNotification.ExpiresOn,
                    CameraAssociationDevice = e.CameraNotificationAssociation?.CameraAssociationDevice ?? null,
                    CameraAssociationTime = e.CameraNotificationAssociation?.CameraAssociationTime ?? null,
                    Acknowledgements = e.AlertNotification.Acknowledgements.Select(f => new AlertAcknowledgmentView
                    {
                        AcknowledgedOn = f.AcknowledgedOn,
                        AdministratorId = f.AdministratorId,
                        Administrator = f.Administrator.Name,
                        Message = f.Message
                    }).ToList()
                };
            }).ToList();

            // TotalRecords holds the pre-paging count while Results holds only the current page.
            return new GenericPagedResponse<AlertNotificationView>(new PagedResultSet<AlertNotificationView>
            {
                TotalRecords = totalRecords,
                Results = results
            });
        }

        /// <summary>
        /// Checks run in the order not found, no requirement for this administrator, expired,
        /// already acknowledged, and the first failure is returned as a validation error.
        /// </summary>
        [HttpPut("/api/Alerts/{NotificationId}/Acknowledge")]
        public async Task<ActionResult<GenericLongUpdateResponse>> AcknowledgeAlert(
            [FromRoute] long notificationId,
            [FromBody] AcknowledgeAlert request)
        {
            var db = await GetDb();

            var session = await GetAdminSession();

            // Get alert from store
            var notification = await db.AlertNotifications.Include(a => a.AlertRule)
                                                          .FirstOrDefaultAsync(e => e.NotificationId == notificationId);

            // A notification ID with no matching alert record gives RecordNotFound before any
            // requirement lookup.
            if (notification == null)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.RecordNotFound) });

            // Get acknowledgers which we need to satisy (requirement)
            var acknowledgers = await _databaseOperations.QueryAlertAcknowledgersList(db.Database.GetDbConnection(), notificationId);

            // Check that admin is allowed to ack alert, before allowing write
            if (!acknowledgers.Any(e => e.AdministratorId == session.AdministratorId))
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.AlertAckNoPermission) });

            // Compared in UTC: an alert without ExpiresOn never expires, and one whose ExpiresOn
            // equals the current instant still passes because the test is strictly less-than.
            if (notification.ExpiresOn.HasValue && notification.ExpiresOn.Value < DateTime.UtcNow)
                return await ReturnValidationError(request, new[] { new ValidationResult("Alert has expired and can no longer be acknowledged") });

            // Get the resource requirement that was satified
            var ackedRequirement = acknowledgers.First(e => e.AdministratorId == session.AdministratorId);

            // The duplicate check is per administrator and alert, not per requirement, so an
            // administrator can acknowledge a given alert only once.
            var existing = db.AlertAcknowledgements.FirstOrDefault(e => e.AlertNotificationId == notificationId && e.AdministratorId == session.AdministratorId);

            if (existing != null)
                return await ReturnValidationError(request, new[] { new ValidationResult(Validation.AlertAlreadyAcked) });

            // The entity is tracked here and written by the later SaveChangesAsync.
            var alertAck = new AlertAcknowledgement
            {
                AcknowledgedOn = DateTime.UtcNow,
                Message = request.Message,
                AdministratorId = session.AdministratorId,
                AlertNotificationId = notificationId
            };

            db.AlertAcknowledgements.Add(alertAck);

            // Runs on the raw connection rather than through the change tracker, and happens
            // before the acknowledgement is saved.
            await _databaseOperations.DeleteAlertRequirement(db.Database.GetDbConnection(), ackedRequirement.RequirementId);

            var admin = await db.Administrators.Where(e => e.Id == session.AdministratorId)
                                               .FirstOrDefaultAsync();

            // Given the context and the loaded administrator entity, and called before
            // SaveChangesAsync.
            _adminActivityFactory.Create(db, admin, ActivityType.AcknowledgedAlert, notificationId.ToString(), request.Message);

            await db.SaveChangesAsync();

            // Only sessions in the satisfied requirement's partition are considered for the push.
            var connectedAdmins = await _realtimeSessionStore.GetSessionsByPartition(session.TenantId, ackedRequirement.PartitionId);

            foreach (var connectedAdmin in connectedAdmins)
            {
                // acknowledgers is the list fetched before the delete; connected administrators
                // with no row in it are skipped.
                var userReqs = acknowledgers.Where(e => e.AdministratorId == connectedAdmin.Id);

                if (!userReqs.Any())
                    continue;

                // Get hub connection for signalR signal
                var scopedConnections = connectedAdmin.Connections
                    .Where(e => (e?.PartitionScopes != null && e.PartitionScopes.Count() == 0) || e?.PartitionScopes?.Contains(ackedRequirement.PartitionId) == true)
                    .Select(e => e.ConnectionId)
                    .ToList();

                // Connections were kept only when PartitionScopes is non-null and empty
                // (unrestricted) or contains the requirement's partition, so a connection with
                // null scopes is never signalled; administrators with no such connection are
                // skipped.
                if (!scopedConnections.Any())
                    continue;

                // Tells the client whether this administrator still holds another requirement on
                // the alert: with requirements 7 and 9 and 7 just deleted, an administrator
                // holding 9 gets true and one holding only 7 gets false.
                var canAck = userReqs.Any(e => e.RequirementId != ackedRequirement.RequirementId);

                // Each qualifying administrator's connections receive the new acknowledgement
                // entity, the acknowledger's full name and that administrator's own canAck flag.
                await _hub.Clients.Clients(scopedConnections)
                                  .SendAsync("alertAck", alertAck, session.FullName, canAck);
            }

            // Changes is always 1 on success, since exactly one acknowledgement is added.
            return new GenericLongUpdateResponse
            {
                Id = notificationId,
                Changes = 1
            };
        }
    }

    /// <summary>
    /// One requirement row from QueryAlertAcknowledgersList; the code treats the list as possibly
    /// holding several rows per administrator, and PartitionId selects which realtime sessions are
    /// notified.
    /// </summary>
    public class AlertAcknowledger
    {
        public int AdministratorId { get; set; }

        public int RequirementId { get; set; }

        public int PartitionId { get; set; }
    }

    /// <summary>
    /// Query string parameters on top of the base paging, ordering and filter fields; both extra
    /// filters only narrow the session's partition scope.
    /// </summary>
    public class QueryActiveAlerts : GenericPagedRequest<AlertNotificationView>
    {
        [Description("Optional filter by Partition")]
        public int? PartitionId { get; set; }

        [Description("Optional filter by Notification Types")]
        public List<string> NotificationTypes { get; set; }
    }

    /// <summary>
    /// One row of the active-alert response; the source fields come from the generated message and
    /// default to null or 0 when none is produced.
    /// </summary>
    public class AlertNotificationView
    {
        [Description("Unique identifier of Notification")]
        public long Id { get; set; }

        [Description("UTC time of Notification")]
        public DateTime Date { get; set; }

        [Description("Type of Notification")]
        public string NotificationType { get; set; }

        [Description("Notification specific values seperated by colon")]
        public string StateValues { get; set; }

        [Description("Type of the source that generated Notification")]
        public string SourceType { get; set; }

        [Description("Unique identifier of source of Notification")]
        public int SourceId { get; set; }

        [Description("Name of source of Notification")]
        public string SourceName { get; set; }

        [Description("Unique identifier of Partition")]
        public int PartitionId { get; set; }

        [Description("Unique identifer of User associated to Notification")]
        public int UserId { get; set; }

        [Description("Notification Message")]
        public string Message { get; set; }

        [Description("Device with camera association")]
        public string CameraAssociationDevice { get; set; }

        [Description("Playback time on camera of Notification")]
        public string CameraAssociationTime { get; set; }

        [Description("Metadata associated to notification")]
        public List<string> Metadata { get; set; }

        [Description("Unique identifier of alert rule that matched notification")]
        public int AlertRuleId { get; set; }

        [Description("Priority in which to show alert, highest first")]
        public int AlertPriority { get; set; }

        [Description("Message to show to admin acknowledging alert")]
        public string AlertMessage { get; set; }

        [Description("Optional time when alert can no longer be acknowledged")]
        public DateTime? ExpiresOn { get; set; }

        [Description("Previous acknowledgements of alert")]
        public List<AlertAcknowledgmentView> Acknowledgements { get; set; }
    }

    /// <summary>
    /// Built from each stored acknowledgement, with the name taken from its loaded Administrator
    /// navigation.
    /// </summary>
    public class AlertAcknowledgmentView
    {
        [Description("Time in UTC when alert was acknowledged")]
        public DateTime AcknowledgedOn { get; set; }

        [Description("Unique identifier of administrator that acknowledged alert")]
        public int AdministratorId { get; set; }

        [Description("Name of administrator that acknowledged alert")]
        public string Administrator { get; set; }

        [Description("Message given when acknowledged")]
        public string Message { get; set; }
    }

    /// <summary>
    /// Body of the acknowledge call; Message is copied onto the stored acknowledgement and the
    /// activity record.
    /// </summary>
    public class AcknowledgeAlert
    {
        [Description("Required acknowledgement message")]
        [Required]
        public string Message { get; set; }
    }
}
