/*
 * Serves REST endpoints that list a tenant's panel inputs and relay outputs and report the live
 * status of a single one. Each list query walks non-deleted sites to their non-deleted panels and
 * narrows the panels with the caller's session and a ReadHW permission check. It then flattens to
 * the panels' input or relay configuration items and applies type, text, partition and site
 * filters before projecting to a flat result model and paging it. Status lookups find the item by
 * id through the same site-to-panel permission path, then ask the injected status tracker for the
 * child entity keyed by the item's panel id and its index on that panel.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using System.Threading.Tasks;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Auth.Abstract;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using System.Threading;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.CommonActors;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.WebServices.IOService
{
    /// <summary>
    /// Requests must authenticate with either the Cookies or the apikey scheme.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("IO Service", "Query Inputs and Outputs")]
    public class IOController : SydeRo
    {
        /// <summary>
        /// Used only by the status endpoints; the list endpoints read only the database.
        /// </summary>
        private readonly IStatusTracker _statusTracker;

        #region Constructor

        /// <summary>
        /// The first five dependencies go straight to the base class; only the status tracker is
        /// kept here.
        /// </summary>
        public IOController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator,
          ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory,
          IPrivilegeCache privilegeCache, IStatusTracker statusTracker)
          : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _statusTracker = statusTracker;
        }

        #endregion

        #region Input Methods

        /// <summary>
        /// Both routes reach this action. On the plain route permission stays null; on the
        /// ByPrivilege route it is bound from the path segment and handed to the panel permission
        /// filter alongside ReadHW.
        /// </summary>
        [HttpGet("/api/Inputs")]
        [HttpGet("/api/Inputs/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<QueryInputResult>>> Get([FromRoute] Permissions? permission, [FromQuery] QueryInputs request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // These two values are passed unchanged to WhereInputTypeIs to narrow which input
            // configuration items are listed.
            int inputFilter = 16;
            int inputFilterODM = 5;

            // Soft-deleted sites and panels are dropped before the permission filter, so only live
            // panels are checked. SelectMany then flattens to one row per input item, and the
            // request's text filter runs last on those items.
            IQueryable<PanelInputConfiguration> query = db.Sites.FilterSoftDeleted()
              .Include(a => a.Panels)
              .ThenInclude(a => a.InputConfigurationItems)
              .ThenInclude(a => a.OnAction)
              .Include(a => a.Panels)
              .ThenInclude(a => a.InputConfigurationItems)
              .ThenInclude(a => a.OffAction)
              .SelectMany(a => a.Panels)
              .FilterSoftDeleted()
              .FilterActorByPermission(session, Permissions.ReadHW, permission)
              .SelectMany(a => a.InputConfigurationItems)
              .WhereInputTypeIs(inputFilterODM, inputFilter)
              .OptionalFilter(request.Filter);

            // Partition and site filters stack with AND, and a null value leaves that key
            // unfiltered; for example, SiteId 3 with no PartitionId keeps only inputs on panels of
            // site 3.
            if (request.PartitionId.HasValue)
              query = query.Where(e => e.ParentPanel.PartitionId == request.PartitionId);
            if (request.SiteId.HasValue)
              query = query.Where(e => e.ParentPanel.SiteId == request.SiteId);

            // Projecting inside the query lets the database return just these columns, with the
            // parent panel's name and MAC pulled through the navigation instead of loading whole
            // entities.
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
                ParentPanelMac = e.ParentPanel.PanelMacAddress
            });

            // DefaultPagedResponse applies paging and ordering to the still-unexecuted query and
            // is given ascending Name as the ordering definition.
            GenericPagedResponse<QueryInputResult> response = await this.DefaultPagedResponse(result, request, new OrderByDefinition(OrderByDirection.ascending, "Name"));
            return new OkObjectResult(response);
        }

        [HttpGet("/api/Inputs/{Id}/Status")]
        public async Task<IActionResult> QueryInputStatus([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The id is matched only among items reachable through permitted panels, so an input
            // the session cannot read gets the same not-found response as one that does not exist.
            // No input-type filter applies here.
            var input = await db.Sites.FilterSoftDeleted()
              .SelectMany(a => a.Panels)
              .FilterSoftDeleted()
              .FilterActorByPermission(session, Permissions.ReadHW)
              .SelectMany(a => a.InputConfigurationItems)
              .FirstOrDefaultAsync(e => e.Id == id, ct);
            if (input is null)
                return this.ReturnNotFoundError(nameof(id), id);

            // The tracker is keyed by tenant, panel and position on the panel, not by the input's
            // database id. The as cast turns a child of another type into null.
            var status = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, input.ParentPanelId, StatusEntityCategory.Input,
                input.IndexOnPanel) as InputStatusEntity;
            // Covers both a missing child and a type mismatch, reporting either as the id not
            // being found.
            if (status is null)
                return this.ReturnNotFoundError(nameof(id), id);

            return Ok(status);
        }
        #endregion

        #region Output Methods

        /// <summary>
        /// Mirrors the inputs list for relay configuration items, with the same permission routing
        /// for the two routes.
        /// </summary>
        [HttpGet("/api/Outputs")]
        [HttpGet("/api/Outputs/ByPrivilege/{Permission}")]
        public async Task<ActionResult<GenericPagedResponse<QueryOutputResult>>> Get([FromRoute] Permissions? permission, [FromQuery] QueryOutputs request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Passed unchanged to WhereOutputTypeIs, in the opposite argument order to the input
            // query's values.
            int relayFilterOld = 5;
            int relayFilter = 16;

            IQueryable<PanelRelayConfiguration> query = db.Sites.FilterSoftDeleted()
              .SelectMany(a => a.Panels)
              .FilterSoftDeleted()
              .FilterActorByPermission(session, Permissions.ReadHW, permission)
              .SelectMany(a => a.RelayConfigurationItems)
              .WhereOutputTypeIs(relayFilterOld, relayFilter)
              .OptionalFilter(request.Filter);

            // Same AND-combined optional partition and site narrowing as for inputs.
            if (request.PartitionId.HasValue)
                query = query.Where(e => e.ParentPanel.PartitionId == request.PartitionId);
            if (request.SiteId.HasValue)
                query = query.Where(e => e.ParentPanel.SiteId == request.SiteId);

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
                GlobalExternalBuzzer = e.GlobalExternalBuzzer,
                GlobalExternalBuzzerDisableHeldOpen = e.GlobalExternalBuzzerDisableHeldOpen,
                ParentPanelId = e.ParentPanelId,
                CustomerId = e.CustomerId,
                ParentName = e.ParentPanel.Name,
                ParentPanelMac = e.ParentPanel.PanelMacAddress
            });


            // Same ascending Name ordering definition as the inputs list.
            GenericPagedResponse<QueryOutputResult> response = await this.DefaultPagedResponse(result, request, new OrderByDefinition(OrderByDirection.ascending, "Name"));
            return new OkObjectResult(response);
        }

        [HttpGet("/api/Outputs/{Id}/Status")]
        public async Task<IActionResult> QueryOutputStatus([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Same permission-scoped id lookup as the input status, but over relay items.
            var putput = await db.Sites.FilterSoftDeleted()
              .SelectMany(a => a.Panels)
              .FilterSoftDeleted()
              .FilterActorByPermission(session, Permissions.ReadHW)
              .SelectMany(a => a.RelayConfigurationItems)
              .FirstOrDefaultAsync(e => e.Id == id, ct);
            if (putput is null)
                return this.ReturnNotFoundError(nameof(id), id);

            // Looked up under the Output category with the relay's panel id and index; a child
            // that is not an OutputStatusEntity becomes null.
            var status = _statusTracker.GetChild(session.TenantId, StatusEntityCategory.Panel, putput.ParentPanelId, StatusEntityCategory.Output,
                putput.IndexOnPanel) as OutputStatusEntity;

            if (status is null)
                return this.ReturnNotFoundError(nameof(id), id);

            return Ok(status);
        }
        #endregion
    }

    #region Models
    /// <summary>
    /// Query-string model for the inputs list; a null PartitionId or SiteId means no narrowing on
    /// that key.
    /// </summary>
    public class QueryInputs : GenericPagedRequest<QueryInputResult>
    {
        public int? PartitionId { get; set; }
        public int? SiteId { get; set; }
        public bool? OnlyIOPanel { get; set; }
    }
    /// <summary>
    /// Flat row filled by the inputs projection; ParentPanelMac and ParentName come from the parent
    /// panel, not from the input row.
    /// </summary>
    public class QueryInputResult
    {
        public int Id { get; set; }
        public int InputUsageVal { get; set; }
        public bool IsSupervised { get; set; }
        public bool IsInverted { get; set; }
        public bool DoNotReportEvents { get; set; }
        public int IndexOnPanel { get; set; }
        public string Name { get; set; }
        public int ParentPanelId { get; set; }
        public string ParentPanelMac { get; set; }
        public string ParentName { get; set; }
        public int CustomerId { get; set; }
    }

    /// <summary>
    /// Query-string model for the outputs list, with the same null-means-unfiltered rule.
    /// </summary>
    public class QueryOutputs : GenericPagedRequest<QueryOutputResult>
    {
        public int? PartitionId { get; set; }
        public int? SiteId { get; set; }
    }

    /// <summary>
    /// Flat row filled by the outputs projection; ParentName and ParentPanelMac are copied from the
    /// parent panel.
    /// </summary>
    public class QueryOutputResult
    {
        public int Id { get; set; }
        public int DefaultRelayUsageVal { get; set; }
        public int RelayUsageVal { get; set; }
        public bool IsNormallyClosed { get; set; }
        public int IndexOnPanel { get; set; }
        public int DoorIndex { get; set; }
        public string Name { get; set; }
        public bool DoNotReportEvents { get; set; }
        public bool GlobalExternalBuzzer { get; set; }
        public bool GlobalExternalBuzzerDisableHeldOpen { get; set; }
        public int ParentPanelId { get; set; }
        public string ParentPanelMac { get; set; }
        public int CustomerId { get; set; }
        public string ParentName { get; set; }
    }
    #endregion
}
