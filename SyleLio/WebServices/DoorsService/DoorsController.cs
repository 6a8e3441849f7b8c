/*
 * Handles an authorized POST that adds a door under an existing door panel. The request model is
 * validated, the session's customer is resolved, and the customer's license door limit is checked
 * against the current door count. The parent panel is then loaded with customer, permission and
 * soft-delete filters, and DoorHelpers.AddDoor builds the door. An activity record is saved and
 * the door is linked to the panel's partition. Each failed check, and each
 * ValidationErrorException from the creation steps, is returned through ReturnValidationError.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Net.Mime;
using System.Security.Claims;
using System.Threading.Tasks;
using ProtectorNet.ACE;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Email;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.NCE;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.TaskManager;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.WebServices.DoorsService
{
    public partial class DoorsController : SydeRo
    {
        /// <summary>
        /// Adds a new Door
        /// </summary>
        [Authorize(AuthenticationSchemes = "Cookies,apikey")]
        [SwaggerOperation("The response will include the Id of the added object", OperationId = "AddDoor")]
        [SwaggerResponse(HttpStatusCode.OK, "Request completed")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Something went wrong on the server")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "Malformed request")]
        [HttpPost(Name = nameof(AddDoor))]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<GenericAddResponse>> AddDoor(AddDoor request)
        {
            // Exits before any database work when model validation fails; result already holds the
            // error response.
            if (!ValidateModelState(out var result))
                return result;

            // Because of await using, the context is disposed on every return path, including the
            // caught exception.
            await using var db = await GetDb();

            var session = await GetAdminSession();
            // A missing customer row ends the request as a validation error, not an exception.
            var customer = await db.Customers.FirstOrDefaultAsync(a => a.Id == session.CustomerId);
            if (customer == null)
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.CustomerNotFound));

            var license = await _licenseDirector.GetLicense(session.TenantId, customer);

            // Counts only this customer's doors that pass FilterSoftDeleted. Because the test is
            // >=, a license of 10 with 10 counted doors rejects the next one, and a limit of 0
            // rejects every add.
            var doors = await db.Doors.BindCustomer(customer.Id).FilterSoftDeleted().CountAsync();
            if (doors >= license.NumberOfDoorsSupported)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Lang.Validation.LicenseMaxDoors, license.NumberOfDoorsSupported)));

            // The panel must have the requested id, belong to the session customer and pass the
            // permission filter with List, Link and Write combined. It must also be a DoorPanel; a
            // panel of any other type gives null and a PanelNotFound error tied to ParentPanelId.
            var panel = await db.Panels
                .Include(a => a.Customer)
                .Include(a => a.Doors)
                .Include(a => a.Readers)
                .BindCustomer(session.CustomerId)
                .FilterActorByPermission(session, Permissions.List | Permissions.Link | Permissions.Write)
                .FilterSoftDeleted()
                .Where(a => a.Id == request.ParentPanelId)
                .Where(a=> a is DoorPanel)
                .Select(a => (DoorPanel)a)
                .FirstOrDefaultAsync();

            if (panel == null)
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PanelNotFound, new[] { nameof(request.ParentPanelId) }));

            // Only ValidationErrorException is turned into a response here; any other exception
            // propagates to the caller.
            try
            {
                var model = await _panelModelManager.FindPanelModel(panel.PanelModel);
                var door = await DoorHelpers.AddDoor(Request, session, db, customer, model, panel, request);

                // Runs after AddDoor so the activity refers to the door just created.
                await _adminActivityFactory.SaveLinked<Door>(db, door, ActivityType.Added);

                // Links the new door to its parent panel's partition, using the same permission
                // mask as the panel query.
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.List | Permissions.Link | Permissions.Write,
                    panel.PartitionId, door);

                return new OkObjectResult(new GenericAddResponse()
                {
                    Id = door.Id
                });
            }
            catch (ProtectorNet.Db.ValidationErrorException ex)
            {
                return await ReturnValidationError(request, ex.ValidationResults);
            }
        }
    }
}
