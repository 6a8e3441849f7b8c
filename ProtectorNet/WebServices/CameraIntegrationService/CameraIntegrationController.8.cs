/*
 * Exposes two HTTP GET endpoints that report the cameras tied to one elevator, behind the Cameras
 * vendor feature flag and cookie or API key authentication. Both actions follow the same path:
 * open the database and admin session, find the elevator among the elevator panels after a
 * permission filter, then read the CameraAssociations rows whose ElevatorId matches it. A missing
 * elevator or an empty association list ends the request with a validation error attached to
 * request.Id. One action groups the associated cameras by integrator into a nested view response.
 * The other projects each association into a flat view model list returned as a paged result.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI.Common.ControllerBases;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices.EventPanelChangeReportingService;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    /// <summary>
    /// Both the Cookies and apikey schemes are listed, so a request authenticated by either one
    /// passes. The FeatureGate attribute ties every action in the class to the Cameras vendor flag.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Camera Integration Service", "Manage third party camera integration with Protector.Net")]
    [FeatureGate(VendorFeatureFlags.Cameras)]
    public class CameraIntegrationController : SydeRo
    {
        /// <summary>
        /// [Gets list of camera integrators with thier cameras] associated with a [given elevator]
        /// </summary>
 
        [HttpGet("getCameraViewForelevator")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(CameraViewResponse))]

        public async Task<ActionResult<CameraViewResponse>> getCameraViewForelevator(int id, ElevatorCameraList request)
        {
            // The admin session is fetched before the search because the permission filter in the
            // elevator query takes it as an argument, together with the ElevatorLimited and
            // VendorFeaturesLimited permissions.
            var panelDb = await GetDb();
            // The elevator is matched by id only after FilterDevicesByPermission has run on the
            // elevators of all elevator panels, so the id lookup covers just what that filter lets
            // through.
            HCCustomSession panelSession = await GetAdminSession();

            // Results is never assigned in this method, so it must already hold a list when
            // CameraViewResponse is constructed, or the Add call in the loop would throw.
            CameraViewResponse result = new CameraViewResponse();
             
            //Search Elevator
            var elevator = await panelDb.Panels.Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a).SelectMany(a => a.Elevators)
                                            .FilterDevicesByPermission<Elevator, ElevatorPanel>(panelSession, Permissions.ElevatorLimited, Permissions.VendorFeaturesLimited)
                                            .FirstOrDefaultAsync(a => a.Id == id);

            //if Elevator not found return validation error
            if (elevator == null) return await ReturnValidationError(request, new ValidationResult[]
            {
                new ValidationResult(Validation.ElevatorNotFound, new [] { nameof(request.Id) })
            });


            //Query all cams associated with Elevator
            List<Camera>? cameras = await panelDb.CameraAssociations
                                                    .Include(e => e.Camera)
                                                    .ThenInclude(e => e.CameraIntegrator)
                                                    .Where(a => a.ElevatorId == elevator.Id)
                                                    .Select(a => a.Camera)
                                                    .ToListAsync();

            //Check if cams are null or empty else return validation error
            if (cameras == null || cameras.Count == 0)
                return await ReturnValidationError(request, new ValidationResult[]
                {
                    new ValidationResult(string.Format(Validation.NoCamerasAssociated, elevator.Name), new [] { nameof(request.Id) })
                });

            //Group cameras by integrators and make a dictionary with cameras in it
            Dictionary<CameraIntegrator, List<Camera>> IntegratorsCameras = cameras.GroupBy(cam => cam.CameraIntegrator).Select(grped => grped)
                                                                           .ToDictionary(a => a.Key, a => a.ToList());
    
            //Loop throu each integrator in dictionary and add respective cameras only for abode integrator
            foreach(CameraIntegrator integrator in IntegratorsCameras.Keys)
            {
                //Make a result object with integrator name and type
                CameraViewResponse.Integrator integratorResult = new CameraViewResponse.Integrator()
                {
                    Id = integrator.Id,
                    Name= integrator.Name,
                    Type = integrator.IntegratorType,
                    Cameras = new List<CameraViewResponse.IntegratorCameras>()
                };

                //If integrator type is Abode(0) only loop for its cameras and add to result objejct
                if (integrator.IntegratorType == CameraIntegratorType.Abode)
                {
                    // Only Abode integrators get camera entries. An integrator of any other type
                    // is still added to Results, but with an empty Cameras list. Example: an
                    // elevator linked to two Abode cameras and one camera of another integrator
                    // yields two Results entries, one holding two cameras and one holding none.
                    foreach (var camera in IntegratorsCameras[integrator])
                    {
                        // CameraAddress1 is sent as CameraAddress and CameraAddress3 as
                        // SiteAddress. CameraAddress2 and the camera's name are left out of this
                        // response.
                        integratorResult.Cameras.Add(new CameraViewResponse.IntegratorCameras
                        {
                            CameraAddress = camera.CameraAddress1,
                            SiteAddress = camera.CameraAddress3
                        });
                    }
                }
                //Add integratorResult to final result which will be returned
                result.Results.Add(integratorResult);
            }

            // A 200 result is returned whenever at least one association exists, even if no
            // integrator is Abode and every camera list is therefore empty.
            return new OkObjectResult(result);
        }

        /// <summary>
        /// Returns each association row for the elevator, including its CameraPosition, which the
        /// grouped response above does not carry. Non-Abode cameras are listed here as well.
        /// </summary>
        [HttpGet("getCamerasForElevator")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(IPagedResultSet<CameraAssociationViewModel>))]
        public async Task<ActionResult<IPagedResultSet<CameraAssociationViewModel>>> getCamerasForElevator(int id, QueryCamerasForElevator request)
        {

             // The elevator lookup and the not-found error repeat those in
             // getCameraViewForelevator, so both actions accept and reject the same ids.
             var panelDb = await GetDb();
             // The projection below builds the view models inside the query itself. EF Core
             // ignores Include when the result is a projection, so only the selected columns are
             // read.
             HCCustomSession panelSession = await GetAdminSession();

            //Search Elevator
            var elevator = await panelDb.Panels.Where(t => t is ElevatorPanel).Select(a => (ElevatorPanel)a).SelectMany(a => a.Elevators)
                                            .FilterDevicesByPermission<Elevator, ElevatorPanel>(panelSession, Permissions.ElevatorLimited, Permissions.VendorFeaturesLimited)
                                            .FirstOrDefaultAsync(a => a.Id == id);

            //if Elevator not found return validation error
            if (elevator == null) return await ReturnValidationError(request, new ValidationResult[]
            {
                new ValidationResult(Validation.ElevatorNotFound, new [] { nameof(request.Id) })
            });

            //Query all camera associations for an Elevator 
             List<CameraAssociationViewModel>? query = panelDb.CameraAssociations
                                                        .Include(e => e.CameraIntegrator)
                                                        .Include(e => e.Camera)
                                                        .Where(a => a.ElevatorId == elevator.Id)
                                                        .Select(a => new CameraAssociationViewModel
                                                        {
                                                            CameraIntegrator = new CameraIntegratorViewModel
                                                            {
                                                                Id= a.CameraIntegrator.Id,
                                                                Name= a.CameraIntegrator.Name,
                                                                IntegratorType= a.CameraIntegrator.IntegratorType
                                                            },
                                                            Camera = new CameraViewModel
                                                            {
                                                                Id=a.Camera.Id,
                                                                Name=a.Camera.Name,
                                                                CameraAddress1 =a.Camera.CameraAddress1,
                                                                CameraAddress2 =a.Camera.CameraAddress2,
                                                                CameraAddress3 =a.Camera.CameraAddress3,
                                                                DisplayLabel =a.Camera.DisplayLabel,
                                                                LiveViewInterval =a.Camera.LiveViewInterval
                                                            },
                                                            CameraPosition = a.CameraPosition,
                                                        })
                                                        .ToList();

            //Check if query is null or empty else return validation error
            if (query == null || query.Count == 0)
                return await ReturnValidationError(request, new ValidationResult[]
                {
                    new ValidationResult(string.Format(Validation.NoCamerasAssociated, elevator.Name), new [] { nameof(request.Id) })
                });

            // The total count passed in is query.Count, so the response carries every association
            // in a single page. No skip or take is applied, and the request's own paging values
            // are not read here.
            return new GenericPagedResponse<CameraAssociationViewModel>(query.Count, query);

        }

    }
}
