/*
 * Resets a door's wireless lock device: the door is looked up through the admin session's
 * permitted panels, and its panel MAC address and door index are handed to _webLink.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Assa.Session.Abstract;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    public partial class PanelCommandsController : SydeRo
    {
        [RequiresAccessToAnyPartitionAttribute(Permissions.Perform_Panel_Commands)]
        [HttpPost("/api/PanelCommands/{doorId}/ResetAperioDevice")]
        public async Task<ActionResult<ResetAperioDeviceResponse>> ResetAperioDevice([FromRoute] int? doorId)
        {
            using var db = await GetDb();
            var session = await GetAdminSession();

            // Only a door with Id equal to doorId and a set IndexOnPanel, on a door panel kept by
            // both filters, is returned; a null doorId, an unknown id, or a door outside the
            // session's filtered panels all yield null.
            var door = await db.Panels.FilterActorByPermission(session, Permissions.Perform_Panel_Commands)
                .FilterSoftDeleted()
                .Where(a => a is DoorPanel)
                .SelectMany(a => a.Doors)
                .Where(a => a is Door)
                .Where(a => a.Id == doorId && a.IndexOnPanel.HasValue)
                .Select(a => new
                {
                    MacAddress = a.ParentPanel.PanelMacAddress,
                    DoorIndex = a.IndexOnPanel
                })
                .FirstOrDefaultAsync();

            if (door == null)
                return await BaseController.ReturnValidationError(doorId, new ValidationResult(Validation.DoorNotFound));

            // DoorIndex.Value cannot throw here, since the query kept only doors whose
            // IndexOnPanel has a value.
            _webLink.ResetAperioDevice(session.TenantId, door.MacAddress, door.DoorIndex.Value);

            return new OkObjectResult(new ResetAperioDeviceResponse());
        }
    }
}
