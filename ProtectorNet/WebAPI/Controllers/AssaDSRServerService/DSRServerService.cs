/*
 * Lets administrators manage wireless lock gateway (DSR) servers over HTTP, and keeps two stores
 * in step: the AssaDSR rows in the tenant database and the live connections held by the DSR
 * session store. Every endpoint opens the tenant database through GetDb, resolves the caller
 * through GetAdminSession, and narrows queries with the soft-delete and permission filters before
 * acting. Adding and editing open the new connection before the row is saved. Deleting drops the
 * connection before the rows are soft-deleted, then asks the server to clear its own data. The log
 * endpoints only pass the tenant id to the notification processor, which does the fetching.
 */
#nullable enable

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Assa.Session;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.ByteTable;
using ProtectorNet.Config;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.AssaDSRServerService.DTO;
using ProtectorNet.WebAPI.Controllers.SchlageServerService;
using static ProtectorNet.WebAPI.Controllers.AssaDSRServerService.DTO.DSRServerRequestDTOs;
using static ProtectorNet.WebAPI.Controllers.AssaDSRServerService.DTO.DSRServerResponseDTO;
using ProtectorNet.WebServices;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Controllers.AssaDSRServerService
{
    /// <summary>
    /// Controller built on SydeRo, which provides GetDb, GetAdminSession, the error helpers,
    /// paging and the _adminActivityFactory used throughout.
    /// </summary>
    public class DSRServerService : SydeRo
    {
        private readonly ILogger<DSRServerService> _logger;
        private readonly IPathLocator _pathLocator;
        private readonly INotificationProcessor _notificationProcessor;
        private readonly IPanelDataManager _panelDataManager;
        private readonly IByteTableDirector _byteTableDirector;
        private readonly WebServerOptions _webServerOptions;
        /// <summary>
        /// Per-tenant set of open DSR connections, keyed by server address. The add, edit and
        /// delete endpoints add and remove entries here, and deletion takes the WCF client of a
        /// connection from it.
        /// </summary>
        protected readonly IDSRSessionStore _sessionStore;
        /// <summary>
        /// Does DSR-side work once a record exists: syncing its locks, registering for callbacks
        /// and reloading.
        /// </summary>
        protected readonly IOdysseyDSRLink _odysseyDSRLink;
        private readonly IDSRSessionStore _drsSessionStore;
        /// <summary>
        /// Pulls new lock event logs for a tenant; both log endpoints only forward the tenant id to
        /// it.
        /// </summary>
        private readonly IDSRNotificationProcessor _dsrNotificationProcessor;

        public DSRServerService(ProtectorNet.CommonActors.IMultiTenantConfigurationManager multiTenantConfigurationManager,
            MultiTenant.Database.ITenantDatabaseLocator dbLocator,
            ACE.Server.ILinkingManager linkingManager,
            AdminActivity.IAdminActivityFactory adminActivityFactory, IPanelDataManager panelDataManager, IPathLocator pathLocator, INotificationProcessor notificationProcessor, IByteTableDirector byteTableDirector, Auth.Abstract.IPrivilegeCache privilegeCache, WebServerOptions webServerOptions, IDSRSessionStore sessionStore, IOdysseyDSRLink odysseyDSRLink, IDSRSessionStore drsSessionStore, IDSRNotificationProcessor dsrNotificationProcessor, ILogger<DSRServerService> logger
            ) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _pathLocator = pathLocator;
            _notificationProcessor = notificationProcessor;
            _panelDataManager = panelDataManager;
            _byteTableDirector = byteTableDirector;
            _webServerOptions = webServerOptions;
            _sessionStore = sessionStore;
            _odysseyDSRLink = odysseyDSRLink;
            _drsSessionStore = drsSessionStore;
            _dsrNotificationProcessor = dsrNotificationProcessor;
            _logger=logger;
        }

        /// <summary>
        /// Creates an AssaDSR in a partition only after a connection to the server succeeds. The
        /// partition must be visible with ReadSettings permission. The address must not belong to
        /// any non-deleted AssaDSR, whatever its partition or site. A false result from
        /// TryAddConnection and any exception both end in the same "Error Adding DSR" validation
        /// error, so the caller cannot tell them apart.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]     
        [HttpPost("/api/dsr/adddsr")]
        public async Task<ActionResult> AddDSRToPartition([FromBody] ProtectorNet.WebAPI.Controllers.AssaDSRServerService.DTO.DSRServerRequestDTOs.ClientAddDSRRequest request, CancellationToken ct = default)
        {
            try
            {
                using (MainDatabaseContext db = await GetDb())
                {
                    
                    // The first Customer row supplies both the record's customer link and the
                    // ServerAddress given to the DSR for callbacks.
                    var customer = db.Customers.FirstOrDefault();
                    var session = await GetAdminSession();
                    string result = "";
                    // A partition that is missing, soft-deleted, owned by another customer or
                    // hidden by permission all yield the same not-found error.
                    Partition? partition = await db.Partitions.FilterSoftDeleted()
                               .BindCustomer(session.CustomerId)
                               .FilterPartitionByPermission(session, Permissions.View_DSR)
                               .FirstOrDefaultAsync(e => e.Id == request.PartitionId, ct);
                    if (partition is null)
                        return ReturnNotFoundError(nameof(request.PartitionId), request.PartitionId);
                    var dsr= db.AssaDSR.FilterSoftDeleted().Where(e => e.DSRAddress == request.DSRAddress).FirstOrDefault();
                    if (dsr is not null)
                    {
                        return await ReturnValidationError(request, new ValidationResult("DSR Connection Already Exisits"));
                    }
                    // The connection is attempted before any row is created, so an unreachable
                    // server leaves the database untouched.
                    var connection = await _sessionStore.TryAddConnection(session.TenantId, request.DSRAddress, request.DSRPort, request.PartitionId, request.SiteId,request.IsHttp);
                    if (connection)
                    {
                        // PanelMacAddress is filled with the network address, and the model string
                        // is the same for every record created here.
                        AssaDSR hardwarePanel = new AssaDSR()
                        {
                            Name = request.Name,
                            DSRPort = request.DSRPort,
                            Partition = partition,
                            PartitionId = partition.Id,
                            SiteId = request.SiteId,
                            DSRAddress = request.DSRAddress,
                            PanelMacAddress = request.DSRAddress,
                            PanelModel = "Assa-Lockset",
                            Customer = customer,
                            CustomerId = customer.Id,
                            Installed = true,
                            IsHttp=request.IsHttp
                        };

                        
                        db.Panels.Add(hardwarePanel);
                        await _adminActivityFactory.SaveLinked<HardwarePanel>(db, hardwarePanel, CommonActors.ActivityType.Added);

                        
                        // Saving must come first because the database assigns hardwarePanel.Id
                        // here, and UpdateDSRLocks needs that Id. Before the save the Id is still
                        // 0.
                        await db.SaveChangesAsync();
                        await _odysseyDSRLink.UpdateDSRLocks(session.TenantId,hardwarePanel.Id);
                        // Gives the DSR the customer's ServerAddress and the configured web server
                        // port, after the locks have been synced.
                        await _odysseyDSRLink.RegisterDSRForCallback(session.TenantId, hardwarePanel.DSRAddress,hardwarePanel.DSRPort, customer.ServerAddress, _webServerOptions.Port);
                        return Ok(new ResponseStatus
                        {
                            Message = "DSR Successfully Added"
                        });

                    }
                    

                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message, ex);
            }
            // Reached both when an exception was logged and when TryAddConnection returned false.
            return await ReturnValidationError(request, new ValidationResult("Error Adding DSR"));
        }

        
        /// <summary>
        /// Rebuilds a DSR's data through _odysseyDSRLink.ReloadDSR, which receives the tenant, the
        /// record id, the first customer row and the session. The record must be non-deleted and
        /// writable with WriteSettings permission; otherwise a validation error is returned rather
        /// than not-found. The request body is only used to shape validation errors.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [HttpPost("/api/dsr/reload/{dsrId}")]
        public async Task<ActionResult> ClearAndReloadDSR([FromRoute] int dsrId,[FromBody]ReloadDSRRequest request, CancellationToken ct = default)
        {
            try
            {
                using (MainDatabaseContext db = await GetDb())
                {
                    
                    var customer = db.Customers.FirstOrDefault();
                    var session = await GetAdminSession();
                    string result = "";
                    var dsr = db.AssaDSR.FilterSoftDeleted()
                        .FilterActorByPermission(session, Permissions.Edit_DSR)
                        .Where(e => e.Id == dsrId).FirstOrDefault();
                    if (dsr is null)
                    {
                        return await ReturnValidationError(request, new ValidationResult("DSR Not Exists"));

                    }
                    await _odysseyDSRLink.ReloadDSR(session.TenantId, dsrId,customer, session);
                    return Ok("DSR Reloaded Successfully");
                  
                    

                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message, ex);
                // Any failure in the lookup or the reload, including one raised inside ReloadDSR,
                // becomes this generic validation error after logging.
                return await ReturnValidationError(request, new ValidationResult("Error Reloading DSR"));

            }
        }


        /// <summary>
        /// Returns one page of DSR records readable with ReadSettings permission, with partition
        /// and site names flattened into each row.
        /// </summary>
        [ServiceReturnType(typeof(GenericPagedResponse<ProtectorNet.WebAPI.Controllers.AssaDSRServerService.DTO.DSRServerResponseDTO.DSRListResponse>))]
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [HttpGet("/api/dsr/getdsr")]
        public async Task<ActionResult> GetDSRs([FromQuery] QueryDSR request, CancellationToken ct = default)
        {
            using (MainDatabaseContext db = await GetDb())
            {

                var session = await GetAdminSession();


                var query = db.AssaDSR.FilterSoftDeleted()
                                        .Include(e => e.Partition)
                                        .Include(e=>e.Site)
                                         .FilterActorByPermission(session, Permissions.View_DSR)
                                         .OptionalFilter(request.Filter)
                                     .Select(x => new DSRListResponse
                                     {
                                         DSRAddress = x.DSRAddress,
                                         DSRPort = x.DSRPort,
                                         Name = x.Name,
                                         PartitionId = x.PartitionId,
                                         PartitionName = x.Partition.Name,
                                         SiteId = x.SiteId,
                                         SiteName=x.Site.Name,
                                         Id = x.Id,
                                         ShowEvents=x.ShowEvents,
                                     });
                // Applied after the projection, so it filters on the response's PartitionId.
                // Entity Framework still translates it into the same SQL query.
                if (request.PartitionId.HasValue) query = query.Where(e => e.PartitionId == request.PartitionId);

                

                // The default order is Name ascending. nameof(AssaDSR.Name) is just the string
                // "Name", which also names a property of the projected response type the query now
                // yields.
                return new OkObjectResult(await base.DefaultPagedResponse(query, request, new OrderByDefinition[]
                {
                    new OrderByDefinition(OrderByDirection.Asc, nameof(AssaDSR.Name))
                }));

            }
        }

        /// <summary>
        /// Looks up one readable record by id. A missing or hidden record is still answered with
        /// 200 and a find response wrapping null. Null flags get defaults: a null ShowEvents
        /// becomes true and a null IsHttp becomes false.
        /// </summary>
        [ServiceReturnType(typeof(ProtectorNet.WebAPI.Controllers.AssaDSRServerService.DTO.DSRServerResponseDTO.DSRListResponse))]
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [HttpGet("/api/dsr/getdsr/{id}")]
        public async Task<ActionResult> GetDSRById([FromRoute] int id)
        {
            using (MainDatabaseContext db = await GetDb())
            {
                var session = await GetAdminSession();
                var query = await db.AssaDSR.FilterSoftDeleted()
                     .Include(e => e.Partition)
                     .Include(e => e.Site)
                      .FilterActorByPermission(session, Permissions.View_DSR)
                      .Where(e => e.Id == id)
                  .Select(x => new DSRListResponse
                  {
                      Id = x.Id,
                      DSRAddress = x.DSRAddress,
                      DSRPort = x.DSRPort,
                      Name = x.Name,
                      PartitionId = x.PartitionId,
                      PartitionName = x.Partition.Name,
                      SiteId = x.SiteId,
                      SiteName = x.Site.Name,
                      ShowEvents=x.ShowEvents==null?true:x.ShowEvents,
                      IsHttp = x.IsHttp==null ? false :x.IsHttp,
                  })
                  .FirstOrDefaultAsync();

                return new OkObjectResult(new GenericFindResponse<DSRListResponse>(query));
            }
        }
        /// <summary>
        /// Triggers log fetching for the caller's tenant and waits for it to finish before
        /// answering with an empty 200.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [HttpGet("/api/dsr/newLogs")]
        public async Task<IActionResult> GetSubscriptions()
        {
            var session = await GetAdminSession();
            await _dsrNotificationProcessor.GetNewLogs(session.TenantId);

            return Ok();
        }

        /// <summary>
        /// Answers HEAD, GET and POST on one route and carries no Authorize attribute, unlike the
        /// other endpoints. The tenant still comes from GetAdminSession. Log fetching is started on
        /// the thread pool and not awaited, so the reply is sent at once, whatever the fetch later
        /// does.
        /// </summary>
        [HttpHead("/api/dsr/callback")]
        [HttpGet("/api/dsr/callback")]
        [HttpPost("/api/dsr/callback")]
        public async Task<IActionResult> CallbackFromDSR()
        {
            var session = await GetAdminSession();
            Task.Run(() => { _dsrNotificationProcessor.GetNewLogs(session.TenantId); });
            return Ok(new ResponseStatus
            {
                Message = "Getting Callback from DSR"
            });
        }


        /// <summary>
        /// Lists the access group assignments of one lock, with their time zones, given the
        /// DSRAccessPoint id. The lock must be visible with Assign permission, and assignments are
        /// matched by the lock's serial number, not its id. Only assignments to groups the caller
        /// can view with ViewProperty are returned. For example, if a lock has assignments to
        /// groups 3 and 7 and only group 7 is visible, the result holds one entry with APGId 7.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [HttpGet("/api/dsr/GetApgAssignments/{id}")]
        public async Task<ActionResult<GenericFindResponse<List<APGAssigment>>>> GetAPGAssignments([FromRoute] int id, CancellationToken ct = default)
        {
            using MainDatabaseContext db = await GetDb();
            var session = await GetAdminSession();
            var dsrAccessPoint= await db.DSRAccessPoint.FilterSoftDeleted().Where(e => e.Id == id).FilterDevicesByPermission<DSRAccessPoint, HardwarePanel>(session, Permissions.View_AccessPoints).FirstOrDefaultAsync();
            if (dsrAccessPoint is null)
                return ReturnNotFoundError(nameof(id), id);
            var dsrLock=dsrAccessPoint as DSRAccessPoint;
            var assignments = await db.APGDSRLockAssignments
                    .FilterSoftDeleted()
                    .Where(e => e.DSRAccessPointSerialNumber == dsrLock!.SerialNumber)
                    .ToListAsync();

            // All visible groups are loaded into memory once and matched against each assignment
            // below, rather than joined in the database.
            List<AccessPrivilegeGroup> apgs = await db.AccessPrivilegeGroups
                  .FilterSoftDeleted()
                  .FilterActorByPermission(session, Permissions.View_DSR)
                  .ToListAsync();
            List<APGAssigment> result = new List<APGAssigment>();
            foreach (var assignment in assignments)
            {
                bool addToResult = apgs.Any(e => assignment.AccessPrivilegeGroupId == e.Id);
                if (!addToResult)
                    continue;//so any assignments the user cant see dont leave this server
                var temp = new APGAssigment()
                {
                    APGId = assignment.AccessPrivilegeGroupId,
                    UserTimeZoneId = assignment.UserTimeZoneId,
                };//after all filtering, add assymbly apg assignment to list

                result.Add(temp);

            }
            return new OkObjectResult(new GenericFindResponse<List<APGAssigment>>(result));
        }


        /// <summary>
        /// Applies a property-list update to a writable record, running custom checks for Name,
        /// DSRPort and DSRAddress during binding. When the request carries an address or port, the
        /// session-store connection is swapped for one to the new endpoint. Both exit paths save
        /// the bound changes and record an UpdateSettings activity.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [HttpPut("/api/dsr/editdsr/{Id}")]
        public async Task<IActionResult> EditDSR([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            using (MainDatabaseContext db = await GetDb())
            {
                var customer = db.Customers.FirstOrDefault();
                var session = await GetAdminSession();
                var result = await db.AssaDSR.FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.Edit_DSR)
                    .Where(e => e.Id == id)
                    .FirstOrDefaultAsync();
                if (result is null)
                    return await ReturnValidationError(request, new ValidationResult(Validation.DSRNotFound));

                var oldAddress = result.DSRAddress;
                await ModelBinder.ModelBinder.Bind(result, request.Properties, db,
                    new ModelBinderCustomCheck<AssaDSR, MainDatabaseContext>[]
                    {
                        ModelBinderCustomCheck<AssaDSR, MainDatabaseContext>.Create(e => e.Name, ValidateUniqueDSRName),
                        ModelBinderCustomCheck<AssaDSR, MainDatabaseContext>.Create(e => e.DSRPort, ValidateServerPort),
                        ModelBinderCustomCheck<AssaDSR, MainDatabaseContext>.Create(e => e.DSRAddress, ValidateDSRAddress),
                    });
                // Only the first DSRAddress or DSRPort entry is taken. For properties [Name,
                // DSRPort=9000] it picks the port entry, so newAddress stays result.DSRAddress and
                // newPort becomes 9000.
                var newDSR = request.Properties.Where(e => e.Name == "DSRAddress" || e.Name == "DSRPort").FirstOrDefault();
                if (newDSR is not null)
                {
                    var newAddress = newDSR.Name == "DSRAddress" ? newDSR.Value.ToString() : result.DSRAddress;
                    // int.Parse throws on non-numeric text, and nothing in this method catches it.
                    var newPort = newDSR.Name == "DSRPort" ? int.Parse(newDSR.Value.ToString()) : result.DSRPort;
                    var newIsHttp = newDSR.Name == "IsHttp" ? bool.Parse(newDSR.Value.ToString()) : result.IsHttp;
                    // The old connection is looked up by the address the record had before binding,
                    // and the new one is opened only if the removal succeeded.
                    var isDeleted=_sessionStore.TryRemoveConnection(session, oldAddress);
                    if (isDeleted)
                    {
                        var isCreated = await _sessionStore.TryAddConnection(session.TenantId, newAddress, newPort, result.PartitionId, result.SiteId,newIsHttp);
                        if (isCreated)
                        {
                            int changes = await db.SaveChangesAsync();
                            _adminActivityFactory.Create(db, result, CommonActors.ActivityType.Modified);
                            return new OkObjectResult(new GenericUpdateResponse
                            {
                                Changes = changes,
                                Id = id
                            });
                        }
                    }

                }
                // Reached when neither address nor port was sent, or when removing or reopening
                // the connection failed. The bound changes are saved either way.
                int changeCount = await db.SaveChangesAsync();
                _adminActivityFactory.Create(db, result, CommonActors.ActivityType.Modified);
                return new OkObjectResult(new GenericUpdateResponse
                {
                    Changes = changeCount,
                    Id = id
                });
                
            }
        }


        /// <summary>
        /// Soft-deletes a DSR record with its doors, inside readers and lock assignments, then
        /// tells the server to clear its data. It needs DeleteSettings permission, a session for
        /// the tenant and a connection matching the record's address. If any of these is missing,
        /// it returns early with nothing deleted. Exceptions become a BadRequest carrying their
        /// message.
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
        [HttpDelete("/api/DSR/DeleteDSR/{Id}")]
        public async Task<ActionResult> DeleteDSR([FromRoute] int id, CancellationToken ct = default)
        {
            try
            {
                using (MainDatabaseContext db = await GetDb())
                {
                    var session = await GetAdminSession();
                    var dsrRecord = await db.AssaDSR.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Delete_DSR)
                        .Where(e => e.Id == id)
                                            .FirstOrDefaultAsync(ct);

                    if (dsrRecord is null)
                        return ReturnNotFoundError(nameof(dsrRecord), dsrRecord);

                    // Only the tenant's first session is searched for the connection.
                    var dsrSessions = _sessionStore.GetSessionsByTenant(session.TenantId).FirstOrDefault();
                    if (dsrSessions == null)
                    {
                        // Answers 200 even though nothing was deleted.
                        return Ok("dsr session not found");
                    }
                    var dsrSesssion = dsrSessions!.Connections.Where(e => e.ServerAddress == dsrRecord.DSRAddress).FirstOrDefault();
                    if (dsrSesssion == null)
                    {
                        return BadRequest("Failed to Connect to DSR with Address " + dsrRecord.DSRAddress);
                    }

                    //Remove all references from OdysseyDSRLink table
                    var linkItems = db.OdysseyDSRLink.Where(e => e.PanelId == dsrRecord.Id);
                    // The removals are only tracked at this point. They reach the database with
                    // the SaveChangesAsync below, so if the connection cannot be removed they are
                    // discarded along with the context.
                    db.OdysseyDSRLink.RemoveRange(linkItems);

                    // When the removal fails, control skips to the final "error" BadRequest with
                    // no changes saved.
                    var isConnectionDeleted=_sessionStore.TryRemoveConnection(session, dsrRecord.DSRAddress);
                    if (isConnectionDeleted)
                    {
                        // InsideReader is included because each door's reader is soft-deleted in
                        // the loop. Without the Include, this query would not load the reader.
                        List<DSRAccessPoint> doors = await db.DSRAccessPoint.FilterSoftDeleted().Include(e => e.InsideReader).Where(e => e.ParentDSRID == dsrRecord.Id).ToListAsync();
                        foreach (var door in doors)
                        {
                            door.DoSoftDelete();
                            door.InsideReader.DoSoftDelete();
                            // Assignments are matched by the door's serial number and fetched
                            // without the soft-delete filter, one query per door.
                            List<APGDSRLockAssignment> apgsAssigned = await db.APGDSRLockAssignments.Where(e => e.DSRAccessPointSerialNumber == door.SerialNumber).ToListAsync();
                            apgsAssigned.ForEach(e => e.DoSoftDelete());
                        }
                        dsrRecord.DoSoftDelete();
                        _adminActivityFactory.Create(db, dsrRecord, CommonActors.ActivityType.Deleted);
                        // Database changes are saved before the server is contacted. A channel in
                        // the Faulted state or a throwing clearAll therefore leaves the record
                        // deleted here while the server keeps its data.
                        await db.SaveChangesAsync(ct);
                        var clientWS = dsrSesssion.ClientWS;
                        // The WCF client is built from the connection found above.
                        var client = clientWS.CreateConfiguredAccessControlClient();
                        if (client.InnerChannel.State == System.ServiceModel.CommunicationState.Faulted)
                            return BadRequest("dsr connection is in faulty state");
                        var result = new DsrUUID()
                        {
                            requestId = Guid.Empty.ToString()
                        };
                        clearAllResponse isAllDeleted = await client.clearAllAsync(result);


                        return Ok(new ResponseStatus
                        {
                            Message = "DSR Deleted Successfully"
                        });
                    }
                }

            }
            catch (Exception ex)
            {
                // The message is "error" followed directly by the exception text.
                return BadRequest(new ResponseStatus
                {
                    Message = "error" + ex.Message
                });
            }
            // Reached only when the session store did not remove the connection.
            return BadRequest(new ResponseStatus
            {
                Message = "error"
            });
        }


        /// <summary>
        /// Rejects a name already used by another non-deleted record in the same site, ignoring
        /// case. For example, with "Lobby" at site 2, renaming a different site-2 record to "LOBBY"
        /// gives NameInUse. The record itself is excluded, so keeping its own name passes.
        /// Non-string values are not checked.
        /// </summary>
        private async Task<ValidationResult?> ValidateUniqueDSRName(MainDatabaseContext db, AssaDSR record, PropertyInfo property, object value)
        {
            if (value is string newName)
            {
                newName = newName.ToLower();
                var conflicts = await db.AssaDSR.Where(a => a.SiteId == record.SiteId && a.DeletedOn == null && a.Id != record.Id && a.Name.ToLower() == newName).AnyAsync();

                if (conflicts)
                {
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(AssaDSR.Name) });
                }
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Rejects only port 0. Convert.ToInt32 turns a null value into 0, so a missing port also
        /// gives PortRequired. Text such as "abc" throws instead of failing validation, and any
        /// other integer, negatives included, passes.
        /// </summary>
        private async Task<ValidationResult?> ValidateServerPort(MainDatabaseContext db, AssaDSR record, PropertyInfo property, object value)
        {
            int newId = Convert.ToInt32(value);
            if (newId == 0)
                return new ValidationResult(Validation.PortRequired, new[] { "DSRPort" });

            return ValidationResult.Success;
        }

        /// <summary>
        /// Rejects an address already held by a non-deleted record in the same site. This check is
        /// per site, whereas AddDSRToPartition checks across all partitions and sites. The record
        /// itself is not excluded, so sending its current address again counts as a conflict. The
        /// error reuses the NameInUse message, keyed to DSRAddress.
        /// </summary>
        private async Task<ValidationResult?> ValidateDSRAddress(MainDatabaseContext db, AssaDSR record, PropertyInfo property, object value)
        {

            var newAddress = value.ToString();

            var conflicts = await db.AssaDSR.Where(a => a.SiteId == record.SiteId && a.DeletedOn == null && a.DSRAddress == newAddress).AnyAsync();

            if (conflicts)
            {
                return new ValidationResult(Validation.NameInUse, new[] { nameof(AssaDSR.DSRAddress) });
            }

            return ValidationResult.Success;
        }
    }
}
