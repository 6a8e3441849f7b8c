/*
 * Exposes REST endpoints that list, read, create, update, soft-delete and manually execute
 * automation plans, and that create, update and delete the triggers that launch them. Each request
 * works on a per-tenant database context from GetDb and on the admin session from GetAdminSession.
 * Every create, update and execute path first runs the same cloud license gate. It then loads its
 * target through customer binding and permission filters, applies or validates the changes,
 * records an admin activity and saves. Only after the save does it clear the linking caches for
 * the affected trigger types or plan, or cancel and reschedule timer tasks, so cached readers
 * reload committed data. Trigger writes share ValidateDevice for device ownership and
 * ValidateWebRoute for webhook route rules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.DocGenerator;
using ProtectorNet.ACE.Parsers;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Lang;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Cloud;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Notifications;
using ProtectorNet.Security;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.LinkingService
{
    /// <summary>
    /// Requests must authenticate through one of the three listed schemes. The whole controller is
    /// unavailable unless the ActionPlans vendor feature flag is on, and each action adds its own
    /// partition permission attribute on top of that.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [FeatureGate(VendorFeatureFlags.ActionControlEngine)]
    public class ActionPlanController : SydeRo
    {
        /// <summary>
        /// Holds the trigger and plan caches read by the linking engine. Triggers are cleared per
        /// tenant and per trigger type, and plans per plan id, after every successful save so that
        /// stale trigger lists are not served.
        /// </summary>
        private readonly ILinkingCachedDataManager _linkingCacheClient;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Holds scheduled timer-trigger tasks. Entries are cancelled by a key made of the tenant
        /// id and the trigger id joined with "::", so tenant 7 and trigger 42 give "7::42".
        /// </summary>
        private readonly ITaskManager _taskManager;
        private readonly ITimeProvider _timeProvider;
        private readonly IActionLocator _actionLocator;
        /// <summary>
        /// Registers timer triggers for execution. It is called only after a trigger is saved, and
        /// only when both StartHour and StartMinute are set.
        /// </summary>
        private readonly ITimerScheduler _timerScheduler;
        /// <summary>
        /// Holds an entry keyed "ActionPlan::" plus the plan id, which UpdateActionPlan drops after
        /// a plan is saved.
        /// </summary>
        private readonly MessageGenerator _messageGenerator;
        private readonly IVendorFeatures _vendorFeatures;
        /// <summary>
        /// Resolves the tenant's license for a customer row; the create, update and execute
        /// endpoints consult it before touching data.
        /// </summary>
        private readonly ILicenseDirector _licenseDirector;

        /// <summary>
        /// The linking manager, admin activity factory and privilege cache go to the base class,
        /// and the methods reach them as _linkingManager, _adminActivityFactory and
        /// _privilegeCache. The remaining services are kept in the fields below for the lifetime of
        /// the controller instance.
        /// </summary>
        public ActionPlanController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITaskManager taskManager,
            ITimeProvider timeProvider,
            IServiceProvider serviceProvider,
            ITenantDatabaseLocator dbLocator,
            ACE.Server.ILinkingManager linkingManager,
            IActionLocator actionLocator,
            ILinkingCachedDataManager linkingCacheClient,
            IAdminActivityFactory adminActivityFactory,
            ITimerScheduler timerScheduler,
            MessageGenerator messageGenerator,
            IPrivilegeCache privilegeCache,
            IVendorFeatures vendorFeatures,
            ILicenseDirector licenseDirector) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _taskManager = taskManager;
            _serviceProvider = serviceProvider;
            _timeProvider = timeProvider;
            _linkingCacheClient = linkingCacheClient;
            _actionLocator = actionLocator;
            _timerScheduler = timerScheduler;
            _messageGenerator = messageGenerator;
            _vendorFeatures = vendorFeatures;
            _licenseDirector = licenseDirector;
        }

        /// <summary>
        /// List Action Plan Definitions
        /// </summary>
        [ActionPlanFeature]
        [HttpGet("/api/ActionPlans/ActionDefinitions")]
        [RequiresAccessToAnyPartition(Permissions.Edit_ActionPlans)]
        public ActionResult<ActionDefinitionResponse> GetActionDefinitions()
        {
            // Generator is given the service provider and the action locator and builds the
            // catalog of action definitions that plan editors can use.
            var generator = new Generator(_serviceProvider, _actionLocator);
            // When the vendor flags lack the RENBELIXAlarm bit, every definition whose Category is
            // exactly "RENBELIX Alarm" is dropped. HasFlag tests only that bit, so any other flags
            // present make no difference. With the bit set, the full list is returned unfiltered.
            var definitions = _vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.RENBELIX) ? generator.Generate().ToList() : generator.Generate().Where(e => e.Category != "RENBELIX Alarm").ToList();
            return new OkObjectResult(new ActionDefinitionResponse(definitions));
        }

        /// <summary>
        ///     Get a Action Trigger by Id
        /// </summary>
        /// <response code="200">Returns the Action Trigger</response>
        /// <response code="404">No content found for the Id specified</response>
        /// <param name="ct">Cancellation Token</param>
        /// <param name="id">Action Trigger's id to retrieve</param>
        [ActionPlanFeature]
        [HttpGet("/api/Triggers/{id}")]
        [RequiresAccessToAnyPartition(Permissions.View_ActionTriggers)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericFindResponse<ActionPlanTrigger>>> FindActionTrigger([FromRoute] int id, CancellationToken ct = default(CancellationToken))
        {
            // The using declaration disposes the context when the method returns, including on the
            // early not-found return.
            using var db = await GetDb();

            var session = await GetAdminSession();

            // Customer binding narrows the query to the session's customer before the ViewTriggers
            // permission filter runs. A trigger that exists but fails either filter therefore gets
            // the same 404 as an id that does not exist.
            var query = await db.ActionPlanTriggers
                .BindCustomer(session.CustomerId)
                .FilterActorByPermission(session, Permissions.View_ActionTriggers)
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync(ct);

            if (query == null)
                return ReturnNotFoundError("id", id);

            return new OkObjectResult(new GenericFindResponse<ActionPlanTrigger>(query));
        }

        /// <summary>
        ///     Get a Current Global Variables
        /// </summary>
        /// <response code="200">Returns the Global Variables</response>
        /// <response code="404">No content found for the Partition Id specified</response>
        /// <param name="ct">Cancellation Token</param>
        /// <param name="partitionId">Partition id of the global variables to retrieve</param>
        [ActionPlanFeature]
        [HttpGet("/api/ActionPlans/GlobalVars/{partitionId}")]
        [RequiresAccessToAnyPartition(Permissions.Edit_ActionPlans)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<ListGlobalVariablesResponse>> GetGlobalVars([FromRoute] int partitionId, CancellationToken ct = default(CancellationToken))
        {
            using var db = await GetDb();

            var session = await GetAdminSession();

            // The partition must not be soft-deleted and must be editable under EditActionPlans.
            // Otherwise the method returns 404 before the variables table is queried at all.
            var partition = await db.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.Edit_ActionPlans)
                .Where(e => e.Id == partitionId)
                .FirstOrDefaultAsync(ct);

            if (partition == null)
                return ReturnNotFoundError("partitionId", partitionId);

            // Only the variable keys are projected, never their values. A partition that is
            // accessible but has no variables returns an empty list rather than 404.
            var query = await db.AceVariables
                .Where(e => e.PartitionId == partitionId)
                .Select(e => e.Key)
                .ToListAsync(ct);

            return new OkObjectResult(new ListGlobalVariablesResponse(query));
        }

        /// <summary>
        ///     Manually trigger an Action Plan from the Web or other API
        /// </summary>
        /// <response code="200">Plan triggered successfully</response>
        /// <response code="400">Bad inputs</response>
        /// <param name="id">The id of the action plan</param>
        /// <param name="request">Optional Plan Action Request of input values to pass into plan</param>
        /// <param name="logLevel">The level of logging to use when executing these actions</param>
        [ActionPlanFeature]
        [HttpPost("/api/ActionPlans/{id}/Exec")]
        [HttpPost("/api/ActionPlans/{id}/Exec/{logLevel}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<BaseResponse>> ExecuteActionPlan([FromRoute] int id, [FromRoute] ACELogLevel? logLevel = null, [FromBody] ExecuteActionPlanRequest request = null)
        {
            // An absent body is replaced with an empty request, so request.SessionVars can be
            // passed to the linking manager below without a null check.
            if (request == null)
                request = new ExecuteActionPlanRequest();

            using var db = await GetDb();
            var session = await GetAdminSession();

            // The license is resolved for the session's customer row, looked up by the session's
            // CustomerId.
            var customer = await db.Customers.Where(e => e.Id == session.CustomerId).FirstOrDefaultAsync();
            var license = await _licenseDirector.GetLicense(session.TenantId, customer);
            // Only cloud licenses are gated. Any other license type skips straight to the plan
            // lookup with no license condition.
            if (license is CloudLicenseInfo)
            {
                var cloudLicense = license as CloudLicenseInfo;
                // A cloud license blocks the request when it supports action plans, the ACE card
                // is unpaid and the status is Expired (a free or disabled hosted deployment reads
                // as Expired), with the LicenseExpiredACE error. For example, SupportsActionPlans
                // true, ACECardPaid false and Status Expired is refused, while the same license
                // with ACECardPaid true goes on. So does one with Status Licensed.
                if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
                else if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
                else if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
            }

            // The filter is given TriggerHighSecurityActionPlans with TriggerActionPlans as its
            // second permission. Only System plans (the plans a run can start) of the session's
            // customer that are not soft-deleted can match the id.
            var actionPlan = await db.ActionPlans.FilterSoftDeleted()
                .FilterActorByPermissionWithFailover(session, Permissions.Execute_High_Security_ActionPlans, Permissions.Execute_ActionPlans)
                .BindCustomer(session.CustomerId)
                .Where(a => (a.Id == id) && (a.PlanType == ActionPlanType.System)).FirstOrDefaultAsync();

            // An unknown id and a plan the admin cannot trigger both return ActionPlanNoAccess
            // tied to the Id field, so the response does not reveal which case occurred.
            if (actionPlan == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.ActionPlanNoAccess, new string[] { "Id" }));

            // A high-security plan found through the wider two-permission filter is queried again
            // with TriggerHighSecurityActionPlans alone, unless the admin is a system admin.
            // Holding only TriggerActionPlans therefore does not let a non-system admin run it.
            if (actionPlan.HighSecurity && !session.IsSysAdmin)
            {
                actionPlan = await db.ActionPlans.FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.Execute_High_Security_ActionPlans)
                    .BindCustomer(session.CustomerId)
                    .Where(a => (a.Id == id) && (a.PlanType == ActionPlanType.System)).FirstOrDefaultAsync();

                if (actionPlan == null)
                    return await ReturnValidationError(request, new ValidationResult(Validation.ActionPlanNoAccess, new string[] { "Id" }));
            }

            // Runs the plan through the linking manager as a Manual system trigger, passing the
            // plan's own customer and partition and the request's session variables. A log level
            // from the second route is used when given; otherwise Info is used.
            await _linkingManager.TriggerSystem(session.TenantId, session, actionPlan.CustomerId, actionPlan.PartitionId, actionPlan.Id, logLevel ?? ACELogLevel.Info, SystemTriggers.Manual, request.SessionVars);

            // The Execute activity is recorded only after the trigger call returns. The save that
            // follows persists that activity record, the only change tracked in this context.
            _adminActivityFactory.Create(db, actionPlan, ActivityType.ExecutedTarget);
            await db.SaveChangesAsync();

            return new OkObjectResult(new BaseResponse());
        }

        /// <summary>
        ///     Update an Action Plan
        /// </summary>
        /// 
        /// <remarks>
        ///     <br />Request Properties
        ///     <table class="remarksTable">
        ///         <thead>
        ///             <tr class="remarksTable_TrHead">
        ///                 <th class="remarksTable_TrHead_Th" colspan="1">Name</th>
        ///                 <th class="remarksTable_TrHead_Th">Data Type</th>
        ///                 <th class="remarksTable_TrHead_Th">Remarks</th>
        ///             </tr>
        ///         </thead>
        ///         <tbody class="remarksTable_TBody">
        ///             <tr>
        ///                 <td><code>HighSecurity</code></td>
        ///                 <td>bool</td>
        ///                  <td>Update High Security Status</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>Name</code></td>
        ///                 <td>string</td>
        ///                  <td>Update Plan Name</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>Description</code></td>
        ///                 <td>string</td>
        ///                  <td>Update Plan Description</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>Contents</code></td>
        ///                 <td>string</td>
        ///                  <td>Update Plan Content</td>
        ///             </tr>
        ///         </tbody>
        ///     </table> 
        ///     <br />
        /// </remarks>
        /// 
        /// <response code="200">If the entity was updated successfully</response>
        /// <response code="400">If there were validation errors</response>
        /// <param name="id">The id of the entity</param>
        /// <param name="request">The update request</param>
        /// <returns>The result of the action</returns>
        [ActionPlanFeature]
        [HttpPut("/api/ActionPlans/{id}")]
        [RequiresAccessToAnyPartition(Permissions.Edit_ActionPlans)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateActionPlan([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Same cloud license gate as ExecuteActionPlan. The customer row loaded here is also
            // what supplies the encryption key used further down, so this lookup must stay ahead
            // of the encryption step.
            var customer = await db.Customers.Where(e => e.Id == session.CustomerId).FirstOrDefaultAsync();
            var license = await _licenseDirector.GetLicense(session.TenantId, customer);
            if (license is CloudLicenseInfo)
            {
                var cloudLicense = license as CloudLicenseInfo;
                if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
                else if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
                else if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
            }

            // Loads the plan only if it is not soft-deleted, belongs to the session's customer and
            // passes EditActionPlans; otherwise the method returns 404 for the id.
            var result = await db.ActionPlans
                .FilterSoftDeleted()
                .BindCustomer(session.CustomerId)
                .FilterActorByPermission(session, Permissions.Edit_ActionPlans)
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError("id", id);

            // Applies the request's property list onto the tracked plan entity. The checks below
            // depend on which property names that list contains and on the values it leaves on the
            // entity.
            await ModelBinder.ModelBinder.Bind(result, request.Properties, db);

            // Content is parsed and encrypted only when the request names Contents and the bound
            // value is non-empty. An update that does not name Contents leaves the stored text
            // untouched by this block. A Contents bound to an empty string is saved without
            // parsing or encryption.
            if (request.Properties.FirstOrDefault(e => e.Name == nameof(result.Contents)) != null && !String.IsNullOrEmpty(result.Contents))
            {
                try
                {
                    // ActivatorUtilities builds the parser from the service container and fills
                    // its constructor dependencies, so each update gets its own parser instance.
                    var parser = ActivatorUtilities.CreateInstance<JsonActionPlanParser>(_serviceProvider);
                    // Parsing runs on the plaintext that was just bound, before encryption, so a
                    // plan that fails to parse is rejected with nothing saved.
                    parser.Parse(result);
                }
                catch (Exception ex)
                {
                    // The exception message is appended straight onto the ActionPlanParseFailure
                    // text, and the error is attached to the Contents field for the caller.
                    return await ReturnValidationError(request, new ValidationResult(Validation.ActionPlanParseFailure + ex.Message, new string[] { "Contents" }));
                }

                // if content has been modified, encrypt it before storing to DB
                if (result.Salt == 0)
                    result.Salt = CyvonixSecurityProvider.GetSalt();

                // A salt of 0 counts as unset and has just been replaced with a new one, so a plan
                // gets its salt the first time its content is encrypted. From then on the same
                // salt is kept, and it is saved on the row with the encrypted text. The plaintext
                // is kept aside before Contents is overwritten.
                var contentsCopy = result.Contents;

                // The UTF-8 bytes of the plaintext are encrypted using the customer's AKey bytes,
                // read as an ASCII string, as the key and the salt's decimal text, so salt 123456
                // becomes "123456". Reading the content back needs the same key text and salt
                // string.
                result.Contents = RijndaelEncrypter.Encrypt(System.Text.Encoding.UTF8.GetBytes(contentsCopy),
                                System.Text.Encoding.ASCII.GetString (customer.AKey),
                                result.Salt.ToString()
                            );
            }

            // The Update activity is added before the save so that it commits in the same
            // SaveChangesAsync as the plan changes.
            _adminActivityFactory.Create(db, result, ActivityType.Updated);

            // SaveChangesAsync returns the number of state entries written, including the activity
            // record, and this is sent back to the caller as Changes.
            var changes = await db.SaveChangesAsync();

            // Caches are cleared only after the save succeeds, so the next load reads the
            // committed plan. The linking plan cache entry and the message generator entry
            // "ActionPlan::" plus the id, such as "ActionPlan::15", are both dropped.
            _linkingCacheClient.ActionPlans.ClearById(session.TenantId, session.CustomerId, result.Id);
            _messageGenerator.ClearCacheEntry(session.TenantId, "ActionPlan::" + result.Id.ToString());

            return new OkObjectResult(new GenericUpdateResponse()
            {
                Id = result.Id,
                Changes = changes
            });
        }

        /// <summary>
        ///     Update an Action Trigger
        /// </summary>
        /// 
        /// <remarks>
        ///     <br />Request Properties
        ///     <table class="remarksTable">
        ///         <thead>
        ///             <tr class="remarksTable_TrHead">
        ///                 <th class="remarksTable_TrHead_Th" colspan="1">Name</th>
        ///                 <th class="remarksTable_TrHead_Th">Data Type</th>
        ///                 <th class="remarksTable_TrHead_Th">Remarks</th>
        ///             </tr>
        ///         </thead>
        ///         <tbody class="remarksTable_TBody">
        ///             <tr>
        ///                 <td><code>PartitionId</code></td>
        ///                 <td>int</td>
        ///                  <td>Update required; partition id</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>TriggerType</code></td>
        ///                 <td>string</td>
        ///                  <td>Update required; type of trigger</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>Name</code></td>
        ///                 <td>string</td>
        ///                  <td>Update name of trigger</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>FloorId</code></td>
        ///                 <td>int</td>
        ///                  <td>Update id of floor</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>DoorId</code></td>
        ///                 <td>int</td>
        ///                  <td>Update id of door</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>PanelId</code></td>
        ///                 <td>int</td>
        ///                  <td>Update id of hardware panel</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>ReaderId</code></td>
        ///                 <td>int</td>
        ///                  <td>Update id of reader</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>InputId</code></td>
        ///                 <td>int</td>
        ///                  <td>Update id of input point</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>OutputId</code></td>
        ///                 <td>int</td>
        ///                  <td>Update id of output point</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>StartTime</code></td>
        ///                 <td>string</td>
        ///                  <td>Update crontab daytime to execute plan, 24 hour clock, 0 - 23</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>EndTime</code></td>
        ///                 <td>string</td>
        ///                  <td>Update end time, if appilcable</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>AllowedDrift</code></td>
        ///                 <td>string</td>
        ///                  <td>Update allowed drift</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>ActionPlanId</code></td>
        ///                 <td>int</td>
        ///                  <td>Update required; id of ActionPlan to execute when criteria is met</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>State</code></td>
        ///                 <td>int?</td>
        ///                  <td>Update required; state of input/output to be met, if applicable; use 0 deactivated, 1 Activated, 2 = battery low  (alarms only), 3 = tripped (alarms only)</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>Logging</code></td>
        ///                 <td>boolean</td>
        ///                  <td>Enable logging results - Use with caution!</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>Days</code></td>
        ///                 <td>string</td>
        ///                  <td>Update days of week to execute plan, comma separated, Monday = 0, Sunday = 6, 1,2,3,4,5,6,0 or null signifies all days</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>Interval</code></td>
        ///                 <td>int?</td>
        ///                  <td>Update interval between executions, in seconds</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>TimeZone</code></td>
        ///                  <td>string</td>
        ///                  <td>Update time zone to utilize as reference for Start Time</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>WebRoute</code></td>
        ///                  <td>string</td>
        ///                  <td>Update for Webhook trigger only: route to use when triggered from the web</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>WebMethod</code></td>
        ///                  <td>string</td>
        ///                  <td>Update for Webhook trigger only: http method required to trigger this endpoint</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>WebAllowList</code></td>
        ///                  <td>string</td>
        ///                  <td>Update for Webhook trigger only: comma separated list of IPV4 addresses allowed to access this endpoint, leave null to allow all</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>WebAuthType</code></td>
        ///                  <td>string</td>
        ///                  <td>Update for Webhook trigger only: none|authorization_header|header|query_string|path</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>WebAuthKey</code></td>
        ///                  <td>string</td>
        ///                  <td>Update for Webhook trigger only: authorization header scheme, name of header, name of query parameter, or route token name accordingly</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>WebAuthValue</code></td>
        ///                  <td>string</td>
        ///                  <td>Update for Webhook trigger only: none, authorization header secret, header secret, query string secret, or route token value accordingly</td>
        ///             </tr>
        ///         </tbody>
        ///     </table> 
        ///     <br />
        /// </remarks>
        /// 
        /// <response code="200">If the entity was updated successfully</response>
        /// <response code="400">If there were validation errors</response>
        /// <param name="id">The id of the entity</param>
        /// <param name="request">The update request</param>
        /// <returns>The result of the action</returns>
        [ActionPlanFeature]
        [HttpPut("/api/Triggers/{id}")]
        [RequiresAccessToAnyPartition(Permissions.Edit_ActionTriggers)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateActionTrigger([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Same cloud license gate as the other write endpoints, resolved for the session's
            // customer. It runs before the trigger is loaded or bound.
            var customer = await db.Customers.Where(e => e.Id == session.CustomerId).FirstOrDefaultAsync();
            var license = await _licenseDirector.GetLicense(session.TenantId, customer);
            if (license is CloudLicenseInfo)
            {
                var cloudLicense = license as CloudLicenseInfo;
                if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
                else if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
                else if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
            }

            // Triggers carry no soft-delete filter. The trigger must belong to the session's
            // customer and pass EditTriggers, or the method returns 404.
            var result = await db.ActionPlanTriggers
                .BindCustomer(session.CustomerId)
                .FilterActorByPermission(session, Permissions.Edit_ActionTriggers)
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError("id", id);

            // Captured before binding because Bind may change TriggerType, and the cache for the
            // old type must also be cleared after the save.
            var origTriggerType = result.TriggerType;

            // Binds the request's properties onto the tracked trigger. All validation below runs
            // on the bound values, and any early return leaves those changes unsaved because
            // SaveChangesAsync is never reached.
            await ModelBinder.ModelBinder.Bind(result, request.Properties, db);

            // A new partition must not be soft-deleted and must allow EditTriggers.
            if (request.Properties.Any(e => e.Name == nameof(result.PartitionId)))
            {
                var partition = await db.Partitions
                    .FilterSoftDeleted()
                    .FilterPartitionByPermission(session, Permissions.Edit_ActionTriggers)
                    .FirstOrDefaultAsync(e => e.Id == result.PartitionId);

                if (partition == null)
                    return ReturnNotFoundError("PartitionId", result.PartitionId);
            }

            // A new plan must not be soft-deleted, must belong to the session's customer and must
            // pass ViewActionPlans together with EditTriggers.
            if (request.Properties.Any(e => e.Name == nameof(result.ActionPlanId)))
            {
                var actionPlan = await db.ActionPlans
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.View_ActionPlans, Permissions.Edit_ActionTriggers)
                    .Where(a => a.Id == result.ActionPlanId)
                    .BindCustomer(session.CustomerId)
                    .FirstOrDefaultAsync();

                if (actionPlan == null)
                    return ReturnNotFoundError("ActionPlanId", result.ActionPlanId);
            }

            // Validation of Inputs
            if (result.TriggerType == ACETriggerType.Web)
            {
                // The route is trimmed and one leading slash is removed before validation, so "
                // /doors/open " is stored as "doors/open". Only one slash is removed, so "//x"
                // becomes "/x" and still passes the character check.
                result.WebRoute = result.WebRoute?.Trim();
                if (result.WebRoute?.StartsWith("/") == true)
                    result.WebRoute = result.WebRoute.Substring(1);

                // Routes that are null or empty, longer than 100 characters or contain a forbidden
                // character are rejected, and the error is attached to WebRoute.
                var routeValidation = ValidateWebRoute(result.WebRoute);
                if (routeValidation != null)
                    return await ReturnValidationError(request, routeValidation);

                // Every auth type other than None and Session (the signed-in administrator) needs
                // both a key and a value. A null auth type on a Web trigger equals neither of those
                // two, so it also needs both.
                if (result.WebAuthType != WebAuthType.None && result.WebAuthType != WebAuthType.Session)
                {
                    if (String.IsNullOrEmpty(result.WebAuthKey))
                        return await ReturnValidationError(request, new ValidationResult(Validation.RequiredField, new string[] { "WebAuthKey" }));

                    if (String.IsNullOrEmpty(result.WebAuthValue))
                        return await ReturnValidationError(request, new ValidationResult(Validation.RequiredField, new string[] { "WebAuthValue" }));
                }

                // The uniqueness check compares routes in lower case and skips this trigger's own
                // row. Rebinding "Doors" to "doors" on the same trigger passes, but another Web
                // trigger that holds "DOORS" blocks the change. The query has no customer binding,
                // so the route is compared with every Web trigger in the database.
                var existing = await db.ActionPlanTriggers.Where(e => ((int)e.TriggerType == (int)ACETriggerType.Web) && (e.WebRoute.ToLower() == result.WebRoute.ToLower()) && (e.Id != result.Id)).FirstOrDefaultAsync();
                if (existing != null)
                    return await ReturnValidationError(request, new ValidationResult(Validation.ActionTriggerRouteInUse, new string[] { "WebRoute" }));
            }

            // A Timer trigger must still have a StartTime after binding, whether it was already a
            // Timer or has just been switched to one.
            if (result.TriggerType == ACETriggerType.Timer && result.StartTime == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.ActionTriggerStartTimeRequired, new string[] { "StartTime" }));

            // Checks the bound device against EditTriggers together with the device type's view
            // permission. A trigger with a null DeviceId passes without any query.
            var validation = await ValidateDevice(session, db, result, Permissions.Edit_ActionTriggers);
            if (validation != null)
                return await ReturnValidationError(request, validation);

            // The activity and the trigger changes commit together in one save. Caches and timer
            // tasks are touched only once that save has succeeded.
            _adminActivityFactory.Create(db, result, ActivityType.Updated);
            await db.SaveChangesAsync();

            // The new type's cache is always cleared, and the old type's as well when the type
            // changed. For example, switching a trigger from Door to Input clears both the door
            // and the input trigger caches.
            var cacheToClear = new List<ACETriggerType>() { result.TriggerType };

            if (origTriggerType != result.TriggerType)
                cacheToClear.Add(origTriggerType);

            // Each clear covers the whole tenant for one trigger type, not a single trigger, so
            // every trigger of that type is reloaded on next use.
            foreach (var tt in cacheToClear)
                switch (tt)
                {
                    case ACETriggerType.Floor:
                        _linkingCacheClient.Triggers.ClearAllFloor(session.TenantId);
                        break;

                    case ACETriggerType.Panel:
                        _linkingCacheClient.Triggers.ClearAllPanel(session.TenantId);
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

                    case ACETriggerType.Timer:
                        // The timer task for this trigger is cancelled whenever either the new or
                        // the old type is Timer. It is scheduled again only when the trigger is
                        // still a Timer, is not disabled and has both StartHour and StartMinute. A
                        // timer that was disabled or changed to another type therefore stays
                        // unscheduled.
                        _taskManager.Cancel(session.TenantId.ToString() + "::" + result.Id.ToString());
                        if (result.TriggerType == ACETriggerType.Timer)
                            if (!result.Disabled && result.StartHour != null && result.StartMinute != null)
                                _timerScheduler.Schedule(session.TenantId, result);

                        break;

                    case ACETriggerType.Web:
                        _linkingCacheClient.Triggers.ClearAllWeb(session.TenantId);
                        break;

                    case ACETriggerType.CameraIntegrator:
                        _linkingCacheClient.Triggers.ClearAllCameraIntegrator(session.TenantId);
                        break;
                    case ACETriggerType.Camera:
                        _linkingCacheClient.Triggers.ClearAllCamera(session.TenantId);
                        break;               
                    case ACETriggerType.AlarmPanel:
                        _linkingCacheClient.Triggers.ClearAllAlarmPanel(session.TenantId);
                        break;       
                    case ACETriggerType.AlarmPartition:
                        _linkingCacheClient.Triggers.ClearAllAlarmPartition(session.TenantId);
                        break;
                    case ACETriggerType.AlarmZone:
                        _linkingCacheClient.Triggers.ClearAllAlarmZone(session.TenantId);
                        break;
                    case ACETriggerType.Alert:
                        _linkingCacheClient.Triggers.ClearAllAlert(session.TenantId);
                        break;
                }

            return new OkObjectResult(new GenericUpdateResponse() { Id = result.Id });
        }

        /// <summary>
        /// Delete an Action Plan
        /// </summary>
        /// <response code="200">If the entity was removed successfully</response>
        /// <response code="404">If the id was not found</response>
        /// <param name="id">The id of the entity to delete</param> 
        /// <returns>The result of the action</returns>
        [ActionPlanFeature]
        [HttpDelete("/api/ActionPlans/{id}")]
        [RequiresAccessToAnyPartition(Permissions.Delete_ActionPlans)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteActionPlan([FromRoute] int id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Plans that are already soft-deleted count as not found, so deleting the same plan
            // twice returns 404 the second time.
            var result = await db.ActionPlans
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Delete_ActionPlans)
                .Where(a => a.Id == id)
                .BindCustomer(session.CustomerId)
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError("id", id);

            // Any trigger that references this plan blocks the delete with
            // ActionPlanAssociatedToTrigger. Such triggers have to be deleted first, which
            // DeleteActionTrigger does by hard delete.
            var usedBy = db.ActionPlanTriggers.Where(e => e.ActionPlanId == result.Id).FirstOrDefault();
            if (usedBy != null)
                return await ReturnValidationError(id, new ValidationResult(Validation.ActionPlanAssociatedToTrigger));

            // This is a soft delete: only DeletedOn is set, in UTC from the time provider. The row
            // stays in place and FilterSoftDeleted hides it from every plan query in this
            // controller afterwards.
            result.DeletedOn = _timeProvider.UtcNow();

            _adminActivityFactory.Create(db, result, ActivityType.Deleted);
            await db.SaveChangesAsync();

            // The cached plan is cleared after the save, keyed by the plan's own CustomerId and
            // id.
            _linkingCacheClient.ActionPlans.ClearById(session.TenantId, result.CustomerId, result.Id);

            return new OkObjectResult(new GenericDeleteResponse() { Id = id });
        }

        /// <summary>
        ///     Delete an Action Trigger
        /// </summary>
        /// <response code="200">If the entity was removed successfully</response>
        /// <response code="404">If the id was not found</response>
        /// <param name="id">The id of the entity to delete</param>
        /// <returns>The result of the action</returns>
        [ActionPlanFeature]
        [HttpDelete("/api/Triggers/{id}")]
        [RequiresAccessToAnyPartition(Permissions.Delete_ActionTriggers)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteActionTrigger([FromRoute] int id)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Loads the trigger within the session's customer under DeleteTriggers; otherwise the
            // method returns 404.
            var result = await db.ActionPlanTriggers
                .BindCustomer(session.CustomerId)
                .FilterActorByPermission(session, Permissions.Delete_ActionTriggers)
                .Where(e => e.Id == id)
                .FirstOrDefaultAsync();

            if (result == null)
                return ReturnNotFoundError("id", id);

            // Triggers are hard-deleted: marking the entry Deleted removes the row on save, unlike
            // plans, which only get DeletedOn set.
            db.Entry(result).State = EntityState.Deleted;

            // The Delete activity is created from the loaded trigger before the save, so it
            // commits together with the row removal.
            _adminActivityFactory.Create(db, result, ActivityType.Deleted);
            await db.SaveChangesAsync();

            // TriggerType is read from the in-memory entity after the save. The entity still holds
            // the values loaded before the delete, so the right cache is chosen.
            switch (result.TriggerType)
            {
                case ACETriggerType.Floor:
                    _linkingCacheClient.Triggers.ClearAllFloor(session.TenantId);
                    break;

                case ACETriggerType.Panel:
                    _linkingCacheClient.Triggers.ClearAllPanel(session.TenantId);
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

                case ACETriggerType.Timer:
                    // A Timer trigger has no linking cache to clear. Its scheduled task, keyed by
                    // tenant id and trigger id joined with "::", is cancelled instead.
                    _taskManager.Cancel(session.TenantId.ToString() + "::" + result.Id.ToString());
                    break;

                case ACETriggerType.UserDb:
                    _linkingCacheClient.Triggers.ClearAllUserDb(session.TenantId);
                    break;

                case ACETriggerType.Web:
                    _linkingCacheClient.Triggers.ClearAllWeb(session.TenantId);
                    break;
                case ACETriggerType.CameraIntegrator:
                    _linkingCacheClient.Triggers.ClearAllCameraIntegrator(session.TenantId);
                    break;
                case ACETriggerType.Camera:
                    _linkingCacheClient.Triggers.ClearAllCamera(session.TenantId);
                    break;
                case ACETriggerType.AlarmPanel:
                    _linkingCacheClient.Triggers.ClearAllAlarmPanel(session.TenantId);
                    break;
                case ACETriggerType.AlarmPartition:
                    _linkingCacheClient.Triggers.ClearAllAlarmPartition(session.TenantId);
                    break;
                case ACETriggerType.AlarmZone:
                    _linkingCacheClient.Triggers.ClearAllAlarmZone(session.TenantId);
                    break;
                case ACETriggerType.Alert:
                    _linkingCacheClient.Triggers.ClearAllAlert(session.TenantId);
                    break;
            }

            return new OkObjectResult(new GenericDeleteResponse() { Id = id });
        }

        /// <summary>
        /// Returns null when the trigger's device is acceptable, or a ValidationResult naming the
        /// device type that was not found. Each case runs an existence query, usually reaching the
        /// device through its parent, with soft-delete filters and permission filters that combine
        /// the type's view permission with the caller's permission. Trigger types with no case,
        /// such as Timer or Web, always pass.
        /// </summary>
        private async Task<ValidationResult> ValidateDevice(HCCustomSession session, MainDatabaseContext db, ActionPlanTrigger trigger, Permissions permission)
        {
            // Triggers with no device skip every check, whatever their type.
            if (trigger.DeviceId == null)
                return null;

            switch (trigger.TriggerType)
            {
                case ACETriggerType.Door:
                    // Doors of every kind are searched, filtered by the door and hardware panel
                    // permission rules, with ViewDoors combined with the caller's permission.
                    var door = await db.AllDoors
                        .FilterSoftDeleted()
                        .FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors, permission)
                        .Where(e => e.Id == trigger.DeviceId)
                        .AnyAsync();

                    if (!door)
                        return new ValidationResult(Validation.DoorNotFound);
                    break;

                case ACETriggerType.Floor:
                    // Floors are reached through their elevators, so both the elevator and the
                    // floor must not be soft-deleted, and access is decided by the elevator
                    // filter.
                    var floor = await db.Elevators
                        .FilterSoftDeleted()
                        .FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators, permission)
                        .SelectMany(e => e.Floors)
                        .FilterSoftDeleted()
                        .Where(e => e.Id == trigger.DeviceId)
                        .AnyAsync();

                    if (!floor)
                        return new ValidationResult(Validation.FloorNotFound);
                    break;

                case ACETriggerType.Input:
                    // Inputs are configuration items on panels. The panel filters decide access,
                    // and the item id must equal DeviceId.
                    var input = await db.Panels
                        .FilterSoftDeleted()
                        .FilterActorByPermission(session, Permissions.View_Panels, permission)
                        .SelectMany(e => e.InputConfigurationItems)
                        .Where(e => e.Id == trigger.DeviceId)
                        .AnyAsync();

                    if (!input)
                        return new ValidationResult(Validation.InputNotFound);
                    break;

                case ACETriggerType.Output:
                    // Outputs are the relay configuration items on panels and are checked the same
                    // way as inputs.
                    var output = await db.Panels
                        .FilterSoftDeleted()
                        .FilterActorByPermission(session, Permissions.View_Panels, permission)
                        .SelectMany(e => e.RelayConfigurationItems)
                        .Where(e => e.Id == trigger.DeviceId)
                        .AnyAsync();

                    if (!output)
                        return new ValidationResult(Validation.OutputNotFound);
                    break;

                case ACETriggerType.Panel:
                    var panel = await db.Panels
                        .FilterSoftDeleted()
                        .FilterActorByPermission(session, Permissions.View_Panels, permission)
                        .Where(e => e.Id == trigger.DeviceId)
                        .AnyAsync();

                    if (!panel)
                        return new ValidationResult(Validation.PanelNotFound);
                    break;

                case ACETriggerType.Reader:
                    // The reader is first loaded without filters, only to read its parent panel's
                    // model, which decides which permission path is used below. An unknown id
                    // gives ReaderNotFound right away.
                    var reader = await db.Readers
                        .Include(e => e.ParentPanel)
                        .Where(e => e.Id == trigger.DeviceId)
                        .FirstOrDefaultAsync();

                    if (reader == null)
                        return new ValidationResult(Validation.ReaderNotFound);

                    // Readers on elevator panel models are checked with elevator reader
                    // permissions, and all other readers with door reader permissions. In both
                    // cases a reader that is soft-deleted or out of scope gives ReaderNotFound.
                    if (PanelModelHelpers.ELEVATOR_TYPES.Contains(reader.ParentPanel.PanelModel))
                    {
                        var elevatorReader = await db.Readers
                            .FilterSoftDeleted()
                            .FilterElevatorReaderByPermission(session, Permissions.View_Elevators, permission)
                            .Where(e => e.Id == trigger.DeviceId)
                            .AnyAsync();

                        if (!elevatorReader)
                            return new ValidationResult(Validation.ReaderNotFound);
                    }
                    else
                    {
                        var doorReader = await db.Readers
                            .FilterSoftDeleted()
                            .FilterDoorReaderByPermission(session, Permissions.View_Doors, permission)
                            .Where(e => e.Id == trigger.DeviceId)
                            .AnyAsync();

                        if (!doorReader)
                            return new ValidationResult(Validation.ReaderNotFound);
                    }
                    break;

                case ACETriggerType.AlarmPanel:
                    // Alarm panels are filtered by their site's partition and by their own id,
                    // both passed as explicit selectors together with ViewAlarmPanels and the
                    // caller's permission.
                    var alarmPanel = await db.AlarmPanels
                        .FilterSoftDeleted()
                        .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_AlarmPanels, permission)
                        .Where(e => e.Id == trigger.DeviceId)
                        .AnyAsync();

                    if (!alarmPanel)
                        return new ValidationResult("Alarm Panel Not Found");
                    break;

                case ACETriggerType.AlarmPartition:
                    // Alarm partitions and zones are searched through their alarm panel, so both
                    // the panel and the child must not be soft-deleted and the panel must be in
                    // scope.
                    var alarmPartition = await db.AlarmPanels
                        .FilterSoftDeleted()
                        .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_AlarmPanels, permission)
                        .SelectMany(e => e.AlarmPartitions)
                        .FilterSoftDeleted()
                        .Where(e => e.Id == trigger.DeviceId)
                        .AnyAsync();

                    if (!alarmPartition)
                        return new ValidationResult(Validation.AlarmPartitionNotFound);
                    break;

                case ACETriggerType.AlarmZone:
                    var alarmZone = await db.AlarmPanels
                        .FilterSoftDeleted()
                        .FilterActorByPermission(session, e => e.Site.PartitionId, e => e.Id, Permissions.View_AlarmPanels, permission)
                        .SelectMany(e => e.AlarmZones)
                        .FilterSoftDeleted()
                        .Where(e => e.Id == trigger.DeviceId)
                        .AnyAsync();

                    if (!alarmZone)
                        return new ValidationResult(Validation.AlarmZoneNotFound);
                    break;

                case ACETriggerType.CameraIntegrator:
                    // Camera integrators are filtered with ViewCameraIntegrators and must not be
                    // soft-deleted.
                    var cameraIntegrator = await db.CameraIntegrators
                        .FilterSoftDeleted()
                        .FilterActorByPermission(session, Permissions.View_Camera_Systems)
                        .Where(e => e.Id == trigger.DeviceId)
                        .AnyAsync();

                    if (!cameraIntegrator)
                        return new ValidationResult(Validation.CameraIntegratorNotFound);
                    break;

                case ACETriggerType.Camera:
                    // Cameras are reached through their integrator, so both the integrator and the
                    // camera must not be soft-deleted.
                    var camera = await db.CameraIntegrators
                        .FilterSoftDeleted()
                        .FilterActorByPermission(session, Permissions.View_Camera_Systems)
                        .SelectMany(e => e.Cameras)
                        .FilterSoftDeleted()
                        .Where(e => e.Id == trigger.DeviceId)
                        .AnyAsync();

                    if (!camera)
                        return new ValidationResult(Validation.CameraNotFound);
                    break;
            }

            // Reached when the device check succeeds, and for every trigger type that has no case
            // above.
            return null;
        }

        /// <summary>
        /// Checks a webhook route after the callers have trimmed it and removed one leading slash.
        /// Returns null when the route is acceptable, or a ValidationResult bound to the WebRoute
        /// field.
        /// </summary>
        private ValidationResult ValidateWebRoute(string route)
        {
            if (String.IsNullOrEmpty(route))
                return new ValidationResult(String.Format(Validation.AttributeRequired, "Web Route"), new string[] { "WebRoute" });

            // The limit is inclusive: a route of exactly 100 characters passes and one of 101
            // characters fails.
            if (route.Length > 100)
                return new ValidationResult(String.Format(Validation.AttributeStringLength, "Web Route", 100, ""), new string[] { "WebRoute" });

            // A route containing any of these characters is rejected. For example, "door/open?x"
            // fails on '?' and "v1.0/hook" fails on '.', while "door/open-1" passes.
            var forbiddenCharacters = new List<char>() { ':', '?', '&', '.', '@', '=' };
            if (forbiddenCharacters.Any(e => route.IndexOf(e) >= 0))
                return new ValidationResult(Validation.ActionTriggerWebRouteBadCharacters, new string[] { "WebRoute" });

            return null;
        }

        /// <summary>
        ///     Create an Action Plan
        /// </summary>
        /// <response code="200">If the entity was created successfully</response>
        /// <response code="400">If there were validation errors</response>
        /// <param name="request">The add request</param>
        /// <returns>The result of the action</returns>
        [ActionPlanFeature]
        [HttpPost("/api/ActionPlans")]
        [RequiresAccessToAnyPartition(Permissions.Add_ActionPlans)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 404)]
        public async Task<ActionResult<GenericAddResponse>> AddActionPlan([FromBody] AddActionPlanRequest request)
        {
            // Model annotation errors return before any database or license work is done.
            if (!ValidateModelState(out var result))
                return result;

            using var db = await GetDb();
            var session = await GetAdminSession();

            // The partition must not be soft-deleted and must allow CreateActionPlans, and its
            // Customer is loaded along with it.
            var partition = await db.Partitions
                .FilterSoftDeleted()
                .Include(e => e.Customer)
                .FilterPartitionByPermission(session, Permissions.Add_ActionPlans)
                .FirstOrDefaultAsync(e => e.Id == request.PartitionId);

            if (partition == null)
                return ReturnNotFoundError("PartitionId", request.PartitionId);

            // The license is resolved for the customer row that owns the chosen partition, using
            // the session's tenant.
            var customer = await db.Customers.Where(e => e.Id == partition.CustomerId).FirstOrDefaultAsync();
            var license = await _licenseDirector.GetLicense(session.TenantId, customer);
            if (license is CloudLicenseInfo)
            {
                var cloudLicense = license as CloudLicenseInfo;
                if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
                else if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
                else if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
            }

            // A new plan gets its salt at creation and no Contents. In this controller, content is
            // only set, parsed and encrypted through UpdateActionPlan. CustomerId comes from the
            // session, and CreatedOn is the current UTC time from the time provider.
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

            db.ActionPlans.Add(entity);

            // SaveLinked is awaited with the new plan and a Create activity. entity.Id is read
            // only after this call and the partition privilege step.
            await _adminActivityFactory.SaveLinked(db, entity, ActivityType.Added);

            // Hands the new plan, its partition, the CreateActionPlans permission and the
            // privilege cache to InclusivePartitionAdd, after the plan has been passed to
            // SaveLinked.
            await InclusivePrivilegesExtension.InclusivePartitionAdd(db, session, _privilegeCache, Permissions.Add_ActionPlans, entity.PartitionId, entity);

            return new OkObjectResult(new GenericAddResponse() { Id = entity.Id });
        }

        /// <summary>
        ///     Create an Action Trigger
        /// </summary>
        /// 
        /// <remarks>
        ///     <br />Request Properties
        ///     <table class="remarksTable">
        ///         <thead>
        ///             <tr class="remarksTable_TrHead">
        ///                 <th class="remarksTable_TrHead_Th" colspan="1">Name</th>
        ///                 <th class="remarksTable_TrHead_Th">Data Type</th>
        ///                 <th class="remarksTable_TrHead_Th">Remarks</th>
        ///             </tr>
        ///         </thead>
        ///         <tbody class="remarksTable_TBody">
        ///             <tr>
        ///                 <td><code>PartitionId</code></td>
        ///                 <td>int</td>
        ///                  <td>Supply required; partition id</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>TriggerType</code></td>
        ///                 <td>string</td>
        ///                  <td>Supply required; type of trigger Paceline, Floor, Panel, Door, Reader, Input, or Output</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>Name</code></td>
        ///                 <td>string</td>
        ///                  <td>Supply name of trigger</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>DoorId</code></td>
        ///                 <td>int</td>
        ///                  <td>Supply id of door</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>PanelId</code></td>
        ///                 <td>int</td>
        ///                  <td>Supply id of hardware panel, applicable to trigger types; Panel, Input, or Output</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>ReaderId</code></td>
        ///                 <td>int</td>
        ///                  <td>Supply id of reader, applicable to Paceline or Reader trigger types</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>InputId</code></td>
        ///                 <td>int</td>
        ///                  <td>Supply id of input point</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>OutputId</code></td>
        ///                 <td>int</td>
        ///                  <td>Supply id of output point</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>StartTime</code></td>
        ///                 <td>string</td>
        ///                  <td>Supply crontab daytime to execute plan, 24 hour clock,  0 - 23, only used with Timer trigger type</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>EndTime</code></td>
        ///                 <td>string</td>
        ///                  <td>Supply end time, if applicable</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>AllowedDrift</code></td>
        ///                 <td>string</td>
        ///                  <td>Supply allowed drift</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>ActionPlanId</code></td>
        ///                 <td>int</td>
        ///                  <td>Supply id of ActionPlan to execute when criteria is met</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>State</code></td>
        ///                 <td>int?</td>
        ///                  <td>Supply state of input/output when trigger event to be met, if applicable; use 0 deactivated, 1 Activated, 2 = battery low  (alarms only), 3 = tripped (alarms only)</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>Logging</code></td>
        ///                 <td>boolean</td>
        ///                  <td>Enable logging persisting ACE logs (for debugging/dev work) - use with caution!</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>Days</code></td>
        ///                 <td>string</td>
        ///                  <td>Supply days of week to execute plan, only used with Timer trigger type; comma separated, Monday = 0, Sunday = 6, 1,2,3,4,5,6,0 or null signifies all days</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>Interval</code></td>
        ///                 <td>int?</td>
        ///                  <td>Supply interval between executions, only used with Timer trigger type, in seconds</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>TimeZone</code></td>
        ///                  <td>string</td>
        ///                  <td>Supply time zone to utilize as reference for Start Time; only used with Timer trigger type, defaults to UTC</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>WebRoute</code></td>
        ///                  <td>string</td>
        ///                  <td>Supply for Webhook trigger only: route to use when triggered from the web</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>WebMethod</code></td>
        ///                  <td>string</td>
        ///                  <td>Supply for Webhook trigger only: http method required to trigger this endpoint</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>WebAllowList</code></td>
        ///                  <td>string</td>
        ///                  <td>Supply for Webhook trigger only: comma separated list of IPV4 addresses allowed to access this endpoint, leave null to allow all</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>WebAuthType</code></td>
        ///                  <td>string</td>
        ///                  <td>Supply for Webhook trigger only: none|authorization_header|header|query_string|path</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>WebAuthKey</code></td>
        ///                  <td>string</td>
        ///                  <td>Supply for Webhook trigger only: authorization header scheme, name of header, name of query parameter, or route token name accordingly</td>
        ///             </tr>
        ///             <tr>
        ///                 <td><code>WebAuthValue</code></td>
        ///                  <td>string</td>
        ///                  <td>Supply for Webhook trigger only: none, authorization header secret, header secret, query string secret, or route token value accordingly</td>
        ///             </tr>
        ///         </tbody>
        ///     </table> 
        ///     <br />
        /// </remarks>
        /// 
        /// <response code="200">If the entity was created successfully</response>
        /// <response code="400">If there were validation errors</response>
        /// <param name="request">The add request</param>
        /// <returns>The result of the action</returns>
        [ActionPlanFeature]
        [HttpPost("/api/Triggers")]
        [RequiresAccessToAnyPartition(Permissions.Add_ActionTriggers)]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(BaseResponse), 400)]
        public async Task<ActionResult<GenericAddResponse>> AddActionTrigger([FromBody] AddTriggerRequest request)
        {
            if (!ValidateModelState(out var result))
                return result;

            using var db = await GetDb();
            var session = await GetAdminSession();

            var customer = await db.Customers.Where(e => e.Id == session.CustomerId).FirstOrDefaultAsync();
            var license = await _licenseDirector.GetLicense(session.TenantId, customer);
            // Same cloud license gate, resolved for the session's customer, before any trigger
            // input is examined.
            if (license is CloudLicenseInfo)
            {
                var cloudLicense = license as CloudLicenseInfo;
                if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
                else if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
                else if (cloudLicense.SupportsActionPlans == true && cloudLicense.ACECardPaid == false && cloudLicense.Status == LicenseStatus.Expired)
                {
                    return await ReturnValidationError(request, new ValidationResult(Validation.LicenseExpiredACE));
                }
            }

            // A TriggerType of 0 is treated as not supplied and is rejected before the partition
            // and plan lookups.
            if (request.TriggerType == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.ActionTriggerTypeRequired, new string[] { "TriggerType" }));

            // The partition must not be soft-deleted and must allow AddTriggers, or the method
            // returns 404 for PartitionId.
            var partition = await db.Partitions
                .FilterSoftDeleted()
                .FilterPartitionByPermission(session, Permissions.Add_ActionTriggers)
                .FirstOrDefaultAsync(e => e.Id == request.PartitionId);

            if (partition == null)
                return ReturnNotFoundError("PartitionId", request.PartitionId);

            // The target plan must not be soft-deleted, must belong to the session's customer and
            // must pass ViewActionPlans together with AddTriggers; otherwise the method returns
            // 404 for ActionPlanId.
            var actionPlan = await db.ActionPlans
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.View_ActionPlans, Permissions.Add_ActionTriggers)
                .Where(a => a.Id == request.ActionPlanId)
                .BindCustomer(session.CustomerId)
                .FirstOrDefaultAsync();

            if (actionPlan == null)
                return ReturnNotFoundError("ActionPlanId", request.ActionPlanId);

            if (request.ActionPlanId == 0)
                return await ReturnValidationError(request, new ValidationResult(Validation.ActionTriggerPlanRequired, new string[] { "ActionPlanId" }));

            // Validation of Inputs
            if (request.TriggerType == ACETriggerType.Web)
            {
                // The normalized route is written back onto the request, so the trimmed form
                // without its leading slash is both validated and stored.
                request.WebRoute = request.WebRoute?.Trim();
                if (request.WebRoute?.StartsWith("/") == true)
                    request.WebRoute = request.WebRoute.Substring(1);

                var routeValidation = ValidateWebRoute(request.WebRoute);
                if (routeValidation != null)
                    return await ReturnValidationError(request, routeValidation);

                if (request.WebAuthType != WebAuthType.None && request.WebAuthType != WebAuthType.Session)
                {
                    if (String.IsNullOrEmpty(request.WebAuthKey))
                        return await ReturnValidationError(request, new ValidationResult(Validation.RequiredField, new string[] { "WebAuthKey" }));

                    if (String.IsNullOrEmpty(request.WebAuthValue))
                        return await ReturnValidationError(request, new ValidationResult(Validation.RequiredField, new string[] { "WebAuthValue" }));
                }

                // No id is excluded here, since the new trigger has no row yet. Matching is by
                // lower-cased route across every Web trigger in the database, so "Hooks/Door"
                // clashes with an existing "hooks/door".
                var existing = await db.ActionPlanTriggers.Where(e => ((int)e.TriggerType == (int)ACETriggerType.Web) && (e.WebRoute.ToLower() == request.WebRoute.ToLower())).FirstOrDefaultAsync();
                if (existing != null)
                    return await ReturnValidationError(request, new ValidationResult(Validation.ActionTriggerRouteInUse, new string[] { "WebRoute" }));
            }

            // Fields are kept or cleared by type. A Timer gets a null EndTime, an AllowedDrift
            // forced to 0, and keeps Interval and TimeZone. Other types keep EndTime, get null
            // Interval and TimeZone, and default AllowedDrift to 10 when it is not supplied. Web
            // fields survive only on Web triggers. For example, a Door trigger sent no
            // AllowedDrift gets 10, and a Timer sent 5 gets 0.
            var trigger = new ActionPlanTrigger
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
                EndTime = request.TriggerType != ACETriggerType.Timer ? request.EndTime : null,
                AllowedDrift = request.TriggerType == ACETriggerType.Timer ? 0 : (request.AllowedDrift ?? 10),
                Logging = request.Logging,
                Days = request.Days,
                Interval = request.TriggerType == ACETriggerType.Timer ? request.Interval : null,
                TimeZone = request.TriggerType == ACETriggerType.Timer ? request.TimeZone : null,
                WebRoute = request.TriggerType == ACETriggerType.Web ? request.WebRoute : null,
                WebMethod = request.TriggerType == ACETriggerType.Web ? request.WebMethod : null,
                WebAllowList = request.TriggerType == ACETriggerType.Web ? request.WebAllowList : null,
                WebAuthType = request.TriggerType == ACETriggerType.Web ? request.WebAuthType : null,
                WebAuthKey = request.TriggerType == ACETriggerType.Web ? request.WebAuthKey : null,
                WebAuthValue = request.TriggerType == ACETriggerType.Web ? request.WebAuthValue : null
            };

            // Device checks run before the trigger is added to the context, so a rejected trigger
            // is never tracked or saved.
            var validation = await ValidateDevice(session, db, trigger, Permissions.Add_ActionTriggers);
            if (validation != null)
                return await ReturnValidationError(request, validation);

            db.ActionPlanTriggers.Add(trigger);

            // SaveLinked is awaited with the trigger and its Create activity, and cache clears
            // follow it.
            await _adminActivityFactory.SaveLinked(db, trigger, ActivityType.Added);

            // Only the new trigger's type is cleared, since a newly created trigger has no earlier
            // type.
            switch (trigger.TriggerType)
            {
                case ACETriggerType.Floor:
                    _linkingCacheClient.Triggers.ClearAllFloor(session.TenantId);
                    break;

                case ACETriggerType.Panel:
                    _linkingCacheClient.Triggers.ClearAllPanel(session.TenantId);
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

                case ACETriggerType.Timer:
                    // A new Timer is scheduled only when StartHour and StartMinute are both set.
                    // Otherwise it is saved but not scheduled.
                    if (trigger.StartHour != null && trigger.StartMinute != null)
                        _timerScheduler.Schedule(session.TenantId, trigger);
                    break;

                case ACETriggerType.Web:
                    _linkingCacheClient.Triggers.ClearAllWeb(session.TenantId);
                    break;

                case ACETriggerType.AlarmZone:
                    _linkingCacheClient.Triggers.ClearAllAlarmZone(session.TenantId);
                    break;
                case ACETriggerType.AlarmPartition:
                    _linkingCacheClient.Triggers.ClearAllAlarmPartition(session.TenantId);
                    break;
                case ACETriggerType.AlarmPanel:
                    _linkingCacheClient.Triggers.ClearAllAlarmPanel(session.TenantId);
                    break;
                case ACETriggerType.CameraIntegrator:
                    _linkingCacheClient.Triggers.ClearAllCameraIntegrator(session.TenantId);
                    break;
                case ACETriggerType.Camera:
                    _linkingCacheClient.Triggers.ClearAllCamera(session.TenantId);
                    break;
                case ACETriggerType.Alert:
                    _linkingCacheClient.Triggers.ClearAllAlert(session.TenantId);
                    break;
            }

            // trigger.Id is read after SaveLinked has been awaited.
            return new OkObjectResult(new GenericAddResponse() { Id = trigger.Id });
        }

        /// <summary>
        /// Query Action Plans by partition id
        /// </summary>
        /// <response code="200">Returns the list of Action Plans</response>
        /// <response code="404">No content found for the Id specified</response>
        /// <param name="ct">Cancellation Token</param>
        /// <param name="request">Action Plan listing parameters</param>
        /// <param name="permission">Optional permission requirement</param>
        [ActionPlanFeature]
        [HttpGet("/api/ActionPlans")]
        [HttpGet("/api/ActionPlans/ByPrivilege/{permission}")]
        public async Task<ActionResult<GenericPagedResponse<ActionPlan>>> QueryActionPlans([FromQuery] ListActionPlanRequest request, [FromRoute] Permissions? permission = null, CancellationToken ct = default(CancellationToken))
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The optional permission route segment becomes the first permission given to the
            // filter, with ViewActionPlans as the second; without the segment, both are
            // ViewActionPlans. Soft-deleted plans are excluded.
            var query = db.ActionPlans
                .BindCustomer(session.CustomerId)
                .FilterActorByPermission(session, permission ?? Permissions.View_ActionPlans, Permissions.View_ActionPlans)
                .FilterSoftDeleted();

            // GenericPagedResponse.Create applies the request's paging parameters to the composed
            // query and honors the cancellation token.
            var rows = await DefaultPagedResponse(query, request, ct);
            return new OkObjectResult(rows);
        }

        /// <summary>
        /// Query Action Triggers, optionally filtered by partition id
        /// </summary>
        /// <response code="200">Returns the list of Action Triggers</response>
        /// <response code="404">No content found for the Id specified</response>
        /// <param name="ct">Cancellation Token</param>
        /// <param name="request">Generic paging paramaters</param>
        /// <param name="partitionId">Optional filter by partitionId</param>
        /// <param name="permission">Optional permission requirement</param>
        [ActionPlanFeature]
        [HttpGet("/api/Triggers")]
        [HttpGet("/api/Triggers/ByPrivilege/{permission}")]
        [HttpGet("/api/ActionTriggers")]
        [HttpGet("/api/ActionTriggers/ByPrivilege/{permission}")]
        [RequiresAccessToAnyPartition(Permissions.View_ActionTriggers)]
        public async Task<ActionResult<GenericPagedResponse<TriggerResult>>> QueryActionTriggers([FromQuery] GenericPagedRequest<TriggerResult> request, [FromRoute] Permissions? permission = null, [FromQuery] int? partitionId = null, CancellationToken ct = default(CancellationToken))
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // The permission route segment, when present, replaces ViewTriggers in the filter; the
            // query is bound to the session's customer.
            var permQuery = db.ActionPlanTriggers
                  .BindCustomer(session.CustomerId)
                .FilterActorByPermission(session, permission ?? Permissions.View_ActionTriggers);

            // Each trigger is projected into a TriggerResult inside the query, so the partition
            // filter and the paging below work on the projected shape.
            IQueryable<TriggerResult> query = from triggers in permQuery
                                              select new TriggerResult(triggers);

            // A partitionId that is absent, zero or negative applies no partition filter. For
            // example, partitionId=3 keeps only partition 3, while partitionId=0 returns every
            // trigger the admin may view.
            var partition = partitionId.GetValueOrDefault();
            if (partition > 0)
            {
                query = query.Where(e => e.PartitionId == partition);
            }

            // Paging runs over the filtered, projected query, and the cancellation token is passed
            // through.
            var rows = await DefaultPagedResponse(query, request, ct);
            return new OkObjectResult(rows);
        }
    }
}
