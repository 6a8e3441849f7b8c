/*
 * Returns a paged list of the cameras that can be linked to one elevator. The elevator is looked
 * up first, through elevator panels and elevators that are not soft-deleted and that the admin
 * session has permission for. Its partition and camera integrator then choose which enabled
 * cameras are listed. Each camera is marked with whether it is already linked to this elevator,
 * and the request's filter and paging are applied, sorted by name unless the request says
 * otherwise.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Auth.Security;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Extensions;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.DTOs;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    #region ViewModels

    #endregion ViewModels

    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ProtectorNet.ServiceDescription("Camera Integration Service", "Manage third party camera integration with Protector.Net")]
    [Microsoft.FeatureManagement.Mvc.FeatureGate(VendorFeatureFlags.Cameras)]
    public partial class CameraIntegrationController : SydeRo
    {
        [HttpPost]
        public async Task<ActionResult<IPagedResultSet<CameraAssociationViewModel>>> List(PagedRequest<CameraAssociationViewModel> request, int id)
        {
            var db = await GetDb();
            var session = await GetAdminSession();
            // The permission filter runs before the id match, so an elevator the session may not
            // view gives the same not-found result as one that does not exist.
            var elevator = await db.Panels
                .Where(t => t is ElevatorPanel)
                .Select(a => (ElevatorPanel)a)
                .FilterSoftDeleted()
                .SelectMany(a => a.Elevators)
                .FilterSoftDeleted()
                .FilterDevicesByPermission(session, Permissions.View | Permissions.Lock | Permissions.Mask, Permissions.View | Permissions.Lock | Permissions.Unlock | Permissions.Control)
                .Include(a => a.ParentPanel)
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync();;

            if (elevator == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.ElevatorNotFound, new[] { "Id" }));;
            }

            // An elevator with no camera integrator uses 0, so only cameras whose integrator id is
            // also 0 are listed.
            int integratorId = elevator.CameraIntegratorId.HasValue ? elevator.CameraIntegratorId.Value : 0;


            // The query is not run yet; paging and sorting are added to it before it goes to the
            // database.
            var allCameras = db.Cameras
                .Where(a =>
                    a.PartitionId == elevator.ParentPanel.PartitionId
                    && a.Enable == true
                    && a.CameraIntegratorId == integratorId)
                .OptionalFilter(request.Filter)
                .Select(a => new CameraAssociationViewModel
                {
                    Name = a.Name,
                    CameraType = a.CameraType,
                    IsAssigned = a.Associations.Any(b => b.ElevatorId == elevator.Id),
                    Id = a.Id,
                    CameraAddress1 = a.CameraAddress1,
                    CameraAddress2 = a.CameraAddress2,
                    CameraAddress3 = a.CameraAddress3,
                    CameraAddress4 = a.CameraAddress4,
                    Preset = (a.Associations.Where(b => b.ElevatorId == elevator.Id).Select(c => c.CameraPreset).FirstOrDefault() != "0") ? a.Associations.Where(b => b.ElevatorId == elevator.Id).Select(c => c.CameraPreset).FirstOrDefault() : "1",
                    CameraInfo1 = a.CameraInfo1,
                    CameraInfo2 = a.CameraInfo2,
                    CameraInfo3 = a.CameraInfo3,
                    CameraInfo4 = a.CameraInfo4,
                    CameraIntegratorId = a.CameraIntegratorId,
                    PartitionId = a.PartitionId
                });


            return Ok(await DefaultPagedResponse(allCameras, request, new OrderByDefinition(OrderByDirection.Ascending, "Name")));
        }
    }
}
