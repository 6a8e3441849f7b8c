/*
 * Serves read-only GET endpoints for cameras and camera integrators. Most actions await the
 * database and the admin session, narrow the query to what the session's permissions allow, filter
 * by the route values, and then wrap either the first match or a page of results in a response.
 * The door-based endpoints first resolve the door and then look up cameras by the door's partition
 * or by its camera associations. One action converts a UTC instant into the integrator's time
 * zone, and the last one returns the vendor feature list without querying anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    /// <summary>
    /// Camera integration controller
    /// </summary>
    public partial class CameraIntegrationController : SydeRo
    {
        /// <summary>
        /// Query camera by address
        /// </summary>
        /// <param name="address">Camera address</param>
        [HttpGet("/api/Cameras/ByVendorAddress/{Address}")]
        public async Task<ActionResult<GenericFindResponse<Camera>>> QueryCameraByAddress([FromRoute] string address)
        {
            // The session obtained here is what the permission filter below checks against, so
            // both awaits must come before the query is built.
            var db = await GetDb();
            var session = await GetAdminSession();

            // An address matches if it equals any of the four address slots. The permission filter
            // runs first, so cameras outside the session's ManageCameras reach are never matched,
            // and no second permission is passed.
            var query = db.Cameras
                .FilterActorByPermission(session, e => e.PartitionId, e => e.Id, Permissions.ManageCameras, null)
                .Where(a => a.CameraAddress1 == address || a.CameraAddress2 == address || a.CameraAddress3 == address || a.CameraAddress4 == address);

            // With no OrderBy, a camera address shared by several rows returns whichever row the
            // database yields first. No match still produces an OK result, with b null.
            var b = await query.FirstOrDefaultAsync();

            return new OkObjectResult(new GenericFindResponse<Camera>(b));
        }

        /// <summary>
        /// Query camera by ID
        /// </summary>
        /// <param name="id">Camera ID</param>
        [HttpGet("/api/Cameras/{Id}")]
        public async Task<ActionResult<GenericFindResponse<Camera>>> QueryCameraById([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // This is the same permission-scoped lookup as above, but keyed on Id, so at most one
            // row can match.
            var query = db.Cameras
                .FilterActorByPermission(session, e => e.PartitionId, e => e.Id, Permissions.ManageCameras, null)
                .Where(a => a.Id == id);

            // An unknown or unpermitted Id is not a 404 here; the OK result carries a null camera.
            var b = await query.FirstOrDefaultAsync();

            return new OkObjectResult(new GenericFindResponse<Camera>(b));
        }

        /// <summary>
        /// Query camera for door by ID
        /// </summary>
        /// <param name="doorId">Door ID</param>
        /// <param name="cameraId">Camera ID</param>
        [HttpGet("/api/Doors/{DoorId}/Cameras/{CameraId}")]
        public async Task<ActionResult<GenericPagedResponse<CameraAssociationViewModel>>> QueryCameraForDoorById([FromRoute] int doorId, [FromRoute] int cameraId)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // Doors are reached through their panels. Soft-deleted panels are dropped before
            // SelectMany and soft-deleted doors after it. Permission is judged by the parent
            // panel's partition, and ParentPanel is included because the camera filter below reads
            // door.ParentPanel.PartitionId.
            var d = await db.Panels
                .FilterSoftDeleted()
                .SelectMany(a => a.Doors)
                .FilterActorByPermission(session, e => e.ParentPanel.PartitionId, e => e.Id, Permissions.ManageDoors, Permissions.ManageCameras)
                .FilterSoftDeleted()
                .Include(a => a.ParentPanel)
                .Where(a => a.Id == doorId)
                .FirstOrDefaultAsync();

            var door = d;

            // A door that does not exist, is soft-deleted or is filtered out by permission gives a
            // 404 carrying the requested doorId.
            if (door is null)
                return new NotFoundObjectResult(doorId);
            // A door with no integrator maps to 0, so the camera filter then only matches cameras
            // whose CameraIntegratorId equals 0.
            int integratorId = 0;
            if (door.CameraIntegratorId != null)
                integratorId = (int)door.CameraIntegratorId;

            // The camera must share the door's partition, be enabled, belong to the door's
            // integrator and have the requested Id. For Preset, a stored association preset of "0"
            // is reported as "1"; any other stored preset is returned unchanged.
            var query = db.Cameras
                .Where(a => a.PartitionId == door.ParentPanel.PartitionId && a.Enable == true && a.CameraIntegratorId== integratorId && a.Id == cameraId)
                .Select(a => new CameraAssociationViewModel()
                {
                    Name = a.Name,
                    CameraType = a.CameraType,
                    Id = a.Id,
                    CameraAddress1 = a.CameraAddress1,
                    CameraAddress2 = a.CameraAddress2,
                    CameraAddress3 = a.CameraAddress3,
                    CameraAddress4 = a.CameraAddress4,
                    IsAssigned = a.Associations.Where(b => b.DoorId == door.Id).Any(),
                    Preset = a.Associations.Where(b => b.DoorId == door.Id).Select(c => c.CameraPreset).FirstOrDefault() != "0" ? a.Associations.Where(b => b.DoorId == door.Id).Select(c => c.CameraPreset).FirstOrDefault() : "1",
                    CameraInfo1 = a.CameraInfo1,
                    CameraInfo2 = a.CameraInfo2,
                    CameraInfo3 = a.CameraInfo3,
                    CameraInfo4 = a.CameraInfo4,
                    CameraIntegratorId = a.CameraIntegratorId,
                    PartitionId = a.PartitionId,
                });
            // A camera failing any of the conditions yields an OK result wrapping null, not a 404.
            var f = await query.FirstOrDefaultAsync();

            return new OkObjectResult(new GenericFindResponse<CameraAssociationViewModel>(f));
        }

        /// <summary>
        /// Query camera integrator
        /// </summary>
        [HttpGet("/api/CameraIntegrators/ByType/{IntegratorType}")]
        [HttpGet("/api/Partitions/{PartitionId}/CameraIntegrators/{IntegratorType}")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<GenericPagedResponse<CameraIntegrator>>> QueryCameraIntegratorsByType([FromRoute] int? partitionId, [FromRoute] ProtectorNet.Cameras.Abstract.CameraIntegratorType integratorType, [FromQuery] QueryCameraIntegratorsByType request)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // Integrator types are compared as ints so the enum comparison translates to SQL.
            // OptionalFilter then applies the caller's request.Filter.
            var query = db.CameraIntegrators
                .FilterActorByPermission(session, Permissions.ManageCameraIntegrators, Permissions.ManageCameras)
                .Where(a => (int)a.IntegratorType == (int)integratorType)
                .OptionalFilter(request.Filter)
                ;
            // partitionId is only bound by the partition route; on the ByType route it stays null
            // and integrators from every permitted partition are returned.
            if (partitionId != null) query = query.Where(a => a.PartitionId == partitionId);
            // Paging follows the request, and the default ordering is ascending by Name.
            var b = await DefaultPagedResponse(query, request, new OrderByDefinition(OrderByDirection.Ascending, nameof(CameraIntegrator.Name)));

            return new OkObjectResult(b);
        }

        /// <summary>
        /// Query Cameras for door
        /// </summary>
        /// <param name="id">Door ID</param>
        /// <param name="request">Query request</param>
        [HttpGet("/api/Doors/{Id}/CamerasAssigned")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<CameraViewResponse>> QueryCamerasForDoor([FromRoute] int id, [FromQuery] DoorCameraList request)
        {

            var db = await GetDb();
            var session = await GetAdminSession();
            var response = new CameraViewResponse();

            // Unlike the single-door lookup, this query applies no soft-delete filter and uses the
            // device permission filter.
            var d = await db.Panels
                .SelectMany(a => a.Doors)
                .FilterDevicesByPermission(session, Permissions.ManageDoors, Permissions.ManageCameras)
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync();
            var door = d;
            // A missing door is reported as a validation error on request.Id rather than as a 404.
            if (door is null)
            {
                var error = await ReturnValidationError(request, new ValidationResult(Lang.Validation.DoorNotFound, new[] { nameof(request.Id) }));
                return error;
            }
            // The integrator is loaded with each camera because the grouping below keys on the
            // CameraIntegrator entity itself.
            var cameras = await db.CameraAssociations.Include(e => e.Camera).ThenInclude(e => e.CameraIntegrator).Where(a => a.DoorId == door.Id).Select(a => a.Camera).ToListAsync();
            // A door with no associations gets a validation error whose message includes the
            // door's name.
            if (cameras == null || cameras.Count == 0)
            {
                var error = await ReturnValidationError(request, new ValidationResult(string.Format(Lang.Validation.NoCamerasAssociated, door.Name), new[] { nameof(request.Id) }));
                return error;
            }
            // This produces one dictionary entry per integrator, each listing that integrator's
            // cameras assigned to this door.
            var cameraDic = cameras.GroupBy(cam => cam.CameraIntegrator).Select(grped => grped).ToDictionary(a => a.Key, a => a.ToList());
            foreach (var integratorItem in cameraDic.Keys)
            {
                var integrator = new CameraViewResponse.Integrator() { Id = integratorItem.Id, Name = integratorItem.Name, Type = integratorItem.IntegratorType, Cameras = new List<CameraViewResponse.IntegratorCameras>() };
                // Only Milestone integrators get camera entries. Integrators of any other type
                // still appear in Results, but with an empty Cameras list.
                if (integratorItem.IntegratorType == CameraIntegratorType.Milestone)
                {
                    foreach (var camera in cameraDic[integratorItem])
                    {
                        // For Milestone, CameraAddress1 is reported as the camera address and
                        // CameraAddress3 as the site address.
                        integrator.Cameras.Add(new CameraViewResponse.IntegratorCameras()
                        {
                            CameraAddress = camera.CameraAddress1,
                            SiteAddress = camera.CameraAddress3
                        });
                    }
                }
                response.Results.Add(integrator);
            }

            return new OkObjectResult(response);
        }


        /// <summary>
        /// Query camera integrator current date/time
        /// </summary>
        /// <param name="id">Camera Integrator Id</param>
        /// <param name="timeOffset">Time offset (in seconds) when reporting time</param>
        /// <param name="time">Time in Protector.Net to convert to camera integrator time</param>
        [HttpGet("/api/CameraIntegrators/{Id}/GetTime")]
        [HttpGet("/api/CameraIntegrators/{Id}/GetTime/{TimeOffset}")]
        [LiceningBlockedGetRequestFilter]
        public async Task<ActionResult<GenericFindResponse<QueryCameraIntegratorTimeResponse>>> QueryCameraIntegratorTime([FromRoute] int id, [FromRoute] int? timeOffset, [FromQuery] DateTime? time)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The Cameras navigation is included by its string name. The permission filter uses
            // the same two permissions as the by-type query.
            var cameraIntegrator = await db.CameraIntegrators
                .FilterActorByPermission(session, Permissions.ManageCameraIntegrators, Permissions.ManageCameras)
                .Where(a => a.Id == id)
                .Include("Cameras")
                .FirstOrDefaultAsync();
            // A missing or unpermitted integrator returns a validation error keyed to
            // CameraIntegrator.Id.
            if (cameraIntegrator is null)
            {
                var a = await ReturnValidationError(id, new ValidationResult(Lang.Validation.CameraIntegratorNotFound, new[] { nameof(CameraIntegrator.Id) }));
                return a;
            }
            // The time zone is resolved from the standard name stored on the integrator.
            var tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(cameraIntegrator.TimeZone);
            // The supplied time is treated as UTC, and the current UTC time from _timeProvider is
            // used when none is given. For example, 12:00 UTC in a zone at UTC-5 becomes 07:00.
            var integratorTime = TimeZoneInfo.ConvertTime(time ?? _timeProvider.UtcNow(), TimeZoneInfo.Utc, tzInfo);
            // The offset is added after conversion, so a timeOffset of 30 turns 07:00:00 into
            // 07:00:30.
            if (timeOffset != null) integratorTime = integratorTime.AddSeconds((int)timeOffset);
            // The format carries milliseconds but no zone suffix, so callers receive the
            // integrator's local wall-clock time.
            return new OkObjectResult(new QueryCameraIntegratorTimeResponse { Time = integratorTime.ToString("yyyy-MM-ddTHH:mm:ss.fff") });
        }


        /// <summary>
        /// Query camera integrator by Id
        /// </summary>
        /// <param name="id">Camera Integrator Id</param>
        [ServiceReturnType(typeof(GenericFindResponse<CameraIntegrator>))]
        [HttpGet("/api/CameraIntegrators/{Id}")]
        public async Task<ActionResult<GenericFindResponse<CameraIntegrator>>> GetCameraIntegrator([FromRoute] int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The Id filter comes before the failover variant of the permission filter, and the
            // integrator's cameras are loaded with it.
            var cameraIntegrator = await db.CameraIntegrators
                .Where(a => a.Id == id)
                .FilterActorByPermissionWithFailover(session, Permissions.ManageCameraIntegrators, Permissions.ManageCameras)
                .Include(nameof(CameraIntegrator.Cameras))
                .FirstOrDefaultAsync();
            // Unlike QueryCameraIntegratorTime, a missing integrator here is a plain 404 carrying
            // the id.
            if (cameraIntegrator == null) return new NotFoundObjectResult(id);
            return new OkObjectResult(new GenericFindResponse<CameraIntegrator>(cameraIntegrator));
        }

        /// <summary>
        /// Query all the available integrators
        /// </summary>
        [HttpGet("/api/CameraIntegrators/Available")]
        public IActionResult GetAvailableIntegrators()
        {

            // No database or session is needed; the configured vendor features are returned under
            // a Results property.
            return new OkObjectResult(new { Results = _vendorFeatures.CameraIntegrators });
        }
    }
}
