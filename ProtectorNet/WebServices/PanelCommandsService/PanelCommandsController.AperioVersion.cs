/*
 * Finds the door among non-deleted door panels that the admin session may act on, then sends a
 * firmware-version command for its lock to that panel, addressed by the panel's MAC address and
 * the door's index. The reply carries only a new, empty response object.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.PanelCommandsService
{
	public partial class PanelCommandsController : SydeRo
	{
		[HttpPost("/api/PanelCommands/{doorId}/AperioVersion")]
		[RequiresAccessToAnyPartition(Permissions.Perform_Panel_Commands)]
		public async Task<ActionResult<GetAperioVersionResponse>> GetAperioVersion([FromRoute] int? doorId)
		{
			HCCustomSession session;
			using (var db = await GetDb())
			{
				session = await GetAdminSession();

				// The filter repeats the attribute's permission sum, so only panels this session
				// may manage are searched. Doors without IndexOnPanel are dropped, which makes
				// DoorIndex.Value below non-null.
				var macAddressAndIndex = await db.Panels
					.FilterActorByPermission(session, Permissions.Perform_Panel_Commands)
					.FilterSoftDeleted()
					.Where(a => a is DoorPanel)
					.SelectMany(a => a.Doors)
					.Where(a => a is Door)
					.Where(a => a.Id == doorId && a.IndexOnPanel.HasValue)
					.Select(a => new { MacAddress = a.ParentPanel.PanelMacAddress, DoorIndex = a.IndexOnPanel })
					.FirstOrDefaultAsync();

				// Null when nothing matched, for example when doorId is null or the door is
				// outside the permitted panels.
				if (macAddressAndIndex == null)
				{
					return await ReturnValidationError(doorId,
						new ValidationResult(ProtectorNet.Lang.Validation.DoorNotFound));
				}

				// Addresses the panel by tenant, MAC address and door index.
				_webLink.GetAperioFirmwareVersion(session.TenantId, macAddressAndIndex.MacAddress, macAddressAndIndex.DoorIndex.Value);
			}


			return Ok(new GetAperioVersionResponse());
		}
	}
}
