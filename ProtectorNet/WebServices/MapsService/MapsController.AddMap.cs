/*
 * Handles the map creation request. It checks the model state, confirms the caller may use the
 * target partition, and, when a site is given, confirms the site is in that partition. It then
 * decodes the image, and any invalid input ends early with a validation error naming the offending
 * field. A valid request adds a Map entity sized from the image and records the admin activity. It
 * uploads a 400-pixel-wide thumbnail and the full image as PNGs under a folder named by the map
 * id, grants partition access to the new map and returns its id.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SkiaSharp;
using ProtectorNet.Storage;
using ProtectorNet.ModelBinder;
using ProtectorNet.Lang;
using ProtectorNet.RealTime;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using Newtonsoft.Json;

namespace ProtectorNet.WebServices.MapsService
{
    public partial class MapsController : SydeRo
    {
        #region Maps
        /// <summary>
        /// Create map
        /// </summary>
        /// <remarks>Create map</remarks>
        /// <param name="request"></param>
        /// <response code="200">returns created map id</response>
        /// <response code="400">invalid query parameter</response>
        /// <response code="401">request unauthorized</response>
        /// <response code="403">user doesn't have permission</response>
        [RequiresAccessToAnyPartition(Permissions.Add_Maps)]
        [HttpPost("/api/Maps")]
        public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddMap request)
        {
            // ValidateModelState fills fail when it returns false, and that result is returned
            // unchanged.
            ActionResult fail = null;
            if (!ValidateModelState(out fail)) return fail;//validation of model state goes first (standard)
            using (var db = await GetDb())
            {
                var session = await GetAdminSession();
                // A missing partition id, a soft-deleted partition and a partition the session
                // lacks permission for all give the same PartitionRequired error.
                Partition partition = await db.Partitions
                    .FilterPartitionByPermission(session, Permissions.Add_Maps)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(e => e.Id == request.PartitionId);
                if (partition == null) 
                    return await ReturnValidationError(request, 
                        new ValidationResult(Validation.PartitionRequired, new[] { nameof(AddMap.PartitionId) }));
                if (request.SiteId != null)
                {
                    // The site must be visible to the session, not soft-deleted, and belong to the
                    // requested partition. A site from another partition is reported as not found.
                    Site site = await db.Sites
                        .FilterActorByPermission<Site>(session, Permissions.View_Sites, Permissions.Add_Maps)
                        .FilterSoftDeleted()
                        .FirstOrDefaultAsync(e => e.Id == request.SiteId && e.PartitionId == request.PartitionId);
                    if (site == null)
                        return await ReturnValidationError(request,
                            new ValidationResult(Validation.SiteNotFound, new[] { nameof(AddMap.SiteId) }));
                }
                // Declared outside the try so the catch can dispose a bitmap that decoded but then
                // failed the size check.
                SKBitmap source = null;
                try
                {
                    source = UploadHelper.GetImage(request.ImageData, 5);
                    // Zero dimensions are rejected here because the thumbnail height below divides
                    // by Width.
                    if (source.Height == 0 || source.Width == 0)
                        throw new Exception("Image contains a zero width or height");
                }
                catch (Exception ex)
                {
                    source?.Dispose();
                    // The exception message is formatted into the localized message, so decode
                    // failures reach the client as text attached to ImageData.
                    return await ReturnValidationError(request,
                        new ValidationResult(String.Format(Validation.MapImageInvalid, ex.Message), new[] { nameof(AddMap.ImageData) }));
                }
                // Width and Height come from the decoded image, not from the request.
                Map entity = new Map()
                {
                    Name = request.Name,
                    Description = request.Description,
                    Width = source.Width,
                    Height = source.Height,
                    PartitionId = request.PartitionId,
                    SiteId = request.SiteId
                };
                db.Maps.Add(entity);

                await _adminActivityFactory.SaveLinked(db, entity, ActivityType.Added);
                // Keeps the aspect ratio at a fixed 400-pixel width using integer division. For
                // example, a 1600x1200 image gives (1200*400)/1600 = 300, and a 1000x333 image
                // gives 133 after truncation.
                var newThumbHeight = Math.Max(1, (source.Height * 400) / source.Width);
                //resized version of image for the thumbnail
                using (source)
                using (SKBitmap thumb = UploadHelper.ResizeImage(source, 400, newThumbHeight))
                {
                    //upload thumbnail version of image first
                    await _fileStorage.SaveFileAsync(UploadHelper.EncodePng(thumb), session, entity.Id.ToString(),
                        UploadType.Map, entity.Id + "-thumb.png");
                    //upload regular version of image
                    await _fileStorage.SaveFileAsync(UploadHelper.EncodePng(source), session, entity.Id.ToString(),
                        UploadType.Map, entity.Id + ".png");
                    // Both PNG encodings are finished by this point, so the source bitmap is no
                    // longer needed.
                    source.Dispose();
                    // Runs after both uploads, so access is granted only when both file saves
                    // finished without an exception.
                    await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Maps, entity.PartitionId, entity);
                    return new OkObjectResult(new GenericAddResponse
                    {
                        Id = entity.Id
                    });
                }
            }
        }
        #endregion
    }
}
