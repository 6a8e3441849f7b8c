/*
 * Serves HTTP endpoints for dashboard layouts and their widgets: paged listing, lookup by id,
 * resolving the caller's active dashboard, creation, update and soft deletion. Each action first
 * obtains the tenant database through GetDb and the admin session through GetAdminSession, both
 * from the SydeRo base. Queries pass through FilterGlobalByPermission with the permission matching
 * the action, and through FilterSoftDeleted. Create, update and delete change tracked entities and
 * then persist them, with create and delete also recording admin activity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.Controllers.DashboardService
{
    /// <summary>
    /// Requests may authenticate through either the Cookies or the apikey scheme.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    public class DashboardService : SydeRo
    {
        /// <summary>
        /// All dependencies go to the base class, which exposes _adminActivityFactory and
        /// _privilegeCache to the actions below.
        /// </summary>
        public DashboardService(
            IMultiTenantConfigurationManager multiTenantConfigurationManager,
            ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache) :
            base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
        }

        [HttpGet("/api/Dashboards")]
        public async Task<ActionResult<GenericPagedResponse<DashboardLayout>>> QueryDashboards([FromQuery] GenericPagedRequest<DashboardLayout> request, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The permission and soft-delete filters are applied before the caller's optional
            // filter, so that filter can only narrow the visible set.
            var query = db.DashboardLayouts.FilterGlobalByPermission(session, Permissions.ReadDashboard).FilterSoftDeleted().OptionalFilter(request.Filter);
            // Name ascending is passed as the default ordering for the paged response.
            var response = await DefaultPagedResponse(query, request, ct, new OrderByDefinition(OrderByDirection.Ascending, nameof(DashboardLayout.Name)));
            return new OkObjectResult(response);
        }

        [HttpGet("/api/Dashboards/{Id}")]
        public async Task<ActionResult<GenericFindResponse<DashboardLayout>>> FindDashboard([FromRoute] int id, CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // There is no not-found branch here, so an unknown or hidden id still gives a 200
            // response, with a null result passed to GenericFindResponse.
            var result = await db.DashboardLayouts.FilterGlobalByPermission(session, Permissions.ReadDashboard).Include(e => e.Widgets).FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync(ct);
            return new OkObjectResult(new GenericFindResponse<DashboardLayout>(result));
        }

        [HttpGet("/api/Dashboards/Active")]
        public async Task<ActionResult<GenericFindResponse<DashboardLayout>>> FindActiveDashboard(CancellationToken ct = default)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The session's own default takes precedence. A null value becomes 0, which means
            // "unset" and triggers the customer lookup.
            var dashboardId = session.DefaultDashboardId ?? 0;
            if (dashboardId == 0)
            {
                // If no customer row matches, FirstOrDefaultAsync yields 0 and dashboardId stays
                // unset.
                dashboardId = await db.Customers.Where(e => e.Id == session.CustomerId).Select(e => e.DefaultDashboardId).FirstOrDefaultAsync(ct);
            }

            var result = await db.DashboardLayouts.FilterGlobalByPermission(session, Permissions.ReadDashboard).Include(e => e.Widgets).FilterSoftDeleted().Where(e => e.Id == dashboardId).FirstOrDefaultAsync(ct);
            // Bootstrapping is attempted only when no id was resolved at all. A resolved id that
            // is missing or hidden goes straight to not-found.
            if (result == null && dashboardId == 0)
            {
                // The count ignores permissions. If any non-deleted layout exists, even one the
                // caller cannot read, no default is created and the request ends in not-found.
                var dashboardCount = await db.DashboardLayouts.FilterSoftDeleted().CountAsync();
                if (dashboardCount == 0)
                {
                    var defaultDash = DefaultDashboard.GetDefault();
                    db.DashboardLayouts.Add(defaultDash);
                    // This first save gives defaultDash its generated Id, which the customer row
                    // needs next.
                    await db.SaveChangesAsync();
                    var customer = await db.Customers.Where(e => e.Id == session.CustomerId).FirstOrDefaultAsync();
                    // At this point the new layout is already saved, even though the customer is
                    // not found.
                    if (customer == null) return ReturnNotFoundError(nameof(dashboardId), dashboardId);
                    customer.DefaultDashboardId = defaultDash.Id;
                    await db.SaveChangesAsync();
                    return new OkObjectResult(new GenericFindResponse<DashboardLayout>(defaultDash));
                }
            }
            if (result == null) return ReturnNotFoundError(nameof(dashboardId), dashboardId);
            return new OkObjectResult(new GenericFindResponse<DashboardLayout>(result));
        }

        [HttpPost("/api/Dashboards")]
        [RequiresAccessToAnyPartition(Permissions.CreateDashboard)]
        public async Task<ActionResult<GenericAddResponse>> AddDashboard([FromBody] AddDashboard request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The uniqueness check is case-insensitive and covers every non-deleted layout, not
            // only the visible ones. For example, adding "main" fails when "Main" exists.
            if (await db.DashboardLayouts.FilterSoftDeleted().Where(e => e.Name.ToLower() == request.Name.ToLower()).AnyAsync())
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }));
            }

            // CreatedOn uses UTC. Widgets start empty and are filled from the request.
            var dashboard = new DashboardLayout()
            {
                Name = request.Name,
                Description = request.Description,
                IsGlobal = request.IsGlobal,
                CreatedOn = DateTime.UtcNow,
                Widgets = new List<DashboardWidget>()
            };
            foreach (var widget in request.Widgets)
            {
                dashboard.Widgets.Add(new DashboardWidget()
                {
                    Name = widget.Name,
                    Type = widget.Type,
                    X = widget.X,
                    Y = widget.Y,
                    Height = widget.Height,
                    Width = widget.Width,
                    Config = widget.Config
                });
            }

            db.DashboardLayouts.Add(dashboard);
            await _adminActivityFactory.SaveLinked(db, dashboard, ActivityType.Added);
            await db.InclusiveAdd(session, _privilegeCache, Permissions.CreateDashboard, dashboard);
            return new OkObjectResult(new GenericAddResponse() { Id = dashboard.Id });
        }

        [HttpPut("/api/Dashboards/{Id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateDashboard([FromRoute] int id, [FromBody] DashboardLayout request)
        {
            var session = await GetAdminSession();

            var db = await GetDb();
            // The UpdateDashboard permission is required. Widgets are included because the
            // reconciliation below matches against them.
            var dashboard = await db.DashboardLayouts.Include(e => e.Widgets).FilterSoftDeleted().Where(e => e.Id == id).FilterGlobalByPermission(session, Permissions.UpdateDashboard).FirstOrDefaultAsync();
            if (dashboard == null) return ReturnNotFoundError(nameof(id), id);

            dashboard.Name = request.Name;
            dashboard.Description = request.Description;
            dashboard.IsGlobal = request.IsGlobal;

            // Request widgets are matched to stored ones by Id. Matches are updated in place, and
            // anything unmatched is inserted as a new widget.
            foreach (var widget in request.Widgets)
            {
                var existing = dashboard.Widgets.FirstOrDefault(e => e.Id == widget.Id);
                if (existing == null)
                {
                    // Forcing Id to 0 lets the database assign a key, and LayoutId ties the widget
                    // to this layout whatever the client sent.
                    widget.LayoutId = dashboard.Id;
                    widget.Id = 0;
                    db.DashboardWidgets.Add(widget);
                }
                else
                {
                    // Type is not copied here, so an existing widget keeps its type.
                    existing.Name = widget.Name;
                    existing.X = widget.X;
                    existing.Y = widget.Y;
                    existing.Width = widget.Width;
                    existing.Height = widget.Height;
                    existing.Config = widget.Config;
                }
            }

            // Stored widgets whose Id appears nowhere in the request are deleted. For example,
            // with stored ids 1, 2 and 3 and request ids 1, 3 and 7: 1 and 3 are updated, 7 is
            // added and 2 is removed.
            var toRemove = dashboard.Widgets.Where(e => !request.Widgets.Any(f => f.Id == e.Id)).ToList();
            foreach (var widget in toRemove)
                db.DashboardWidgets.Remove(widget);

            // The response carries the number of rows SaveChangesAsync reports as written.
            return new GenericUpdateResponse(id, await db.SaveChangesAsync());
        }

        [HttpDelete("/api/Dashboards/{Id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeleteDashboard([FromRoute] int id)
        {
            var session = await GetAdminSession();

            var db = await GetDb();
            var dashboard = await db.DashboardLayouts.FilterSoftDeleted().Where(e => e.Id == id).FilterGlobalByPermission(session, Permissions.DeleteDashboard).FirstOrDefaultAsync();
            if (dashboard == null) return ReturnNotFoundError(nameof(id), id);
            // Deletion is refused while any administrator has this layout as their default.
            var inUse = await db.Administrators.AnyAsync(e => e.DefaultDashboardId == dashboard.Id);
            if (inUse)
                return await ReturnValidationError(id, new ValidationResult(Lang.Validation.DashboardInUseAdmin));

            // This reads the DefaultDashboardId of the first Customers row returned, with no
            // filter applied.
            var defaultDashboardId = await db.Customers.Select(e => e.DefaultDashboardId).FirstOrDefaultAsync();
            if (defaultDashboardId == id)
                return await ReturnValidationError(id, new ValidationResult(Lang.Validation.DashboardInUseSystem));

            // The entity stays in the set. The soft-delete change and the activity record from
            // Create are persisted by the single save that follows.
            dashboard.DoSoftDelete();
            _adminActivityFactory.Create(db, dashboard, ActivityType.Deleted);
            await db.SaveChangesAsync();
            return new GenericDeleteResponse(id);
        }
    }
}
