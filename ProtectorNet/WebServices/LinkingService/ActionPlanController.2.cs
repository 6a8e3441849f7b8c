/*
 * Serves HTTP endpoints that list, read, create, modify, run and remove action plans and their
 * triggers for the admin session's customer and tenant. Each data endpoint gets the tenant
 * database and session from the base class, narrows the entity set with ServiceExtensionHelpers
 * and PermissionQueryableHelpers filters, and then projects or changes the entities. Writes record
 * admin activity through _adminActivityFactory as part of saving. Only after the save do they
 * clear linking cache entries, cancel timer tasks or schedule new ones, so anything reloading
 * those caches sees saved data. Plan contents are parsed before they are stored encrypted with the
 * customer's key and a per-plan salt. ValidateDevice checks that a trigger's device id names a
 * device of the trigger's type that the session may configure.
 */
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.DocGenerator;
using ProtectorNet.ACE.Parsers;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.Security;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement.Mvc;
using System.ComponentModel.DataAnnotations;
using System.Text;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using ProtectorNet.ACE.Client;
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.WebServices.LinkingService
{
    /// <summary>
    /// Both cookie and API-key authentication are accepted, and the feature gate makes every action
    /// here reachable only while the ActionControlEngine vendor flag is enabled.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [FeatureGate(VendorFeatureFlags.ActionControlEngine)]
    public class ActionPlanController : SydeRo
    {
        /// <summary>
        /// Holds cached action plans and triggers; writes below clear the affected entries after
        /// saving so later reads reload from the database.
        /// </summary>
        private readonly ILinkingCachedDataManager _linkingCacheClient;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Time triggers run as tasks keyed "tenantId::triggerId"; this is used to cancel them when
        /// a trigger changes or is removed.
        /// </summary>
        private readonly ITaskManager _taskManager;
        private readonly ITimeProvider _timeProvider;
        private readonly IActionLocator _actionLocator;
        /// <summary>
        /// Starts the timer task for a Time trigger once it has a start hour and minute.
        /// </summary>
        private readonly ITimerScheduler _timerScheduler;
        /// <summary>
        /// Keeps its own cache entry per plan under "ActionPlan::{id}", which UpdateActionPlan
        /// clears after the contents change.
        /// </summary>
        private readonly MessageGenerator _messageGenerator;
        /// <summary>
        /// Its flags decide whether RENBELIX Alarm action definitions are listed.
        /// </summary>
        private readonly IVendorFeatures _vendorFeatures;

        /// <summary>
        /// Database location, linking, admin activity and privilege cache dependencies go to the
        /// base class; _linkingManager, _adminActivityFactory and _privilegeCache used below come
        /// from there.
        /// </summary>
        public ActionPlanController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITaskManager taskManager,
            ITimeProvider timeProvider,
            IServiceProvider serviceProvider,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IActionLocator actionLocator,
            ILinkingCachedDataManager linkingCacheClient,
            IAdminActivityFactory adminActivityFactory,
            ITimerScheduler timerScheduler,
            MessageGenerator messageGenerator,
            IPrivilegeCache privilegeCache,
            IVendorFeatures vendorFeatures
            ) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _taskManager = taskManager;
            _serviceProvider = serviceProvider;
            _timeProvider = timeProvider;
            _linkingCacheClient = linkingCacheClient;
            _actionLocator = actionLocator;
            _timerScheduler = timerScheduler;
            _messageGenerator = messageGenerator;
            _vendorFeatures = vendorFeatures;
        }

        /// <summary>
        /// Returns the catalogue of available actions built by Generator from the service provider
        /// and action locator; callers need ModifyActionPlan on at least one partition.
        /// </summary>
        [HttpGet("/api/ActionPlans/ActionDefinitions")]
        [RequiresAccessToAnyPartition(Permissions.ModifyActionPlan)]
        public ActionResult<ActionDefinitionResponse> GetActionDefinitions()
        {
            var gen = new Generator(_serviceProvider, _actionLocator);
            IEnumerable<ActionDefinition> defs = null;
            // Without the RENBELIX_Alarm vendor feature, action definitions in the "RENBELIX Alarm" category
            // are hidden.
            if (!_vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.RENBELIX))
            {
                // The category test is an exact, case-sensitive string comparison, so only
                // definitions whose Category is exactly "RENBELIX Alarm" are removed.
                defs = gen.Generate().Where(e => e.Category != "RENBELIX Alarm").ToList();
            }
            else
            {
                // With the RENBELIX flag set, the full generated list is returned unchanged.
                defs = gen.Generate().ToList();
            }

            return Ok(new ActionDefinitionResponse(defs));
        }

        /// <summary>
        /// Lists plans of one PlanType, optionally narrowed by a name keyword, as a paged result;
        /// both routes reach the same code.
        /// </summary>
        [HttpGet("/api/ActionPlans")]
        [HttpGet("/api/ActionPlans/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<ActionPlan>>> QueryActionPlans([FromQuery] ListActionPlanRequest request, [FromRoute] Permissions? permission = null, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Soft-deleted plans are dropped first, then the permission helper is given both
            // ModifyActionPlan and LinkAddCommand. How it combines the two is defined in that
            // helper.
            var query = PermissionQueryableHelpers.FilterActorByPermissionWithFailover(
                ServiceExtensionHelpers.FilterSoftDeleted(db.ActionPlans),
                session,
                new[] { Permissions.ModifyActionPlan, Permissions.LinkAddCommand }
            )
                .Where(e => e.PlanType == request.PlanType);

            // A null or empty keyword applies no name filter; otherwise the name must contain the
            // keyword as a substring.
            if (!string.IsNullOrEmpty(request.Keyword))
            {
                query = query.Where(e => e.Name.Contains(request.Keyword));
            }

            // The projection leaves out Contents, Salt and HighSecurity, so a listing never
            // carries plan bodies; ToPagedList applies the request's paging to the query.
            return Ok(await query.Select(c => new ActionPlan
            {
                Id = c.Id,
                Name = c.Name,
                Partition = c.Partition,
                Description = c.Description,
                PlanType = c.PlanType,
                CreatedOn = c.CreatedOn,
                ModifiedOn = c.ModifiedOn,
                DeletedOn = c.DeletedOn
            }).ToPagedList(request, ct));
        }

        /// <summary>
        /// Returns one plan with its parameters, adding the stored contents only for callers
        /// allowed to see them.
        /// </summary>
        [HttpGet("/api/ActionPlans/{Id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<ActionPlan>>> FindActionPlan([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The lookup is bound to the session's customer, skips soft-deleted plans and uses the
            // same two-permission failover filter as the listing.
            var query = await PermissionQueryableHelpers.FilterActorByPermissionWithFailover(
                ServiceExtensionHelpers.FilterSoftDeleted(
                    ServiceExtensionHelpers.BindCustomer(db.ActionPlans, session.CustomerId)
                ),
                session,
                new[] { Permissions.ModifyActionPlan, Permissions.LinkAddCommand }
            )
                .Include(c => c.ActionPlanParameters)
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync(ct);

            // A plan that does not exist, is deleted, belongs to another customer or is outside
            // the caller's permissions gives the same 404.
            if (query == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // High-security plan contents go only to system admins; for everyone else the second
            // query is skipped and Contents stays as the first load left it.
            if (!query.HighSecurity || session.IsSysAdmin)
            {
                // Reads just the Contents column for this id in a separate query.
                var planHtml = await db.ActionPlans
                .Where(x => x.Id == id)
                .Select(x => x.Contents)
                .FirstOrDefaultAsync(ct);

                // A null column value is returned as an empty string, so clients always get a
                // string here.
                query.Contents = planHtml == null ? "" : planHtml;
            }
            return Ok(new GenericFindResponse<ActionPlan>(query));
        }

        /// <summary>
        /// Four route aliases share this handler. When a Permission route value is given it
        /// replaces View_ActionTriggers in the filter, so
        /// /api/Triggers/ByPrivilege/ModifyActionTrigger lists only triggers the caller may modify.
        /// </summary>
        [HttpGet("/api/Triggers")]
        [HttpGet("/api/Triggers/ByPrivilege/{Permission}")]
        [HttpGet("/api/ActionTriggers")]
        [HttpGet("/api/ActionTriggers/ByPrivilege/{Permission}")]
        [RequiresAccessToAnyPartition(Permissions.View_ActionTriggers)]
        public async Task<ActionResult<GenericPagedResponse<TriggerResult>>> QueryActionTriggers([FromQuery] GenericPagedRequest<TriggerResult> request, [FromRoute] Permissions? permission = null, [FromQuery] int ? partitionId = null, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Triggers are bound to the session's customer and filtered by permission. No
            // soft-delete filter is applied because DeleteActionTrigger removes rows outright.
            var query = PermissionQueryableHelpers.FilterActorByPermission(
                ServiceExtensionHelpers.BindCustomer(
                    db.ActionPlanTriggers,
                    session.CustomerId
                ),
                session,
                permission ?? Permissions.View_ActionTriggers
            );
            
            // The partition filter is optional; without partitionId, triggers from all permitted
            // partitions are listed.
            if(partitionId.HasValue) query = query.Where(e => e.PartitionId == partitionId);

            // For Floor triggers the Panel field is filled from the trigger's Elevator rather than
            // its Panel, so clients read one field for either kind of device.
            return Ok(await query
                .Select(c => new TriggerResult
                {
                    Id = c.Id,
                    Name = c.Name,
                    TriggerType = c.TriggerType,
                    PartitionId = c.PartitionId,
                    Partition = c.Partition,
                    ActionPlanId = c.ActionPlanId,
                    ActionPlan = c.ActionPlan,
                    SiteId = c.SiteId,
                    Site = c.Site,
                    DeviceId = c.DeviceId,
                    Panel = ((c.TriggerType == ACETriggerType.Floor) ? c.Elevator : c.Panel),
                    InputConfig = c.InputConfig,
                    OutputConfig = c.OutputConfig,
                    DoorReader = c.DoorReader,
                    ElevatorReader = c.ElevatorReader,
                    UserId = c.UserId,
                    User = c.User,
                    State = c.State,
                    StartTime = c.StartTime,
                    EndTime = c.EndTime,
                    AllowedDrift = c.AllowedDrift,
                    Logging = c.Logging,
                    Days = c.Days,
                    TimeZone = c.TimeZone,
                    Interval = c.Interval
                })
                .ToPagedList(request, ct));
        }

        /// <summary>
        /// Returns the full trigger entity rather than a projection; a missing or unpermitted id
        /// gives 404.
        /// </summary>
        [HttpGet("/api/Triggers/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.View_ActionTriggers)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<ActionPlanTrigger>>> FindActionTrigger([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var query = await PermissionQueryableHelpers.FilterActorByPermission(
                ServiceExtensionHelpers.BindCustomer(db.ActionPlanTriggers, session.CustomerId),
                session,
                Permissions.View_ActionTriggers
            )
                .FirstOrDefaultAsync(e => e.Id == id, ct);

            if (query == null) return ReturnNotFoundError(nameof(id), id);
            return Ok(new GenericFindResponse<ActionPlanTrigger>(query));
        }

        /// <summary>
        /// Lists the keys of the ACE global variables defined in one partition, after checking that
        /// the caller may modify action plans there.
        /// </summary>
        [HttpGet("/api/ActionPlans/GlobalVars/{PartitionId}")]
        [RequiresAccessToAnyPartition(Permissions.ModifyActionPlan)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<ListGlobalVariablesResponse>> GetGlobalVars([FromRoute] int partitionId, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The partition must exist, not be soft-deleted and pass the ModifyActionPlan filter;
            // otherwise 404 is returned before any variables are read.
            var partition = await PermissionQueryableHelpers.FilterPartitionByPermission(
                ServiceExtensionHelpers.FilterSoftDeleted(db.Partitions),
                session,
                Permissions.ModifyActionPlan
            )
            .Where(e => e.Id == partitionId)
            .FirstOrDefaultAsync(ct);

            if (partition == null) return ReturnNotFoundError(nameof(partitionId), partitionId);

            // Only the keys are selected, so variable values never leave the server through this
            // endpoint.
            var query = await db.AceVariables
                .Where(e => e.PartitionId == partitionId)
                .Select(e => e.Key)
                .ToListAsync(ct);

            return Ok(new ListGlobalVariablesResponse(query));
        }

        /// <summary>
        /// Creates an empty plan header in a permitted partition; the plan body is set later
        /// through UpdateActionPlan, which is where it gets parsed and encrypted.
        /// </summary>
        [HttpPost("/api/ActionPlans")]
        [RequiresAccessToAnyPartition(Permissions.Add_ActionPlans)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericAddResponse>> AddActionPlan([FromBody] AddActionPlanRequest request)
        {
            ActionResult result = null;
            // ValidateModelState fills result with the error response when the request fails
            // data-annotation checks.
            if (!ValidateModelState(ref result)) return result;

            var db = await GetDb();
            var session = await GetAdminSession();
            // Checks the target partition against Add_ActionPlans and skips soft-deleted
            // partitions.
            var partition = await PermissionQueryableHelpers.FilterPartitionByPermission(
                ServiceExtensionHelpers.FilterSoftDeleted(db.Partitions),
                session,
                Permissions.Add_ActionPlans
            )
                .FirstOrDefaultAsync(e => e.Id == request.PartitionId);

            if (partition == null) return ReturnNotFoundError(nameof(request.PartitionId), request.PartitionId);

            // Each plan gets its own salt at creation; UpdateActionPlan later uses it with the
            // customer key to encrypt Contents.
            var entity = new ActionPlan
            {
                CustomerId = session.CustomerId,
                CreatedOn = _timeProvider.UtcNow(),
                Name = request.Name,
                PlanType = request.PlanType,
                Description = request.Description,
                PartitionId = request.PartitionId,
                HighSecurity = request.HighSecurity,
                Salt = CyvonixSecurityProvider.GetSalt()
            };
            // The response Id is read only after SaveLinked and InclusivePartitionAdd have run for
            // the new entity.
            db.ActionPlans.Add(entity);
            await _adminActivityFactory.SaveLinked(db, entity, ActivityType.Added);
            // Gives the session's inclusive partition privileges for Add_ActionPlans the chance to
            // cover the new plan; the privilege cache is passed in for that.
            await InclusivePrivilegesExtension.InclusivePartitionAdd(db, session, _privilegeCache, Permissions.Add_ActionPlans, entity.PartitionId, entity);

            return Ok(new GenericAddResponse
            {
                Id = entity.Id
            });
        }

        /// <summary>
        /// Applies a generic property list to a plan. When Contents is among the properties and
        /// non-empty, the plan is parsed, then stored encrypted, and afterwards both plan caches
        /// are cleared.
        /// </summary>
        [HttpPut("/api/ActionPlans/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.ModifyActionPlan)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateActionPlan([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // First throws if the session's customer row is missing; the row is needed for its
            // AKey, which is the encryption password.
            var customer = db.Customers.First(a => a.Id == session.CustomerId);
            var result = await PermissionQueryableHelpers.FilterActorByPermission(
                ServiceExtensionHelpers.FilterSoftDeleted(
                    ServiceExtensionHelpers.BindCustomer(db.ActionPlans, session.CustomerId)
                ),
                session,
                Permissions.ModifyActionPlan
            )
                .FirstOrDefaultAsync(a => a.Id == id);

            if (result == null) return ReturnNotFoundError(nameof(id), id);

            // ModelBinder writes the requested property values onto the tracked entity, so
            // Contents holds the new plain text at this point.
            await ProtectorNet.ModelBinder.ModelBinder.Bind(result, request.Properties, db);

            // Encryption runs only when the request names Contents and the bound value is
            // non-empty; an empty Contents is saved as given.
            if (request.Properties.FirstOrDefault(e => e.Name == "Contents") != null && !string.IsNullOrEmpty(result.Contents))
            {
                // First validate the plan
                try
                {
                    // The parser is built through dependency injection. Any exception from Parse
                    // becomes a validation error on "Contents" whose text is the parse-failure
                    // message followed by the exception message.
                    var parser = ActivatorUtilities.CreateInstance<JsonActionPlanParser>(_serviceProvider);
                    parser.Parse(result);
                }
                catch (Exception e)
                {
                    return await ReturnValidationError(request, new ValidationResult($"{Validation.ActionPlanParseFailure}{e.Message}", new []{ "Contents" }));
                }

                // Encrypted plan
                if(result.Salt == 0) result.Salt = CyvonixSecurityProvider.GetSalt();
                var contentsCopy = result.Contents;
                // The password is the customer's AKey bytes read as ASCII, and the salt is its
                // decimal text, so a salt of 48213 is passed as "48213". A zero salt is first
                // replaced with a new one. Contents is decrypted again right away, still before
                // SaveChangesAsync, so an exception from Decrypt stops the request before the
                // encrypted value is saved.
                result.Contents = RijndaelEncrypter.Encrypt(
                    Encoding.UTF8.GetBytes(contentsCopy),
                    Encoding.ASCII.GetString(customer.AKey),
                    result.Salt.ToString()
                );

                // Validate
                var test = RijndaelEncrypter.Decrypt(
                    result.Contents,
                    Encoding.ASCII.GetString(customer.AKey),
                    result.Salt.ToString()
                );
            }

            // The activity record is added before the single save, so the plan change and its
            // audit entry are written together.
            _adminActivityFactory.Create(db, result, ActivityType.Modified);
            var changes = await db.SaveChangesAsync();
            // Both caches are cleared only after the save, so a reload cannot pick up the old
            // encrypted contents.
            _linkingCacheClient.ActionPlans.ClearById(session.TenantId, session.CustomerId, result.Id);
            _messageGenerator.ClearCacheEntry(session.TenantId, $"ActionPlan::{result.Id}");
            return Ok(new GenericUpdateResponse { Id = result.Id, Changes = changes });
        }

        /// <summary>
        /// Updates a trigger from a generic property list, re-checks any changed partition or plan
        /// reference and the device, then clears the trigger caches or reschedules the timer.
        /// </summary>
        [HttpPut("/api/Triggers/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.ModifyActionTrigger)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateActionTrigger([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var result = await PermissionQueryableHelpers.FilterActorByPermission(
                ServiceExtensionHelpers.BindCustomer(db.ActionPlanTriggers, session.CustomerId),
                session,
                Permissions.ModifyActionTrigger
            )
                .FirstOrDefaultAsync(e => e.Id == id);

            if (result == null) return ReturnNotFoundError(nameof(id), id);

            // The type is kept before binding because the caches of both the old and the new type
            // must be cleared when the type changes.
            var origTriggerType = result.TriggerType;
            await ProtectorNet.ModelBinder.ModelBinder.Bind(result, request.Properties, db);

            // The partition is re-checked only when the request changes PartitionId, and the check
            // uses the newly bound value against ModifyActionTrigger.
            if (request.Properties.Any(e => e.Name == nameof(result.PartitionId)) && await PermissionQueryableHelpers.FilterPartitionByPermission(
                ServiceExtensionHelpers.FilterSoftDeleted(db.Partitions), session, Permissions.ModifyActionTrigger
            ).FirstOrDefaultAsync(e => e.Id == result.PartitionId) == null)
                return ReturnNotFoundError(nameof(result.PartitionId), result.PartitionId);

            // The same applies to a changed ActionPlanId: the new plan must be undeleted, pass
            // View_ActionPlans and ModifyActionTrigger, and belong to the session's customer.
            if (request.Properties.Any(e => e.Name == nameof(result.ActionPlanId)) && await PermissionQueryableHelpers.FilterActorByPermission(
                ServiceExtensionHelpers.FilterSoftDeleted(db.ActionPlans), session, Permissions.View_ActionPlans, Permissions.ModifyActionTrigger
            ).FirstOrDefaultAsync(e => e.Id == result.ActionPlanId && e.CustomerId == session.CustomerId) == null)
                return ReturnNotFoundError(nameof(result.ActionPlanId), result.ActionPlanId);

            // This runs after binding, so a Time trigger fails if StartTime is null either because
            // it was never set or because the request cleared it.
            if (result.TriggerType == ACETriggerType.Time && result.StartTime == null)
            {
                var startTimeRequiredValidation = await ReturnValidationError(request, new ValidationResult(Validation.ActionTriggerStartTimeRequired, new[] { nameof(result.StartTime) }));
                return startTimeRequiredValidation;
            }

            // Device checks use the bound values, so a request that changes only the type is still
            // checked against the stored DeviceId.
            var validation = await ValidateDevice(session, db, result, Permissions.ModifyActionTrigger);
            if (validation != null)
            {
                var deviceValidation = await ReturnValidationError(request, validation);
                return deviceValidation;
            }

            // Nothing is saved until every check above has passed.
            _adminActivityFactory.Create(db, result, ActivityType.Modified);
            await db.SaveChangesAsync();
            // We can only clear the device cache, which means if new, clear the current, but if old, clear both
            // Unfortunately we can't just clear the specific trigger, so we're loading it all per type still
            var cacheToClear = new List<ACETriggerType> { result.TriggerType };
            // Changing a trigger from Door to Input, for example, clears both the Door and the
            // Input caches.
            if(origTriggerType != result.TriggerType) cacheToClear.Add(origTriggerType);

            foreach (var tt in cacheToClear)
            {
                // Panel has no case here, so saving a Panel trigger clears no trigger cache.
                switch (tt)
                {
                    case ACETriggerType.Floor:
                        _linkingCacheClient.Triggers.ClearAllFloor(session.TenantId);
                        break;

                    case ACETriggerType.Door:
                        _linkingCacheClient.Triggers.ClearAllDoor(session.TenantId);
                        break;

                    case ACETriggerType.Input:
                        _linkingCacheClient.Triggers.ClearAllInput(session.TenantId);
                        break;

                    case ACETriggerType.Output:
                        _linkingCacheClient.Triggers.ClearAllOutput(session.TenantId);
                        break;

                    case ACETriggerType.Reader:
                        _linkingCacheClient.Triggers.ClearAllReader(session.TenantId);
                        break;
                    case ACETriggerType.UserDb:
                        _linkingCacheClient.Triggers.ClearAllUserDb(session.TenantId);
                        break;
                    // For trigger 42 in tenant 7 the task key is "7::42". When the type changed
                    // from Time to something else, this case runs for the old type and only
                    // cancels.
                    case ACETriggerType.Time:
                        // Currently, the task manager does not support incremental updates and will cancel itself and any child tasks
                        // So we will just cancel it and the timer scheduler will realize and self-heal
                        _taskManager.Cancel($"{session.TenantId}::{result.Id}");

                        // A new task is scheduled only when the trigger is still Time, Disabled is
                        // false, and StartHour and StartMinute are both set.
                        if (result.TriggerType == ACETriggerType.Time && result.Disabled == false && result.StartHour != null && result.StartMinute != null) _timerScheduler.Schedule(session.TenantId, result);

                        break;
                }
            }

            return Ok(new GenericUpdateResponse { Id = result.Id });
        }

        /// <summary>
        /// Creates a trigger after checking its type, partition, plan and device, then clears the
        /// matching trigger cache or schedules its timer.
        /// </summary>
        [HttpPost("/api/Triggers")]
        [RequiresAccessToAnyPartition(Permissions.Add_ActionTriggers)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddActionTrigger([FromBody] AddTriggerRequest request)
        {
            ActionResult result = null;
            if (!ValidateModelState(ref result)) return result;
            var db = await GetDb();
            var session = await GetAdminSession();

            // An Invalid type is rejected before any database lookup.
            if (request.TriggerType == ACETriggerType.Invalid)
            {
                var triggerRequiredValidation = await ReturnValidationError(request, new ValidationResult(Validation.ActionTriggerTypeRequired, new[] { nameof(request.TriggerType) }));
                return triggerRequiredValidation;
            }

            // The partition must exist, not be soft-deleted and pass Add_ActionTriggers.
            var partition = await PermissionQueryableHelpers.FilterPartitionByPermission(
                ServiceExtensionHelpers.FilterSoftDeleted(db.Partitions),
                session,
                Permissions.Add_ActionTriggers
            )
            .FirstOrDefaultAsync(e => e.Id == request.PartitionId);

            if (partition == null) return ReturnNotFoundError(nameof(request.PartitionId), request.PartitionId);

            // The plan must be undeleted, belong to the session's customer and pass both
            // View_ActionPlans and Add_ActionTriggers; otherwise the response is 404 on
            // ActionPlanId.
            var actionPlan = await PermissionQueryableHelpers.FilterActorByPermission(
                ServiceExtensionHelpers.FilterSoftDeleted(db.ActionPlans),
                session,
                Permissions.View_ActionPlans,
                Permissions.Add_ActionTriggers
            )
                .FirstOrDefaultAsync(e => e.Id == request.ActionPlanId && e.CustomerId == session.CustomerId);

            if (actionPlan == null) return ReturnNotFoundError(nameof(request.ActionPlanId), request.ActionPlanId);

            if (request.ActionPlanId == 0)
            {
                var actionPlanRequiredValidation = await ReturnValidationError(request, new ValidationResult(Validation.ActionTriggerPlanRequired, new[] { nameof(request.ActionPlanId) }));
                return actionPlanRequiredValidation;
            }

            // Time triggers keep Interval and TimeZone, take AllowedDrift 0 and have no EndTime.
            // Other types keep EndTime, drop Interval and TimeZone, and use the requested drift or
            // 10, so a Door trigger sent without AllowedDrift is stored with 10.
            var entity = new ActionPlanTrigger
            {
                Name = request.Name,
                TriggerType = request.TriggerType,
                CustomerId = session.CustomerId,
                PartitionId = request.PartitionId,
                ActionPlanId = request.ActionPlanId,
                SiteId = request.SiteId,
                DeviceId = request.DeviceId,
                UserId = request.UserId,
                State = request.State,
                StartTime = request.StartTime,
                EndTime = request.TriggerType != ACETriggerType.Time ? request.EndTime : null,
                AllowedDrift = request.TriggerType == ACETriggerType.Time ? 0 : request.AllowedDrift ?? 10,
                Logging = request.Logging,
                Days = request.Days,
                Interval = request.TriggerType == ACETriggerType.Time ? request.Interval : null,
                TimeZone = request.TriggerType == ACETriggerType.Time ? request.TimeZone : null
            };

            // The device is validated before the entity is added, so a failed check leaves nothing
            // to save.
            var validation = await ValidateDevice(session, db, entity, Permissions.Add_ActionTriggers);

            if (validation != null)
            {
                var deviceValidation = await ReturnValidationError(request, validation);
                return deviceValidation;
            }
            db.ActionPlanTriggers.Add(entity);
            await _adminActivityFactory.SaveLinked(db, entity, ActivityType.Added);

            // Runs after saving so cache reloads see the new row. Panel triggers clear no cache,
            // and a Time trigger is scheduled only when StartHour and StartMinute are both set.
            switch (entity.TriggerType)
            {
                case ACETriggerType.Floor:
                    _linkingCacheClient.Triggers.ClearAllFloor(session.TenantId);
                    break;

                case ACETriggerType.Door:
                    _linkingCacheClient.Triggers.ClearAllDoor(session.TenantId);
                    break;

                case ACETriggerType.Input:
                    _linkingCacheClient.Triggers.ClearAllInput(session.TenantId);
                    break;

                case ACETriggerType.Output:
                    _linkingCacheClient.Triggers.ClearAllOutput(session.TenantId);
                    break;

                case ACETriggerType.Reader:
                    _linkingCacheClient.Triggers.ClearAllReader(session.TenantId);
                    break;
                case ACETriggerType.UserDb:
                    _linkingCacheClient.Triggers.ClearAllUserDb(session.TenantId);
                    break;
                case ACETriggerType.Time:
                    if (entity.StartHour != null && entity.StartMinute != null) _timerScheduler.Schedule(session.TenantId, entity);
                    break;
            }

            return Ok(new GenericAddResponse
            {
                Id = entity.Id
            });
        }

        /// <summary>
        /// Runs a plan of PlanType 0 at once through the linking manager, passing the request's
        /// session variables; with no LogLevel segment the log level is Informational.
        /// </summary>
        [HttpPost("/api/ActionPlans/{Id}/Exec")]
        [HttpPost("/api/ActionPlans/{Id}/Exec/{LogLevel}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<BaseResponse>> ExecuteActionPlan([FromRoute] int id, [FromRoute] ACELogLevel? logLevel = null, [FromBody] ExecuteActionPlanRequest request = null)
        {
            // A call with no body still executes, using a default request.
            if (request == null) request = new ExecuteActionPlanRequest();
            var db = await GetDb();
            var session = await GetAdminSession();
            // The first lookup accepts Execute_ActionPlans or LinkAddCommand through the failover
            // filter, binds to the customer and excludes soft-deleted plans and other plan types.
            var actionPlan = await ServiceExtensionHelpers.BindCustomer(
                PermissionQueryableHelpers.FilterActorByPermissionWithFailover(
                    ServiceExtensionHelpers.FilterSoftDeleted(db.ActionPlans),
                    session,
                    new[] { Permissions.Execute_ActionPlans, Permissions.LinkAddCommand }
                ),
                session.CustomerId
            )
                .Where(a => a.PlanType == 0)
                .FirstOrDefaultAsync(a => a.Id == id);

            // No access, a missing plan and a wrong plan type all give the same validation error
            // on "Id" rather than a 404.
            if(actionPlan == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.ActionPlanNoAccess, new[] { "Id" }));
            }
            else
            {

                // High security plans need the explicit privilege unless the user is a sys admin
                if (actionPlan.HighSecurity && !(session.IsSysAdmin))
                {
                    // For a high-security plan, a non-admin caller is checked again with
                    // Execute_ActionPlans alone, so LinkAddCommand access no longer suffices.
                    actionPlan = await ServiceExtensionHelpers.BindCustomer(
                        PermissionQueryableHelpers.FilterActorByPermission(
                            ServiceExtensionHelpers.FilterSoftDeleted(db.ActionPlans),
                            session,
                            Permissions.Execute_ActionPlans
                        ),
                        session.CustomerId
                    )
                        .Where(a => a.PlanType == 0)
                        .FirstOrDefaultAsync(a => a.Id == id);
                    if (actionPlan == null)
                    {
                        return await ReturnValidationError(request, new ValidationResult(Validation.ActionPlanNoAccess, new[] { "Id" }));

                    }

                }
                // The plan's own customer and partition are passed along with its id, and the
                // trigger is marked as a system ActionPlanExecute trigger.
                await _linkingManager.TriggerSystem(session.TenantId, session, actionPlan.CustomerId, actionPlan.PartitionId, actionPlan.Id, logLevel ?? ACELogLevel.Informational, SystemTriggers.ActionPlanExecute, request.SessionVars);

                // The execution is recorded only after TriggerSystem returns, so an exception from
                // it leaves no activity record.
                _adminActivityFactory.Create(db, actionPlan, ActivityType.ExecutedTarget);
                await db.SaveChangesAsync();

            }
            return Ok(new BaseResponse());
        }

        /// <summary>
        /// Soft-deletes a plan unless a trigger still points at it.
        /// </summary>
        [HttpDelete("/api/ActionPlans/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.Delete_ActionPlans)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteActionPlan([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var result = await ServiceExtensionHelpers.BindCustomer(
                PermissionQueryableHelpers.FilterActorByPermission(
                    ServiceExtensionHelpers.FilterSoftDeleted(
                        db.ActionPlans),
                    session,
                    Permissions.Delete_ActionPlans
                ),
                session.CustomerId
            )
                .FirstOrDefaultAsync(a => a.Id == id);

            if (result == null)
            {
                return ReturnNotFoundError(nameof(id), id);
            }

            // Any trigger row with this ActionPlanId blocks deletion with a validation error;
            // triggers have to be removed or repointed first.
            var usedBy = await db.ActionPlanTriggers.FirstOrDefaultAsync(e => e.ActionPlanId == result.Id);
            if (usedBy != null)
            {
                return await ReturnValidationError(id, new ValidationResult(Validation.ActionPlanAssociatedToTrigger));
            }

            // Setting DeletedOn hides the plan from every FilterSoftDeleted query instead of
            // removing the row.
            result.DeletedOn = _timeProvider.UtcNow();
            _adminActivityFactory.Create(db, result, ActivityType.Deleted);
            await db.SaveChangesAsync();
            // The linking cache entry is cleared after the save so the deleted plan is not served
            // from cache.
            _linkingCacheClient.ActionPlans.ClearById(session.TenantId, result.CustomerId, result.Id);
            return Ok(new GenericDeleteResponse { Id = id });
        }

        /// <summary>
        /// Removes a trigger row outright, then clears the cache for its type or cancels its timer
        /// task.
        /// </summary>
        [HttpDelete("/api/Triggers/{Id}")]
        [RequiresAccessToAnyPartition(Permissions.Delete_ActionTriggers)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteActionTrigger([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            var result = await PermissionQueryableHelpers.FilterActorByPermission(
                ServiceExtensionHelpers.BindCustomer(db.ActionPlanTriggers, session.CustomerId),
                session,
                Permissions.Delete_ActionTriggers
            )
                .FirstOrDefaultAsync(e => e.Id == id);

            if (result == null) return ReturnNotFoundError(nameof(id), id);


            // Marking the entry Deleted makes SaveChangesAsync issue a real delete; triggers have
            // no soft-delete step here.
            db.Entry(result).State = EntityState.Deleted;

            _adminActivityFactory.Create(db, result, ActivityType.Deleted);
            await db.SaveChangesAsync();

            // Time triggers are only cancelled, with nothing rescheduled, and Panel triggers clear
            // no cache.
            switch (result.TriggerType)
            {
                case ACETriggerType.Floor:
                    _linkingCacheClient.Triggers.ClearAllFloor(session.TenantId);
                    break;

                case ACETriggerType.Door:
                    _linkingCacheClient.Triggers.ClearAllDoor(session.TenantId);
                    break;
                case ACETriggerType.Input:
                    _linkingCacheClient.Triggers.ClearAllInput(session.TenantId);
                    break;

                case ACETriggerType.Output:
                    _linkingCacheClient.Triggers.ClearAllOutput(session.TenantId);
                    break;

                case ACETriggerType.Reader:
                    _linkingCacheClient.Triggers.ClearAllReader(session.TenantId);
                    break;
                case ACETriggerType.Time:
                    // Currently, the task manager does not support incremental updates and will cancel itself and any child tasks
                    // So we will just cancel it and the timer scheduler will realize and self-heal
                    _taskManager.Cancel($"{session.TenantId}::{result.Id}");

                    break;
                case ACETriggerType.UserDb:
                    _linkingCacheClient.Triggers.ClearAllUserDb(session.TenantId);
                    break;
            }

            return Ok(new GenericDeleteResponse { Id = id });
        }

        /// <summary>
        /// Returns null when the trigger has no DeviceId, when the id matches a permitted device of
        /// its type, or when its type has no check here (Time and UserDb among them); otherwise
        /// returns the type's not-found message.
        /// </summary>
        private async Task<ValidationResult> ValidateDevice(HCCustomSession session, MainDatabaseContext db, ActionPlanTrigger trigger, Permissions permission)
        {
            // Validate that the ID is the proper type and that the user has rights to modify this trigger
            if (!trigger.DeviceId.HasValue) return null;

            switch (trigger.TriggerType)
            {
                case ACETriggerType.Door:
                    // A door passes when it is undeleted and visible under ConfigureDoor together
                    // with the caller's permission.
                    var door = await PermissionQueryableHelpers.FilterDevicesByPermission<DoorBase, HardwarePanel>(
                        ServiceExtensionHelpers.FilterSoftDeleted(db.Doors),
                        session,
                        Permissions.ConfigureDoor,
                        permission
                    ).AnyAsync(e => e.Id == trigger.DeviceId);

                    if (!door) return new ValidationResult(Validation.DoorNotFound);
                    break;

                case ACETriggerType.Floor:
                    // Floors are reached through permitted, undeleted elevators, and the floors
                    // themselves are then filtered for soft deletion before the id is matched.
                    var floor = await ServiceExtensionHelpers.FilterSoftDeleted(
                        PermissionQueryableHelpers.FilterDevicesByPermission<Elevator, ElevatorPanel>(
                            ServiceExtensionHelpers.FilterSoftDeleted(db.Elevators),
                            session,
                            Permissions.ConfigureElevator,
                            permission
                        ).SelectMany(e => e.Floors)
                    ).AnyAsync(e => e.Id == trigger.DeviceId);

                    if (!floor) return new ValidationResult(Validation.FloorNotFound);
                    break;

                case ACETriggerType.Input:
                    // An Input trigger's DeviceId is matched against the input configuration items
                    // of permitted, undeleted panels, not against panel ids.
                    var input = await PermissionQueryableHelpers.FilterActorByPermission(
                        ServiceExtensionHelpers.FilterSoftDeleted(db.Panels),
                        session,
                        Permissions.ConfigurePanel,
                        permission
                    )
                        .SelectMany(e => e.InputConfigurationItems)
                        .AnyAsync(e => e.Id == trigger.DeviceId);

                    if (!input) return new ValidationResult(Validation.InputNotFound);
                    break;

                case ACETriggerType.Output:
                    // Output triggers are matched against the relay configuration items of those
                    // panels.
                    var output = await PermissionQueryableHelpers.FilterActorByPermission(
                            ServiceExtensionHelpers.FilterSoftDeleted(db.Panels),
                            session,
                            Permissions.ConfigurePanel,
                            permission
                        )
                        .SelectMany(e => e.RelayConfigurationItems)
                        .AnyAsync(e => e.Id == trigger.DeviceId);

                    if (!output) return new ValidationResult(Validation.OutputNotFound);
                    break;

                case ACETriggerType.Panel:
                    // A Panel trigger's DeviceId must itself be a permitted, undeleted panel id.
                    var panel = await PermissionQueryableHelpers.FilterActorByPermission(
                            ServiceExtensionHelpers.FilterSoftDeleted(db.Panels),
                            session,
                            Permissions.ConfigurePanel,
                            permission
                        )
                        .AnyAsync(e => e.Id == trigger.DeviceId);

                    if (!panel) return new ValidationResult(Validation.PanelNotFound);
                    break;

                case ACETriggerType.Reader:
                    // The reader is loaded with no permission filter only to see its parent panel
                    // model, which decides which permission check follows.
                    var reader = await db.Readers
                        .Include(e => e.ParentPanel)
                        .Where(e => e.Id == trigger.DeviceId)
                        .FirstOrDefaultAsync();

                    if (reader == null) return new ValidationResult(Validation.ReaderNotFound);

                    // Elevator variation
                    if (PanelModelHelpers.ELEVATOR_TYPES.Contains(reader.ParentPanel.PanelModel))
                    {
                        // Readers on elevator panel models need ConfigureElevator through the
                        // elevator-reader filter.
                        var elevatorReader = await PermissionQueryableHelpers.FilterElevatorReaderByPermission(
                            ServiceExtensionHelpers.FilterSoftDeleted(db.Readers),
                            session,
                            Permissions.ConfigureElevator,
                            permission
                        )
                            .AnyAsync(e => e.Id == trigger.DeviceId);

                        if (!elevatorReader) return new ValidationResult(Validation.ReaderNotFound);
                    }
                    else // Door express reader
                    {
                        // Any other reader goes through the door-reader filter with ConfigureDoor.
                        var doorReader = await PermissionQueryableHelpers.FilterDoorReaderByPermission(
                            ServiceExtensionHelpers.FilterSoftDeleted(db.Readers),
                            session,
                            Permissions.ConfigureDoor,
                            permission
                        )
                            .AnyAsync(e => e.Id == trigger.DeviceId);

                        if (!doorReader) return new ValidationResult(Validation.ReaderNotFound);
                    }

                    break;
            }

            // Reaching here means the device check passed or did not apply.
            return null;
        }
    }
}
