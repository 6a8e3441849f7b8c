/*
 * Two endpoints pick which door-panel inputs a request targets: either every input of one site, or
 * a list of input ids. Only sites and panels that are not soft-deleted, and only devices the admin
 * session may control, are considered. The chosen inputs are grouped by their parent panel's MAC
 * address, an admin activity is added to the context for each input, and the MAC-to-index map goes
 * to _webLink. Changes are saved only after that call, and the same map is returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.PanelCommandsService;

public partial class PanelCommandsController : SydeRo
{
    /// <summary>
    /// A siteId in the route takes precedence: when it is present, InputIds in the body is ignored.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Override_Input)]
    [HttpPost("/api/PanelCommands/OverrideInput")]
    [HttpPost("/api/PanelCommands/{siteId}/OverrideInput")]
    [IgnoreLicenseRequestFilter]
    public async Task<ActionResult<OverrideInputResponse>> OverrideInput(
        [FromRoute] int? siteId,
        [FromBody] OverrideInput request)
    {
        using MainDatabaseContext db = await GetDb();
        // The session supplies the TenantId passed to _webLink and the rights checked by
        // FilterDevicesByPermission.
        HCCustomSession session = await GetAdminSession();

        // Soft-deleted rows are filtered at both site and panel level, and each input carries its
        // ParentPanel, which is later used as the grouping key.
        IQueryable<HardwarePanel> baseQuery = db.Sites
            .FilterSoftDeleted()
            .SelectMany(a => a.Panels)
            .Include(a => a.InputConfigurationItems)
            .ThenInclude(a => a.ParentPanel)
            .FilterSoftDeleted();

        // Only panels whose type is in the PRS or IO type lists can be overridden.
        var panelTypes = new List<string>(PanelModelHelpers.PRS_TYPES);
        panelTypes.AddRange(PanelModelHelpers.IO_TYPES);

        Dictionary<string, List<PanelInputConfiguration>> toOverride;
        if (siteId.HasValue)
        {
            // Grouping runs in memory after ToListAsync, which is why ParentPanel is included. For
            // example, inputs 1 and 3 on panel AA and input 2 on panel BB become {AA: [1, 3], BB:
            // [2]}.
            toOverride = (await baseQuery.Where(a => a.SiteId == siteId)
                                    .Where(a => panelTypes.Contains(a.PanelModel))
                                    .SelectMany(a => a.InputConfigurationItems)
                                    .Include(a => a.ParentPanel)
                                .FilterDevicesByPermission<PanelInputConfiguration, HardwarePanel>(session, Permissions.Override_Input).ToListAsync())
                .GroupBy(a => a.ParentPanel.PanelMacAddress)
                .ToDictionary(a => a.Key, a => a
                    .Select(b => b)
                    .ToList());
        }
        else if (request.InputIds is { Count: > 0 })
        {
            // An id listed twice still matches its input only once, because the ids are used in a
            // Contains test.
            int[] inputIds = request.InputIds.ToArray();
            toOverride = (await baseQuery.Where(a => panelTypes.Contains(a.PanelModel))
                                    .SelectMany(a => a.InputConfigurationItems)
                                    .FilterDevicesByPermission<PanelInputConfiguration, HardwarePanel>(session, Permissions.Override_Input)
                                .Include(a => a.ParentPanel)
                                .Where(a => inputIds.Contains(a.Id)).ToListAsync())
                .GroupBy(a => a.ParentPanel.PanelMacAddress)
                .ToDictionary(a => a.Key, a => a
                    .Select(b => b)
                    .ToList());
        }
        else
        {
            // Reached when there is no siteId and InputIds is null or empty; the error names both
            // fields.
            return await ReturnValidationError(request, new ValidationResult(Validation.SiteOrInputRequired, new[] { "SiteId", "InputIds" }));
        }

        // An empty map means nothing matched after the type, permission and soft-delete filters.
        // When only some ids match, the request goes ahead with the matched subset and gives no
        // error.
        if (toOverride.Count == 0)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.InputNotFound));
        }

        foreach (KeyValuePair<string, List<PanelInputConfiguration>> panel in toOverride)
        {
            foreach (PanelInputConfiguration input in panel.Value)
            {
                // Any OverrideType value other than these three records no activity for the input.
                switch (request.OverrideType)
                {
                    case InputOverrideType.NotAllowed:
                        _adminActivityFactory.Create(db, input, ActivityType.OverrideInputNotMonitored);
                        break;
                    case InputOverrideType.Allowed:
                        _adminActivityFactory.Create(db, input, ActivityType.OverrideInputMonitored);
                        break;
                    case InputOverrideType.Resume:
                        _adminActivityFactory.Create(db, input, ActivityType.Resumed);
                        break;
                }
            }
        }

        // Each panel receives only the IndexOnPanel values of its inputs, not their database ids.
        _webLink.OverrideInputs(session.TenantId, toOverride.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList()), request.OverrideType);

        // The activity rows added above are written only here, after _webLink has been called.
        await db.SaveChangesAsync();
        // The response repeats the override type and the same MAC-to-index map that was
        // dispatched.
        return new OkObjectResult(new OverrideInputResponse(request.OverrideType, toOverride.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList())));
    }

    /// <summary>
    /// Follows the same flow as OverrideInput, except that only inputs flagged SoftwareInput are
    /// eligible and the panel type is not checked.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Override_Input)]
    [HttpPost("/api/PanelCommands/SetSoftwareInput")]
    [HttpPost("/api/PanelCommands/{siteId}/SetSoftwareInput")]
    [IgnoreLicenseRequestFilter]
    public async Task<ActionResult<OverrideInputResponse>> SetSoftwareInput(
        [FromRoute] int? siteId,
        [FromBody] SetSoftwareInput request)
    {
        using MainDatabaseContext db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        IQueryable<HardwarePanel> baseQuery = db.Sites
            .FilterSoftDeleted()
            .SelectMany(a => a.Panels)
            .Include(a => a.InputConfigurationItems)
            .ThenInclude(a => a.ParentPanel)
            .FilterSoftDeleted();

        var panelTypes = new List<string>(PanelModelHelpers.PRS_TYPES);
        panelTypes.AddRange(PanelModelHelpers.IO_TYPES);

        Dictionary<string, List<PanelInputConfiguration>> toOverride;
        if (siteId.HasValue)
        {
            // In the site path, every software input of the site's panels is selected.
            toOverride = (await baseQuery.Where(a => a.SiteId == siteId)
                                    .SelectMany(a => a.InputConfigurationItems)
                                    .Where(a => a.SoftwareInput)
                                    .Include(a => a.ParentPanel)
                                .FilterDevicesByPermission<PanelInputConfiguration, HardwarePanel>(session, Permissions.Override_Input).ToListAsync())
                .GroupBy(a => a.ParentPanel.PanelMacAddress)
                .ToDictionary(a => a.Key, a => a
                    .Select(b => b)
                    .ToList());
        }
        else if (request.InputIds is { Count: > 0 })
        {
            int[] inputIds = request.InputIds.ToArray();
            // The SoftwareInput flag and the id list are tested together, so ids of hardware
            // inputs are dropped without any error.
            toOverride = (await baseQuery.SelectMany(a => a.InputConfigurationItems)
                                    .FilterDevicesByPermission<PanelInputConfiguration, HardwarePanel>(session, Permissions.Override_Input)
                                .Include(a => a.ParentPanel)
                                .Where(a => a.SoftwareInput && inputIds.Contains(a.Id)).ToListAsync())
                .GroupBy(a => a.ParentPanel.PanelMacAddress)
                .ToDictionary(a => a.Key, a => a
                    .Select(b => b)
                    .ToList());
        }
        else
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.SiteOrInputRequired, new[] { "SiteId", "InputIds" }));
        }

        if (toOverride.Count == 0)
        {
            return await ReturnValidationError(request, new ValidationResult(Validation.InputNotFound));
        }

        foreach (KeyValuePair<string, List<PanelInputConfiguration>> panel in toOverride)
        {
            foreach (PanelInputConfiguration input in panel.Value)
            {
                // A State of true is logged as the software input switched on, and false as off.
                _adminActivityFactory.Create(db, input, request.State ? ActivityType.SoftwareInputOn : ActivityType.SoftwareInputOff);
            }
        }

        // State is passed to the panels unchanged, along with each panel's input indexes.
        _webLink.SetSoftwareInputs(session.TenantId, toOverride.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList()), request.State);

        await db.SaveChangesAsync();
        return new OkObjectResult(new SetSoftwareInputResponse(request.State, toOverride.ToDictionary(a => a.Key, a => a.Value.Select(b => b.IndexOnPanel).ToList())));
    }
}
