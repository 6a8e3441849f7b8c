/*
 * Serves the dashboard-layout endpoints: paged listing, lookup by id, built-in defaults, resolving
 * the caller's active dashboard, adding, updating, binding properties and soft-deleting. Each
 * action opens a context with GetDb, reads the admin session and disposes the context in a finally
 * block. Most actions share one visibility rule: a layout must pass FilterGlobalByPermission and
 * FilterSoftDeleted and be either global or linked to the caller through its Administrators
 * assignments. AddDashboard creates that link for non-global layouts. Edit and delete first read
 * IsGlobal to choose the global or admin permission, then reload the layout under it.
 */
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;

using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Attributes;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CacheTools;

namespace ProtectorNet.WebAPI.Controllers.DashboardService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class DashboardService : SydeRo
{
    /// <summary>
    /// Forwards all five injected services to the base constructor unchanged and does nothing else.
    /// </summary>
    public DashboardService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) : base(multiTenantConfigurationManager, dbLocator,
        linkingManager, adminActivityFactory, privilegeCache) { }

    [HttpGet("/api/Dashboards")]
    public async Task<ActionResult<GenericPagedResponse<DashboardLayout>>> QueryDashboards([FromQuery] GenericPagedRequest<DashboardLayout> request,
        [FromQuery] bool isGlobal = false,
        CancellationToken ct = default)
    {
        var db = await GetDb();

        try
        {
            var session = await GetAdminSession();
            var query = db.DashboardLayouts.Include(e => e.Administrators).FilterGlobalByPermission(session, Permissions.View_Dashboards).FilterSoftDeleted();
            // With isGlobal true, only global layouts are listed. With false, global layouts plus
            // those assigned to the calling administrator are listed, so one admin's private
            // layouts stay out of another's list.
            query = isGlobal ? query.Where(e => e.IsGlobal) : query.Where(e => e.IsGlobal || e.Administrators.Any(f=>f.AdministratorId == session.AdministratorId));
            query = query.OptionalFilter(request.Filter);

            // Name ascending is passed as the default ordering for the paged query.
            var result = await DefaultPagedResponse(query, request, ct, new[] { new OrderByDefinition(OrderByDirection.Asc, nameof(DashboardLayout.Name)) });
            return new OkObjectResult(result);
        }
        finally
        {
            db.Dispose();
        }

    }

    [HttpGet("/api/Dashboards/{id}")]
    public async Task<ActionResult<GenericFindResponse<DashboardLayout>>> FindDashboard([FromRoute] int id, CancellationToken ct = default)
    {
        var db = await GetDb();

        try
        {
            var session = await GetAdminSession();

            // Widgets are included here but not in the listing, so only the single-item lookup
            // returns the widget collection.
            var result = await db.DashboardLayouts.Include(e => e.Administrators).Include(e=>e.Widgets)
                .FilterGlobalByPermission(session, Permissions.View_Dashboards)
                .Where(e => e.IsGlobal || e.Administrators.Any(f => f.AdministratorId == session.AdministratorId))
                .FilterSoftDeleted().Where(e => e.Id == id).FirstOrDefaultAsync(ct);

            // FirstOrDefaultAsync yields null for a missing, deleted or invisible id, and that
            // null is wrapped as is; no not-found error is produced here.
            return new OkObjectResult(new GenericFindResponse<DashboardLayout>(result));
        }
        finally
        {
            db.Dispose();
        }

    }

    [HttpGet("/api/Dashboards/Default/{id}")]
    public async Task<ActionResult<GenericFindResponse<DashboardLayout>>> FindDefaultDashboard([FromRoute] DefaultDashboards id)
    {
        var db = await GetDb();

        try
        {
            var session = await GetAdminSession();

            var result = new DashboardLayout();
            // The initial new DashboardLayout is always replaced. StandardDashboard is built for
            // "en-US", while HomeDashboard and any other enum value both get GetDefault().
            switch(id)
            {
                case DefaultDashboards.StandardDashboard:
                    result = DefaultDashboard.GetStandardDashboard("en-US");
                    break;
                case DefaultDashboards.HomeDashboard:
                    result = DefaultDashboard.GetDefault();
                    break;
                default:
                    result = DefaultDashboard.GetDefault();
                    break;
            }

            return new OkObjectResult(new GenericFindResponse<DashboardLayout>(result));
        }
        finally
        {
            db.Dispose();
        }

    }

    [HttpGet("/api/Dashboards/Active")]
    public async Task<ActionResult<GenericFindResponse<DashboardLayout>>> FindActiveDashboard(CancellationToken ct = default)
    {
        var db = await GetDb();

        try
        {
            var session = await GetAdminSession();
            // The caller's administrator row is loaded only within the session's customer and only
            // if not soft-deleted; without it the request ends in not-found.
            var admin = await db.Administrators.BindCustomer(session.CustomerId).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == session.AdministratorId);
            if (admin is null) return ReturnNotFoundError(nameof(session.AdministratorId), session.AdministratorId);

            int? dashboardId = admin.DefaultDashboardId;
            // A null or 0 admin default falls back to the customer's DefaultDashboardId, so an
            // admin-level choice overrides the customer-level one.
            if (dashboardId is null || dashboardId == 0) dashboardId = await db.Customers.Where(e => e.Id == session.CustomerId).Select(e => e.DefaultDashboardId).FirstOrDefaultAsync(ct);

            var result = await db.DashboardLayouts.Include(e=>e.Widgets).FilterGlobalByPermission(session, Permissions.View_Dashboards)
                                               .FilterSoftDeleted().Where(e => e.Id == dashboardId).FirstOrDefaultAsync(ct);

            // Check if this customer has no dashboards, in which case we'll just go ahead and create one.
            if (result is null && dashboardId == 0)
            {
                // Counts every layout passing FilterSoftDeleted, without the permission filter. A
                // default is created only when none exist at all. Example: the admin default is
                // null and the customer default is 0, so the lookup for Id 0 finds nothing; a
                // count of 0 then creates one, and any nonzero count falls through to not-found.
                var dashboardCount = await db.DashboardLayouts.FilterSoftDeleted().CountAsync();
                if (dashboardCount == 0)
                {
                    var defaultDash = DefaultDashboard.GetDefault();

                    // Create the default dashboard in the tenant.
                    db.DashboardLayouts.Add(defaultDash);
                    // This save must happen first so that EF Core fills in defaultDash.Id, which
                    // the customer row needs below.
                    await db.SaveChangesAsync();

                    // Make it the customer's default dashboard.
                    var customer = await db.Customers.Where(e => e.Id == session.CustomerId).FirstOrDefaultAsync();
                    // If the customer row is missing, the dashboard has already been saved but is
                    // not linked as anyone's default.
                    if (customer is null) return ReturnNotFoundError(nameof(dashboardId), dashboardId);

                    customer.DefaultDashboardId = defaultDash.Id;
                    await db.SaveChangesAsync();

                    return new OkObjectResult(new GenericFindResponse<DashboardLayout>(defaultDash));
                }
            }

            if (result is null) return ReturnNotFoundError(nameof(dashboardId), dashboardId);

            return new OkObjectResult(new GenericFindResponse<DashboardLayout>(result));
        }
        finally
        {
            db.Dispose();
        }

    }

    [HttpPost("/api/Dashboards")]
    public async Task<ActionResult<GenericAddResponse>> AddDashboard([FromBody] AddDashboard request)
    {
        var db = await GetDb();

        try
        {
            var session = await GetAdminSession();
            // The permission depends on the requested IsGlobal flag, so adding a shared layout and
            // a private one are gated separately.
            var perm = request.IsGlobal ? Permissions.Add_Global_Dashboards : Permissions.Add_Admin_Dashboards;
            if (!session.HasPermission(perm))
            {
                return await ReturnValidationError(request, new ValidationResult($"{Validation.PermissionNotAssigned}"));
            }

            // Name uniqueness is case-insensitive and spans every non-deleted layout, not just the
            // caller's. For example, "Ops" is rejected when "OPS" exists.
            if (await db.DashboardLayouts.Include(e=>e.Administrators).FilterSoftDeleted().AnyAsync(e => e.Name.ToLower() == request.Name.ToLower()))
            {
                return await ReturnValidationError(request, new ValidationResult($"{Validation.NameInUse}", new[] { nameof(request.Name) }));
            }

            var dashboard = new DashboardLayout
            {
                Name = request.Name,
                Description = request.Description,
                IsGlobal = request.IsGlobal,
                ShowPanelsOnlineWidget = request.ShowPanelsOnlineWidget,
                CreatedOn = DateTime.UtcNow,

                Widgets = new List<DashboardWidget>(),
                Administrators = new List<DashboardAdminAssignment>(),
            };

            // Widgets are copied into new entities field by field, so any Id or layout key sent in
            // the request is never used.
            foreach(var widget in request.Widgets)
            {
                dashboard.Widgets.Add(new DashboardWidget
                {
                    Name = widget.Name,
                    Type = widget.Type,
                    X=widget.X,
                    Y=widget.Y,
                    Height=widget.Height,
                    Width=widget.Width,
                    Config=widget.Config
                });
            }

            // Setting the navigation lets EF Core fill in the admin's foreign key once the new
            // layout is saved. If the admin row is not found, the flag is silently ignored.
            if (request.SetAsDefault)
            {
                var admin = await db.Administrators.BindCustomer(session.CustomerId).FilterSoftDeleted()
                                                    .FirstOrDefaultAsync(e=>e.Id==session.AdministratorId);
                if (admin is not null)
                {
                    admin.DefaultDashboard = dashboard;
                }
            }

            // This assignment is what makes a non-global layout visible to its creator in the
            // query, find, edit and delete paths.
            if(!request.IsGlobal)
            {
                dashboard.Administrators.Add(new DashboardAdminAssignment
                {
                    AdministratorId = session.AdministratorId,
                });                
            }

            db.DashboardLayouts.Add(dashboard);
            await _adminActivityFactory.SaveLinked(db, dashboard, ActivityType.Added);
            await db.InclusiveAdd(session, _privilegeCache, Permissions.Add_Global_Dashboards, dashboard);

            // EF Core fills in a generated key only when the tracked entity is saved, so Id is
            // read after SaveLinked and InclusiveAdd have run.
            return new OkObjectResult(new GenericAddResponse
            {
                Id = dashboard.Id
            });
        }
        finally
        {
            db.Dispose();
        }

    }

        [HttpPut("/api/Dashboards/{id}")]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateDashboard([FromRoute] int id, [FromBody] DashboardLayout request)
    {
        // The session is read before the context is opened. A failure here leaves nothing to
        // dispose, and the try block starts only after GetDb.
        var session = await GetAdminSession();
        var db = await GetDb();

        try
        {
            // For a missing id, IsGlobal reads as false, so the admin permission is used and the
            // load below returns null, giving not-found.
            var isGlobal = await db.DashboardLayouts.FilterSoftDeleted().Where(e => e.Id == id).Select(e => e.IsGlobal).FirstOrDefaultAsync();
            var perm = isGlobal ? Permissions.Edit_Global_Dashboards : Permissions.Edit_Admin_Dashboards;

            var dashboard = await db.DashboardLayouts.Include(e=>e.Widgets).Include(e => e.Administrators).FilterGlobalByPermission(session, perm).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id);
            if (dashboard is null) return ReturnNotFoundError(nameof(id), id);

            // A private layout not assigned to the caller is answered the same way as a missing
            // id.
            if (!dashboard.IsGlobal && !dashboard.Administrators.Any(e=>e.AdministratorId == session.AdministratorId)) return ReturnNotFoundError(nameof(id), id);

            // Turning a private layout into a global one also requires Edit_Global_Dashboards; the
            // reverse change has no extra check here.
            if (request.IsGlobal && !dashboard.IsGlobal && !session.HasPermission(Permissions.Edit_Global_Dashboards))
            {
                return await ReturnValidationError(request, new ValidationResult($"{Validation.PermissionNotAssigned}"));
            }

            dashboard.Name = request.Name;
            dashboard.Description = request.Description;
            dashboard.IsGlobal = request.IsGlobal;
            dashboard.ShowPanelsOnlineWidget = request.ShowPanelsOnlineWidget;

            // Request widgets are matched to stored ones by Id. Example: stored {5, 7}, request
            // {5, 0}. Widget 5 gets its name, position, size and Config updated. Widget 0 is added
            // as new with its key reset so the database generates one. Widget 7 is removed below.
            // Type is not copied onto existing widgets.
            foreach (var widget in request.Widgets)
            {
                var existing = dashboard.Widgets.FirstOrDefault(e => e.Id == widget.Id);
                if (existing is null)
                {
                    widget.LayoutId= dashboard.Id;
                    widget.Id = 0;

                    db.DashboardWidgets.Add(widget);
                }
                else
                {
                    existing.Name = widget.Name;
                    existing.X = widget.X;
                    existing.Y = widget.Y;
                    existing.Width=widget.Width;
                    existing.Height=widget.Height;
                    existing.Config=widget.Config;
                }
            }

            // Any loaded widget whose Id is absent from the request is deleted, so the request
            // must carry the full widget list.
            var toRemove = dashboard.Widgets.Where(e => !request.Widgets.Any(f=>f.Id == e.Id)).ToList();
            foreach(var widget in toRemove)
                db.DashboardWidgets.Remove(widget);

            var result = id;
            // The response carries the id and the row count that SaveChangesAsync reports.
            return new GenericUpdateResponse(result, await db.SaveChangesAsync());
        }
        finally
        {
            db.Dispose();
        }
    }

    [HttpPut("/api/Dashboards/{id}/ShowPanelsOnlineWidget")]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateDashboardShowPanelsOnlineWidget([FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
        var session = await GetAdminSession();
        var db = await GetDb();

        try
        {
            var isGlobal = await db.DashboardLayouts.FilterSoftDeleted().Where(e => e.Id == id).Select(e => e.IsGlobal).FirstOrDefaultAsync();
            var perm = isGlobal ? Permissions.Edit_Global_Dashboards : Permissions.Edit_Admin_Dashboards;

            var dashboard = await db.DashboardLayouts.Include(e => e.Administrators).FilterGlobalByPermission(session, perm).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id);
            if (dashboard is null) return ReturnNotFoundError(nameof(id), id);

            if (!dashboard.IsGlobal && !dashboard.Administrators.Any(e => e.AdministratorId == session.AdministratorId)) return ReturnNotFoundError(nameof(id), id);

            // The route names a single field, but which properties change is decided by Bind and
            // the contents of request.Properties.
            await dashboard.Bind(request.Properties, db);

            var result = id;
            return new GenericUpdateResponse(result, await db.SaveChangesAsync());
        }
        finally
        {
            db.Dispose();
        }
    }

    [HttpDelete("/api/Dashboards/{id}")]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteDashboard([FromRoute] int id)
    {
        var session = await GetAdminSession();
        var db = await GetDb();

        try
        {
            var isGlobal = await db.DashboardLayouts.FilterSoftDeleted().Where(e => e.Id == id).Select(e => e.IsGlobal).FirstOrDefaultAsync();
            var perm = isGlobal ? Permissions.Delete_Global_Dashboards : Permissions.Delete_Admin_Dashboards;

            var dashboard = await db.DashboardLayouts.Include(e => e.Administrators).FilterGlobalByPermission(session, perm).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id);
            if (dashboard is null) return ReturnNotFoundError(nameof(id), id);

            if (!dashboard.IsGlobal && !dashboard.Administrators.Any(e => e.AdministratorId == session.AdministratorId)) return ReturnNotFoundError(nameof(id), id);
            
            // Deletion is refused while any administrator row points at this layout as its
            // default; this check does not filter soft-deleted administrators.
            var inUse = await db.Administrators.AnyAsync(e => e.DefaultDashboardId == dashboard.Id);
            if(inUse)
            {
                return await ReturnValidationError(id, new ValidationResult($"{Validation.DashboardInUseAdmin}"));
            }

            // Compares id with the DefaultDashboardId of the first customer row returned; no
            // customer filter is applied.
            var customerInUse = await db.Customers.Select(e => e.DefaultDashboardId).FirstOrDefaultAsync() == id;
            if (customerInUse)
            {
                return await ReturnValidationError(id, new ValidationResult($"{Validation.DashboardInUseSystem}"));
            }

            // The row is marked deleted rather than removed, so FilterSoftDeleted hides it from
            // every other action. Create receives db before SaveChangesAsync, so whatever it adds
            // to that context goes out in the same save.
            dashboard.DoSoftDelete();
            _adminActivityFactory.Create(db, dashboard, ActivityType.Deleted);
            await db.SaveChangesAsync();
            return new GenericDeleteResponse(id);
        }
        finally
        {
            db.Dispose();
        }
    }

}
