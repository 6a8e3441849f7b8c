/*
 * Builds one composable panel query and returns it as a paged response sorted by name. The base
 * query drops soft-deleted panels, panels on deleted sites and two excluded models, then applies
 * the admin's View permission filter and the optional request filter. Route values then narrow it
 * by panel kind and class. When a privilege is given, the results are loaded and copied into
 * lightweight panels before the partition, model and advanced filters are applied. The paging
 * helper runs last.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Common;
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Logging;
using ProtectorNet.Auth.Abstract;
using LinqKit;
using Microsoft.AspNetCore.Http;

namespace ProtectorNet.WebServices.PanelsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    public partial class PanelsController : SydeRo
    {
        #region Query Panel(s)
        /// <summary>
        /// All six routes reach this action, and a route segment a route lacks arrives as null. For
        /// example, /api/Panels/OfType/{panelType} leaves panelClass and permission null.
        /// </summary>
        [HttpGet("/api/Panels/OfType/{panelType}/ByPrivilege/{permission}")]
        [HttpGet("/api/Panels/OfType/{panelType}/{panelClass}")]
        [HttpGet("/api/Panels/OfType/{panelType}/{panelClass}/ByPrivilege/{permission}")]
        [HttpGet("/api/Panels/ByPrivilege/{permission}")]
        [HttpGet("/api/Panels/OfType/{panelType}")]
        [HttpGet("/api/Panels")]
        public async Task<ActionResult<GenericPagedResponse<HardwarePanel>>> QueryPanels([FromRoute] PanelClassification? panelType, [FromRoute] PanelClass? panelClass, [FromRoute] Permissions? permission, [FromQuery] QueryPanels request, CancellationToken ct = default)
        {

            using var db = await GetDb();

            var session = await GetAdminSession();

            // The query is only composed here. Nothing reaches the database until the list is
            // loaded below or the paging helper runs.
            var innerQuery = db.Panels
                .FilterSoftDeleted()
                .Where(e => e.Site.DeletedOn == null)
                .Where(e => e.PanelModel != "Evo-Saffire" && e.PanelModel != "TorneTra")
                .FilterActorByPermission(session, Permissions.View_Panels, permission)
                .OptionalFilter(request.Filter);

            IQueryable<HardwarePanel> stage2Query;

            if (panelType != null)
            {
                // A classification other than Door, Elevator or IO falls to the default branch and
                // keeps every panel kind.
                switch (panelType)
                {
                    case PanelClassification.Door:
                        stage2Query = innerQuery.Where(t => t is DoorPanel);
                        break;
                    case PanelClassification.Elevator:
                        stage2Query = innerQuery.Where(t => t is ElevatorPanel);
                        break;
                    case PanelClassification.InputOutput:
                        stage2Query = innerQuery.Where(t => t is IOPanel);
                        break;
                    default:
                        stage2Query = innerQuery;
                        break;
                }
            }
            else
            {
                stage2Query = innerQuery;
            }

            if (panelClass != null)
            {
                // Only ODM and PRS change the query. Any other class value leaves it as it was.
                switch (panelClass)
                {
                    case PanelClass.ODM:
                        stage2Query = stage2Query.IsNot().PRS();
                        break;
                    case PanelClass.PRS:
                        stage2Query = stage2Query.Is().PRS();
                        break;
                }
            }

            //If querying based on permissions, query using the actual db
            if (permission != null)
            {
                // Loading the list here means every later filter and the paging run in memory over
                // the full filtered set, not in the database.
                var q = await stage2Query.ToListAsync();
                // Only these eight fields are copied. Every other GenericPanel property keeps its
                // default value for the later filters and for the response.
                stage2Query = q.Select(b => new GenericPanel
                {
                    Name = b.Name,
                    Description = b.Description,
                    SiteId = b.SiteId,
                    Id = b.Id,
                    CustomerId = b.CustomerId,
                    PartitionId = b.PartitionId,
                    PanelModel = b.PanelModel,
                    IntegratedMotionEnabled = b.IntegratedMotionEnabled
                }).AsQueryable();
            }


            if (request.PartitionId != null)
            {
                stage2Query = stage2Query.Where(e => e.PartitionId == request.PartitionId);
            }
            // PanelModel acts only as one of these two exclusion keywords. Any other value,
            // including null, filters nothing.
            if (request.PanelModel == "NotEngageGateway")
                stage2Query = stage2Query.Where(e => e.PanelModel != "Engage-Gateway");
            if (request.PanelModel == "NotAssaLockset")
                stage2Query = stage2Query.Where(e => e.PanelModel != "Assa-Lockset");
            // When AdvFilter is null, the comparison is false, so the block is skipped.
            if (request.AdvFilter?.Length > 0)
            {
                // Maps each field name an advanced filter may use to the helper that builds its
                // predicate. PartitionId and SiteId are compared as ints, and Online as a bool.
                var filterMap = new Dictionary<string, Func<ExpressionStarter<HardwarePanel>, FilterCondition, FilterOperator, string, System.Linq.Expressions.Expression<Func<HardwarePanel, bool>>>>()
                {
                    ["PartitionId"] = HardwarePartitionInnerExp,
                    ["SiteId"] = HardwareSitePanelInnerExp,
                    ["Online"] = HardwareStatusInnerExp
                };
                // AsExpandable lets LinqKit expand the predicate assembled by Filter before the
                // query provider sees it.
                stage2Query = stage2Query.AsExpandable().Where(request.AdvFilter.Filter(filterMap));
            }

            // Name ascending is passed as the default ordering, and the paging values come from
            // the request.
            return new OkObjectResult(await DefaultPagedResponse(stage2Query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, "Name")));
        }
        #endregion Query Panel(s)

    }
}
