/*
 * Returns the relay map of one elevator panel the caller may view. Panels are reached through
 * non-deleted sites, filtered by the admin session's View permission and their own soft deletion,
 * and narrowed to ElevatorPanel before the id lookup. The panel's non-deleted elevators and their
 * floors are then loaded in a separate query and assigned to the panel, and only after that is
 * CreateRelayMap(false) called.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Db;
using ProtectorNet.Db.SQL;
using ProtectorNet.Lang;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.DTOs;
using ProtectorNet.WebServices.Exceptions;
using ProtectorNet.WebServices.Extensions;
using ProtectorNet.WebServices.Helpers;
using ProtectorNet.WebServices.Helpers.TransportProtocol;
using ProtectorNet.WebServices.Middleware.Attributes;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Transactions;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.WebServices.DTOs.Software;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.WebServices.PanelsService;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Health.DTOs;
using ProtectorNet.Health;
using ProtectorNet.NCE.Expressions;
using static ProtectorNet.ServiceExtensionHelpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.WebServices.PanelsService;

#region Controller
[Authorize(AuthenticationSchemes = "Cookies,apikey")]
public partial class PanelsController : SydeRo
{
    [Route("{id:int}/GetElevatorRelayMap")]
    [HttpPost]
    [SwaggerCodePropertyAttribute((int)ApiCodes.Hardware.GetRelayMap, true)]
    public async Task<ActionResult<GenericFindResponse<ElevatorRelayMap>>> GetElevatorRelayMapAsync(int id)
    {
        using MainDatabaseContext ctx = await GetDb();
        // The session decides which panels pass the permission filter below.
        HCCustomSession adminSession = await GetAdminSession();

        var q = ctx.Sites.FilterSoftDeleted()
            .SelectMany(a => a.Panels!)
            .FilterActorByPermission(adminSession, Permissions.View)
            .FilterSoftDeleted()
            .Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a);

        // The id is matched after all filters, so a panel that is deleted, not viewable or not an
        // elevator panel returns null just like an unknown id.
        var panel = await q.FirstOrDefaultAsync(a => a.Id == id);

        // Gives 404 with the requested id as the body.
        if (panel == null)
            return new NotFoundObjectResult(id);

        // Replaces panel.Elevators with the elevators whose ParentPanelId matches, floors
        // included.
        panel.Elevators = await ctx.Elevators.FilterSoftDeleted()
            .Include(e => e.Floors)
            .Where(e => e.ParentPanelId == panel.Id).ToListAsync();

        var relayMap = panel.CreateRelayMap(false);

        return new OkObjectResult(new GenericFindResponse<ElevatorRelayMap>(relayMap));
    }
}
#endregion
