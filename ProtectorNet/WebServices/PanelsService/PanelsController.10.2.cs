/*
 * Three GET endpoints that, for one panel the caller is allowed to see, work out which hardware
 * port indexes are free when wiring a door, an unmanaged door on an IO panel, or an elevator. Each
 * endpoint gets the database context and admin session from the base class, then loads the panel
 * with the related collections it needs through EF Core. It returns a not-found or validation
 * result when the panel is absent. Otherwise it looks up the panel model through
 * _panelModelManager where needed, derives the index lists in memory and wraps them in a response
 * object.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController : SydeRo
    {
        /// <summary>
        /// Returns a door mask, a reader mask and an IO mask. For Aperio models only the door mask
        /// is filled; for all other models the door mask comes from relay configuration and the
        /// other two masks come from unused reader ports.
        /// </summary>
        [Route(Routes.Gateway.GetDoorConnectionInfo)]
        [Authorize(Policy = CommonAuthorizationPolicies.Operator)]
        [HttpGet]
        public async Task<ActionResult<GetDoorConnectionInfoResponse>> GetDoorConnectionInfo(int panelId, Permissions? permission, int? doorId)
        {
            var databaseContext = await GetDb();
            var adminSession = await GetAdminSession();
            // Soft-deleted sites are dropped, the panels are flattened, permission filtering runs
            // with View and the optional permission, only DoorPanel or SchlageGateway are kept,
            // and soft-deleted panels are dropped. The includes load Readers, Doors and
            // RelayConfigurationItems, because all three are read in memory below.
            var panel = await databaseContext.Sites
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .FilterActorByPermission(adminSession, Permissions.View, permission)
                .Where(t =>
                    t is DoorPanel || 
                    t is SchlageGateway
                )
                .FilterSoftDeleted()
                .Where(a => a.Id == panelId)
                .Include(a => a.Readers)
                .Include(a => a.Doors)
                .Include(a => a.RelayConfigurationItems)
                .FirstOrDefaultAsync()
                ;
            // The result is null when the id is unknown, deleted, of another panel type or
            // filtered out by permission, and every one of these cases gives the same 404 carrying
            // panelId.
            if (panel == null)
                return new NotFoundObjectResult(panelId);

            var hardwarePanel = panel;

            var panelModel = await _panelModelManager.FindPanelModel(hardwarePanel.PanelModel);

            var aperioDoorMask = new List<int>();
            var aperioReaderMask = new List<int>();
            var ioMask = new List<int>();

            // Deleted doors are not excluded here, so a soft-deleted door can still be selected by
            // id.
            var selectedDoor = !doorId.HasValue ? null :
                hardwarePanel.Doors
                .Where(assignedEntity => assignedEntity is Door)
                .Where(d => doorId == d.Id)
                .FirstOrDefault();

            // An unmatched doorId gives a 404. When doorId is omitted, selectedDoor stays null and
            // the masks describe a door that does not exist yet.
            if (doorId.HasValue && selectedDoor == null) return new NotFoundObjectResult(doorId);

            var aperioModels = new string[]
            {
                "POE-Aperio-2D",
                "POE-Aperio-4D",
                "POE-Aperio-8D",
            };

            // The model name must equal one of the three strings exactly, using default string
            // equality.
            if (aperioModels.Contains(panelModel.Name))
            {
                // Cast<Door> throws InvalidCastException if Doors holds any element that is not a
                // Door.
                var usedDoorPorts = hardwarePanel.Doors
                    .Cast<Door>()
                    .Where(d => !d.DeletedOn.HasValue)
                    .Select(d => d.IndexOnPanel)
                    .ToArray();
                
                var usedReaderPorts = hardwarePanel.Readers
                    .Cast<Reader>()
                    .Where(r => !r.DeletedOn.HasValue)
                    .Select(r => r.IndexOnPanel)
                    .ToArray();

                var availableReaderPorts = new List<int>();
                
                // Candidates run from 0 to NumOfDoorsSupported minus 1, so a zero count gives an
                // empty door mask.
                for (var i = 0; i < panelModel.NumOfDoorsSupported; i++)
                    availableReaderPorts.Add(i);
                
                // Only the lowest free port is offered. For example, with 4 supported doors and
                // live doors at 0 and 2, the free ports are 1 and 3, so the mask is [1]. If every
                // port is taken, the list is empty.
                aperioDoorMask = availableReaderPorts
                    .Where(a => !usedDoorPorts.Contains(a))
                    .Take(1)
                    .ToList();

                aperioReaderMask = new List<int>();
                ioMask = new List<int>();
            }
            else
            {
                var usedDoorPorts = hardwarePanel.Doors
                    .Cast<Door>()
                    .Where(d => !d.DeletedOn.HasValue)
                    .Select(d => d.IndexOnPanel)
                    .ToArray();

                var usedReaderPorts = hardwarePanel.Readers
                    .Cast<Reader>()
                    .Where(r => !r.DeletedOn.HasValue)
                    .Select(r => r.IndexOnPanel)
                    .ToArray();

                if (hardwarePanel.Is().PRS())
                {
                    var strikeCode = 1;

                    // Door indexes of relay items with strike code 1, sorted ascending; duplicate
                    // indexes are kept.
                    aperioDoorMask = hardwarePanel.RelayConfigurationItems
                        .Where(a => a.StrikeCode == strikeCode)
                        .Select(a => a.DoorIndex)
                        .OrderBy(e => e)
                        .ToList();
                }
                else
                {
                    var strikeCode = 1;

                    aperioDoorMask = hardwarePanel.RelayConfigurationItems
                        .Where(a => a.StrikeCode == strikeCode)
                        .Select(a => a.DoorIndex)
                        .OrderBy(e => e)
                        .ToList();
                }

                // For PRS panels the port count is two per IO8 expander, so 3 expanders give ports
                // 5 down to 0. Other panels use the model's NumOfReadersSupported.
                var numOfModifiableDs = hardwarePanel.Is().PRS() ? hardwarePanel.NumberOfIO8Expanders * 2 : panelModel.NumOfReadersSupported;

                // A free port goes into both masks. A port held by the selected door's live inside
                // reader stays offered in the reader mask only, and one held by its outside reader
                // in the IO mask only, so editing a door keeps its current ports selectable. Ports
                // used by any other reader are left out.
                for (var i = numOfModifiableDs - 1; i >= 0; i--)
                    if (!usedReaderPorts.Contains(i))
                    {
                        aperioReaderMask.Add(i);
                        ioMask.Add(i);
                    }
                    else if (selectedDoor?.InsideReader != null && !selectedDoor.InsideReader.Deleted && i == selectedDoor.InsideReader.IndexOnPanel)
                        aperioReaderMask.Add(i);
                    else if (selectedDoor?.OutsideReader != null && !selectedDoor.OutsideReader.Deleted && i == selectedDoor.OutsideReader.IndexOnPanel)
                        ioMask.Add(i);

                // The loop collects ports in descending order, so reversing makes them ascending.
                // For example, free ports 0 and 2 out of 0 to 3 are collected as [2,0] and
                // returned as [0,2].
                aperioReaderMask.Reverse();
                ioMask.Reverse();
            }

            return new OkObjectResult(new GetDoorConnectionInfoResponse(panelModel, aperioDoorMask, aperioReaderMask, ioMask));
        }
        
        
        /// <summary>
        /// Needs the Manager policy, and filters sites with Update permission. Only IOPanel panels
        /// qualify.
        /// </summary>
        [Route(Routes.Gateway.GetAvailableUnmanagedDoorsIndexes)]
        [Authorize(Policy = CommonAuthorizationPolicies.Manager)]
        [HttpGet]
        public async Task<ActionResult<GetAvailableUnmanagedDoorsIndexesResponse>> GetAvailableUnmanagedDoorsIndexes(int panelId)
        {
            var databaseContext = await GetDb();
            var adminSession = await GetAdminSession();
            var panel = await databaseContext.Sites
                .FilterActorByPermission(adminSession, Permissions.Update)
                .FilterSoftDeleted()
                .SelectMany(a => a.Panels)
                .Where(t => t is IOPanel)
                .FilterSoftDeleted()
                .Where(a => a.Id == panelId)
                .Include(a => a.Doors)
                .Include(a => a.RelayConfigurationItems)
                .FirstOrDefaultAsync()
                ;
            // Unlike the other endpoints, a missing panel gives a validation error built from
            // Lang.Validation.PanelNotFound rather than a 404.
            if (panel == null)
            {
                return await ReturnValidationError(panelId, new[]
                {
                    new ValidationResult(Lang.Validation.PanelNotFound)
                });
            }
            
            var availableDoorPorts = new List<int>();

            // This query is deferred, so it is enumerated again over the in-memory Doors on each
            // of the sixteen Contains calls.
            var usedDoorPortsOnGateway = panel.Doors
                .Where(e => !e.DeletedOn.HasValue)
                .Select(e => e.IndexOnPanel);
                
            // The range is fixed at 0 to 15 whatever the model is. For example, live doors at 0
            // and 5 leave 14 indexes: 1 to 4 and 6 to 15.
            for (var doorPort = 0; doorPort < 16; doorPort++)
                if (!usedDoorPortsOnGateway.Contains(doorPort))
                    availableDoorPorts.Add(doorPort);
                
            return new OkObjectResult(new GetAvailableUnmanagedDoorsIndexesResponse
            {
                DoorPorts = availableDoorPorts
            });
        }


        [Route(Routes.Gateway.GetElevatorConnectionInfo)]
        [Authorize(Policy = CommonAuthorizationPolicies.Operator)]
        [HttpGet]
        public async Task<ActionResult<GetElevatorConnectionInfoResponse>> GetElevatorConnectionInfo(int panelId, Permissions? permission, int? elevatorId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            
            // The ThenInclude chain loads each elevator's RelayConnections and their
            // ElevatorReaders. The spare-relay check needs them in memory.
            var panel = await db.ElevatorPanels
                .FilterActorByPermission(session, Permissions.View, permission)
                .FilterSoftDeleted()
                .Where(p => p.Id == panelId)
                .Include(p => p.Readers)
                .Include(p => p.RelayConfigurationItems)
                .Include(p => p.Elevators)
                    .ThenInclude(e => e.RelayConnections)
                    .ThenInclude(r => r.ElevatorReaders)
                .FirstOrDefaultAsync();
            if (panel == null)
                return new NotFoundObjectResult(panelId);
            
            var relayMask = new List<int>();
            var spareRelayPorts = new List<int>();

            var panelModel = await _panelModelManager.FindPanelModel(panel.PanelModel);
            
            // Unlike the door lookup, deleted elevators are excluded, so a deleted elevator's id
            // gives a 404.
            var selectedElevator = !elevatorId.HasValue ? null :
                panel.Elevators
                    .Where(e => !e.Deleted)
                    .Where(e => elevatorId == e.Id)
                    .FirstOrDefault();
            
            if (elevatorId.HasValue && selectedElevator == null) return new NotFoundObjectResult(elevatorId);

            var aperioModels = new string[]
            {
                PanelModels.Aperio2010ChannelGateway,
                PanelModels.Aperio2020ChannelGateway,
                PanelModels.Aperio2040ChannelGateway,
            };

            // For Aperio gateways the relay mask is the lowest index from 0 to NumOfDoorsSupported
            // minus 1 that no live elevator uses, and spareRelayPorts stays empty.
            if (aperioModels.Contains(panelModel.Name))
            {
                var usedDoorPorts = panel.Elevators
                    .Cast<Elevator>()
                    .Where(d => !d.Deleted)
                    .Select(d => d.IndexOnPanel)
                    .ToArray();
                
                var usedReaderPorts = panel.Readers
                    .Cast<Reader>()
                    .Where(r => !r.DeletedOn.HasValue)
                    .Select(r => r.IndexOnPanel)
                    .ToArray();

                var availableReaderPorts = new List<int>();
                
                for (var i = 0; i < panelModel.NumOfDoorsSupported; i++)
                    availableReaderPorts.Add(i);
                
                relayMask = availableReaderPorts
                    .Where(a => !usedDoorPorts.Contains(a))
                    .Take(1)
                    .ToList();
            }
            else
            {
                // The relay mask lists the door indexes of every relay item with the NO strike
                // code, sorted ascending.
                const int strikeCode = (int)StrikeCodes.NO;
                
                relayMask = panel.RelayConfigurationItems
                    .Where(a => a.StrikeCode == strikeCode)
                    .Select(a => a.DoorIndex)
                    .OrderBy(e => e)
                    .ToList();

                // A NO relay counts as spare only when no elevator reader under any of the panel's
                // elevators has a RelayIndex matching its DoorIndex by EqualsByValue. Elevators is
                // not filtered for deletion here, so readers of deleted elevators still mark a
                // relay as used. Cast throws if any item is not an
                // ElevatorPanelRelayConfiguration.
                spareRelayPorts = panel.RelayConfigurationItems
                    .Cast<ElevatorPanelRelayConfiguration>()
                    .Where(a => a.StrikeCode == strikeCode)
                    .Where(a => !panel.Elevators.Any(e => e.RelayConnections.Any(r => r.ElevatorReaders.Any(r => r.RelayIndex.EqualsByValue(a.DoorIndex)))))
                    .Select(a => a.DoorIndex)
                    .OrderBy(e => e)
                    .ToList();
            }

            return new OkObjectResult(new GetElevatorConnectionInfoResponse(panelModel, relayMask, spareRelayPorts));
        }
    }
}
