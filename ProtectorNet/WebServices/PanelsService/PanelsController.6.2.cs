/*
 * Implements part of the panels REST controller: deleting a panel, listing panel models and
 * unknown panels, and giving per-panel lookup data for elevators, doors, monitored inputs and
 * unmanaged door indexes. Every handler first gets the database context and the admin session, and
 * the session's tenant and permissions scope the queries. Deletion soft-deletes the panel and its
 * child records, clears their map objects and saves, then does best-effort cleanup of stored
 * tables, cache entries, the live link and pending panel changes. GetLinkedActionIndex copies a
 * chain of linked panel actions onto another panel, and ValidatePOEDoor checks input and relay
 * usage counts.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using OpenAPI.ServiceExtensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Common;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.Services.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices.PanelMonitoringService.AlertProperties;
using ProtectorNet.Site;
using ProtectorNet.NCE.Abstract;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.Database.SQL.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.Notifications.Actors;
using ProtectorNet.Notifications.Common;
using ProtectorNet.Database.MultiTenant;
using ProtectorNet.WebAPI;
using ProtectorNet.Health.Abstract.Services;
using ProtectorNet.STID.Server;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.General;
using ProtectorNet.ByteTable.Abstract;
using ProtectorNet.ByteTable.Descriptors;
using ProtectorNet.ByteTable;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.TaskManager.Jobs.Messages;
using ProtectorNet.TaskManager;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.PanelsService
{
    public partial class PanelsController : SydeRo
    {
        [RequiresAccessToAnyPartition(Permissions.Delete)]
        [HttpDelete("/api/Panels/{Id}")]
        public async Task<ActionResult<GenericDeleteResponse>> DeletePanel([FromRoute]int id)
        {
            MainDatabaseContext db = await GetDb();

            HCCustomSession session = await GetAdminSession();
            
            var byteTableDirector = _byteTableDirector;

            // The panel is reached through non-deleted sites, so a panel whose site is
            // soft-deleted is reported as not found even if the panel row itself is not deleted.
            // The session must hold Delete permission on the panel's partition.
            HardwarePanel item = await db.Sites.FilterSoftDeleted().SelectMany(a => a.Panels).FilterActorByPermission(session, Permissions.Delete).FilterSoftDeleted().Where(a => a.Id == id).FirstOrDefaultAsync();
            if (item == null)
                return new NotFoundObjectResult(id);

            // Each panel kind owns different child collections, and each one is loaded explicitly
            // before it is iterated, so the soft-delete reaches children that were not loaded with
            // the panel.
            if(item is DoorPanel)
            {
                Db.DoorPanel dp = item as Db.DoorPanel;
                db.Entry(dp).Collection(a => a.Doors).Load();
                db.Entry(dp).Collection(a => a.Readers).Load();

                foreach(var door in dp.Doors)
                {                    
                    door.DoSoftDelete();
                    // Map objects are removed through the context's raw connection for each door.
                    // This runs before SaveChangesAsync, outside EF change tracking.
                    await _databaseOperations.DeleteMapObjectsByDoor(db.Database.GetDbConnection(), door.Id);
                }

                foreach(var reader in dp.Readers)
                    reader.DoSoftDelete();
            }
            else if(item is ElevatorPanel)
            {
                Db.ElevatorPanel ep = item as ElevatorPanel;
                db.Entry(ep).Collection(a => a.Elevators).Load();
                db.Entry(ep).Collection(a => a.Readers).Load();

                foreach (var elevator in ep.Elevators)
                {
                    // Floors are loaded per elevator because their map objects are removed by
                    // floor id. The floors themselves are not soft-deleted here, only the
                    // elevator.
                    db.Entry(elevator).Collection(a => a.Floors).Load();
                    elevator.DoSoftDelete();

                    foreach (var floor in elevator.Floors)
                        await _databaseOperations.DeleteMapObjectsByFloor(db.Database.GetDbConnection(), floor.Id);
                }

                foreach (var reader in ep.Readers)
                    reader.DoSoftDelete();
            }
            else if(item is IOPanel)
            {
                // IO panels own doors but no readers, so only doors are soft-deleted and their map
                // objects removed.
                Db.IOPanel io = item as Db.IOPanel;
                db.Entry(io).Collection(a => a.Doors).Load();
                
                foreach (var door in io.Doors)
                {
                    door.DoSoftDelete();
                    await _databaseOperations.DeleteMapObjectsByDoor(db.Database.GetDbConnection(), door.Id);
                }
            }
            
            // Inputs and relays belong to every panel kind, so their map objects are removed after
            // the type-specific branch whatever the panel type.
            db.Entry(item).Collection(a => a.InputConfigurationItems).Load();
            db.Entry(item).Collection(a => a.RelayConfigurationItems).Load();

            foreach (var output in item.RelayConfigurationItems)
                await _databaseOperations.DeleteMapObjectsByOutput(db.Database.GetDbConnection(), output.Id);

            foreach (var input in item.InputConfigurationItems)
                await _databaseOperations.DeleteMapObjectsByInput(db.Database.GetDbConnection(), input.Id);

            item.DoSoftDelete();

            _adminActivityFactory.Create(db, item, ActivityType.Deleted);
            // The soft-delete and the admin activity record go to the database in one save. The
            // steps below run only after the delete is stored.
            await db.SaveChangesAsync();

            // Each cleanup step has its own try with an empty catch. A failure in one step neither
            // stops the later steps nor changes the successful response.
            try
            {
                await byteTableDirector.ClearStoredTables(session.TenantId, new uint[] { (uint)item.Id });
            }
            catch { }

            try
            {
                // Cache entries are cleared under two keys, one built from the panel id and one
                // from its MAC address, so the entry is gone whichever key was used to store it.
                _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::Panel::{item.Id}");
                _panelDataManager.ClearCacheEntry(session.TenantId, $"Comm::Panel::{item.PanelMacAddress}");
            }
            catch { }

            try
            {
                _webLink.DisconnectPanel(session.TenantId, session, item.PanelMacAddress);
            }
            catch { }

            try
            {
                // This runs after SaveChangesAsync, so the query already sees this panel's
                // soft-delete. Pending changes for the customer and partition are cleared only
                // when no other non-deleted panel is left in the partition.
                var anyPanel = db.Panels.AsNoTracking().FilterSoftDeleted().Where(a => a.PartitionId == item.PartitionId).Any();
                if (!anyPanel)
                    await _panelChangeTracker.ClearChanges(session.TenantId, item.CustomerId, item.PartitionId);
            }
            catch { }

            return new OkObjectResult(new GenericDeleteResponse());
        }

        [HttpGet("/api/Panels/PanelModels/{ModelId?}")]
        [SwaggerNotDocumented]
        public async Task<ActionResult<IPagedResultSet<IPanelModel>>> QueryPanelModels([FromQuery] QueryPanelModels request, [FromRoute] string? modelId = null)
        {
            MainDatabaseContext db = await GetDb();

            HCCustomSession session = await GetAdminSession();

            // Models come from the model manager as an in-memory collection, so the filter and
            // paging run in memory, not in the database.
            IQueryable<IPanelModel> query = (await _panelModelManager.GetModels()).AsQueryable();

            if (!String.IsNullOrEmpty(modelId))
                query = query.Where(a => a.Identifier == modelId);

            // Ascending Name is the default order, used when the request sets none of its own.
            GenericPagedResponse<IPanelModel> response = await DefaultPagedResponse(query, request, 
                new OrderByDefinition(OrderByDirection.Ascending, "Name"));

            return new OkObjectResult(response);
        }

        [HttpGet("/api/Panels/{PanelId}/ElevatorInfo")]
        [HttpGet("/api/Panels/{PanelId}/ElevatorInfo/{ElevatorId}")]
        [HttpGet("/api/Panels/{PanelId}/ByPrivilege/{Permission}/ElevatorInfo")]
        [HttpGet("/api/Panels/{PanelId}/ByPrivilege/{Permission}/ElevatorInfo/{ElevatorId}")]
        [SwaggerNotDocumented]
        public async Task<ActionResult<GetElevatorConnectionInfoResponse>> QueryElevatorInfo([FromRoute]Permissions? permission, [FromRoute]int? elevatorId, [FromRoute]int panelId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The optional route permission is passed along with Update to the permission filter.
            // The cast gives null for any panel that is not an ElevatorPanel, so such a panel also
            // returns 404.
            var panel = (await db.Panels.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Update, permission).WhereById(panelId).ToListAsync()).FirstOrDefault() as ElevatorPanel;
            if (panel == null)
                return new NotFoundObjectResult(panelId);
            
            List<ElevatorFloorCard> cards = new List<ElevatorFloorCard>();

            IQueryable<Floor> floorQery = panel.Elevators.ContentQueryable();

            // With no elevator id, cards are built for the floors of every elevator on the panel.
            if (elevatorId.HasValue)
                floorQery = floorQery.Where(a => a.Elevator.Id == elevatorId);

            // One card is built per floor and carries the floor's elevator id and name, so a
            // caller can group the floors by elevator.
            foreach (var floor in floorQery.ToList())
            {
                ElevatorFloorCard card = new ElevatorFloorCard();
                card.ElevatorId = floor.Elevator.Id;
                card.ElevatorName = floor.Elevator.Name;
                card.FloorId = floor.Id;
                card.FloorNumber = floor.FloorNumber;
                card.FloorName = floor.Name;

                cards.Add(card);
            }

            var result = new GetElevatorConnectionInfoResponse();
            result.Cards = cards;

            return Ok(result);
        }

        [HttpGet("/api/Panels/{PanelId}/AvailableMonitoredDoorContacts")]
        public async Task<ActionResult<GetAvailableMonitoredDoorInputsResponse>> Get([FromRoute]int panelId, [FromQuery]GetAvailableMonitoredDoorInputs request)
        {
            var db = await GetDb();

            HCCustomSession session = await GetAdminSession();

            // Only Read permission is needed here, unlike the other per-panel lookups, which
            // filter by Update.
            var panels = await db.Panels.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Read).WhereById(panelId).ToListAsync();

           
            // Any panel type that does not implement IMonitorableHardware casts to null and gives
            // 404.
            var panel = panels.FirstOrDefault() as IMonitorableHardware;

            if (panel == null)
                return new NotFoundObjectResult(panelId);

            var result = new GetAvailableMonitoredDoorInputsResponse();
            result.ModelId = panel.ModelId;
            // An input is offered only if its usage is UserInput and no monitored-input entry
            // already refers to it. Its text is the equipment label, or the input's logical name
            // when it has no equipment, and the list is sorted by that text.
            result.Items = panel.Inputs.Where(a => a.InputUsage == IOInputUsageOld.UserInput && !panel.MonitoredInputs.Any(b => b.IOInput == a)).Select(a => new InputListItem(a.Id, a.Equipment?.Label ?? a.LogicalName)).OrderBy(a => a.Text).ToList();


            return Ok(result);
        }

        [HttpGet("/api/Panels/{PanelId}/AvailableUnmanagedDoorIndexes")]
        public async Task<ActionResult<GetAvailableUnmanagedDoorsIndexesResponse>> QueryAvailableUnmanagedDoorIndexes([FromRoute]int panelId)
        {
            var db = await GetDb();

            HCCustomSession session = await GetAdminSession();

            var panel = (await db.Panels.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Update).WhereById(panelId).ToListAsync()).FirstOrDefault() as IOPanel;
            if (panel == null)
                return new NotFoundObjectResult(panelId);
            
            // Only ODMDoor doors with a non-zero index count as consumed, so index 0 never blocks
            // a slot.
            int[] consumedIndexes = panel.Doors.Where(a => a is ODMDoor && a.Index != 0).Select(a => (a as ODMDoor)!.Index).ToArray();

            GetAvailableUnmanagedDoorsIndexesResponse response = new GetAvailableUnmanagedDoorsIndexesResponse();
            // Range yields MaxDoorCount consecutive indexes starting at MinIndexForUnmanagedDoors.
            // Even indexes are labelled OUT and odd ones IN, numbered by integer division by two:
            // index 4 gives "Door OUT 2" and index 5 gives "Door IN 2".
            response.List = 
                Enumerable.Range(IOPanel.MinIndexForUnmanagedDoors, panel.MaxDoorCount)
                .Where(a => !consumedIndexes.Contains(a))
                .Select(a => new DoorIndex(a) { Text = (a % 2 == 0 ? "Door OUT " : "Door IN ") + (a / 2) })
                .ToList();
            return new OkObjectResult(response);
        }

        [HttpGet("/api/Panels/{PanelId}/DoorInfo")]
        [HttpGet("/api/Panels/{PanelId}/DoorInfo/{DoorId}")]
        [HttpGet("/api/Panels/{PanelId}/ByPrivilege/{Permission}/DoorInfo")]
        [HttpGet("/api/Panels/{PanelId}/ByPrivilege/{Permission}/DoorInfo/{DoorId}")]
        [SwaggerNotDocumented]
        public async Task<ActionResult<GetDoorConnectionInfoResponse>> GetDoorInfo([FromRoute]Permissions? permission, [FromRoute]int? doorId, [FromRoute]int panelId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The cast to IDoorPanel gives 404 for any panel type without doors, such as an
            // elevator panel.
            var panel = (await db.Panels.FilterSoftDeleted().FilterActorByPermission(session, Permissions.Update, permission).WhereById(panelId).ToListAsync()).FirstOrDefault() as IDoorPanel;
            if (panel == null)
                return new NotFoundObjectResult(panelId);
            
            List<DoorReaderCard> cards = new List<DoorReaderCard>();

            IQueryable<DoorBase> doorQery = panel.Doors.ContentQueryable();
            if (doorId != null)
                doorQery = doorQery.Where(a => a.Id == doorId);

            foreach (var door in doorQery.ToList())
            {
                IEnumerable<DoorType> applicableDoorTypes = DoorTypeHelper.GetBaseDoorTypes(door.ModelId, panel.ModelId);
                // Reader models depend on the door model. A null entry is put first so the list
                // starts with a blank choice, and when GetReaders returns null the card gets no
                // reader list.
                IEnumerable<DeviceType?>? applicableReaderModels = ProtectorNet.STID.Common.Readers.GetReaders(door.ModelId);
                if (applicableReaderModels != null)
                    applicableReaderModels = applicableReaderModels.Prepend(null);

                DoorReaderCard card = new DoorReaderCard();
                card.DoorId = door.Id;
                card.DoorName = door.Name;
                // The door type list is filled only when GetBaseDoorTypes returns a DoorType?[]
                // array, otherwise the cast gives null and so does the property. A null entry is
                // put first and shown as the directory's Space text, like the blank reader choice.
                card.ApplicableDoorTypes = (applicableDoorTypes as DoorType?[])?.Prepend(null)?.Select(a => a == null ? _directoryService.GetText(DirectoryNames.Space) : a.Label).ToList();
                card.ApplicableReaderModels = applicableReaderModels?.Select(a => a == null ? _directoryService.GetText(DirectoryNames.Space) : $"{a}").ToList() ?? null;

                // Every card offers the same two reader positions, A and B, whatever the door
                // model.
                card.Readers.Add("A");
                card.Readers.Add("B");

                cards.Add(card);
            }

            var result = new GetDoorConnectionInfoResponse();
            result.Cards = cards;

            return Ok(result);
        }

        [RequiresAccessToAnyPartition(Permissions.Read)]
        [HttpGet("/api/Panels/UnknownPanels")]
        public async Task<ActionResult<IPagedResultSet<UnknownPanel>>> Get([FromQuery] QueryUnknownPanels request)
        {
            HCCustomSession session = await GetAdminSession();
            // Unknown panels are kept per tenant by the tracker, not in the database, and are
            // paged in memory with the oldest first connection first by default.
            IQueryable<UnknownPanel> query = _unknownPanelTracker.GetPanels(session.TenantId).AsQueryable();

            GenericPagedResponse<UnknownPanel> response = await DefaultPagedResponse(query, request,
                new OrderByDefinition(OrderByDirection.Ascending, "FirstConnection"));

            return new OkObjectResult(response);
        }

        [RequiresAccessToAnyPartition(Permissions.Read)]
        [HttpDelete("/api/Panels/UnknownPanels/{MacAddress}")]
        public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] DeleteUnknownPanel request)
        {
            HCCustomSession session = await GetAdminSession();
            // The MAC address is first looked up in the tenant's own list, so a MAC unknown to
            // this tenant gives a validation error and not a 404.
            UnknownPanel exists = _unknownPanelTracker.GetPanels(session.TenantId).FirstOrDefault(e => e.MacAddress == request.MacAddress);
            if (exists == null)
            {
                return await ReturnValidationError(request,
                        new ValidationResult(Validation.InvalidPanelMAC));
            }

            // Remove is given only the MAC address, with no tenant id, after the presence check
            // above.
            _unknownPanelTracker.Remove(request.MacAddress);

            return new OkObjectResult(new GenericDeleteResponse());
        }


        /// <summary>
        /// Gives the action id a panel should use as its linked action. It returns null when no id
        /// is given or no action has that id, and returns the id unchanged when the action already
        /// belongs to panelId. Otherwise it copies the whole chain onto panelId and returns the id
        /// of the copy of the first action.
        /// </summary>
        async Task<int?> GetLinkedActionIndex(int? linkedActionIndex, int panelId, MainDatabaseContext db)
        {
            if(linkedActionIndex != null)
            {
                var linkedAction = await db.PanelActions.Where(e => e.Id == linkedActionIndex).FirstOrDefaultAsync();
                if (linkedAction != null)
                {
                    // if link is for the same panel then pass it on
                    if (linkedAction.ParentPanelId == panelId)
                    {                        
                        return linkedActionIndex;
                    }
                    else
                    {
                        // A myindex of 0 means no copy has been saved yet. It relies on saved ids
                        // never being 0.
                        int myindex = 0;
                        bool getAllLinkedActions = false;
                        Stack<PanelAction> pastActions = new Stack<PanelAction>();
                        HashSet<int> visited = new HashSet<int>();

                        // Walks LinkedActionIndex from the given action until it reaches one with
                        // no link, or one already pushed. Every action on the way is pushed, so the
                        // last action of the chain ends up on top of the stack.
                        while (!getAllLinkedActions)
                        {
                            // On a cycle the repeated action is not pushed again, so the copied
                            // chain stops before the link that closes the loop. For A→B→A, only A
                            // and B are copied, and B's copy gets no link.
                            if (!visited.Add(linkedAction.Id))
                                getAllLinkedActions = true;
                            else if (linkedAction.LinkedActionIndex == null)
                            {
                                getAllLinkedActions = true;
                                pastActions.Push(linkedAction);
                            }
                            else
                            {
                                int? nextIndex = linkedAction.LinkedActionIndex;
                                var nextAction = await db.PanelActions.Where(e => e.Id == nextIndex).FirstOrDefaultAsync();
                                pastActions.Push(linkedAction);
                                linkedAction = nextAction;
                            }
                        }


                        // Popping copies the chain from its last action back to the first, so each
                        // copy can link to the one saved just before it. For chain 5→7→9, action 9
                        // is copied with no link (say id 20), 7 is copied linking to 20 (id 21),
                        // then 5 is copied linking to 21 (id 22), and 22 is returned.
                        while (pastActions.Count > 0)
                        {
                            var panelAction = pastActions.Pop();
                            var newaction = new PanelAction
                            {
                                ActionType = panelAction.ActionType,
                                Condition = panelAction.Condition,
                                Target = panelAction.Target,
                                Param1 = panelAction.Param1,
                                Param2 = panelAction.Param2,
                                ConditionTarget = panelAction.ConditionTarget,
                                ActionStartReport = panelAction.ActionStartReport,
                                ActionFinishReport = panelAction.ActionFinishReport,
                                ActionOnly = panelAction.ActionOnly,
                                ParentPanelId = panelId,
                                LinkedActionIndex = myindex == 0? (int?)null : myindex
                            };

                            db.PanelActions.Add(newaction);
                            // Each copy is saved on its own so the database gives it an Id before
                            // the next copy, which links to it, is built.
                            await db.SaveChangesAsync();
                            myindex = newaction.Id;
                        }

                        return myindex;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an empty list when the rules hold. At most two errors can come back: one when
        /// more than one input has Fire usage, and one when more than one relay has AlarmInterface
        /// usage.
        /// </summary>
        private IEnumerable<ValidationResult> ValidatePOEDoor(IEnumerable<ODMInputConfiguration> inputs, IEnumerable<ODMRelayConfiguration> relays)
        {
            var returnerrors = new List<ValidationResult>();
            if (inputs.Where(a => a.InputUsage == IOInputUsageOld.Fire).Count() > 1) returnerrors.Add(new ValidationResult(string.Format(Validation.MultipleExternalAlarm)));
            if (relays.Where(a => a.RelayUsage == IORelayUsageOld.AlarmInterface).Count() > 1) returnerrors.Add(new ValidationResult(string.Format(Validation.MultipleAlarmInterface)));
            return returnerrors;
        }
    }
}
