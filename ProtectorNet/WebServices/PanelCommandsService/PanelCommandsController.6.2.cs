/*
 * Handles a public web API GET request for the Aperio firmware version of one door. It finds the
 * door among non-soft-deleted door panels the admin session may manage for overrides and relocks,
 * and reads the parent panel's MAC address and the door's index on that panel. If no door is
 * found, it returns a validation error; otherwise it passes the tenant, session, MAC address and
 * index to the web link and returns an OK result.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database.SQL.Abstract;
using ProtectorNet.Db;
using ProtectorNet.FeatureFlags;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Aperio.Common.Abstract.Models;
using ProtectorNet.Lockset.Common.TransactionManagement;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Helpers;
using ProtectorNet.NCE.Schlage;
using ProtectorNet.WebAPI.Common.Abstract;
using ProtectorNet.WebAPI.Common.Models;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public partial class PanelCommandsController : SydeRo
    {
        #region Aperio Commands
        [HttpGet, WebApiPublicApi]
        public async Task<ActionResult<GetAperioVersionResponse>> GetAperioVersion(int? doorId)
        {
            using var mainDb = await GetDb();
            var session = await GetAdminSession();

            // Only doors with an index on the panel can match, so the DoorIndex.Value read later
            // always has a value.
            var d = await mainDb.Panels
                .FilterActorByPermission(session, Permissions.Door_ManageOverrideAndRelocks)
                .FilterSoftDeleted()
                .Where(t => t is DoorPanel)
                .SelectMany(a => a.Doors)
                .Where(t => t is Door)
                .Where(a => a.Id == doorId && a.IndexOnPanel.HasValue)
                .Select(a => new { MacAddress = a.ParentPanel.PanelMacAddress, DoorIndex = a.IndexOnPanel })
                .FirstOrDefaultAsync();

            // A null doorId matches no door, so it also ends here.
            if (d == null)
            {
                return await ReturnValidationError(doorId,
                        new[]
                               {
                                   new ValidationResult(Validation.DoorNotFound)
                               });
            }
            _webLink.GetAperioFirmwareVersion(session.TenantId, session, d.MacAddress,
                d.DoorIndex.Value);

            var operationResponse = new GetAperioVersionResponse();

            return new OkObjectResult(operationResponse);
        }
        #endregion
    }
}
