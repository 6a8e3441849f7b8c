/*
 * Serves floor-plan maps over HTTP for the signed-in tenant. Listing and single-map reads filter
 * by the session's view or monitor permissions and hide soft-deleted rows. Image lookups return
 * stored file paths that follow the naming Put uses when it saves images. Put validates an
 * uploaded image, stores it with a 400-pixel-wide thumbnail and binds the other properties. It
 * then checks each neighbour link and writes the reverse link on that neighbour. Delete
 * soft-deletes the map, removes both image files and clears the reverse links that point back at
 * it, then records admin activity and saves.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Database;
using System.Text.Json;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.Storage;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using MigraDoc.DocumentObjectModel;
using SkiaSharp;
using System.Collections.Immutable;
using ProtectorNet.DateHelpers;

namespace ProtectorNet.WebServices.MapsService;

[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[FeatureGate(VendorFeatureFlags.Maps)]
public partial class MapsController : SydeRo
{
    /// <summary>
    /// Resolves file locations; it is assigned here but not used by the endpoints in this class.
    /// </summary>
    private readonly IPathLocator _pathLocator;
    private readonly IStatusTracker _statusTracker;
    /// <summary>
    /// Stores map images; its folder key and file names must match between GetMapImage, Put and
    /// Delete.
    /// </summary>
    private readonly IFileStorage _fileStorage;

    /// <summary>
    /// The base class takes the tenant, database, linking, activity and privilege services, and
    /// this class keeps the rest.
    /// </summary>
    public MapsController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IPathLocator pathLocator, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache, IStatusTracker statusTracker, IFileStorage fileStorage) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _pathLocator = pathLocator;
        _statusTracker = statusTracker;
        _fileStorage = fileStorage;
    }

    [HttpGet("/api/Maps")]
    public async Task<ActionResult<GenericPagedResponse<Db.Map>>> Get([FromQuery] QueryMaps request)
    {

        using var db = await GetDb();

        HCCustomSession session = await GetAdminSession();


        // The list is filtered by the session's permissions using CanViewMaps and CanMonitorMaps,
        // soft-deleted maps are dropped, and then the request's optional filter is applied.
        var query = db.Maps.FilterActorByPermissionWithFailover(session, Permissions.View_Maps, (Permissions.View_Map_Viewer)).FilterSoftDeleted().OptionalFilter(request.Filter);

        // PartitionId is optional; when it is null, maps from every partition the session may see
        // are returned.
        if (request.PartitionId != null)
        {
            query = query.Where(e => e.PartitionId == request.PartitionId);
        }

        // Paging comes from the request, and the default order is by Name ascending.
        var results = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Asc, nameof(Map.Name)));
        return Ok(results);
    }


    [HttpGet("/api/maps/image/{id}")]
    public async Task<ActionResult<GenericFindResponse<MapsPhotos>>> GetMapImage([FromRoute] int id)
    {

        MapsPhotos result = new MapsPhotos();

        using var db = await GetDb();

        HCCustomSession session = await GetAdminSession();

        // Files are keyed by the map id as the folder, with "{id}-thumb.png" and "{id}.png" as
        // names; for id 42 these are "42-thumb.png" and "42.png".
        var thumbPath = await _fileStorage.GetFilePathAsync(session, id.ToString(), UploadType.Map, (id.ToString() + "-thumb.png"));

        // A null or empty path leaves PhotoThumb unset, so a map with no uploaded image still
        // returns OK.
        if (!string.IsNullOrEmpty(thumbPath))
        {
            result.PhotoThumb = thumbPath;
        }

        var photoPath = await _fileStorage.GetFilePathAsync(session, id.ToString(), UploadType.Map, (id.ToString() + ".png"));

        if (!string.IsNullOrEmpty(photoPath))
        {
            result.Photo = photoPath;
        }

        return Ok(new MapPhotoResponse(result, id));

    }


    [HttpGet("/api/Maps/{id}")]
    public async Task<ActionResult<GenericFindResponse<Db.Map>>> Get([FromRoute]int id)
    {

        using var db = await GetDb();

        HCCustomSession session = await GetAdminSession();

        // A missing, deleted or unpermitted map gives a null result wrapped in an OK response
        // rather than a 404.
        var query = await db.Maps.FilterActorByPermissionWithFailover(session, Permissions.View_Maps, (Permissions.View_Map_Viewer)).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id);

        return Ok(new GenericFindResponse<Map>(query));
    }


    [RequiresAccessToAnyPartition(Permissions.Edit_Maps)]
    [HttpPut("/api/Maps/{id}")]
    public async Task<ActionResult<GenericUpdateResponse>> Put([FromRoute]int id, [FromBody] GenericUpdateRequest request)
    {

        Map map;
        using (var db = await GetDb())
        {
            HCCustomSession session = await GetAdminSession();

            // The map is reached through non-deleted partitions, so a map inside a soft-deleted
            // partition counts as not found, as does one the session cannot edit.
            var tmap = await db.Partitions.FilterSoftDeleted().SelectMany(e => e.Maps).FilterSoftDeleted().FilterActorByPermission(session, Permissions.Edit_Maps).FirstOrDefaultAsync(e => e.Id == id);
            if (tmap == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.MapNotFound, new string[] { "Id" }));
            }
            map = tmap;

            // The image arrives as an "ImageData" property value that is cast to string; without
            // it the map keeps its stored image and size.
            var image = request.Properties.FirstOrDefault(e => e.Name == "ImageData");
            if (image != null)
            {
                 SKBitmap mapImage = null;
                try
                {
                    mapImage  = UploadHelper.GetImage((string)image.Value, 5);    
                }
                catch (Exception e)
                {
                    mapImage?.Dispose();
                    // The decoder's exception message is placed in the validation error reported
                    // against ImageData.
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapImageInvalid,e.Message) , new string[] { "ImageData" }));
                }

                    
                // The thumbnail keeps the aspect ratio at 400 pixels wide; a 1600×1200 image gives
                // 1200*400/1600 = 300, and integer division truncates any remainder.
                int height = Math.Max(1, mapImage.Height * 400 / mapImage.Width);
                using  SKBitmap source = mapImage;
                using  SKBitmap thumb = UploadHelper.ResizeImage(mapImage, 400, height);
                // Both files use the names GetMapImage looks up, so changing them here means
                // changing them there and in Delete.
                await _fileStorage.SaveFileAsync(UploadHelper.EncodePng(thumb), session, map.Id.ToString(), UploadType.Map, map.Id.ToString() + "-thumb.png");
                await _fileStorage.SaveFileAsync(UploadHelper.EncodePng(mapImage), session, map.Id.ToString(), UploadType.Map, map.Id.ToString() + ".png");
                // Width and Height store the full image size, not the thumbnail size.
                map.Width = mapImage.Width;
                map.Height = mapImage.Height;
                // The whole entity is marked modified so the new size is written even if the
                // binder changes nothing else.
                db.Entry(map).State = EntityState.Modified;


                // ImageData is taken out of the properties so that the Bind call below never
                // receives it.
                var rp = request.Properties.ToList();
                rp.Remove(image);
                request.Properties = rp.ToArray();
            }

            // Binding runs before the neighbour checks, so the checks see the link ids sent in
            // this request.
            await ModelBinder.ModelBinder.Bind<Map, MainDatabaseContext>(map, request.Properties);

            //a map has a has a relationship with multiple maps so we have to validate them.
            if (map.AboveMapId != null)
            {
                // A neighbour must exist, must not be soft-deleted and must share this map's
                // partition, or the request fails with the field's name.
                var aboveMap = db.Maps.FirstOrDefault(e => e.Id == map.AboveMapId.Value && e.DeletedOn == null && e.PartitionId == map.PartitionId);
                if (aboveMap == null)
                {
                    // Returning here skips SaveChangesAsync, so links already written to other
                    // neighbours in this context are not saved.
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapNotFound), new string[] { "AboveMapId" }));
                }

                // Writing the reverse link keeps the pair symmetric: if map 5 says 7 is above it,
                // map 7 now says 5 is below it.
                aboveMap.BelowMapId = map.Id;
            }

            if (map.BelowMapId != null)
            {
                var belowMap = db.Maps.FirstOrDefault(e => e.Id == map.BelowMapId.Value && e.DeletedOn == null && e.PartitionId == map.PartitionId);
                if (belowMap == null)
                {
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapNotFound), new string[] { "BelowMapId" }));
                }
                // Same rule for the opposite direction: the map below points back up to this map.
                belowMap.AboveMapId = map.Id;
            }

            if (map.NorthMapId != null)
            {
                var northMap = db.Maps.FirstOrDefault(e => e.Id == map.NorthMapId.Value && e.DeletedOn == null && e.PartitionId == map.PartitionId);
                if (northMap == null)
                {
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapNotFound), new string[] { "NorthMapId" }));
                }

                // North and south are paired, so the north neighbour's SouthMapId becomes this
                // map.
                northMap.SouthMapId = map.Id;
            }

            if (map.SouthMapId != null)
            {
                var southMap = db.Maps.FirstOrDefault(e => e.Id == map.SouthMapId.Value && e.DeletedOn == null && e.PartitionId == map.PartitionId);
                if (southMap == null)
                {
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapNotFound), new string[] { "SouthMapId" }));
                }

                // The south neighbour's NorthMapId points back to this map.
                southMap.NorthMapId = map.Id;
            }

            if (map.EastMapId != null)
            {
                var eastMap = db.Maps.FirstOrDefault(e => e.Id == map.EastMapId.Value && e.DeletedOn == null && e.PartitionId == map.PartitionId);
                if (eastMap == null)
                {
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapNotFound), new string[] { "EastMapId" }));
                }

                // East and west are paired in the same way, so the east neighbour's WestMapId is
                // set.
                eastMap.WestMapId = map.Id;
            }

            if (map.WestMapId != null)
            {
                var westMap = db.Maps.FirstOrDefault(e => e.Id == map.WestMapId.Value && e.DeletedOn == null && e.PartitionId == map.PartitionId);
                if (westMap == null)
                {
                    return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.MapNotFound), new string[] { "WestMapId" }));
                }
                // The west neighbour's EastMapId points back to this map, which completes the six
                // directions.
                westMap.EastMapId = map.Id;
            }
            // The update is recorded against this context before it is saved.
            _adminActivityFactory.Create(db, map, ActivityType.Updated);
            // The count is the number of entity rows written, which includes any neighbours whose
            // reverse links changed.
            int changeCount = await db.SaveChangesAsync();

            return Ok(new GenericUpdateResponse{ Changes = changeCount, Id = map.Id});
        }
    }

    [RequiresAccessToAnyPartition(Permissions.Delete_Maps)]
    [HttpDelete("/api/Maps/{id}")]
    public async Task<ActionResult<GenericAddResponse>> Delete([FromRoute] int id)
    {

        using var db = await GetDb();

        HCCustomSession session = await GetAdminSession();

        // The same partition-and-permission lookup as Put is used, but with CanDeleteMaps, so a
        // map that is already deleted or out of scope returns 404.
        var result = await db.Partitions.FilterSoftDeleted().SelectMany(e => e.Maps).FilterActorByPermission(session, Permissions.Delete_Maps).FilterSoftDeleted().FirstOrDefaultAsync(e => e.Id == id);

        if (result == null) return NotFound(id);

        // This only sets the deletion state in memory; nothing is persisted until SaveChangesAsync
        // at the end.
        result.DoSoftDelete();

        // Both the thumbnail and the full image are removed, using the same file names Put writes.
        await _fileStorage.DeleteFileAsync($"Uploads/Maps/{session.TenantId}/{result.Id}" + "-thumb.png", session, UploadType.Map, (result.Id.ToString() + "-thumb.png"));
        await _fileStorage.DeleteFileAsync($"Uploads/Maps/{session.TenantId}/{result.Id}" + ".png", session, UploadType.Map, (result.Id.ToString() + ".png"));

        //a map has a has a relationship with multiple maps so we have to validate them.
        if (result.AboveMapId != null)
        {
            // Neighbours that are already deleted are skipped, since their links no longer matter.
            var aboveMap = db.Maps.FirstOrDefault(e => e.Id == result.AboveMapId.Value && e.DeletedOn == null);
            // The back-link is cleared only when it still points at this map, so a neighbour that
            // has since been linked to a different map keeps that link.
            if (aboveMap != null && aboveMap.BelowMapId == result.Id)
            {
                aboveMap.BelowMapId = null;
            }
        }

        if (result.BelowMapId != null)
        {
            // The map below loses its AboveMapId only if that still names this map.
            var belowMap = db.Maps.FirstOrDefault(e => e.Id == result.BelowMapId.Value && e.DeletedOn == null);
            if (belowMap != null && belowMap.AboveMapId == result.Id)
            {
                belowMap.AboveMapId = null;
            }
        }

        if (result.NorthMapId != null)
        {
            // North and south back-links are cleared under the same rule.
            var northMap = db.Maps.FirstOrDefault(e => e.Id == result.NorthMapId.Value && e.DeletedOn == null);
            if (northMap != null && northMap.SouthMapId == result.Id)
            {
                northMap.SouthMapId = null;
            }
        }

        if (result.SouthMapId != null)
        {
            var southMap = db.Maps.FirstOrDefault(e => e.Id == result.SouthMapId.Value && e.DeletedOn == null);
            if (southMap != null && southMap.NorthMapId == result.Id)
            {
                southMap.NorthMapId = null;
            }
        }

        if (result.EastMapId != null)
        {
            // East and west back-links are cleared in the same way.
            var eastMap = db.Maps.FirstOrDefault(e => e.Id == result.EastMapId.Value && e.DeletedOn == null);
            if (eastMap != null && eastMap.WestMapId == result.Id)
            {
                eastMap.WestMapId = null;
            }
        }

        if (result.WestMapId != null)
        {
            var westMap = db.Maps.FirstOrDefault(e => e.Id == result.WestMapId.Value && e.DeletedOn == null);
            if (westMap != null && westMap.EastMapId == result.Id)
            {
                westMap.EastMapId = null;
            }
        }

        // The deletion is recorded, and the single save then persists the soft delete and every
        // cleared link together.
        _adminActivityFactory.Create(db, result, ActivityType.Deleted);
        await db.SaveChangesAsync();

        return Ok(new GenericAddResponse { Id = result.Id });
    }
}
