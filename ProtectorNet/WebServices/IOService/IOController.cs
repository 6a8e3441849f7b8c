/*
 * Serves paged lists of panel inputs and outputs, and the live status of a single input or output,
 * for the caller's tenant. Each action opens a tenant database and resolves the admin session. It
 * then walks sites to non-deleted panels the session may act on and flattens those panels to their
 * input or relay configuration items. List actions narrow those items by the request's options,
 * project them to result rows, and page them sorted by panel name then item name. Status actions
 * find one item by id and fetch its live entity from the status tracker by panel id and index on
 * panel.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.WebAPI.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.WebServices.IOService
{
    /// <summary>
    /// Requests must authenticate with one of the three listed schemes; each action then narrows
    /// results further through the admin session's permissions.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public class IOController : SydeRo
    {
        /// <summary>
        /// Holds live status entities keyed by tenant, panel and index; only the two status actions
        /// read it.
        /// </summary>
        private readonly IStatusTracker _statusTracker;
        /// <summary>
        /// The tenant, linking, activity and privilege services go to the base class, which
        /// supplies GetDb, GetAdminSession and DefaultPagedResponse used below.
        /// </summary>
        public IOController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IStatusTracker statusTracker) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _statusTracker = statusTracker;
        }

        /// <summary>
        /// On the plain route permission binds as null; on the ByPrivilege route it is passed to
        /// FilterActorByPermission together with the fixed AccessCredential and Site flags.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("/api/Inputs")]
        [Microsoft.AspNetCore.Mvc.Route("/api/Inputs/ByPrivilege/{permission}")]
        public async Task<ActionResult<GenericPagedResponse<QueryInputResult>>> Get([FromRoute] Permissions? permission, [FromQuery]QueryInputs request)
        {
            // Obtained before the try, so a failure here leaves nothing to dispose; after this
            // point the finally disposes the context on every exit path.
            var db = await GetDb();

            IQueryable<PanelInputConfiguration> query;
            try
            {
                var session = await GetAdminSession();
                // A missing flag counts as false, so these filters apply only when the client
                // sends true.
                var onlyIO = request.OnlyIOPanel.HasValue && request.OnlyIOPanel.Value;
                var onlySchedule = request.OnlySupportingSchedule.HasValue && request.OnlySupportingSchedule.Value;

                // Sites and panels are each soft-delete filtered, so a live panel under a deleted
                // site is still excluded; the input items themselves are not filtered here.
                query = db.Sites
                    .FilterSoftDeleted()
                    .Include(a => a.Panels).ThenInclude(a => a.InputConfigurationItems).ThenInclude(a => a.OnAction)
                    .Include(a => a.Panels).ThenInclude(a => a.InputConfigurationItems).ThenInclude(a => a.OffAction)
                    .SelectMany(a => a.Panels)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.Manage_Panel_IO, permission)
                    .SelectMany(a => a.InputConfigurationItems)
                    .OptionalFilter(request.Filter)
                    ;

                // When the flag is true, only software inputs are kept and no usage filter is
                // applied; otherwise only inputs whose usage is Normal are kept.
                if (request.OnlySoftwareInputs.HasValue && request.OnlySoftwareInputs.Value)
                    query = query.Where(e => e.SoftwareInput == true);
                else
                    query = query.Where(e => e.InputUsageVal == (int)IOInputUsage.Aux_In);

                // Partition and site filters combine with AND; a null value means no filter on
                // that field.
                if (request.PartitionId != null)
                    query = query.Where(e => e.ParentPanel.PartitionId == request.PartitionId);
                if (request.SiteId != null)
                    query = query.Where(e => e.ParentPanel.SiteId == request.SiteId);

                if (onlySchedule)
                {
                    // The array is captured in the query and checked with Contains, so a panel is
                    // kept only when its model string exactly matches one of the listed names.
                    var supportingModels = ModelsSupportingSchedule();
                    query = query.Where(e => supportingModels.Contains(e.ParentPanel.PanelModel));
                }

                // The projection pulls the parent panel's name and MAC onto each row inside the
                // same database query.
                var result = query.Select(e => new QueryInputResult
                {
                    Id = e.Id,
                    InputUsageVal = e.InputUsageVal,
                    IsSupervised = e.IsSupervised,
                    IsInverted = e.IsInverted,
                    DoNotReportEvents = e.DoNotReportEvents,
                    IndexOnPanel = e.IndexOnPanel,
                    Name = e.Name,
                    ParentPanelId = e.ParentPanelId,
                    CustomerId = e.CustomerId,
                    ParentName = e.ParentPanel.Name,
                    ParentPanelMac = e.ParentPanel.PanelMacAddress,
                    TimeZoneId = e.TimeZoneId,
                    HolidayGroupId = e.HolidayGroupId,
                    SoftwareInput = e.SoftwareInput,
                    UseLinkedInput = e.UseLinkedInput,
                    UseLinkedRelay = e.UseLinkedRelay,
                    Virtual = e.Virtual,
                    LinkedIOIndex = e.LinkedIOIndex,
                });

                // Paging comes from the request; the two ascending orderings, panel name then
                // input name, are handed over as the default sort.
                var response = await DefaultPagedResponse(result, request, new OrderByDefinition(OrderByDirection.Ascending, nameof(QueryInputResult.ParentName)), new OrderByDefinition(OrderByDirection.Ascending, nameof(QueryInputResult.Name)));
                return new OkObjectResult(response);
            }
            finally
            {
                db?.Dispose();
            }
        }


        /// <summary>
        /// Permission is passed as null, so only the fixed AccessCredential and Site flags gate
        /// which panels are searched.
        /// </summary>
        [HttpGet]
        [Route("/api/Inputs/{id}/Status")]
        public async Task<IActionResult> QueryInputStatus([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await GetDb();

            try
            {
                var session = await GetAdminSession();

                var input = await db.Sites
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Panels)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.View_Status, null)
                    .SelectMany(a => a.InputConfigurationItems)
                    .FirstOrDefaultAsync(e => e.Id == id, ct);

                // An id that does not exist and one on a panel the session cannot see give the
                // same not-found response.
                if (input == null)
                    return BaseController.ReturnNotFoundError(nameof(id), id);

                // The tracker is addressed as a child of the panel by the input's index on that
                // panel. The `as` cast yields null both when no entity exists and when the entity
                // is not an input status, and either case returns not found.
                var status = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, input.ParentPanelId, StatusEntityCategory.Input, input.IndexOnPanel) as InputStatusEntity;
                if (status == null)
                    return BaseController.ReturnNotFoundError(nameof(id), id);

                return Ok(status);
            }
            finally
            {
                db?.Dispose();
            }
        }

        /// <summary>
        /// Mirrors the input status action, but searches relay configuration items and asks the
        /// tracker for an Output child.
        /// </summary>
        [HttpGet] 
        [Route("/api/Outputs/{id}/Status")]
        public async Task<IActionResult> QueryOutputStatus([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await GetDb();

            try
            {
                var session = await GetAdminSession();

                var relay = await db.Sites
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Panels)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.View_Status, null)
                    .SelectMany(a => a.RelayConfigurationItems)
                    .FirstOrDefaultAsync(e => e.Id == id, ct);

                if (relay == null)
                    return BaseController.ReturnNotFoundError(nameof(id), id);

                // Uses the relay's index on its parent panel; a missing entity, or one that is not
                // an output status, returns not found.
                var status = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, relay.ParentPanelId, StatusEntityCategory.Output, relay.IndexOnPanel) as OutputStatusEntity;
                if (status == null)
                    return BaseController.ReturnNotFoundError(nameof(id), id);

                return Ok(status);
            }
            finally
            {
                db?.Dispose();
            }
        }



        /// <summary>
        /// A new array is returned on each call; both list actions use it to build the
        /// schedule-support filter.
        /// </summary>
        private string[] ModelsSupportingSchedule()
        {
            return new[]
            {
                "PRS-Door-Master", "PRS-Door-Master-OSDP", "PRS-Elevator-Master", "PRS-IO-Master", "POE-IO-64",
            };
        }

        /// <summary>
        /// Routing and permission handling match the inputs list, but there is no software-only
        /// option.
        /// </summary>
        [HttpGet]
        [Route("/api/Outputs")]
        [Route("/api/Outputs/ByPrivilege/{permission}")]
        public async Task<ActionResult<GenericPagedResponse<QueryOutputResult>>> Get([FromRoute] Permissions? permission, [FromQuery]QueryOutputs request)
        {
            var db = await GetDb();

            try
            {
                var session = await GetAdminSession();
                var onlySchedule = request.OnlySupportingSchedule.HasValue && request.OnlySupportingSchedule.Value;

                // Only relays whose usage is Normal are listed, and this is applied before the
                // client's optional filter.
                var query = db.Sites
                    .FilterSoftDeleted()
                    .SelectMany(a => a.Panels)
                    .FilterSoftDeleted()
                    .FilterActorByPermission(session, Permissions.View_Status, permission)
                    .SelectMany(a => a.RelayConfigurationItems)
                    .Where(e => e.RelayUsageVal == (int)IORelayUsage.Aux_Out)
                    .OptionalFilter(request.Filter)
                    ;

                if (request.PartitionId != null)
                    query = query.Where(e => e.ParentPanel.PartitionId == request.PartitionId);
                if (request.SiteId != null)
                    query = query.Where(e => e.ParentPanel.SiteId == request.SiteId);

                if (onlySchedule)
                {
                    var supportingModels = ModelsSupportingSchedule();
                    query = query.Where(e => supportingModels.Contains(e.ParentPanel.PanelModel));
                }

                // Time zone and holiday group exist only on the IORelayConfiguration subtype, so
                // rows for any other relay type get null for both fields.
                var result = query.Select(e => new QueryOutputResult
                {
                    Id = e.Id,

                    DefaultRelayUsageVal = e.DefaultRelayUsageVal,
                    RelayUsageVal = e.RelayUsageVal,
                    IsNormallyClosed = e.IsNormallyClosed,
                    IndexOnPanel = e.IndexOnPanel,
                    DoorIndex = e.DoorIndex,
                    Name = e.Name,
                    DoNotReportEvents = e.DoNotReportEvents,
                    ParentPanelId = e.ParentPanelId,
                    CustomerId = e.CustomerId,
                    ParentName = e.ParentPanel.Name,
                    ParentPanelMac = e.ParentPanel.PanelMacAddress,
                    TimeZoneId = e is IORelayConfiguration ? ((IORelayConfiguration)e).TimeZoneId : null,
                });

                // Same default sort as the inputs list: panel name, then relay name, both
                // ascending.
                var response = await DefaultPagedResponse(result, request, new OrderByDefinition(OrderByDirection.Ascending, nameof(QueryOutputResult.ParentName)), new OrderByDefinition(OrderByDirection.Ascending, nameof(QueryOutputResult.Name)));
                return new OkObjectResult(response);
            }
            finally
            {
                // Disposes the context even when the query or paging throws.
                db?.Dispose();
            }
        }
    }
}
