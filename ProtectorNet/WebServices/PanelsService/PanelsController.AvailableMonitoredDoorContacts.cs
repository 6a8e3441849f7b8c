/*
 * Lists the door-contact inputs on one I/O panel that no live monitored door uses yet. The panel's
 * existence is checked first without permission filters. The inputs already taken by doors are
 * then loaded. A second, permission- and customer-scoped query keeps only the matching inputs that
 * are not taken. The result is mapped to response DTOs.
 */
using System.ComponentModel.DataAnnotations;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.ModelBinder;
using ProtectorNet.NCE;
using ProtectorNet.Obsidian;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.PanelsService;


public partial class PanelsController : SydeRo
{
    #region Available Items API
    [HttpGet("/api/Panels/{panelId}/AvailableMonitoredDoorContacts")]
    public async Task<ActionResult<GetAvailableMonitoredDoorInputsResponse>> Get([FromRoute] int panelId,
                                [FromQuery] GetAvailableMonitoredDoorInputs request)
    {
        using var db = await GetDb();
        var session = await GetAdminSession();

        // Only IOPanel rows count, so an id that belongs to another panel kind also yields the
        // validation error.
        var result = await db.Panels.Where(t => t is IOPanel).Where(a => a.Id == panelId).FirstOrDefaultAsync();
        if (result == null)
        {
            return await BaseController.ReturnValidationError(request,
                new ValidationResult("No Panel Found"));
        }

        // The input usage value an input needs depends on the panel model: 253 for a PRS panel,
        // otherwise 2.
        var doorContactUsage = result.Is().PRS() ? (int)IOInputUsage.Monitored_Door_Contact : (int)IOInputUsage.Door_Contact;
        // Soft-deleted doors are skipped, so their inputs become available again.
        var usedInputs = await db.MonitoredDoors.FilterSoftDeleted()
                                                .Where(a => a.ParentPanelId == panelId)
                                                .Select(a => a.InputId)
                                                .ToListAsync();

        // Permission and customer scope apply only here, so a panel outside the admin's scope
        // gives an empty list, not an error.
        var inputConfigurationItems = await db.Panels.Where(t => t is IOPanel)
            .FilterActorByPermission(session, Db.Permissions.View_Panels)
            .BindCustomer(session.CustomerId)
            .SelectMany(a => a.InputConfigurationItems)
            .Where(a => a.InputUsageVal == doorContactUsage &&
                     !usedInputs.Contains(a.Id) &&
                     a.ParentPanelId == panelId)
            .ToListAsync();

        var response = new List<AvailableMonitoredDoorContacts>();

        foreach (var item in inputConfigurationItems)
        {
            response.Add(new AvailableMonitoredDoorContacts
            {
                InputId = item.Id,
                InputName = item.Name,
                PanelId = item.ParentPanelId,
                PanelName = item.ParentPanel.Name
            });
        }


        // When no inputs qualify, the response is still OK, with an empty Results list.
        return new OkObjectResult(new GetAvailableMonitoredDoorInputsResponse { Results = response });
    }
    #endregion
}
