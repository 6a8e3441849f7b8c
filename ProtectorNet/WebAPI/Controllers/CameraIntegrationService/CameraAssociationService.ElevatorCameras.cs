/*
 * Returns one page of the cameras that can be linked to a given elevator. The method opens a
 * database context and finds the elevator through the admin session's permission filter. It then
 * builds one camera query limited to the elevator's partition and camera integrator, and maps each
 * camera to a view model that shows its link state and preset. The query runs only when the paging
 * helper executes it, with name ascending as the default order.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.CameraIntegrationService;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebAPI.Controllers.CameraIntegrationService
{
    public partial class CameraAssociationService : SydeRo
    {
        /// <summary>
        /// مدیریت دوربین های متصل به آسانسور
        /// </summary>
        /// <remarks>
        /// دوربین های مربوط به آسانسور
        /// </remarks>
        /// <param name="id">شماره آسانسور</param>
        /// <param name="request">درخواست</param>
        /// <returns>لیست دوربین ها</returns>
        [HttpGet("/api/Elevators/{Id}/Cameras")]
        [LiceningBlockedGetRequestFilter]
        [ServiceReturnType(typeof(GenericPagedResponse<CameraAssociationViewModel>))]
        public async Task<ActionResult<IPagedResultSet<CameraAssociationViewModel>>> QueryCamerasForElevator([FromRoute] int id, [FromQuery] GenericPagedRequest<CameraAssociationViewModel> request)
        {
            // The context is disposed when the method returns, so the query must be fully executed
            // before then.
            using var db = await GetDb();
            var session = await GetAdminSession();
            // The elevator and its panel must both be not soft-deleted and must pass the
            // permission filter for this session. ParentPanel is included so that its PartitionId
            // can be read in the camera query.
            var elevator = await db.Panels.OfType<ElevatorPanel>().FilterSoftDeleted()
                .SelectMany(a => a.Elevators).FilterSoftDeleted().FilterDevicesByPermission<Elevator, ElevatorPanel>(session, Permissions.Manage_Elevator_Cameras, Permissions.View_Cameras)
                .Include(a => a.ParentPanel).Where(a => a.Id == id).FirstOrDefaultAsync();
            // An elevator that does not exist and one hidden by the filters give the same
            // validation error, attached to "Id".
            if (elevator == null)
            {
                return await ReturnValidationError(request, new ValidationResult(Validation.ElevatorNotFound, new[] { "Id" }));
            }
            // An elevator with no integrator is treated as integrator 0, so only cameras whose
            // CameraIntegratorId is 0 match.
            int integratorId = elevator.CameraIntegratorId.HasValue ? elevator.CameraIntegratorId.Value : 0;
            // A stored preset of "0" is shown as "1", while "3" is shown as "3". For cameras that
            // are not third-party, the source fields are empty strings. For cameras that are not
            // local, the profile ids are 0 and SupportPTZ is true.
            var queryable = db.AllCameras.FilterSoftDeleted().Include(e => e.PTZPresets).Where(a => a.PartitionId == elevator.ParentPanel.PartitionId && a.Enable == true && a.CameraIntegratorId == integratorId).OptionalFilter(request.Filter).Select(a => new CameraAssociationViewModel()
            {
                Name = a.Name,
                Abilities = a.Abilities,
                Id = a.Id,
                Manufacturer = a.Manufacturer,
                Model = a.Model,
                SourceId = a is ThirdPartyCamera ? ((ThirdPartyCamera)a).SourceId : "",
                SourceAddr = a is ThirdPartyCamera ? ((ThirdPartyCamera)a).SourceAddr : "",
                ServerName = a is ThirdPartyCamera ? ((ThirdPartyCamera)a).ServerName : "",
                IsAssigned = a.Associations.Any(b => b.ElevatorId == elevator.Id),
                Preset = (a.Associations.Where(b => b.ElevatorId == elevator.Id).Select(c => c.CameraPreset).FirstOrDefault() != "0") ? (a.Associations.Where(b => b.ElevatorId == elevator.Id).Select(c => c.CameraPreset).FirstOrDefault()) : "1",
                CameraIntegratorId = a.CameraIntegratorId,
                PartitionId = a.PartitionId,
                PTZPresets = a.PTZPresets.ToList(),
                PrimaryProfileId = a is LocalCamera ? ((LocalCamera)a).PrimaryProfileId : 0,
                SecondaryProfileId = a is LocalCamera ? ((LocalCamera)a).SecondaryProfileId : 0,
                SupportPTZ = a is LocalCamera ? ((LocalCamera)a).SupportPTZ : true,
            });

            var viewModel = await DefaultPagedResponse(queryable, request, new OrderByDefinition(OrderByDirection.ASC, nameof(CameraAssociationViewModel.Name)));
            return Ok(viewModel);
        }
    }
}
