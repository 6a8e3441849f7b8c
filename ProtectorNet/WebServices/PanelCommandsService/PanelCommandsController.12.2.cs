/*
 * Handles two POST endpoints that send Aperio reset commands to panels through _webLink. Each one
 * opens the database and the admin session first. It then limits doors to those the caller may
 * edit as hardware, and it returns a validation error instead of sending when a door cannot be
 * resolved. ResetAperioDevice targets one door by id. ResumeDoor groups lockset-panel doors by
 * panel MAC address, maps each door index to its panel, and sends a reset for each command built
 * from the request whose door index matches a loaded door.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Database.SQL.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Help;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Notifications.MessageGenerator;
using ProtectorNet.Notifications.MessageGenerator.Template;
using ProtectorNet.RealTime.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Common;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Help.Common;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.NCE;
using ProtectorNet.STID.Common;

namespace ProtectorNet.WebServices.PanelCommandsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescriptionAttribute("Panel Commands Service", "Provides the ability to issue commands directly to a panel")] 
	public partial class PanelCommandsController : SydeRo
	{
		[HttpPost]
		[Route("ResetAperioDevice")]
		public async Task<ActionResult<ResetAperioDeviceResponse>> ResetAperioDevice (int? doorId)
		{
		    MainDatabaseContext entityContext = await GetDb();
		    HCCustomSession adminSession = await GetAdminSession();

			// Only non-deleted door panels visible under EditHardware are searched. Doors without
			// an index on their panel are dropped because the reset call needs that index. A null
			// doorId matches no door and ends in DoorNotFound.
			var doorQuery = entityContext.Panels.FilterActorByPermission(adminSession, Permissions.EditHardware)
                                                .FilterSoftDeleted()
                                                .Where(t => t is DoorPanel)
                                                .SelectMany(a => a.Doors)
                                                .Where(t => t is Door)
                                                .Where(a => a.Id == doorId && a.IndexOnPanel.HasValue);

            // Projects only the MAC address and index, so the full panel and door entities are not
            // loaded.
            var door = await doorQuery.Select(a => new { MacAddress = a.ParentPanel.PanelMacAddress, DoorIndex = a.IndexOnPanel })
                                       .FirstOrDefaultAsync();

            if (door == null)
			    return await ReturnValidationError(doorId, new ValidationResult(Validation.DoorNotFound));

			// DoorIndex is non-null here because the query already required IndexOnPanel.HasValue.
			_webLink.ResetAperioDevice(adminSession.TenantId, adminSession, door.MacAddress, door.DoorIndex.Value);

			return Ok(new ResetAperioDeviceResponse());
		}

		[HttpPost]
		[Route("ResumeDoor")]
		public async Task<ActionResult<ResumeDoorResponse>> ResumeDoor(int? siteId, ResumeDoor request)
		{
		    MainDatabaseContext entityContext = await GetDb();
            HCCustomSession adminSession = await GetAdminSession();

		    // siteId is checked only after the session is fetched, and no door query is built
		    // without it.
		    if (siteId == null)
			    return await ReturnValidationError(siteId, new ValidationResult(Validation.NoSiteInformationInPanelStatusCheck));

			Dictionary<string, List<Door>> doorsToPullForSites = new Dictionary<string, List<Door>>();

			// With an empty DoorIds list no doors are grouped, so no command can match and the
			// call returns success without sending anything.
			if (request.DoorIds.Count > 0)
			{
                //load doors into a dictionary, <PanelMacAddress, List<Door>>
                var query = _panelGuardSchedulingHelper.GetDoorQueryForPanel(entityContext, adminSession, siteId, request.DoorIds);

                var doors = await query.Include(d => d.ParentPanel).ToListAsync();
            
				foreach(var door in doors)
				{
					// Doors whose parent is not a LocksetPanel are skipped without an error.
					if(door.ParentPanel is LocksetPanel lsPanel)
					{
						List<Door> doorList;
						if (doorsToPullForSites.ContainsKey(lsPanel.PanelMacAddress))
						{
							doorList = doorsToPullForSites[lsPanel.PanelMacAddress];
						}
						else
						{
							doorList = new List<Door>();
							doorsToPullForSites.Add(lsPanel.PanelMacAddress, doorList);
						}

                        doorList.Add(door);
					}

				}
			}

			// Keyed by index alone: if panels A and B both have a door at index 2, the entry ends
			// up holding whichever MAC was visited last. Any door with a null index rejects the
			// whole request before any command is sent.
			Dictionary<int, string> doorIndicesToSiteCode = new Dictionary<int, string>();
			foreach(var kvp in doorsToPullForSites)
			{
				foreach (var door in kvp.Value)
				{
					if (door.IndexOnPanel == null)
					{
						return await ReturnValidationError(door.Id, new ValidationResult(Validation.InvalidDoorIndex));
					}
					doorIndicesToSiteCode[door.IndexOnPanel.Value] = kvp.Key;
				}
			}

			ResetAperio resetAperio = new ResetAperio
			{
				RelayIndex = request.RelayIndex,
				DoorIndex = request.DoorIndex
			};

			// A command is sent to every grouped panel that has a door at the command's index, so
			// one command can reach several panels.
			foreach(var resume in resetAperio.ToCommands())
			{
				if(doorIndicesToSiteCode.ContainsKey(resume.DoorIndex))
				{
					foreach (var siteDoors in doorsToPullForSites.Values)
					{
						var door = siteDoors.Where(d => d.IndexOnPanel == resume.DoorIndex).FirstOrDefault();
						if (door != null)
							_webLink.ResetAperioDevice(adminSession.TenantId, adminSession, door.ParentPanel.PanelMacAddress, resume.DoorIndex);
					}
                }
			}

			return Ok(new ResumeDoorResponse());
		}
    }
}
