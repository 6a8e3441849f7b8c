/*
 * Hands an integration device the input configurations it should be sent next. A viewable
 * IntegrationDevice is looked up by id and asked for every sendable input and config pair, and the
 * panel and pairs are wrapped in an IntegrationTokenAndRecord. Before the response goes out,
 * tenant login may run, and geographic information may be copied from another viewable panel with
 * the same IP address, found through a second database context.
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
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.WebServices.PanelsService;

partial class PanelsController
{
    /// <summary>
    /// Gets panel input, and the inputs for that config for a particular panel.
    /// Used for sending inputs to a panel.
    /// </summary>
    /// <param name="panelId"></param>
    /// <returns>HttpResponseMessage with resulting model built </returns>
    [HttpGet("{panelId}/GetNextPanelInputAndConfig")]
    [SwaggerCodeProperty((int)ApiCodes.Hardware.GetNextPanelInputAndConfig)]
    public async Task<ActionResult<BasicRecordResponse<IntegrationTokenAndRecord<PanelInputConfiguration, HardwarePanel>>>> GetNextPanelInputAndConfig(int panelId)
    {
        using MainDatabaseContext ctx = await GetDb();
        // Both panel queries below are filtered with this session's View_Panels permission.
        HCCustomSession adminSession = await GetAdminSession();

        var query = ctx.Sites.FilterSoftDeleted()
            .SelectMany(a => a.Panels!.FilterActorByPermission(adminSession, Permissions.View_Panels))
            .Where(t => t is IntegrationDevice).Select(a => (IntegrationDevice)a);

        // Null when the id is unknown, the panel isn't viewable, its site is soft-deleted, or it
        // isn't an IntegrationDevice; each of these gives 404 with no body.
        var panel = await query.FirstOrDefaultAsync(a => a.Id == panelId);

        if (panel == null)
            return new NotFoundResult();

        var cfgInputPairs = panel.GetAllSendableInputsAndConfigsAndResetSentTimesBefore();
        // An empty set is not an error: the caller gets a success response whose record is null,
        // while an unknown panel gives 404.
        if (!cfgInputPairs.Any())
        {
            return new BasicRecordResponse<IntegrationTokenAndRecord<PanelInputConfiguration, HardwarePanel>>(null!);
        }

        var itar = new IntegrationTokenAndRecord<PanelInputConfiguration, HardwarePanel>(panel, cfgInputPairs);

        // Tenant login runs only when no panel sign-out is pending.
        if (panel.PanelAwaitingSignOut == null)
            await panel.HandleTenantLogin(ctx);

        // Non-admin panels copy geographical information from the first viewable panel with the
        // same IP address, other than this panel itself.
        if (panel != null && !panel.AdminOnly!.Value) // then refresh with geographical info.
        {
            using var ctx2 = await GetDb();
            // Excludes the panel itself by Id; with no ordering, which matching panel
            // FirstOrDefaultAsync picks is not fixed.
            var queryByIpAdress =
                from s in ctx2.Sites
                from p in s.Panels!.FilterActorByPermission(adminSession, Permissions.View_Panels)
                where p.IPAddress == panel.IPAddress && p.Id != panel.Id
                select p;
            var otherpanel = await queryByIpAdress.FirstOrDefaultAsync();

            if (otherpanel != null)
                panel.SyncGeoGraphicalInformationWith(otherpanel);
        }

        return new BasicRecordResponse<IntegrationTokenAndRecord<PanelInputConfiguration, HardwarePanel>>(itar);
    }
}
