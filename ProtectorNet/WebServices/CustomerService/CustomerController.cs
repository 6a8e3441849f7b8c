/*
 * Serves a tenant's customer settings, e-mail template saves, panel-change clearing and system
 * overview trees over HTTP. Every action first opens the tenant database through GetDb and reads
 * the caller's HCCustomSession, whose TenantId and CustomerId scope all reads and writes. A
 * settings update normalizes and checks selected request properties, resets the tenant's
 * notification purge schedule, then hands the properties to ModelBinder, validates and saves.
 * GetOverview gathers every online panel, Engage lock and lockset integration device into one
 * upper-case identifier list, then picks a private builder by mode. Each builder narrows sites by
 * permission and partition, drops rows the session may not see, and folds the rest into a
 * StatusTree of site, panel and device nodes.
 */
using ProtectorNet.Locksets.Schlage.Common;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.ByteTable;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Database.SQL;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Email;
using ProtectorNet.EmailConfig;
using ProtectorNet.Email.Template;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using LinqKit;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Lockset.Schlage;
using ProtectorNet.Notifications.Helpers;
using ProtectorNet.STID.Server;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebServices.CustomerService
{
    /// <summary>
    /// Relies on SydeRo for GetDb, GetAdminSession, the validation helpers and the shared
    /// configuration and activity services. The fields below hold the extra services that the
    /// settings, template, change-tracker and overview actions call.
    /// </summary>
    public class CustomerController : SydeRo
    {
        /// <summary>
        /// Injected references set once in the constructor. ASP.NET Core activates a controller per
        /// request, so these references live as long as that request's controller instance.
        /// </summary>
        private readonly ILicenseDirector _licenseDirector;
        private readonly IByteTableDirector _byteTableDirector;
        private readonly IPanelStateManager _panelStateManager;
        private readonly WebServerOptions _webServerOptions;
        private readonly IPanelChangeTracker _panelChangeTracker;
        private readonly IDatabaseOperations _databaseOperations;
        private readonly IPanelModelManager _panelModelManager;
        private readonly IEmailConfigManager _emailConfigManager;
        private readonly IStatusTracker _statusTracker;
        private readonly IEngageLink _engageLink;
        private readonly ITimerScheduler _scheduler;
        /// <summary>
        /// _notificationPurger and _stidServer are taken as concrete types. UpdateCustomerSettings
        /// uses them to reschedule purging and to push STID credentials as soon as the matching
        /// properties arrive.
        /// </summary>
        private readonly NotificationPurger _notificationPurger;
        private readonly TenantSTidServer _stidServer;
        private readonly IEmailTemplateManager _emailTemplateManager;

        /// <summary>
        /// Five parameters go straight to SydeRo, and the members used below such as
        /// _multiTenantConfigurationManager and _adminActivityFactory come from there. Every other
        /// parameter is stored in a field of this class.
        /// </summary>
        public CustomerController(
            IEngageLink engageLink,
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            IPanelModelManager panelModelManager,
            IDatabaseOperations databaseOperations,
            IPanelChangeTracker panelChangeTracker,
            WebServerOptions webServerOptions,
            ILicenseDirector licenseDirector,
            IEmailConfigManager emailConfigManager,
            IByteTableDirector byteTableDirector,
            IPanelStateManager panelStateManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IStatusTracker statusTracker,
            IPrivilegeCache privilegeCache,
            ITimerScheduler scheduler,
            NotificationPurger notificationPurger,
            TenantSTidServer stidServer,
            IEmailTemplateManager emailTemplateManager)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _licenseDirector = licenseDirector;
            _panelStateManager = panelStateManager;
            _webServerOptions = webServerOptions;
            _panelChangeTracker = panelChangeTracker;
            _databaseOperations = databaseOperations;
            _panelModelManager = panelModelManager;
            _statusTracker = statusTracker;
            _emailConfigManager = emailConfigManager;
            _byteTableDirector = byteTableDirector;
            _engageLink = engageLink;
            _scheduler = scheduler;
            _notificationPurger = notificationPurger;
            _stidServer = stidServer;
            _emailTemplateManager = emailTemplateManager;
        }

        /// <summary>
        /// Gets the current settings for the Customer.
        /// </summary>
        /// <response code="200">Returns the current settings for the Customer.</response>
        /// <response code="500">Internal Server Error.</response>
        [RequiresAccessToAnyPartition(Permissions.Manage_Customer)]
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [HttpGet("/api/Customer")]
        public async Task<ActionResult<GetConfigurationResponse>> GetConfiguration()
        {
            // The customer is found by the session's CustomerId, not by any request value, so
            // callers always read the settings of the customer they are signed in as.
            using (var db = await GetDb())
            {
                HCCustomSession session = await GetAdminSession();
                // EmailConfiguration and LDAPCredentialConfigurationItems are included because
                // GetConfigurationResponse is built from this entity after the query, and this
                // query loads those navigation properties only through the includes.
                Customer customer = await db.Customers.Include(a => a.EmailConfiguration)
                    .Include(a => a.LDAPCredentialConfigurationItems)
                    .Where(a => a.Id == session.CustomerId)
                    .FirstOrDefaultAsync();

                //This would mean that the database had an invalid Customer ID in it.
                if (customer == null) return ReturnNotFoundError(nameof(session.CustomerId), session.CustomerId);
                
                var licInfo = await _licenseDirector.GetLicense(session.TenantId, customer, false);

                //Return our result
                return new OkObjectResult(new GetConfigurationResponse(customer, _webServerOptions, false));
            }
        }   
        
        
        [HttpGet("/api/Customer/Info")]
        public async Task<ActionResult<GetInitialSettingsResponse>> GetDealerInfo()
        {
            // The reported version is read from the full name of the process entry assembly, so it
            // reflects the host executable rather than whichever assembly holds this controller.
            Assembly thisApp = Assembly.GetEntryAssembly();
            string version = new AssemblyName(thisApp.FullName).Version.ToString();

            // Outside multi-tenant mode the response carries only the version. The dealer contact
            // fields and the server address are filled only when MultiTenantMode is on.
            if (!_multiTenantConfigurationManager.MultiTenantMode) return new OkObjectResult(new GetInitialSettingsResponse(version));

            return new OkObjectResult(new GetInitialSettingsResponse(version)
            {
                MultiTenant = true,
                ServerAddress = _multiTenantConfigurationManager.ServerAddress,
                DealerName = _multiTenantConfigurationManager.DealerName,
                DealerEmail = _multiTenantConfigurationManager.DealerEmail,
                DealerPhone = _multiTenantConfigurationManager.DealerPhone,
                DealerSite = _multiTenantConfigurationManager.DealerSite,
            });
        }

        // ---- Email Template Actions ---- //
        [HttpGet("/api/Customer/Email/Templates")]
        public async Task<ActionResult> GetTemplates([FromQuery] TemplateType type)
        {
            // Templates are read through _emailTemplateManager, keyed by the session's TenantId
            // and the TemplateType given in the query string.
            using (var db = await GetDb())
            {
                HCCustomSession session = await GetAdminSession();
                
                var templates = await _emailTemplateManager.GetTemplates(session.TenantId, type);

                // Each template becomes a TemplateDTO with its CurrentSaveId and every save's
                // name, subject and body. This Select is lazy, so the projection runs when Ok's
                // result is serialized, not inside this block.
                var dtos = templates.Select(t => new TemplateDTO()
                {
                    Id = t.Id,
                    Name = t.Name,
                    Type = t.Type,
                    CurrentSaveId = t.CurrentSaveId,
                    Saves = t.Saves.Select(x => new SaveDTO()
                    {
                        Id = x.Id,
                        Name = x.Name,
                        Subject = x.Subject,
                        Body = x.Body
                    }).ToList()
                });
                
                
                return Ok(dtos);
            }
        }

        /// <summary>
        /// Looks up one template by route id within the session's tenant and wraps whatever the
        /// manager returns in GenericFindResponse.
        /// </summary>
        [HttpGet("/api/Customer/Email/Templates/{id}")]
        public async Task<ActionResult> GetTemplate(int id)
        {
            using (var db = await GetDb())
            {
                HCCustomSession session = await GetAdminSession();
                
                var template = await _emailTemplateManager.GetTemplate(session.TenantId, id);
                
                return Ok(new GenericFindResponse<EmailTemplate>(template));
            }
        }
        
        /// <summary>
        /// Clears pending panel changes for the session's customer. A route partition id clears
        /// that one partition; with no id, every partition the session may clear is cleared.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [RequiresAccessToAnyPartition(Permissions.Update_Panel)]
        [HttpPost("/api/ChangeTracker/Clear")]
        [HttpPost("/api/ChangeTracker/Clear/{partitionId}")]
        public async Task<IActionResult> Post([FromRoute] int? partitionId)
        {
            // The using declaration keeps the context open until the method returns, across every
            // ClearChanges await below.
            using var db = await GetDb();

            HCCustomSession session = await GetAdminSession();

            // With a route partition id the tracker is called once for that id, and the partition
            // list query below runs only on the route with no id.
            if (partitionId.HasValue)
            {
                await _panelChangeTracker.ClearChanges(session.TenantId, session.CustomerId, partitionId.Value);
            }
            else
            {
                // Soft-deleted partitions are skipped, and FilterPartitionByPermission keeps only
                // those where the session holds ClearPanelChanges. With no such partitions nothing
                // is cleared and the call still returns 200.
                var partitions = await db.Partitions
                    .FilterSoftDeleted()
                    .FilterPartitionByPermission(session, Permissions.Update_Panel)
                    .ToListAsync();
                
                // Partitions are cleared one after another, each await finishing before the next
                // starts. An exception from one partition stops the loop, and later partitions
                // stay uncleared.
                foreach (var part in partitions)
                    await _panelChangeTracker.ClearChanges(session.TenantId, session.CustomerId, part.Id);
            }

            return Ok();
        }
        
        
        /// <summary>
        /// Adds a new save to the template named by the route id. The body's Name, Subject and Body
        /// become the save, and the Id returned in GenericAddResponse comes from the save the
        /// manager hands back.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Email_Settings)]
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [HttpPost("/api/Customer/Email/Templates/{id}")]
        public async Task<ActionResult> AddSave([FromRoute] int id, [FromBody] SaveInfo request)
        {
            using (var db = await GetDb())
            {
                HCCustomSession session = await GetAdminSession();

                var save = new Save()
                {
                        Name = request.Name,
                        Subject = request.Subject,
                        Body = request.Body
                };

                // The Id is read from the manager's returned save, not from the locally built
                // object, because the local Save has no Id assigned.
                var newSave = await _emailTemplateManager.AddSave(session.TenantId, id, save);

                return Ok(new GenericAddResponse()
                {
                    Id = newSave.Id
                });
            }
        }

        /// <summary>
        /// Change the settings for the specified Customer
        /// </summary>
        /// <param name="id">Customer ID</param>
        /// <param name="request">Properties to modify</param>
        /// <response code="200">Returns the number of changes to the Customer that were made.</response>
        /// <response code="400">Validation of input failed.</response>
        /// <response code="500">Internal Server Error.</response>
        [RequiresAccessToAnyPartition(Permissions.Manage_Customer)]
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [ServiceReturnType(typeof(UpdateCustomerSettingsResponse))]
        [HttpPut("/api/Customer/{id}")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult<UpdateCustomerSettingsResponse>> UpdateCustomerSettings([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            //Get a connection to the DB
            using (var db = await GetDb())
            {
                //Get the session
                HCCustomSession session = await GetAdminSession();

                //Load the customer from the DB
                Customer result = await db.Customers.Include("EmailConfiguration")
                    .Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
                // A missing customer row is reported as a validation error on Id rather than as
                // not-found. The customer edited is always the session's, and the route id is only
                // echoed back in the response.
                if (result == null)
                    return await ReturnValidationError(request, new ValidationResult(Validation.CustomerNotFound, new[] { "Id" }));

                // A ServerAddress property clears every stored byte table for the tenant at once,
                // before any later check, binding or save. The clear therefore stands even if this
                // request is then rejected. The value is then trimmed in place, so the binder
                // receives it without surrounding whitespace.
                if (request.Properties.Any(e => e.Name == "ServerAddress"))
                {
                    await _byteTableDirector.ClearAllStoredTables(session.TenantId);
                    // FindIndex returns the first match only, so if ServerAddress appears more
                    // than once, the later entries are left untrimmed.
                    var serverIndex = Array.FindIndex(request.Properties, e => e.Name == "ServerAddress");
                    request.Properties[serverIndex].Value = request.Properties[serverIndex].Value.ToString().Trim();
                }

                if (request.Properties.Any(e => e.Name == "WebAddress"))
                {
                    var webAddress = request.Properties.FirstOrDefault(e => e.Name == "WebAddress")?.Value?.ToString();
                    if (!string.IsNullOrEmpty(webAddress))
                    {
                        var index = Array.FindIndex(request.Properties, e => e.Name == "WebAddress");

                        if (webAddress.StartsWith("http://"))
                            webAddress = webAddress.Replace("http://", "https://");

                        if (!webAddress.StartsWith("https://"))
                            webAddress = "https://" + webAddress;

                        // Only one trailing slash is removed, so a value ending in two slashes
                        // keeps one.
                        if (webAddress.EndsWith("/"))
                            webAddress = webAddress.Substring(0, webAddress.Length - 1);

                        request.Properties[index].Value = webAddress;
                    }
                }
                
                // AccountNumber is only checked here, not rewritten, and must parse as a 64-bit
                // integer. So 12345 passes, while 12a or a number beyond long's range returns a
                // validation error before anything is bound. The binder later stores the original
                // value.
                if (request.Properties.Any(e => e.Name == "AccountNumber"))
                {
                    var accountNumber = request.Properties.First(e => e.Name == "AccountNumber").Value.ToString();
                    if (!long.TryParse(accountNumber, out long acct))
                    {
                        return await ReturnValidationError(request, new ValidationResult(Validation.AccountNumberMustBeNumber, new List<string> { "AccountNumber" }));
                    }
                }

                // The STID access token goes to _stidServer as soon as the property is present.
                // This happens before binding, validation or saving, so a later rejection of the
                // request does not undo it.
                if (request.Properties.Any(e => e.Name == "StidAccessToken"))
                {
                    var val = request.Properties.First(e => e.Name == "StidAccessToken").Value.ToString();
                    _stidServer.UpdateCredentials(session.TenantId, val);
                }

                // days starts from the stored PurgeDay, or the enum's default when none is stored,
                // and a PurgeDay property replaces it. A member name or a number is accepted; a
                // string matching neither is returned as a validation error.
                DayOfWeekMultiSelection? days = result.PurgeDay.GetValueOrDefault();
                if (request.Properties.Any(e => e.Name == "PurgeDay"))
                {
                    var val = request.Properties.First(e => e.Name == "PurgeDay").Value.ToString();
                    if (!Enum.TryParse(val, out DayOfWeekMultiSelection parsedDays))
                        return await ReturnValidationError(request, new ValidationResult("Purge day is not valid.", new[] { "PurgeDay" }));
                    days = parsedDays;
                    // PurgeDay is written to the entity directly. The same property is still in
                    // request.Properties when the binder runs later.
                    result.PurgeDay = days;
                }
                
                // purgeTime starts from the stored value and, like purgeSetup below, is replaced
                // only when the request property parses as a DateTime. An unparsable value
                // silently keeps the stored one for the checks. These locals feed only the checks
                // and the schedule, never the entity.
                var purgeTime = result.PurgeTime;
                
                if (request.Properties.Any(e => e.Name == "PurgeTime") && DateTime.TryParse(request.Properties.First(e => e.Name == "PurgeTime").Value.ToString(), out DateTime newPurgeTime))
                    purgeTime = newPurgeTime;

                var purgeSetup = result.PurgeSetup;
                if (request.Properties.Any(e => e.Name == "PurgeSetup") && DateTime.TryParse(request.Properties.First(e => e.Name == "PurgeSetup").Value.ToString(), out DateTime newPurgeSetup))
                    purgeSetup = newPurgeSetup;

                // The request's IsPurgeNotificationEnabled value is cast directly to bool when
                // present; otherwise the stored flag is used. With purge enabled, a missing time,
                // setup or day rejects the whole request with the same message.
                var IsPurgeNotificationEnabled = request.Properties.Any(e => e.Name == "IsPurgeNotificationEnabled") ? (bool)request.Properties.First(e => e.Name == "IsPurgeNotificationEnabled").Value : result.IsPurgeNotificationEnabled;
                
                if (IsPurgeNotificationEnabled && purgeTime == null)
                    return await ReturnValidationError(request, new ValidationResult("Purge time must be specified if Auto Purge is enabled."));

                if (IsPurgeNotificationEnabled && purgeSetup == null)
                    return await ReturnValidationError(request, new ValidationResult("Purge time must be specified if Auto Purge is enabled."));

                if (IsPurgeNotificationEnabled && days == null)
                    return await ReturnValidationError(request, new ValidationResult("Purge time must be specified if Auto Purge is enabled."));

                
                // NotificationLimit is matched case-insensitively, unlike the other property
                // names. When a limit arrives and PurgeSetup has never been set, PurgeSetup is
                // stamped with the current UTC time; an existing PurgeSetup is kept. A PurgeSetup
                // sent in the same request is applied afterwards by the binder.
                if (request.Properties.Any(e => e.Name.ToLower() == "notificationlimit"))
                    if (!result.PurgeSetup.HasValue) // setting a limit from null to something else
                        result.PurgeSetup = DateTime.UtcNow;

                //Apply the changes
                try
                {
                    // ModelBinder writes the request properties onto the tracked customer. An
                    // InvalidPropertyValidationException becomes a validation error naming its
                    // members, and nothing is saved. After binding, the edit is logged and the
                    // entity is validated before SaveChangesAsync. Changes in the response is the
                    // count SaveChangesAsync returns for everything written through this context.
                    await ModelBinder.ModelBinder.Bind(result, request.Properties, db);
                }
                catch (InvalidPropertyValidationException ex)
                {
                    //Return the validation error for the target property of the update request
                    return await ReturnValidationError(request, new ValidationResult(ex.ValidationResult.ErrorMessage, ex.ValidationResult.MemberNames));
                }

                //Log the activity
                _adminActivityFactory.Create(db, result, ActivityType.Modified);

                //Ensure our model is valid
                if (Validate(result))
                {
                    //Save the changes
                    int changeCount = await db.SaveChangesAsync();

                    // Every saved update drops the tenant's purge schedule and registers it again
                    // from the resolved day and time when purge is enabled. So an update that
                    // only switches IsPurgeNotificationEnabled on reuses the stored PurgeDay and
                    // PurgeTime.
                    _notificationPurger.CancelTenantSchedule(session.TenantId);
                    if (IsPurgeNotificationEnabled && days.HasValue && purgeTime.HasValue)
                        _notificationPurger.UpdateTenantSchedule(session.TenantId, days.Value, purgeTime.Value);

                    //Return OK
                    return new OkObjectResult(new UpdateCustomerSettingsResponse { Changes = changeCount, Id = id });
                }

                //Otherwise we have validation errors
                return await ReturnValidationError(request, LastValidationResults.ToArray());
            }
        }
        
        
        /// <summary>
        /// The route id names the template and the body's Id names the save to overwrite. The
        /// response echoes the template id, not the save id.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Manage_Email_Settings)]
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [HttpPut("/api/Customer/Email/Templates/{id}")]
        public async Task<ActionResult> UpdateTemplate([FromRoute] int id, [FromBody] UpdateEmailTemplateRequest request)
        {
            using (var db = await GetDb())
            {
                HCCustomSession session = await GetAdminSession();

                var save = new Save()
                {
                    Id = request.Id,
                    Name = request.Name,
                    Subject = request.Subject,
                    Body = request.Body
                };
                
            
                await _emailTemplateManager.UpdateSave(session.TenantId, id, save);
            
                return Ok(new GenericUpdateResponse { Id = id});
            }
        }

        
        /// <summary>
        /// Before anything is deleted, the template is looked up among the session customer's own
        /// EmailTemplates. A template id outside that collection returns not-found on id, and the
        /// manager is not called.
        /// </summary>
        [HttpDelete("/api/Customer/Email/Templates/{id}/save/{saveId}")]
        [RequiresAccessToAnyPartition(Permissions.Manage_Email_Settings)]
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        public async Task<ActionResult> DeleteSave([FromRoute] int id, [FromRoute] int saveId)
        {
            using (var db = await GetDb())
            {
                HCCustomSession session = await GetAdminSession();

                Customer customer = await db.Customers.Include(x => x.EmailTemplates)
                    .Where(a => a.Id == session.CustomerId).SingleOrDefaultAsync();

                // The match runs in memory over the included templates. SingleOrDefault gives null
                // when none match and throws when more than one share the id.
                var template = customer.EmailTemplates.Where(x => x.Id == id).SingleOrDefault();

                if (template == null)
                {
                    return BaseController.ReturnNotFoundError(nameof(id), id);
                }

                // The response carries the Id of the save the manager reports as removed, not the
                // route saveId.
                var deletedSave = await _emailTemplateManager.RemoveSave(session.TenantId, id, saveId);

                return Ok(new GenericDeleteResponse()
                {
                    Id = deletedSave.Id
                });
            }
        }

        #region Overview Builders
        
        /// <summary>
        /// Builds a site, panel and input tree. Sites are narrowed to non-deleted ones the session
        /// holds the given permission on and, when partitionIds has entries, to those partitions; a
        /// null or empty list applies no partition filter. The surviving site ids drive a status
        /// query over the raw connection, and each returned row adds one input node.
        /// </summary>
        private async Task<StatusTree> BuildInputStatusQuery(MainDatabaseContext db, HttpRequest request,
            Permissions permission, IAdminSession session, List<string> onlineMac, List<int> partitionIds)
        {
            var siteQuery = db.Sites.FilterSoftDeleted().FilterActorByPermission(session, permission);
            if (partitionIds != null)
                if (partitionIds.Count > 0)
                    siteQuery = siteQuery.Where(e => partitionIds.Contains(e.PartitionId));

            // The site ids are materialized first so the raw status query receives a plain list.
            // With no visible sites, that list is empty.
            var siteIds = await siteQuery.Select(a => a.Id).ToListAsync();
            var results = await _databaseOperations.QueryAuxInputStatusEntries(db.Database.GetDbConnection(),
                siteIds);

            var statusTree = new StatusTree();

            foreach (var sNode in results)
            {
                // Each row is checked again per panel, requiring ListPanels and ViewSystemStatus
                // on the row's partition and panel. So a visible site can still end up showing
                // only some of its panels, or none.
                if (!session.HasPermission(sNode.PartitionId, sNode.PanelId, Permissions.View_Panels, Permissions.View_Status))
                    continue;

                //Get or create the Site node
                var siteNode = statusTree.Nodes.Where(a => a.Id == sNode.SiteId).FirstOrDefault();
                // Site nodes are found by a linear search of the tree's top level, so a site
                // appears once however many rows name it. Site nodes are never marked online.
                if (siteNode == null)
                {
                    siteNode = new StatusNode("Site", sNode.SiteId, sNode.SiteName, false, 0);
                    statusTree.Nodes.Add(siteNode);
                }

                // Online is decided by upper-casing the row's PanelStatusId and looking it up in
                // onlineMac, which GetOverview filled with upper-cased identifiers. For example, a
                // row id of 00a1b2 matches an entry 00A1B2.
                bool online = onlineMac.Contains(sNode.PanelStatusId.ToUpper());
                //Get or create the panel node

                var panelNode = siteNode.Nodes.Where(a => a.Id == sNode.PanelId).OfType<PanelStatusNode>()
                    .FirstOrDefault();
                if (panelNode == null)
                {
                    // The panel model is fetched only when a panel node is first created, so the
                    // lookup runs once per panel under each site rather than once per row.
                    var panelModel = await _panelModelManager.FindPanelModel(sNode.PanelModel);
                    panelNode = new PanelStatusNode("Panel", sNode.PanelId, sNode.PanelName,
                        panelModel.FirmwareDeviceType, sNode.FirmwareOutOfDate, online, sNode.PanelStatusId);
                    siteNode.Nodes.Add(panelNode);
                }

                //Get or create the Input node
                var inputNode = new StatusNode("Input", sNode.InputId, sNode.InputName, online, 0,
                    sNode.InputStatusId);
                // Input nodes are not de-duplicated, so every returned row adds a child. Each
                // input takes its panel's online flag and its own InputStatusId.
                panelNode.Nodes.Add(inputNode);
            }

            return statusTree;
        }

        /// <summary>
        /// Same shape as the input builder, but the rows come from QueryAuxOutputStatusEntries, and
        /// each row adds one output node under its panel.
        /// </summary>
        private async Task<StatusTree> BuildOutputStatusQuery(MainDatabaseContext db, HttpRequest request,
            Permissions permission, IAdminSession session, List<string> onlineMac, List<int> partitionIds)
        {
            var siteQuery = db.Sites.FilterSoftDeleted().FilterActorByPermission(session, permission);
            if (partitionIds != null)
                if (partitionIds.Count > 0)
                    siteQuery = siteQuery.Where(e => partitionIds.Contains(e.PartitionId));

            var siteIds = await siteQuery.Select(a => a.Id).ToListAsync();
            var results = await _databaseOperations.QueryAuxOutputStatusEntries(db.Database.GetDbConnection(),
                siteIds);

            var statusTree = new StatusTree();

            foreach (var sNode in results)
            {
                // Outputs are gated per panel with the same ListPanels and ViewSystemStatus check
                // as inputs, not per output.
                if (!session.HasPermission(sNode.PartitionId, sNode.PanelId, Permissions.View_Panels, Permissions.View_Status))
                    continue;

                //Get or create the Site node
                var siteNode = statusTree.Nodes.Where(a => a.Id == sNode.SiteId).FirstOrDefault();
                if (siteNode == null)
                {
                    siteNode = new StatusNode("Site", sNode.SiteId, sNode.SiteName, false, 0);
                    statusTree.Nodes.Add(siteNode);
                }

                // Online is shared by the panel and all its outputs and comes only from the
                // panel's status id being in onlineMac.
                bool online = onlineMac.Contains(sNode.PanelStatusId.ToUpper());
                //Get or create the panel node
                var panelNode = siteNode.Nodes.Where(a => a.Id == sNode.PanelId).OfType<PanelStatusNode>()
                    .FirstOrDefault();
                if (panelNode == null)
                {
                    var panelModel = await _panelModelManager.FindPanelModel(sNode.PanelModel);
                    panelNode = new PanelStatusNode("Panel", sNode.PanelId, sNode.PanelName,
                        panelModel.FirmwareDeviceType, sNode.FirmwareOutOfDate, online, sNode.PanelStatusId);
                    siteNode.Nodes.Add(panelNode);
                }

                //Get or create the Output node
                var OutputNode = new StatusNode("Output", sNode.OutputId, sNode.OutputName, online, 0,
                    sNode.OutputStatusId);
                // As with inputs, each row adds a new output node, with the OutputStatusId used as
                // its status id.
                panelNode.Nodes.Add(OutputNode);
            }

            return statusTree;
        }

        /// <summary>
        /// Builds a site, panel, elevator and floor tree. Rows are checked against the elevator,
        /// requiring ListElevators and ViewSystemStatus, rather than against the panel. Elevator
        /// nodes are get-or-create by ElevatorId under their panel, so each floor row adds only a
        /// floor node.
        /// </summary>
        private async Task<StatusTree> BuildFloorStatusQuery(MainDatabaseContext db, HttpRequest request,
            Permissions permission, IAdminSession session, List<string> onlineMac, List<int> partitionIds)
        {
            var siteQuery = db.Sites.FilterSoftDeleted().FilterActorByPermission(session, permission);
            if (partitionIds != null)
                if (partitionIds.Count > 0)
                    siteQuery = siteQuery.Where(e => partitionIds.Contains(e.PartitionId));

            var siteIds = await siteQuery.Select(a => a.Id).ToListAsync();

            var queryResults = await _databaseOperations.QueryFloorStatusEntries(db.Database.GetDbConnection(),
                siteIds);

            var statusTree = new StatusTree();

            foreach (var item in queryResults)
            {
                //Verify user has privilege
                if (!session.HasPermission(item.PartitionId, item.ElevatorId, Permissions.View_Elevators, Permissions.View_Status))
                    continue;

                //Load or create SiteStatusNode
                var siteNode = statusTree.Nodes.Where(a => a.Id == item.SiteId).FirstOrDefault();
                if (siteNode == null)
                {
                    siteNode = new StatusNode("Site", item.SiteId, item.SiteName, false, 0);
                    statusTree.Nodes.Add(siteNode);
                }

                // The panel's online flag is passed down unchanged to its elevators and floors.
                bool online = onlineMac.Contains(item.PanelStatusId.ToUpper());
                //Load or create PanelStatusNode
                var panelNode = siteNode.Nodes.Where(a => a.Id == item.PanelId).OfType<PanelStatusNode>()
                    .FirstOrDefault();
                if (panelNode == null)
                {
                    var panelModel = await _panelModelManager.FindPanelModel(item.PanelModel);
                    panelNode = new PanelStatusNode("Panel", item.PanelId, item.PanelName, panelModel.FirmwareDeviceType,
                        item.FirmwareOutOfDate, online, item.PanelStatusId);
                    siteNode.Nodes.Add(panelNode);
                }

                //Load or create ElevatorStatusNode
                var elevatorNode = panelNode.Nodes.Where(a => a.Id == item.ElevatorId).FirstOrDefault();
                if (elevatorNode == null)
                {
                    // The elevator carries the row's camera count in the position where site nodes
                    // pass 0, and it has no status id of its own.
                    elevatorNode = new StatusNode("Elevator", item.ElevatorId, item.ElevatorName, online, item.Cameras);
                    panelNode.Nodes.Add(elevatorNode);
                }

                //Create FloorStatusNode
                var floorNode = new StatusNode("Floor", item.FloorId, item.FloorName, online, 0, item.FloorStatusId);
                // Floors are never de-duplicated, so each row adds one floor under its elevator,
                // with FloorStatusId as its status id.
                elevatorNode.Nodes.Add(floorNode);
            }

            return statusTree;
        }

        /// <summary>
        /// Builds site, alarm panel, alarm partition and alarm zone nodes from entity queries
        /// rather than raw status rows. Every non-deleted RENBELIX alarm panel on a visible site yields
        /// one AlarmPanel node, whose status id is its IntegrationId. Beneath it go the enabled
        /// partitions and the distinct zones that the session may add or remove alarms on.
        /// </summary>
        private async Task<StatusTree> BuildAlarmPartitionQuery(MainDatabaseContext db, HttpRequest request,
            Permissions permission, IAdminSession session, List<string> onlineMac, List<int> partitionIds)
        {
            var siteQuery = db.Sites.FilterSoftDeleted().FilterActorByPermission(session, permission);
            if (partitionIds != null)
                if (partitionIds.Count > 0)
                    siteQuery = siteQuery.Where(e => partitionIds.Contains(e.PartitionId));

            var siteIds = await siteQuery.Select(a => a.Id).ToListAsync();

            var renbelixAlarmPanels = await db.RENBELIXAlarmPanels.FilterSoftDeleted().Where(p => siteIds.Contains(p.SiteId))
                .ToListAsync();

            var statusTree = new StatusTree();

            foreach (var alarmPanel in renbelixAlarmPanels)
            {
                // Get or create the SITE status node
                var siteNode = statusTree.Nodes.Where(a => a.Id == alarmPanel.SiteId).FirstOrDefault();
                if (siteNode == null)
                {
                    // When a site node is first created, the site's name is read with its own
                    // query against siteQuery. Single throws unless exactly one site matches.
                    siteNode = new StatusNode("Site", alarmPanel.SiteId, siteQuery.Where(s => s.Id == alarmPanel.SiteId).Select(s => s.Name).Single(), false, 0);
                    statusTree.Nodes.Add(siteNode);
                }

                // Get or create the ALARM PANEL status node
                var online = false; // not tracking these yet
                // Every alarm node built here, including partitions and zones, is sent with online
                // false.
                var alarmPanelNode = new StatusNode("AlarmPanel", alarmPanel.Id, alarmPanel.Name, online, 0, alarmPanel.IntegrationId);
                siteNode.Nodes.Add(alarmPanelNode);

                // Get or create the ALARM PARTITION status node
                var alarmPartitions = db.AlarmPartitions.FilterSoftDeleted()
                    .FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId,
                        e => e.Id, Permissions.View_AlarmPartitions, Permissions.Edit_AlarmPartitions)
                    .Include(e => e.PartitionZones)
                    .Where(p => alarmPanel.Id == p.AlarmPanelId && p.Enable);
                foreach (var alarmPartition in alarmPartitions)
                {
                    // The partition status id joins the panel's IntegrationId, a fixed tag and
                    // SystemIndex. For example, IntegrationId ABC with SystemIndex 2 gives
                    // ABC::AlarmPartition::2.
                    var statusId = alarmPanel.IntegrationId + "::AlarmPartition::" + alarmPartition.SystemIndex.ToString();
                    var alarmPartitionNode = new StatusNode("AlarmPartition", alarmPartition.Id, alarmPartition.Name, online, 0, statusId);
                    alarmPanelNode.Nodes.Add(alarmPartitionNode);

                    var zoneIds = alarmPartition.PartitionZones.Select(pz => pz.AlarmZoneId);
                }

                // Get the ALARM ZONE stuff for the status tree
                var alarmZones = db.AlarmPartitions.FilterSoftDeleted()
                    .FilterActorByPermission(session, e => e.AlarmPanel.Site.PartitionId,
                        e => e.Id, Permissions.View_AlarmPartitions, Permissions.Edit_AlarmPartitions)
                    .SelectMany(e => e.PartitionZones).Select(e => e.AlarmZone).Distinct().Where(p => alarmPanel.Id == p.AlarmPanelId);
                foreach (var alarmZone in alarmZones)
                {
                    // Zone status ids follow the partition pattern with an AlarmZone tag, so
                    // SystemIndex 5 on IntegrationId ABC gives ABC::AlarmZone::5.
                    var statusId = alarmPanel.IntegrationId + "::AlarmZone::" + alarmZone.SystemIndex.ToString();
                    var alarmZoneNode = new StatusNode("AlarmZone", alarmZone.Id, alarmZone.Name, online, 0, statusId);
                    alarmPanelNode.Nodes.Add(alarmZoneNode);
                }
                
            }

            return statusTree;
        }

        /// <summary>
        /// Maps a row's DoorType string onto the DoorType flags. Holding DoorType.All admits every
        /// row; MonitoredDoor, UnmanagedDoor and Door each need their own flag. A SchlageLock row
        /// counts as Door, so it passes whenever the Door flag is set, and any other string is
        /// rejected.
        /// </summary>
        private bool CheckDoorType(DoorType allowedTypes, string doorType)
        {
            if (allowedTypes.HasFlag(DoorType.All)) 
                return true;
            switch (doorType)
            {
                case nameof(MonitoredDoor):
                    return allowedTypes.HasFlag(DoorType.Monitored);
                case nameof(UnmanagedDoor):
                    return allowedTypes.HasFlag(DoorType.Unmanaged);
                case nameof(Door):
                    return allowedTypes.HasFlag(DoorType.Managed);
                case "SchlageLock":
                    return allowedTypes.HasFlag(DoorType.Managed);
            }

            return false;
        }
        
        /// <summary>
        /// Builds a flat tree in which door nodes sit directly under site nodes, with no panel
        /// level. A row is kept only if its type passes CheckDoorType and the session holds
        /// ManageAccessShort and ViewSystemStatus on the door. When requested, an unmanaged door is
        /// also kept only if it has a strike relay.
        /// </summary>
        private async Task<StatusTree> BuildDoorStatusQuery(MainDatabaseContext db, HttpRequest request, Permissions permission,
            IAdminSession session, DoorType types, bool onlyUnmanagedWithStrikes, List<string> onlineMac, List<int> partitionIds)
        {
            var siteQuery = db.Sites.FilterSoftDeleted().FilterActorByPermission(session, permission);
            if (partitionIds != null)
                if (partitionIds.Count > 0)
                    siteQuery = siteQuery.Where(e => partitionIds.Contains(e.PartitionId));

            var siteIds = await siteQuery.Select(a => a.Id).ToListAsync();


            var results = await _databaseOperations.QueryDoorStatusEntries(db.Database.GetDbConnection(), siteIds);
            var statusTree = new StatusTree();

            foreach (var item in results)
            {
                if (!CheckDoorType(types, item.DoorType))
                    continue;
                
                //Verify user has privilege
                if (!session.HasPermission(item.PartitionId, item.DoorId, Permissions.View_Doors, Permissions.View_Status))
                    continue;

                if (item.DoorType == nameof(UnmanagedDoor) && onlyUnmanagedWithStrikes)
                {
                    // For unmanaged doors, the panel door index is the last ::-separated part of
                    // DoorStatusId, so an id ending in ::3 gives 3. The door is kept only if some
                    // IORelayConfigurationItem on that panel with that DoorIndex is used as
                    // AccessControlDoor. If the last part is not an integer, the door is kept
                    // unchecked. Each checked door costs one query.
                    if (int.TryParse(item.DoorStatusId.Split("::").Last(), out var indexOnPanel))
                    {
                        var hasStrike = await db.IORelayConfigurationItems.AnyAsync(e =>
                            e.ParentPanelId == item.PanelId && e.DoorIndex == indexOnPanel &&
                            e.RelayUsageVal == (int)IORelayUsage.Door_Strike);
                        if (!hasStrike) continue;
                    }
                }

                //Load or create SiteStatusNode
                var siteNode = statusTree.Nodes.Where(a => a.Id == item.SiteId).FirstOrDefault();
                if (siteNode == null)
                {
                    siteNode = new StatusNode("Site", item.SiteId, item.SiteName, false, 0);
                    statusTree.Nodes.Add(siteNode);
                }

                // Each door is marked online from its panel's status id, since doors have no
                // connection entry of their own in onlineMac.
                bool online = onlineMac.Contains(item.PanelStatusId.ToUpper());
                // Live state comes from the status tracker as the door child of the row's panel at
                // DoorIndex. When nothing is tracked there or the entity is not a
                // DoorStatusEntity, State stays null; otherwise each state's inner Value is copied
                // into a plain dictionary.
                IStatusEntity status = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, item.PanelId, StatusEntityCategory.Door, item.DoorIndex);

                var doorStatus = status as DoorStatusEntity;
                var doorNode = new StatusNode(item.DoorType, item.DoorId, item.DoorName, online, item.Cameras, item.DoorStatusId)
                {
                    State = doorStatus?.States.ToDictionary(e => e.Key, e => e.Value.Value)
                };
                siteNode.Nodes.Add(doorNode);
            }

            return statusTree;
        }

        /// <summary>
        /// Builds the default overview. Doors go under their panel and floors under an elevator
        /// under their panel, followed by every remaining visible panel that has neither. Each
        /// panel node carries tracker state. Door and floor rows come from two raw queries over the
        /// same site ids, and unlike BuildDoorStatusQuery, no door type or strike filter is
        /// applied.
        /// </summary>
        private async Task<StatusTree> BuildDoorsAndFloorsStatusQuery(MainDatabaseContext db, HttpRequest request, Permissions permission,
            IAdminSession session, List<string> onlineMac, List<int> partitionIds)
        {
            var siteQuery = db.Sites.FilterSoftDeleted().FilterActorByPermission(session, permission);
            if (partitionIds != null)
                if (partitionIds.Count > 0)
                    siteQuery = siteQuery.Where(e => partitionIds.Contains(e.PartitionId));

            var siteIds = await siteQuery.Select(a => a.Id).ToListAsync();


            var results = await _databaseOperations.QueryDoorStatusEntries(db.Database.GetDbConnection(), siteIds);
            var fresults = await _databaseOperations.QueryFloorStatusEntries(db.Database.GetDbConnection(), siteIds);

            var statusTree = new StatusTree();

            foreach (var item in results)
            {
                //Verify user has privilege
                if (!session.HasPermission(item.PartitionId, item.DoorId, Permissions.View_Doors, Permissions.View_Status))
                    continue;

                //Load or create SiteStatusNode
                var siteNode = statusTree.Nodes.Where(a => a.Id == item.SiteId).FirstOrDefault();
                if (siteNode == null)
                {
                    siteNode = new StatusNode("Site", item.SiteId, item.SiteName, false, 0);
                    statusTree.Nodes.Add(siteNode);
                }

                bool online = onlineMac.Contains(item.PanelStatusId.ToUpper());
                //Load or create PanelStatusNode
                var panelNode = siteNode.Nodes.Where(a => a.Id == item.PanelId).OfType<PanelStatusNode>()
                    .FirstOrDefault();
                if (panelNode == null)
                {
                    var panelModel = await _panelModelManager.FindPanelModel(item.PanelModel);
                    // A panel model the manager cannot find gives FirmwareDeviceType.Unknown here
                    // rather than stopping the build.
                    var firmwareDeviceType = panelModel?.FirmwareDeviceType ?? FirmwareDeviceType.Unknown;
                    panelNode = new PanelStatusNode("Panel", item.PanelId, item.PanelName, firmwareDeviceType,
                        item.FirmwareOutOfDate, online, item.PanelStatusId);

                    // Panel state is read once, when the panel node is created, and later rows for
                    // the same panel reuse it.
                    PanelStatusEntity panelStatus = _statusTracker.Get(session.TenantId, StatusEntityCategory.Panel, item.PanelId) as PanelStatusEntity;
                    panelNode.State = panelStatus?.States.ToDictionary(e => e.Key, e => e.Value.Value);
                    
                    siteNode.Nodes.Add(panelNode);
                }

                //Create DoorStatusNode
                DoorStatusEntity status= _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, item.PanelId, StatusEntityCategory.Door, item.DoorIndex) as DoorStatusEntity;
                // The door's state is looked up by the tenant, its panel and DoorIndex. A
                // missing or differently typed entity leaves State null.
                var doorNode = new StatusNode(item.DoorType, item.DoorId, item.DoorName, online, item.Cameras, item.DoorStatusId)
                {
                    State = status?.States.ToDictionary(e => e.Key, e => e.Value.Value)
                };
                panelNode.Nodes.Add(doorNode);
            }

            // Floors reuse any panel node the door loop already created, so a panel with both
            // doors and elevators appears once, holding both kinds of children.
            foreach (var item in fresults)
            {
                //Verify user has privilege
                if (!session.HasPermission(item.PartitionId, item.ElevatorId, Permissions.View_Elevators, Permissions.View_Status))
                    continue;

                //Load or create SiteStatusNode
                var siteNode = statusTree.Nodes.Where(a => a.Id == item.SiteId).FirstOrDefault();
                if (siteNode == null)
                {
                    siteNode = new StatusNode("Site", item.SiteId, item.SiteName, false, 0);
                    statusTree.Nodes.Add(siteNode);
                }

                bool online = onlineMac.Contains(item.PanelStatusId.ToUpper());
                //Load or create PanelStatusNode
                var panelNode = siteNode.Nodes.Where(a => a.Id == item.PanelId).OfType<PanelStatusNode>()
                    .FirstOrDefault();
                if (panelNode == null)
                {
                    var panelModel = await _panelModelManager.FindPanelModel(item.PanelModel);
                    panelNode = new PanelStatusNode("Panel", item.PanelId, item.PanelName, panelModel.FirmwareDeviceType,
                        item.FirmwareOutOfDate, online, item.PanelStatusId);

                    PanelStatusEntity panelStatus = _statusTracker.Get(session.TenantId, StatusEntityCategory.Panel, item.PanelId) as PanelStatusEntity;
                    panelNode.State = panelStatus?.States.ToDictionary(e => e.Key, e => e.Value.Value);

                    siteNode.Nodes.Add(panelNode);
                }

                //Load or create ElevatorStatusNode
                var elevatorNode = panelNode.Nodes.Where(a => a.Id == item.ElevatorId).FirstOrDefault();
                if (elevatorNode == null)
                {
                    elevatorNode = new StatusNode("Elevator", item.ElevatorId, item.ElevatorName, online, item.Cameras);
                    panelNode.Nodes.Add(elevatorNode);
                }

                //Create FloorStatusNode
                var floorNode = new StatusNode("Floor", item.FloorId, item.FloorName, online, 0, item.FloorStatusId);
                elevatorNode.Nodes.Add(floorNode);
            }

            //Add the panels that have no doors or floors
            var panelIdsUsed = statusTree.Nodes.SelectMany(a => a.Nodes).Select(a => a.Id).ToList();
            // panelIdsUsed holds every second-level node id, meaning each panel already placed.
            // siteQuery is still a deferred query, so it runs again to fetch the non-deleted panels
            // of the visible sites that are not yet in the tree.
            var remainingPanels = await siteQuery.Include(a => a.Panels).ThenInclude(a => a.Site)
                .SelectMany(a => a.Panels).FilterSoftDeleted()
                .Where(a => !panelIdsUsed.Contains(a.Id))
                .ToListAsync();

            foreach (var panel in remainingPanels)
            {
                //Verify user has privilege
                if (!session.HasPermission(panel.PartitionId, panel.Id, Permissions.View_Panels, Permissions.View_Status))
                    continue;

                //Load or create SiteStatusNode
                var siteNode = statusTree.Nodes.Where(a => a.Id == panel.SiteId).FirstOrDefault();
                if (siteNode == null)
                {
                    siteNode = new StatusNode("Site", panel.SiteId, panel.Site.Name, false, 0);
                    statusTree.Nodes.Add(siteNode);
                }

                // These panels come from the entity rather than a status row, so PanelMacAddress
                // serves both as the online key and as the status id.
                bool online = panel.PanelMacAddress != null && onlineMac.Contains(panel.PanelMacAddress.ToUpper());
                //Load or create PanelStatusNode
                var panelNode = siteNode.Nodes.Where(a => a.Id == panel.Id).OfType<PanelStatusNode>()
                    .FirstOrDefault();
                if (panelNode == null)
                {
                    var panelModel = await _panelModelManager.FindPanelModel(panel.PanelModel);
                    panelNode = new PanelStatusNode("Panel", panel.Id, panel.Name, panelModel?.FirmwareDeviceType ?? FirmwareDeviceType.Unknown,
                        panel.FirmwareOutOfDate, online, panel.PanelMacAddress);

                    PanelStatusEntity panelStatus = _statusTracker.Get(session.TenantId, StatusEntityCategory.Panel, panel.Id) as PanelStatusEntity;
                    panelNode.State = panelStatus?.States.ToDictionary(e => e.Key, e => e.Value.Value);

                    siteNode.Nodes.Add(panelNode);
                }
            }

            return statusTree;
        }

        /// <summary>
        /// Builds one node per visible site, named the site name plus the partition name and
        /// ordered by partition name then site name, with installed, non-deleted panels beneath.
        /// One projected query fetches the panels, computes each online flag against onlineMac, and
        /// reads ExternalDeviceId for LocksetIntegrationGateway panels.
        /// </summary>
        private async Task<StatusTree> BuildPanelStatusQuery(MainDatabaseContext db, HttpRequest request,
            Permissions permission, IAdminSession session, List<string> onlineMac, List<(string engage, string serial)> onlineLockset, List<int> partitionIds)
        {
            var siteQuery = db.Sites.FilterActorByPermission(session, permission).FilterSoftDeleted();
            if (partitionIds != null && partitionIds.Count > 0)
                siteQuery = siteQuery.Where(a => partitionIds.Contains(a.PartitionId));

            var panels = await siteQuery
                .Select(a => new
                {
                    a.PartitionId, a.Id,
                    Name = a.Name + " - " + a.Partition.Name,
                    Type = "Site",
                    PartitionName = a.Partition.Name,
                    Nodes = a.Panels.Where(b => b.DeletedOn == null && b.Installed).Select(c =>
                        new
                        {
                            c.Id, c.Name, StatusId = c.PanelMacAddress,
                            ExternalDeviceId = c is LocksetIntegrationGateway ? ((LocksetIntegrationGateway)(object)c).ExternalDeviceId : null,
                            Type = "Panel", c.FirmwareOutOfDate, Online = onlineMac.Contains(c.PanelMacAddress.ToUpper()), c.PanelModel
                        }).ToList()
                })
                .OrderBy(a => a.PartitionName).ThenBy(a => a.Name).ToListAsync();

            var schlages = new List<SchlageLock>();

            // Schlage locks are loaded only if some panel's model is Engage-Gateway, ignoring
            // case. The list then holds every non-deleted lock in the database that has a gateway
            // serial and a DeviceType other than gwe, not only locks of the visible sites.
            if (panels.Any(p => p.Nodes.Any(n => n.PanelModel.Equals("Engage-Gateway", StringComparison.OrdinalIgnoreCase))))
                schlages = await db.SchlageLocks.FilterSoftDeleted().Where(d => d.DeviceType != "gwe" && !String.IsNullOrEmpty(d.GatewaySerialNumber)).ToListAsync();

            var lockIntegrationZones = new List<LocksetIntegrationDoor>();

            // Integration doors are loaded only when an Integration-Gateway model appears, again
            // across the whole database, keeping those with a parent external device id.
            if (panels.Any(p => p.Nodes.Any(n => n.PanelModel.Equals("Integration-Gateway", StringComparison.OrdinalIgnoreCase))))
                lockIntegrationZones = await db.LocksetIntegrationDoors.FilterSoftDeleted().Where(d => !String.IsNullOrEmpty(d.ParentExternalDeviceId)).ToListAsync();

            var statusTree = new StatusTree();

            foreach (var sNode in panels)
            {
                //Keep only the panels the user has privilege to view
                var visiblePanels = sNode.Nodes.Where(e => session.HasPermission(sNode.PartitionId, e.Id, Permissions.View_Panels, Permissions.View_Status));
                // Sites where no panel passes the ListPanels and ViewSystemStatus check are left
                // out entirely. The query groups panels per site, so each remaining site is
                // created exactly once without a lookup.
                if (visiblePanels.Count() == 0)
                    continue;

                //Create SiteStatusNode
                var siteNode = new StatusNode(sNode.Type, sNode.Id, sNode.Name, false, 0);
                statusTree.Nodes.Add(siteNode);

                foreach (var pNode in visiblePanels)
                {
                    var panelModel = await _panelModelManager.FindPanelModel(pNode.PanelModel);
                    // An unknown panel model falls back to FirmwareDeviceType.Unknown, and lock
                    // child nodes reuse the parent's value.
                    var firmwareDeviceType = panelModel?.FirmwareDeviceType ?? FirmwareDeviceType.Unknown;
                    //Create PanelStatusNode
                    var panelNode = new PanelStatusNode(pNode.Type, pNode.Id, pNode.Name, firmwareDeviceType,
                        pNode.FirmwareOutOfDate, pNode.Online, pNode.StatusId);

                    if (pNode.PanelModel == "Engage-Gateway")
                    {
                        // Locks attach to an Engage-Gateway panel when their gateway serial, with
                        // leading zeros removed, equals the panel's status id, which is its MAC
                        // address. For example, a serial of 000A1B matches A1B. The model test on
                        // the line above is an exact, case-sensitive match.
                        var locks = schlages.Where(s => s.GatewaySerialNumber.TrimStart('0') == pNode.StatusId);
                        foreach (var l in locks)
                        {
                            // The flag passed for each lock reflects only whether an Engage
                            // gateway link exists; no per-lock connection state is consulted here.
                            var online = _engageLink.Gateway != null;
                            var node = new PanelStatusNode("EngageLockset", l.Id, l.Name, firmwareDeviceType,
                                online, true, l.SerialNumberShort);
                            panelNode.Nodes.Add(node);
                        }
                    }

                    if (pNode.PanelModel == "Integration-Gateway")
                    {
                        // Integration doors attach to their gateway by ParentExternalDeviceId and
                        // are always sent as online. Their names are prefixed with two spaces, and
                        // their status id is their own ExternalDeviceId.
                        var locks = lockIntegrationZones.Where(s => s.ParentExternalDeviceId == pNode.ExternalDeviceId).ToList();
                        foreach (var l in locks)
                        {
                            var online = true;
                            var node = new PanelStatusNode("LocksetIntegration", l.Id, "  " + l.Name, firmwareDeviceType,
                                online, true, l.ExternalDeviceId);
                            panelNode.Nodes.Add(node);
                        }
                    }

                    siteNode.Nodes.Add(panelNode);
                }
            }

            return statusTree;
        }


        
        #endregion Overview Builders

        /// <summary>
        /// Gets the overview for a specific device type
        /// </summary>
        /// <param name="permission">The permission to filter the overview data that the user has access to view</param>
        /// <param name="mode">Defines the type of overview to return. See the "Enumerated Values" section for a
        /// list of valid values. Defaults to 'System'.</param>
        /// <param name="partitionIds">If specified, system status will be filtered to these partition ids.</param>
        /// <param name="request">Optional filter criteria for the overview.</param>
        /// <returns>
        /// The device status of various hardware and hardware like devices in the ACS software.
        /// The response also includes which panels are connected to the ACS software, which user
        /// you are logged in as, and the timestamp of the overview.
        /// </returns>
        /// <response code="200">Returns the overview for the requested device type</response>
        /// <response code="500">Internal Server Error.</response>
        [HttpGet("/api/system/overview")]
        [HttpGet("/api/system/overview/{mode}")]
        [HttpGet("/api/system/overview/ByPrivilege/{permission}")]
        [HttpGet("/api/system/overview/{mode}/ByPrivilege/{permission}")]
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        public async Task<ActionResult<GetOverviewResponse<StatusTree>>> GetOverview([FromRoute] Permissions? permission,
            [FromQuery] GetOverview request, [FromQuery] List<int> partitionIds = null, [FromRoute] StatusDeviceType mode = StatusDeviceType.System)
        {
            using (var db = await GetDb())
            {
                HCCustomSession session = await GetAdminSession();

                // With no permission in the route, ViewSystemStatus is used to filter sites. A
                // missing request.DoorType then defaults to Door when OnlyManaged is set and to
                // All otherwise.
                Permissions requiredPermission = permission ?? Permissions.View_Status;

                //Continue assigning defaults
                if (request.DoorType == null)
                    request.DoorType = request.OnlyManaged ? DoorType.Managed : DoorType.All;
                
                //Get this list needed for some queries
                var panels = await _panelStateManager.Connected(session.TenantId);
                // onlineMac starts as the upper-cased MAC addresses of connected panels, skipping
                // those without one. Every builder matches identifiers against this list.
                var onlineMac = panels.Where(a => a.MacAddress != null).Select(a => a.MacAddress.ToUpper()).ToList();
                var onlineLockset = new List<(string, string)>();
                var onlineEngageSerialNumbers = new List<string>();
                if (_engageLink.Gateway != null)
                {
                    // When an Engage gateway link exists, each serial from ConnectedAll is added
                    // to onlineMac with its leading zeros removed. Its gwe devices, matched on the
                    // untrimmed serial, add their SerialNumberShort to onlineMac and a pair of
                    // trimmed serial and short serial to onlineLockset. One query runs per serial.
                    var lockSerialNumbers = await _engageLink.Gateway.ConnectedAll(session.TenantId, null);
                    onlineEngageSerialNumbers = lockSerialNumbers.Select(s => s.TrimStart('0')).ToList();
                    foreach (var engage in lockSerialNumbers)
                    {
                        onlineMac.Add(engage.TrimStart('0'));

                        var locks = await db.SchlageDevices.Where(d =>
                            d.DeviceType == "gwe" && d.GatewaySerialNumber == engage).ToListAsync();

                        foreach (var l in locks)
                        {
                            onlineLockset.Add((engage.TrimStart('0'), l.SerialNumberShort));
                            onlineMac.Add(l.SerialNumberShort);
                        }
                    }
                }

                // Active lockset integration gateways and locksets also count as online. A gateway
                // uses ExternalKey, falling back to ExternalEntityId, while a lockset uses
                // ExternalEntityId.
                var ildevices = await db.LocksetIntegrationDevices.Where(d => d.DeletedOn == null && d.Status == "Active" && (d.EntityType == "Gateway" || d.EntityType == "Lockset")).ToListAsync();
                foreach (var il in ildevices)
                {
                    var mac = il.EntityType == "Gateway" ? il.ExternalKey ?? il.ExternalEntityId ?? "" : il.ExternalEntityId ?? "";
                    // Colons and dashes are removed before upper-casing, so aa:bb-cc becomes
                    // AABBCC. Empty results and values already in the list are skipped.
                    var macid = mac.Replace(":", "").Replace("-", "").ToUpperInvariant();
                    if (!String.IsNullOrEmpty(macid) && !onlineMac.Contains(macid)) onlineMac.Add(macid);
                }


                // mode selects the builder. Any value not listed, including the System default,
                // gets the doors-and-floors overview.
                switch (mode)
                {
                    case StatusDeviceType.Elevators:
                    {
                        return new OkObjectResult(new GetOverviewResponse<StatusTree>()
                        {
                            Status = await BuildFloorStatusQuery(db, Request, requiredPermission, session, onlineMac, partitionIds)
                        });
                    }
                    case StatusDeviceType.Doors:
                    {
                        // The lock status push sits in finally, so it starts after the tree is
                        // built or when building throws. Task.Run is not awaited, so the response
                        // does not wait for the push and its exceptions never reach this request.
                        // The push receives its own copy of the trimmed serial list.
                        try
                        {
                            return new OkObjectResult(new GetOverviewResponse<StatusTree>()
                            {
                                Status = await BuildDoorStatusQuery(db, Request, requiredPermission, session, request.DoorType.Value,
                                    request.OnlyUnmanagedWithStrikes, onlineMac, partitionIds)
                            });
                        }
                        finally
                        {
                            if (_engageLink.Gateway != null) Task.Run(async () => await _engageLink.SendLockStatus(session.TenantId, onlineEngageSerialNumbers.ToList()));
                        }
                    }
                    case StatusDeviceType.Relays:
                    {
                        return new OkObjectResult(new GetOverviewResponse<StatusTree>()
                        {
                            Status = await BuildOutputStatusQuery(db, Request, requiredPermission, session, onlineMac, partitionIds)
                        });
                    }
                    // Panel mode is the only branch that passes the onlineLockset pairs to its
                    // builder.
                    case StatusDeviceType.Panel:
                    {
                        return new OkObjectResult(new GetOverviewResponse<StatusTree>()
                        {
                            Status = await BuildPanelStatusQuery(db, Request, requiredPermission, session, onlineMac, onlineLockset, partitionIds)
                        });
                    }
                    case StatusDeviceType.Inputs:
                    {
                        return new OkObjectResult(new GetOverviewResponse<StatusTree>()
                        {
                            Status = await BuildInputStatusQuery(db, Request, requiredPermission, session, onlineMac, partitionIds)
                        });
                    }
                    case StatusDeviceType.AlarmPartitions:
                    {
                        return new OkObjectResult(new GetOverviewResponse<StatusTree>()
                        {
                            Status = await BuildAlarmPartitionQuery(db, Request, requiredPermission, session, onlineMac, partitionIds)
                        });
                    }
                    default:
                    {
                        // Like the Doors branch, the default branch starts the same unawaited lock
                        // status push once the tree is built or building fails.
                        try
                        {
                            return new OkObjectResult(new GetOverviewResponse<StatusTree>()
                            {
                                Status = await BuildDoorsAndFloorsStatusQuery(db, Request, requiredPermission, session, onlineMac, partitionIds)
                            });
                        }
                        finally
                        {
                            if (_engageLink.Gateway != null) Task.Run(async () => await _engageLink.SendLockStatus(session.TenantId, onlineEngageSerialNumbers.ToList()));
                        }

                    }
                }
            }
        }
    }
}
