/*
 * Serves the REST endpoints that list, read, create, update and delete maps and the objects placed
 * on them. Each action first fetches the tenant database and the admin session, then narrows its
 * queries by permission and soft-delete state. Creating a map, or updating one with new ImageData,
 * decodes the uploaded image, stores its size on the row, and writes a full image and a
 * 400-pixel-wide thumbnail named after the map id. Map ids come from saving, so on create the row
 * is saved before the files are written. Maps link to neighbours in six directions; update keeps
 * these links two-way and delete clears the back-links. Object reads join each object to its
 * device, parent and live status to build flat results.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Server;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.WebAPI.Common.DTOs;
using static ProtectorNet.Controllers.Gen1.Abstract.PanelModelHelpers;
using System;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.STID.Server;
using ProtectorNet.NCE;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.AdminActivity;
using ProtectorNet.StatusManager.Abstract;
using System.Security.Principal;

namespace ProtectorNet.WebServices.MapsService
{
    /// <summary>
    /// Either scheme can authenticate a request, a cookie or an API key. The feature gate blocks
    /// every route in this controller while the Maps flag is off.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [FeatureGate(VendorFeatureFlags.Maps)]
    public class MapsController : SydeRo
    {
        /// <summary>
        /// Passed to UploadHelper so that map image files resolve under the tenant's upload area;
        /// map create, update and delete use it.
        /// </summary>
        private readonly IPathLocator _pathLocator;
        /// <summary>
        /// The source of live device state. It is read only when object results are built, through
        /// LookupStatusEntity.
        /// </summary>
        private readonly IStatusTracker _statusTracker;

        /// <summary>
        /// Five of the services go to the base class. The activity factory and privilege cache used
        /// below as _adminActivityFactory and _privilegeCache are not declared in this class and
        /// come from there.
        /// </summary>
        public MapsController(
            IMultiTenantConfigurationManager multiTenantConfigurationManager, 
            ITenantDatabaseLocator dbLocator, 
            ILinkingManager linkingManager,
            IPathLocator pathLocator,
            IAdminActivityFactory adminActivityFactory,
            IPrivilegeCache privilegeCache,
            IStatusTracker statusTracker)
            : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) 
        { 
            _pathLocator = pathLocator;
            _statusTracker = statusTracker;
        }

        [HttpGet("/api/Maps")]
        public async Task<ActionResult<GenericPagedResponse<Map>>> Get([FromQuery] QueryMaps request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            var query = db.Maps
                .FilterActorByPermissionWithFailover(session, Permissions.View_Maps, Permissions.View_Maps)
                .FilterSoftDeleted()
                .OptionalFilter(request.Filter);

            // PartitionId is optional. When it is absent, maps from every partition that passed
            // the permission filter are listed.
            if (request.PartitionId.HasValue)
                query = query.Where(e => e.PartitionId == request.PartitionId);

            // The request and a default ordering of Name ascending are handed to
            // DefaultPagedResponse, which produces the paged result.
            var response = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, "Name"));
            return Ok(response);
        }

        /// <summary>
        /// The route segment is {Id} and the parameter is id; ASP.NET Core matches route values
        /// without regard to case.
        /// </summary>
        [HttpGet("/api/Maps/{Id}")]
        public async Task<ActionResult<GenericFindResponse<Map>>> Get([FromRoute] int id)
        {
			var db = await GetDb();
			var session = await GetAdminSession();

            // A missing, deleted or hidden map gives null. The null is wrapped in
            // GenericFindResponse and still returned with 200 OK, not as a 404.
            var query = await db.Maps
                .FilterActorByPermissionWithFailover(session, Permissions.View_Maps, Permissions.View_Maps)
                .FilterSoftDeleted()
                .FirstOrDefaultAsync(e => e.Id == id);

			return Ok(new GenericFindResponse<Map>(query));
		}

        /// <summary>
        /// The attribute demands Add_Maps in some partition. The partition lookup below then
        /// requires it for the specific partition in the request.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Add_Maps)]
        [HttpPost("/api/Maps")]
        public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddMap request)
        {
            // Model validation runs before any database work, so a malformed request ends here.
            if (!ValidateModelState(out var result))
                return result;

            var db = await GetDb();
            var session = await GetAdminSession();

            var partition = await db.Partitions
                .FilterPartitionByPermission(session, Permissions.Add_Maps)
                .FilterSoftDeleted()
				.FirstOrDefaultAsync(e => e.Id == request.PartitionId);

            // PartitionRequired covers three cases: an unknown partition id, a deleted partition,
            // and a partition where the caller lacks Add_Maps.
            if (partition == null)
				return await ReturnValidationError(request, new ValidationResult(Validation.PartitionRequired, new string[] { "PartitionId" }));

			// SiteId is optional. When it is given, the site must be in the same partition as the
			// new map, so a visible site from another partition is still reported as not found.
			if (request.SiteId != null)
			{
				var site = await db.Sites
					.FilterActorByPermission(session, Permissions.View_Sites, Permissions.Add_Maps)
					.FilterSoftDeleted()
				    .FirstOrDefaultAsync(e => e.Id == request.SiteId && e.PartitionId == request.PartitionId);

				if (site == null)
					return await ReturnValidationError(request, new ValidationResult(Validation.SiteNotFound, new string[] { "SiteId" }));
			}
			// Declared outside the try so that the decoded image can still be used after the catch
			// block.
			Image mapImage = null;

            try
            {
                // Decode failures and the zero-size check both land in the catch. The exception
                // message is inserted into the MapImageInvalid text and reported against
                // ImageData.
                mapImage = new Bitmap(UploadHelper.GetImage(request.ImageData));
                if (mapImage.Height == 0 || mapImage.Width == 0)
                    throw new Exception("Image contains a zero width or height");
            }
            catch (Exception ex)
            {
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapImageInvalid, ex.Message), new string[] { "ImageData" }));
            }

            // Width and Height come from the decoded image, not from the request, so they match
            // the stored file.
            var map = new Map()
            {
                Name = request.Name,
                Description = request.Description,
                Width = mapImage.Width,
                Height = mapImage.Height,
                PartitionId = request.PartitionId,
                SiteId = request.SiteId
            };

            // Add only starts tracking the row; the insert is written inside SaveLinked.
            db.Maps.Add(map);
            // SaveLinked runs before the files are written because map.Id is only assigned once
            // the row is saved, and both file names are built from that id.
            await _adminActivityFactory.SaveLinked(db, map, ActivityType.Added);

            // The thumbnail is always 400 pixels wide and keeps the aspect ratio with integer
            // division: a 1600x900 image gives 900*400/1600 = 225. The zero-size check above keeps
            // the width from being zero here.
            var height = Math.Max(1, mapImage.Height * 400 / mapImage.Width);
            // GetThumbnailImage requires an abort callback and callback data. The lambda returns
            // false, so the call never aborts, and IntPtr.Zero fills the data argument.
            var thumb = mapImage.GetThumbnailImage(400, height, () => false, IntPtr.Zero);

            // Files are named "{id}-thumb" and "{id}" under the tenant's Map upload area. Delete
            // removes them as "{id}.png" and "{id}-thumb.png", so the saved extension must stay
            // .png for that to match.
            UploadHelper.SaveImage(thumb, session.TenantId, _pathLocator, map.Id + "-thumb", UploadType.Map);
            UploadHelper.SaveImage(mapImage, session.TenantId, _pathLocator, map.Id.ToString(), UploadType.Map);

            // Called once the map has its id, with Add_Maps and the map's partition.
            await InclusivePrivilegesExtension.InclusivePartitionAdd(db, session, _privilegeCache, Permissions.Add_Maps, map.PartitionId, map);

            // The returned id is the one the save inside SaveLinked assigned.
            return Ok(new GenericAddResponse { Id = map.Id });
		}

        /// <summary>
        /// Edit_Maps in some partition lets the call in; the map lookup below then applies
        /// Edit_Maps to this map.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Edit_Maps)]
         [HttpPut("/api/Maps/{Id}")]
        public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The map is reached through undeleted partitions. A map in a soft-deleted partition
            // is therefore reported as not found, the same as a deleted or hidden map.
            var map = await db.Partitions.FilterSoftDeleted()
				.SelectMany(e => e.Maps)
				.FilterSoftDeleted()
				.FilterActorByPermission(session, Permissions.Edit_Maps)
				.FirstOrDefaultAsync(e => e.Id == id);

            // Put reports a missing map as a validation error on Id, while Delete returns 404 with
            // the id.
            if (map == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.MapNotFound, new string[] { "Id" }));
         
			// ImageData is handled here, not by the binder. It is matched by its exact name, so
			// the comparison is case-sensitive.
			var image = request.Properties.FirstOrDefault(e => e.Name == "ImageData");

            // Without ImageData, the stored files and the Width and Height columns stay as they
            // were.
            if (image != null)
            {
                Image mapImage = null;
                try
                {
                    // The value is cast to string. A value of another type throws
                    // InvalidCastException inside the try and is reported as an invalid image.
                    mapImage = new Bitmap(UploadHelper.GetImage((string)image.Value));
                }
                catch (Exception ex)
                {
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapImageInvalid, ex.Message), new string[] { "ImageData" }));
                }

				// Same 400-pixel-wide thumbnail as on create, but this path has no zero-size
				// check, so the width here is only whatever the Bitmap constructor accepted.
				var height = Math.Max(1, mapImage.Height * 400 / mapImage.Width);
				var thumb = mapImage.GetThumbnailImage(400, height, () => false, IntPtr.Zero);

				// The files are written before the neighbour checks below. If one of those checks
				// fails, the new images are already on disk, but the row keeps its old width and
				// height because nothing is saved.
				UploadHelper.SaveImage(thumb, session.TenantId, _pathLocator, map.Id + "-thumb", UploadType.Map);
				UploadHelper.SaveImage(mapImage, session.TenantId, _pathLocator, map.Id.ToString(), UploadType.Map);

                // The stored size follows the newly written image.
                map.Width = mapImage.Width;
                map.Height = mapImage.Height;
                // Setting the state to Modified flags every column of the map for update on the
                // next save.
                db.Entry(map).State = EntityState.Modified;
                // Properties is an array, so the image entry is removed through a list copy and
                // the array is then replaced.
                var props = request.Properties.ToList();
                props.Remove(image);
                request.Properties = props.ToArray();
            }

            // Binding runs after ImageData has been taken out of the list, so the binder only sees
            // plain map properties. Neighbour ids set here are checked below before anything is
            // saved.
            await ModelBinder.ModelBinder.Bind<Map, MainDatabaseContext>(map, request.Properties, null);

            // Each neighbour link is made two-way: if this map names a map above it, that map gets
            // this map as the one below it. The neighbour must be undeleted and in the same
            // partition, or the request fails before SaveChangesAsync and nothing is written. Any
            // neighbour link the map held before this request is left as it was.
            if (map.AboveMapId != null)
            {
                // For example, binding AboveMapId = 12 onto map 7 sets map 12's BelowMapId to 7.
                // Both changes go out in the single SaveChangesAsync at the end.
                var aboveMap = await db.Maps.FirstOrDefaultAsync(e => e.Id == map.AboveMapId.Value && e.DeletedOn == null && e.PartitionId == map.PartitionId);

                // string.Format with no arguments returns the text unchanged. The member name in
                // the result tells the caller which link was rejected.
                if (aboveMap == null)
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapNotFound), new string[] { "AboveMapId" }));

                aboveMap.BelowMapId = map.Id;
            }

            // Below mirrors above: the map named as below this one gets this map as its
            // AboveMapId.
            if (map.BelowMapId != null)
            {
                var belowMap = await db.Maps.FirstOrDefaultAsync(e => e.Id == map.BelowMapId.Value && e.DeletedOn == null && e.PartitionId == map.PartitionId);

                if (belowMap == null)
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapNotFound), new string[] { "BelowMapId" }));

                belowMap.AboveMapId = map.Id;
            }

            // North and south pair the same way, and east and west do so further down.
            if (map.NorthMapId != null)
            {
                var northMap = await db.Maps.FirstOrDefaultAsync(e => e.Id == map.NorthMapId.Value && e.DeletedOn == null && e.PartitionId == map.PartitionId);

                if (northMap == null)
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapNotFound), new string[] { "NorthMapId" }));

                northMap.SouthMapId = map.Id;
            }

            if (map.SouthMapId != null)
            {
                var southMap = await db.Maps.FirstOrDefaultAsync(e => e.Id == map.SouthMapId.Value && e.DeletedOn == null && e.PartitionId == map.PartitionId);

                if (southMap == null)
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapNotFound), new string[] { "SouthMapId" }));

                southMap.NorthMapId = map.Id;
            }

            if (map.EastMapId != null)
            {
                var eastMap = await db.Maps.FirstOrDefaultAsync(e => e.Id == map.EastMapId.Value && e.DeletedOn == null && e.PartitionId == map.PartitionId);

                if (eastMap == null)
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapNotFound), new string[] { "EastMapId" }));

                eastMap.WestMapId = map.Id;
            }

            if (map.WestMapId != null)
            {
                var westMap = await db.Maps.FirstOrDefaultAsync(e => e.Id == map.WestMapId.Value && e.DeletedOn == null && e.PartitionId == map.PartitionId);

                if (westMap == null)
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapNotFound), new string[] { "WestMapId" }));

                westMap.EastMapId = map.Id;
            }

            // Create is given the context before SaveChangesAsync. On map create, by contrast,
            // SaveLinked does the saving itself.
            _adminActivityFactory.Create(db, map, ActivityType.Updated);
            // SaveChangesAsync returns the number of entries written. The count includes any
            // neighbour maps changed above, so it can be more than one.
            var changeCount = await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse() { Changes = changeCount, Id = map.Id});
		}

        [RequiresAccessToAnyPartition(Permissions.Delete_Maps)]
        [HttpDelete("/api/Maps/{Id}")]
        public async Task<ActionResult<GenericAddResponse>> Delete([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Same lookup as Put, but with Delete_Maps. A miss returns 404 with the id.
            var result = await db.Partitions.FilterSoftDeleted()
                .SelectMany(e => e.Maps)
                .FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Delete_Maps)
				.FirstOrDefaultAsync(e => e.Id == id);

            if (result == null)
                return NotFound(id);

			// This is a soft delete, so the row stays; the image files are removed from disk at
			// once, before the save below.
			result.DoSoftDelete();

			UploadHelper.DeleteUpload(session.TenantId, _pathLocator, result.Id + ".png", UploadType.Map);
			UploadHelper.DeleteUpload(session.TenantId, _pathLocator, result.Id + "-thumb.png", UploadType.Map);

            // Neighbour back-links are cleared only if they still point at this map, so a
            // neighbour that has since been linked to a different map keeps that link.
            if (result.AboveMapId != null)
            {
				// These neighbour lookups need only an undeleted map with the stored id; unlike
				// Put, they do not compare partitions.
				var aboveMap = await db.Maps.FirstOrDefaultAsync(e => e.Id == result.AboveMapId.Value && e.DeletedOn == null);

				// For example, if map 7 lists 12 above it but map 12's BelowMapId is now 9, map 12
				// is left unchanged.
				if (aboveMap != null && aboveMap.BelowMapId == result.Id)
                    aboveMap.BelowMapId = null;
			}

			if (result.BelowMapId != null)
			{
				var belowMap = await db.Maps.FirstOrDefaultAsync(e => e.Id == result.BelowMapId.Value && e.DeletedOn == null);

				if (belowMap != null && belowMap.AboveMapId == result.Id)
					belowMap.AboveMapId = null;
			}

			if (result.NorthMapId != null)
			{
				var northMap = await db.Maps.FirstOrDefaultAsync(e => e.Id == result.NorthMapId.Value && e.DeletedOn == null);

				if (northMap != null && northMap.SouthMapId == result.Id)
					northMap.SouthMapId = null;
			}

			if (result.SouthMapId != null)
			{
				var southMap = await db.Maps.FirstOrDefaultAsync(e => e.Id == result.SouthMapId.Value && e.DeletedOn == null);

				if (southMap != null && southMap.NorthMapId == result.Id)
					southMap.NorthMapId = null;
			}

			if (result.EastMapId != null)
			{
				var eastMap = await db.Maps.FirstOrDefaultAsync(e => e.Id == result.EastMapId.Value && e.DeletedOn == null);

				if (eastMap != null && eastMap.WestMapId == result.Id)
					eastMap.WestMapId = null;
			}

			if (result.WestMapId != null)
			{
				var westMap = await db.Maps.FirstOrDefaultAsync(e => e.Id == result.WestMapId.Value && e.DeletedOn == null);

				if (westMap != null && westMap.EastMapId == result.Id)
					westMap.EastMapId = null;
			}

			// The deleted map's own link columns are kept. Only the neighbours' back-links change.
			_adminActivityFactory.Create(db, result, ActivityType.Deleted);
			// This one save writes the soft-delete flag and every cleared back-link.
			await db.SaveChangesAsync();

            // The response reuses GenericAddResponse and carries the id of the deleted map.
            return Ok(new GenericAddResponse() { Id = result.Id });
		}
        #region Objects
        /// <summary>
        /// Turns the given map query into flat ObjectResult rows for the objects on those maps,
        /// filling names, parent, live state and a status key by object type. When objId is given,
        /// only that object is loaded.
        /// </summary>
        private async Task<IQueryable<ObjectResult>> BuildMapObjectQuery(IAdminSession session, Guid tenantId, MainDatabaseContext db, IQueryable<Map> query, int? objId = null)
        {
            // Each Include chain loads a device and its parent that the permission switch and the
            // result fields below read through navigation properties. An object type whose chain
            // is missing here would have those properties unloaded.
            var baseQuery = query
                .Include(a => a.Objects).ThenInclude(a => a.Map)
                .Include(a => a.Objects).ThenInclude(a => a.Output).ThenInclude(a => a.ParentPanel)
                .Include(a => a.Objects).ThenInclude(a => a.Input).ThenInclude(a => a.ParentPanel)
                .Include(a => a.Objects).ThenInclude(a => a.Camera).ThenInclude(a => a.CameraIntegrator)
                .Include(a => a.Objects).ThenInclude(a => a.Floor).ThenInclude(a => a.Parent).ThenInclude(a => a.ParentPanel)
                .Include(a => a.Objects).ThenInclude(a => a.Door).ThenInclude(a => a.ParentPanel)
                .Include(a => a.Objects).ThenInclude(a => a.Area).ThenInclude(a => a.Site)
                .SelectMany(a => a.Objects);            
                     
            // The id filter is added before ToListAsync, so only that one object and its related
            // rows are read from the database.
            if (objId.HasValue)
                baseQuery = baseQuery.Where(a => a.Id == objId.Value);

            // Materialised before the per-object permission checks because session.HasPermission
            // cannot be translated to SQL. Paging and ordering then run in memory over the
            // filtered list.
            var result = (await baseQuery.ToListAsync())
                .Select(o => 
                {
                    // Each kind of object needs the view permission of its own parent (door,
                    // elevator, camera, panel or site) in the map's partition, with ViewMap passed
                    // alongside. Objects that fail are returned as null and dropped by the Where
                    // below, not reported as an error.
                    switch (o.Type)
                    {
                        case MapObjectType.Door:
                        case MapObjectType.MonitoredDoor:
                        case MapObjectType.UnmanagedDoor:
                        case MapObjectType.SchlageLockset:
                            if (!session.HasPermission(o.Map.PartitionId, o.DoorId.Value, Permissions.View_Doors, Permissions.View_Maps))
                                return null;
                            break;
                        // A floor is checked through its elevator, ParentlId, so access to the
                        // elevator covers all of its floors.
                        case MapObjectType.Floor:
                            if (!session.HasPermission(o.Map.PartitionId, o.Floor.ParentlId, Permissions.View_Elevators, Permissions.View_Maps))
                                return null;
                            break;
                        case MapObjectType.Camera:
                            if (!session.HasPermission(o.Map.PartitionId, o.CameraId.Value, Permissions.View_Cameras, Permissions.View_Maps))
                                return null;
                            break;
                        case MapObjectType.Input:
                            if (!session.HasPermission(o.Map.PartitionId, o.Input.ParentPanelId, Permissions.View_Panels, Permissions.View_Maps))
                                return null;
                            break;
                        case MapObjectType.Output:
                            if (!session.HasPermission(o.Map.PartitionId, o.Output.ParentPanelId, Permissions.View_Panels, Permissions.View_Maps))
                                return null;
                            break;
                        case MapObjectType.Area:
                            if (!session.HasPermission(o.Map.PartitionId, o.Area.SiteId, Permissions.View_Sites, Permissions.View_Maps))
                                return null;
                            break;
                    }

                    // State is copied into a plain key-to-value dictionary. It stays null when
                    // LookupStatusEntity finds no node.
                    var status = LookupStatusEntity(tenantId, o);
                    // StatusId joins the upper-case panel MAC, a kind and an index with "::".
                    // Plain and unmanaged doors use IndexOnPanel, locksets and monitored doors use
                    // the door id, and floors use (ExpanderIndex-1)*8+(RelayIndex-1), so expander
                    // 1, relay 5 gives 4. An input's index drops by one when
                    // ParentPanel.Has<HardwarePanel>().IndexMod() is true, so 3 becomes 2. Cameras
                    // and areas get a null StatusId. Id is the linked device's id; the map
                    // object's own id is ObjectId.
                    return new ObjectResult
                    {
                        ObjectId = o.Id,
                        MapId = o.MapId,
                        State = status?.States.ToDictionary(e => e.Key, e => e.Value.Value),
                        StatusId = o.Type == MapObjectType.Door ? (o.Door.ParentPanel).PanelMacAddress.ToUpper() + "::" + "Door" + "::" + o.Door.IndexOnPanel.ToString() :
                            o.Type == MapObjectType.SchlageLockset ? (o.Door.ParentPanel).PanelMacAddress.ToUpper() + "::" + "SchlageLockset" + "::" + o.Door.Id.ToString() :
                            o.Type == MapObjectType.MonitoredDoor ? (o.Door.ParentPanel).PanelMacAddress.ToUpper() + "::" + "MonitoredDoor" + "::" + o.Door.Id.ToString() :
                            o.Type == MapObjectType.UnmanagedDoor ? (o.Door.ParentPanel).PanelMacAddress.ToUpper() + "::" + "UnmanagedDoor" + "::" + o.Door.IndexOnPanel.ToString() :
                            o.Type == MapObjectType.Input ? (o.Input.ParentPanel).PanelMacAddress.ToUpper() + "::" + "Input" + "::" + (o.Input.ParentPanel.Has<HardwarePanel>().IndexMod() ? o.Input.IndexOnPanel - 1 : o.Input.IndexOnPanel).ToString() :
                            o.Type == MapObjectType.Output ? (o.Output.ParentPanel).PanelMacAddress.ToUpper() + "::" + "Output" + "::" + o.Output.IndexOnPanel.ToString() :
                            o.Type == MapObjectType.Floor ? ((HardwarePanel)o.Floor.Parent.ParentPanel).PanelMacAddress.ToUpper() + "::" + "Floor" + "::" + (((o.Floor.ExpanderIndex - 1) * 8) + (o.Floor.RelayIndex - 1)).ToString() : null,
                        X = o.X,
                        Y = o.Y,
                        Z = o.Z,
                        Type = o.Type,
                        Data = o.Data,
                        Id = (o.Type == MapObjectType.Door || o.Type == MapObjectType.MonitoredDoor || o.Type == MapObjectType.UnmanagedDoor || o.Type == MapObjectType.SchlageLockset) ? o.DoorId.Value : o.Type == MapObjectType.Floor ? o.FloorId.Value : o.Type == MapObjectType.Camera ? o.CameraId.Value : o.Type == MapObjectType.Input ? o.InputId.Value : o.Type == MapObjectType.Output ? o.OutputId.Value : o.Type == MapObjectType.Area ? o.AreaId.Value : 0,
                        Name = o.Type == MapObjectType.Door ? o.Door.Name :
                            o.Type == MapObjectType.MonitoredDoor ? o.Door.Name :
                            o.Type == MapObjectType.UnmanagedDoor ? o.Door.Name :
                            o.Type == MapObjectType.SchlageLockset ? o.Door.Name :
                            o.Type == MapObjectType.Floor ? o.Floor.Parent.Name + " (" + o.Floor.Name + ")" :
                            o.Type == MapObjectType.Camera ? o.Camera.Name :
                            o.Type == MapObjectType.Input ? o.Input.Name :
                            o.Type == MapObjectType.Output ? o.Output.Name :
                            o.Type == MapObjectType.Area ? o.Area.Name : "",

                        ParentName = o.Type == MapObjectType.Door ? o.Door.ParentPanel.Name :
                            o.Type == MapObjectType.MonitoredDoor ? o.Door.ParentPanel.Name :
                            o.Type == MapObjectType.UnmanagedDoor ? o.Door.ParentPanel.Name :
                            o.Type == MapObjectType.SchlageLockset ? o.Door.ParentPanel.Name :
                            o.Type == MapObjectType.Floor ? ((HardwarePanel)o.Floor.Parent.ParentPanel).Name :
                            o.Type == MapObjectType.Input ? o.Input.ParentPanel.Name :
                            o.Type == MapObjectType.Output ? o.Output.ParentPanel.Name :
                            o.Type == MapObjectType.Camera ? o.Camera.CameraIntegrator.Name :
                            o.Type == MapObjectType.Area ? o.Area.Site.Name : "",
                        ParentId = o.Type == MapObjectType.Door ? o.Door.ParentPanel.Id :
                            o.Type == MapObjectType.MonitoredDoor ? o.Door.ParentPanel.Id :
                            o.Type == MapObjectType.UnmanagedDoor ? o.Door.ParentPanel.Id :
                            o.Type == MapObjectType.SchlageLockset ? o.Door.ParentPanel.Id :
                            o.Type == MapObjectType.Floor ? o.Floor.Parent.Id :
                            o.Type == MapObjectType.Input ? o.Input.ParentPanel.Id :
                            o.Type == MapObjectType.Output ? o.Output.ParentPanel.Id :
                            o.Type == MapObjectType.Camera ? o.Camera.CameraIntegrator.Id :
                            o.Type == MapObjectType.Area ? o.Area.Site.Id : 0,

                        Description = o.Type == MapObjectType.Door ? o.Door.Description :
                            o.Type == MapObjectType.SchlageLockset ? o.Door.Description :
                            o.Type == MapObjectType.MonitoredDoor ? o.Door.Description :
                            o.Type == MapObjectType.UnmanagedDoor ? o.Door.Description :
                            o.Type == MapObjectType.Floor ? o.Floor.Parent.Description :
                            o.Type == MapObjectType.Camera ? o.Camera.CameraIntegrator.IntegratorType.ToString() : ""
                    };
                })
                .Where(e => e != null)
                .AsQueryable();

            return result;
        }

        /// <summary>
        /// Returns the live status node for a map object, or null for cameras, areas and any other
        /// type not listed. Doors without an IndexOnPanel fall back to the door id.
        /// </summary>
        private IStatusEntity LookupStatusEntity(Guid tenantId, MapObject mapObject)
        {
			switch (mapObject.Type)
			{
				case MapObjectType.Door:
				case MapObjectType.MonitoredDoor:
				case MapObjectType.UnmanagedDoor:
					// IndexOnPanel is nullable. A door with no index and id 55, for example, is
					// looked up as child 55 of its panel.
					return _statusTracker.GetChild(tenantId, StatusEntityCategory.Panel, mapObject.Door.ParentPanelId, StatusEntityCategory.Door, mapObject.Door.IndexOnPanel ?? mapObject.DoorId.Value);
				case MapObjectType.SchlageLockset:
					// Locksets are keyed by door id alone, the same id their StatusId uses.
					return _statusTracker.GetChild(tenantId, StatusEntityCategory.Panel, mapObject.Door.ParentPanelId, StatusEntityCategory.Door, mapObject.Door.Id);
                case MapObjectType.Floor:
                    var hub = _statusTracker.GetChild(tenantId, StatusEntityCategory.Panel, mapObject.Floor.Parent.ParentPanelId, StatusEntityCategory.Elevator, mapObject.Floor.ParentlId);
                    // Floor relays are numbered across expanders in blocks of eight, both indexes
                    // counting from 1: expander 2, relay 3 gives (2-1)*8 + (3-1) = 10. The
                    // StatusId string in BuildMapObjectQuery uses the same formula, so the two
                    // must change together.
                    var ids = ((mapObject.Floor.ExpanderIndex - 1) * 8) + (mapObject.Floor.RelayIndex - 1);
                    // The floor node is fetched or created under the elevator's node, so a floor
                    // with no status yet still gets an entry. If the elevator itself has no node,
                    // the result is null.
                    return hub?.GetOrAddChild(_statusTracker, StatusEntityCategory.ElevatorFloor, ids, ((HardwarePanel)mapObject.Floor.Parent.ParentPanel).PanelModel);
                case MapObjectType.Input:
					// Inputs are looked up by the raw IndexOnPanel, without the IndexMod
					// adjustment that the input StatusId applies.
					return _statusTracker.GetChild(tenantId, StatusEntityCategory.Panel, mapObject.Input.ParentPanelId, StatusEntityCategory.Input, mapObject.Input.IndexOnPanel);
				case MapObjectType.Output:
					return _statusTracker.GetChild(tenantId, StatusEntityCategory.Panel, mapObject.Output.ParentPanelId, StatusEntityCategory.Output, mapObject.Output.IndexOnPanel);
				default:
					return null;
			}

		}

        /// <summary>
        /// Lists the visible objects on one map, ordered by object id unless the request asks
        /// otherwise.
        /// </summary>
        [HttpGet("/api/Maps/{MapId}/Objects")]
        public async Task<ActionResult<GenericFindResponse<ObjectResult>>> Get([FromRoute] int mapId, [FromQuery] QueryMapObjects request)
        {
            var session = await GetAdminSession();
            var db = await GetDb();

            // An unknown or hidden map gives an empty object list, not an error.
            var query = db.Maps
                .FilterActorByPermissionWithFailover(session, Permissions.View_Maps, Permissions.View_Maps)
                .FilterSoftDeleted()
                .Where(e => e.Id == mapId);

            // BuildMapObjectQuery loads and filters all objects first; DefaultPagedResponse then
            // pages the result.
            var response = await DefaultPagedResponse(await BuildMapObjectQuery(session, session.TenantId, db, query), request, new OrderByDefinition(OrderByDirection.Ascending, "Id"));
            return Ok(response);
        }

        /// <summary>
        /// Both route values bind by name, so the order of the parameters does not matter.
        /// </summary>
        [HttpGet("/api/Maps/{MapId}/Objects/{Id}")]
        public async Task<ActionResult<GenericFindResponse<ObjectResult>>> Get([FromRoute] int id, [FromRoute] int mapId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

			// AsNoTracking keeps the loaded entities out of the change tracker. This action only
			// reads.
			var query = db.Maps.AsNoTracking()
				.FilterActorByPermissionWithFailover(session, Permissions.View_Maps, Permissions.View_Maps)
				.FilterSoftDeleted()
				.Where(e => e.Id == mapId);

            // The objId filter is applied in SQL before the permission filtering, so this returns
            // at most one object, or null when it is missing or not visible.
            var res1 = await BuildMapObjectQuery(session, session.TenantId, db, query, id);

            // When the object is missing or hidden, null is wrapped and returned with 200 OK.
            return Ok(new GenericFindResponse<ObjectResult>(res1.FirstOrDefault()));
		}
        #endregion

        [RequiresAccessToAnyPartition(Permissions.Edit_Maps)]
        [HttpPost("/api/Maps/{MapId}/Objects")]
        public async Task<ActionResult<GenericAddResponse>> Post([FromRoute] int mapId, [FromBody] AddMapObject request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The map lookup here checks partition EditMap but not the map's own soft-delete flag;
            // each object type is checked further below.
            var map = await db.Partitions
                .FilterPartitionByPermission(session, Permissions.Edit_Maps)
                .FilterSoftDeleted()
                .SelectMany(e => e.Maps)
				.FirstOrDefaultAsync(e => e.Id == mapId);

            if (map == null)
				return await ReturnValidationError(request, new ValidationResult(Validation.MapNotFound, new string[] { "MapId" }));

            // MapId comes from the route, and Data is stored exactly as sent, whatever the type.
            // Exactly one device id field is set in the switch below.
            var mapObject = new MapObject()
            {
                MapId = mapId,
                Type = request.Type,
                X = request.X,
                Y = request.Y,
                Z = request.Z,
                Data = request.Data
            };

            // Each type must carry its matching id, and the device must exist and be visible to
            // the caller, or the request fails before anything is added. A type not listed falls
            // through with no linked device.
            switch (request.Type)
            {
                case MapObjectType.MonitoredDoor:
                    // For every door variant, a missing id and an unmatched door both report
                    // DoorNotFound on DoorId, even when the request field has another name, such
                    // as MonitoredDoorId.
                    if (!request.MonitoredDoorId.HasValue)
						return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound, new string[] { "DoorId" }));

                    // The panel kind and the door subtype must match the object type: monitored
                    // and unmanaged doors sit on IO panels, locksets on Schlage gateways, and
                    // plain doors on door panels.
                    var monitoredDoor = await db.Sites
						.FilterSoftDeleted()
						.SelectMany(e => e.Panels)
						.Where(t => t is IOPanel)
						.FilterSoftDeleted()
						.SelectMany(e => e.Doors)
						.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors, Permissions.Edit_Maps)
                        .Where(t => t is MonitoredDoor)
						.FilterSoftDeleted()
						.FirstOrDefaultAsync(e => e.Id == request.MonitoredDoorId.Value);

                    if (monitoredDoor == null)
						return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound, new string[] { "DoorId" }));

                    mapObject.DoorId = monitoredDoor.Id;
                    break;
                case MapObjectType.SchlageLockset:
                    if (!request.SchlageLocksetId.HasValue)
						return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound, new string[] { "DoorId" }));

					var schlageDoor = await db.Sites
						.FilterSoftDeleted()
						.SelectMany(e => e.Panels)
						.Where(t => t is SchlageGateway)
						.FilterSoftDeleted()
						.SelectMany(e => e.Doors)
						.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors, Permissions.Edit_Maps)
                        .Where(t => t is SchlageLock)
						.FilterSoftDeleted()
						.FirstOrDefaultAsync(e => e.Id == request.SchlageLocksetId.Value);

                    if (schlageDoor == null)
						return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound, new string[] { "DoorId" }));

					mapObject.DoorId = schlageDoor.Id;
                    break;
                case MapObjectType.UnmanagedDoor:
                    if (!request.UnmanagedDoorId.HasValue)
						return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound, new string[] { "DoorId" }));

					var unmanagedDoor = await db.Sites
						.FilterSoftDeleted()
						.SelectMany(e => e.Panels)
						.Where(t => t is IOPanel)
						.FilterSoftDeleted()
						.SelectMany(e => e.Doors)
						.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors, Permissions.Edit_Maps)
                        .Where(t => t is UnmanagedDoor)
						.FilterSoftDeleted()
						.FirstOrDefaultAsync(e => e.Id == request.UnmanagedDoorId.Value);

                    if (unmanagedDoor == null)
						return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound, new string[] { "DoorId" }));

					mapObject.DoorId = unmanagedDoor.Id;
                    break;
                case MapObjectType.Door:
                    if (!request.DoorId.HasValue)
						return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound, new string[] { "DoorId" }));

					var door = await db.Sites
						.FilterSoftDeleted()
						.SelectMany(e => e.Panels)
						.Where(t => t is DoorPanel)
						.FilterSoftDeleted()
						.SelectMany(e => e.Doors)
						.FilterDevicesByPermission<DoorBase, HardwarePanel>(session, Permissions.View_Doors, Permissions.Edit_Maps)
                        .Where(t => t is Door)
						.FilterSoftDeleted()
						.FirstOrDefaultAsync(e => e.Id == request.DoorId.Value);

                    if (door == null)
						return await ReturnValidationError(request, new ValidationResult(Validation.DoorNotFound, new string[] { "DoorId" }));

					mapObject.DoorId = door.Id;
                    break;
                case MapObjectType.Floor:
                    // Floor errors are reported as ElevatorNotFound on ElevatorId, although the
                    // request field is FloorId.
                    if (!request.FloorId.HasValue)
						return await ReturnValidationError(request, new ValidationResult(Validation.ElevatorNotFound, new string[] { "ElevatorId" }));

                    // Permission is checked at the elevator. Any floor of a visible, undeleted
                    // elevator on an undeleted elevator panel is accepted.
                    var floor = await db.Sites.SelectMany(e => e.Panels).Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a).FilterSoftDeleted()
						.SelectMany(e => e.Elevators).FilterSoftDeleted()
						.FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.View_Elevators, Permissions.Edit_Maps)
						.SelectMany(e => e.Floors).FirstOrDefaultAsync(f => f.Id == request.FloorId);

                    if (floor == null)
						return await ReturnValidationError(request, new ValidationResult(Validation.ElevatorNotFound, new string[] { "ElevatorId" }));

                    mapObject.FloorId = floor.Id;
                    break;
                case MapObjectType.Camera:
                    if (!request.CameraId.HasValue)
						return await ReturnValidationError(request, new ValidationResult(Validation.CameraNotFound, new string[] { "CameraId" }));

                    // A camera is reached through its integrator, so ViewCameraIntegrator access
                    // decides whether the camera is visible.
                    var camera = await db.Partitions
						.SelectMany(e => e.CameraIntegrators)
						.FilterActorByPermission(session, Permissions.ViewCameraIntegrator, Permissions.Edit_Maps)
						.SelectMany(e => e.Cameras)
						.FirstOrDefaultAsync(e => e.Id == request.CameraId.Value);

                    if (camera == null)
						return await ReturnValidationError(request, new ValidationResult(Validation.CameraNotFound, new string[] { "CameraId" }));

                    mapObject.CameraId = camera.Id;
                    break;
                case MapObjectType.Input:
                    if (!request.InputId.HasValue)
						return await ReturnValidationError(request, new ValidationResult(Validation.InputNotFound, new string[] { "InputId" }));

                    // An input is checked through its panel's View_Panels permission.
                    var input = await db.Sites
                        .SelectMany(e => e.Panels).FilterSoftDeleted()
						.FilterActorByPermission(session, Permissions.View_Panels, Permissions.Edit_Maps)
						.SelectMany(e => e.InputConfigurationItems)
						.FirstOrDefaultAsync(e => e.Id == request.InputId.Value);

                    if (input == null)
						return await ReturnValidationError(request, new ValidationResult(Validation.InputNotFound, new string[] { "InputId" }));

                    mapObject.InputId = input.Id;
                    break;
                case MapObjectType.Output:
                    if (!request.OutputId.HasValue)
						return await ReturnValidationError(request, new ValidationResult(Validation.OutputNotFound, new string[] { "OutputId" }));

                    // Outputs come from the panel's relay configuration items and are checked the
                    // same way as inputs.
                    var output = await db.Sites
						.SelectMany(e => e.Panels).FilterSoftDeleted()
						.FilterActorByPermission(session, Permissions.View_Panels, Permissions.Edit_Maps)
						.SelectMany(e => e.RelayConfigurationItems)
						.FirstOrDefaultAsync(e => e.Id == request.OutputId.Value);

                    if (output == null)
						return await ReturnValidationError(request, new ValidationResult(Validation.OutputNotFound, new string[] { "OutputId" }));

                    mapObject.OutputId = output.Id;
                    break;
                case MapObjectType.Area:
					if (!request.AreaId.HasValue)
						return await ReturnValidationError(request, new ValidationResult(Validation.AreaNotFound, new string[] { "AreaId" }));

					// An area is checked through its site's View_Sites permission.
					var area = await db.Sites
						.FilterActorByPermission(session, Permissions.View_Sites, Permissions.Edit_Maps)
						.SelectMany(e => e.Areas).FilterSoftDeleted().FirstOrDefaultAsync(f => f.Id == request.AreaId);

					if (area == null)
						return await ReturnValidationError(request, new ValidationResult(Validation.AreaNotFound, new string[] { "AreaId" }));

                    // Data holds the polygon as JSON and needs at least three points to define an
                    // area. Malformed JSON throws from DeserializeObject and does not return a
                    // validation error.
                    var areaDetails = Newtonsoft.Json.JsonConvert.DeserializeObject<AreaDetails>(request.Data);

                    // DeserializeObject returns null for the JSON literal null.
                    if (areaDetails == null)
                        return await ReturnValidationError(request, new ValidationResult(Validation.AreaNotDefined, new string[] { "Data" }));

                    // A triangle of three points passes; two points give AreaMinPoints.
                    if (areaDetails.Points.Count < 3)
                        return await ReturnValidationError(request, new ValidationResult(Validation.AreaMinPoints, new string[] { "Data" }));

                    mapObject.AreaId = area.Id;
                    break;
            }

            // Adding the object to the tracked map's collection links the two, so the relationship
            // is saved with the object.
            map.Objects.Add(mapObject);
			// SaveLinked saves the object, which gives mapObject the Id returned below.
			await _adminActivityFactory.SaveLinked(db, mapObject, ActivityType.Added);

			return Ok(new GenericAddResponse { Id = mapObject.Id });
		}

		/// <summary>
		/// Edit_Maps in some partition lets the call in; the map lookup then applies Edit_Maps to
		/// this map.
		/// </summary>
		[RequiresAccessToAnyPartition(Permissions.Edit_Maps)]
		[HttpPut("/api/Maps/{MapId}/Objects/{Id}")]
        public async Task<ActionResult<GenericUpdateResponse>> UpdateMapObject([FromRoute] int mapId, [FromRoute] int id, [FromBody] GenericUpdateRequest request)
        {
            var db = await GetDb();
			var session = await GetAdminSession();

            // Include loads the map's objects so that the lookup by id below runs in memory; an
            // object from another map is reported as not found.
            var map = await db.Partitions.Include(e => e.Maps).ThenInclude(e => e.Objects)
                .SelectMany(e => e.Maps).FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Maps)
                .FirstOrDefaultAsync(e => e.Id == mapId);

            if(map == null)
                return NotFound(mapId);

            var mapObject = map.Objects.FirstOrDefault(e => e.Id == id);

            if (mapObject == null)
                return NotFound(id);

            // The binder writes each property named in the request onto the tracked object. Change
            // tracking picks the changes up at SaveChangesAsync.
            await ModelBinder.ModelBinder.Bind<MapObject, MainDatabaseContext>(mapObject, request.Properties, null);

			_adminActivityFactory.Create(db, mapObject, ActivityType.Updated);
			// changeCount is the number of entries SaveChangesAsync wrote.
			var changeCount = await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse { Id = mapObject.Id, Changes = changeCount });
        }

        /// <summary>
        /// Two routes reach this action. On the route without {Id}, id has no route value and stays
        /// 0, so the lookup below finds an object only if one on the map has id 0.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.Edit_Maps)]
        [HttpDelete("/api/Maps/{MapId}/Objects"), HttpDelete("/api/Maps/{MapId}/Objects/{Id}")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int mapId, [FromRoute] int id)
        {
            var db = await GetDb();
			var session = await GetAdminSession();

            // Same map and object lookup as UpdateMapObject, so an object on another map returns
            // 404.
            var map = await db.Partitions.Include(e => e.Maps).ThenInclude(e => e.Objects)
                .SelectMany(e => e.Maps).FilterSoftDeleted()
                .FilterActorByPermission(session, Permissions.Edit_Maps)
                .FirstOrDefaultAsync(e => e.Id == mapId);

            if (map == null)
                return NotFound(mapId);

            var mapObject = map.Objects.FirstOrDefault(e => e.Id == id);

            if (mapObject == null)
                return NotFound(id);

            _adminActivityFactory.Create(db, mapObject, ActivityType.Deleted);
            // A map object is removed outright, not soft-deleted. The activity entry is created
            // first, while the entity is still tracked as existing.
            db.Entry(mapObject).State = EntityState.Deleted;
			await db.SaveChangesAsync();

            // The response carries no id and no change count.
            return Ok(new GenericDeleteResponse());
        }


	}
}
