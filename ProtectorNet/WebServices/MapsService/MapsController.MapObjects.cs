/*
 * Serves the map-object endpoints under one map: listing, fetching one, updating and deleting. The
 * two reads keep only maps the session may read, falling back to control permission, and drop
 * soft-deleted maps. They then pass that query to BuildMapObjectQuery. The two writes load the map
 * with its objects through Partitions, filtered by write permission, and find the object in
 * memory. Each write creates the admin activity entry on the same context before SaveChangesAsync.
 * LookupStatusEntity turns a map object into its status-tracker node according to its type.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.CommonActors;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Http.Features;
using ProtectorNet.ModelBinder;
using ProtectorNet.AdminActivity;
using ProtectorNet.StatusManager.Abstract;
using Microsoft.FeatureManagement.Mvc;

namespace ProtectorNet.WebServices.MapsService
{
  public partial class MapsController : SydeRo
  {
    #region Utilities
    /// <summary>
    /// Walks the status tracker from a parent node (a Region keyed by panel id, or a Partition) to
    /// a typed child keyed by an index or id. Any map object type not handled below returns null.
    /// </summary>
    private IStatusEntity LookupStatusEntity(Guid tenantId, MapObject mapObject)
    {
      switch (mapObject.Type)
      {
        case MapObjectType.Door:
        case MapObjectType.MonitoredDoor:
        case MapObjectType.UnmanagedDoor:
          {
            // The door key is IndexOnPanel when present and otherwise falls back to DoorId, so
            // this case needs the Door navigation to be loaded.
            return _statusTracker
                     .GetChild(tenantId, StatusEntityCategory.Panel, mapObject.Door.ParentPanelId,
                               StatusEntityCategory.Door, mapObject.Door.IndexOnPanel ?? mapObject.DoorId.Value);
          }

        case MapObjectType.SchlageLockset:
          {
            // Readers are keyed by the door's Id, not its IndexOnPanel, under the Hardware
            // category of the door's panel.
            return _statusTracker
                     .GetChild(tenantId, StatusEntityCategory.Panel, mapObject.Door.ParentPanelId,
                               StatusEntityCategory.Door, mapObject.Door.Id);
          }

        case MapObjectType.Floor:
          {
            var latch = _statusTracker
                     .GetChild(tenantId, StatusEntityCategory.Panel, mapObject.Floor.Parent.ParentPanelId,
                               StatusEntityCategory.Elevator, mapObject.Floor.ParentlId);

            // Both indexes are 1-based, with eight relays per expander, giving a flat 0-based
            // relay index. For example, ExpanderIndex 2 and RelayIndex 3 give (1*8)+2 = 10.
            var index = ((mapObject.Floor.ExpanderIndex - 1) * 8) + (mapObject.Floor.RelayIndex - 1);
            // If the elevator node is missing, the null-conditional returns null. Otherwise the
            // relay child is fetched or added, which needs the panel's model.
            return latch?.GetOrAddChild(_statusTracker, StatusEntityCategory.Floor, index, ((HardwarePanel)mapObject.Floor.Parent.ParentPanel).PanelModel);
          }

        case MapObjectType.Input:
          {
            // On the two door-master panel models the input key is IndexOnPanel plus 64, so index
            // 3 becomes 67. All other models use IndexOnPanel unchanged.
            return _statusTracker
                     .GetChild(tenantId, StatusEntityCategory.Panel, mapObject.Input.ParentPanelId,
                               StatusEntityCategory.Input, mapObject.Input.ParentPanel.PanelModel == "PRS-Door-Master" || mapObject.Input.ParentPanel.PanelModel == "PRS-Door-Master-OSDP" ?
                               mapObject.Input.IndexOnPanel + 64 : mapObject.Input.IndexOnPanel);
          }

        case MapObjectType.Output:
          {
            // Outputs use the same 64 offset for the same two panel models.
            return _statusTracker
                     .GetChild(tenantId, StatusEntityCategory.Panel, mapObject.Output.ParentPanelId,
                               StatusEntityCategory.Output, mapObject.Output.ParentPanel.PanelModel == "PRS-Door-Master" || mapObject.Output.ParentPanel.PanelModel == "PRS-Door-Master-OSDP" ?
                               mapObject.Output.IndexOnPanel + 64 : mapObject.Output.IndexOnPanel);
          }

        case MapObjectType.Intercom:
          {
            // Intercoms hang under a Partition node keyed by the integration's RecordingServerId,
            // not under a panel's Region.
            return _statusTracker.GetChild(tenantId, StatusEntityCategory.Partition, mapObject.Intercom.Integration.RecordingServerId,
                              StatusEntityCategory.Intercom, mapObject.Intercom.Id);
          }
      }
      return null;
    }
    #endregion

    #region Requests

    [HttpGet("/api/Maps/{mapId}/Objects")]
    public async Task<ActionResult<GenericFindResponse<ObjectResult>>> Get([FromRoute] int mapId, [FromQuery] QueryMapObjects request)
    {
      var session = await GetAdminSession();
      using var db = await GetDb();
      // Filtering on Id == mapId leaves at most one map, so a map that is missing or not permitted
      // gives an empty page rather than NotFound.
      var query = db.Maps.FilterActorByPermissionWithFailover(session, Permissions.View_Maps, Permissions.View_Maps).FilterSoftDeleted().Where(e => e.Id == mapId);

      // Results are paged with ascending Id as the default ordering.
      var result = await DefaultPagedResponse(await BuildMapObjectQuery(session, session.TenantId, db, query), request, new OrderByDefinition(OrderByDirection.Asc, nameof(ObjectResult.Id)));

      return new OkObjectResult(result);
    }

    [HttpGet("/api/Maps/{mapId}/Objects/{id}")]
    public async Task<ActionResult<GenericFindResponse<ObjectResult>>> Get([FromRoute] int id, [FromRoute] int mapId)
    {
      using var db = await GetDb();
      var session = await GetAdminSession();
      // AsNoTracking is used because nothing is saved here. This overload narrows the result to
      // the object with the given id.
      var query = await BuildMapObjectQuery(session, session.TenantId, db, db.Maps.AsNoTracking().FilterActorByPermissionWithFailover(session, Permissions.View_Maps, Permissions.View_Maps).FilterSoftDeleted().Where(e => e.Id == mapId), id);

      // No match returns 200 with a null item, not NotFound.
      return new OkObjectResult(new GenericFindResponse<ObjectResult>(query.FirstOrDefault()));
    }

    [RequiresAccessToAnyPartition(Permissions.Edit_Maps)]
    [HttpPut("/api/Maps/{mapId}/Objects/{id}")]
    public async Task<ActionResult<GenericUpdateResponse>> UpdateMapObject([FromRoute] int mapId, [FromRoute] int id, [FromBody] GenericUpdateRequest request)
    {
      using var db = await GetDb();
      var session = await GetAdminSession();
      // The Include chain loads map.Objects, so the object below is found in memory and is
      // tracked. That tracking lets the binder's edits reach SaveChangesAsync.
      var map = await db.Partitions.Include(e => e.Maps).ThenInclude(e => e.Objects).SelectMany(e => e.Maps).FilterSoftDeleted()
        .FilterActorByPermission(session, Permissions.Edit_Maps)
        .FirstOrDefaultAsync(e => e.Id == mapId);

      // The body of the NotFound result is the id that did not match.
      if (map == null) return new NotFoundObjectResult(mapId);

      var mapObject = map.Objects.FirstOrDefault(e => e.Id == id);
      if (mapObject == null) return new NotFoundObjectResult(id);

      // Copies the requested property values onto the tracked entity.
      await ModelBinder.ModelBinder.Bind<MapObject, MainDatabaseContext>(mapObject, request.Properties);

      _adminActivityFactory.Create(db, mapObject, CommonActors.ActivityType.Updated);

      var changeCount = await db.SaveChangesAsync();
      // Changes is the count returned by SaveChangesAsync.
      return new OkObjectResult(new GenericUpdateResponse { Id = mapObject.Id, Changes = changeCount });
    }

    [RequiresAccessToAnyPartition(Permissions.Edit_Maps)]
    [ServiceReturnTypeAttribute(typeof(GenericDeleteResponse))]
    [HttpDelete("/api/Maps/{mapId}/Objects")]
    [HttpDelete("/api/Maps/{mapId}/Objects/{id}")]
    public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int mapId, [FromRoute] int id)
    {
      using var db = await GetDb();
      var session = await GetAdminSession();
      var map = await db.Partitions.Include(e => e.Maps).ThenInclude(e => e.Objects).SelectMany(e => e.Maps).FilterSoftDeleted()
        .FilterActorByPermission(session, Permissions.Edit_Maps)
        .FirstOrDefaultAsync(e => e.Id == mapId);

      if (map == null) return new NotFoundObjectResult(mapId);

      var mapObject = map.Objects.FirstOrDefault(e => e.Id == id);
      if (mapObject == null) return new NotFoundObjectResult(id);

      // The activity entry is created while the object is still intact, before it is marked
      // deleted.
      _adminActivityFactory.Create(db, mapObject, ActivityType.Deleted);

      // Setting the state to Deleted removes the map-object row on save; this is not a soft
      // delete.
      db.Entry(mapObject).State = EntityState.Deleted;
      await db.SaveChangesAsync();
      return new OkObjectResult(new GenericDeleteResponse());
    }
    #endregion
  }
}
