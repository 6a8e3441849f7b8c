/*
 * Handles a POST that adds a managed door under an existing door panel for the signed-in
 * administrator's customer. The request must pass model validation, a customer lookup, a licensed
 * door-count check and a permission-filtered panel lookup before any door is created, and each
 * failure returns a validation error built from the request. Door creation, tag linking, partition
 * linking, the feature refresh and status registration then run in order inside one try, so a
 * ValidationErrorException from any of them is returned as a validation error too.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.DoorsService;

public partial class DoorsController : SydeRo
{
    #region Post


    [HttpPost("/api/Doors")]
    [RequiresAccessToAnyPartition(Permissions.Add_Doors)]
    public async Task<ActionResult<GenericAddResponse>> AddManagedDoor([FromBody] AddDoor request)
    {
        // Invalid bodies return early, before a database context is opened.
        if (!ValidateModelState(out ActionResult modelStateValidation)) return modelStateValidation;

        await using MainDatabaseContext db = await GetDb();

        HCCustomSession session = await GetAdminSession();

        Customer? customer = await db.Customers
                                     .Where(a => a.Id == session.CustomerId)
                                     .FirstOrDefaultAsync();
        if (customer == null)
            return await ReturnValidationError(request,
                new ValidationResult(Validation.CustomerNotFound));

        var licenseInfo = await _licenseDirector.GetLicense(session.TenantId, customer, false);
        //check if limit reached for tenant
        int currentCount = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.Doors);
        // The count must stay below the limit: with 10 doors supported, a current count of 9
        // passes and 10 is rejected, with the limit placed in the message.
        if (currentCount >= licenseInfo.NumberOfDoorsSupported)
        {
            return await ReturnValidationError(request,
                new ValidationResult(string.Format(Validation.LicenseMaxDoors,
                    licenseInfo.NumberOfDoorsSupported)));
        }

        // The panel must match the requested id, belong to the session's customer, not be
        // soft-deleted, pass the permission filter and be a DoorPanel; otherwise the error is
        // reported against ParentPanelId.
        DoorPanel? panel = await db.Panels
                                   .Include(a => a.Customer)
                                   .Include(a => a.Doors)
                                   .Include(a => a.Readers)
                                   .FilterActorByPermission(session, Permissions.Add_Doors)
                                   .FilterSoftDeleted()
                                   .BindCustomer(session.CustomerId)
                                   .Where(a => a.Id == request.ParentPanelId)
                                   .Where(t => t is DoorPanel).Select(a => (DoorPanel)a)
                                   .FirstOrDefaultAsync();

        if (panel == null)
            return await ReturnValidationError(request,
                new ValidationResult(Validation.PanelNotFound, new[] { nameof(request.ParentPanelId) }));


        try
        {
            var panelModel = await _panelModelManager.FindPanelModel(panel.PanelModel);
            var door = await DoorHelpers.AddDoor(Request, session, db, customer, panelModel, panel, request);

            if (request.Tags.Count > 0)
            {
                // The query runs when the loop enumerates it, and requested ids with no matching
                // non-deleted tag are simply not added.
                var tags = db.Tags
                                   .FilterSoftDeleted()
                                   .Where(t => request.Tags.Contains(t.Id));
                foreach (var tag in tags)
                {
                    door.Tags.Add(tag);
                }
            }

            await _adminActivityFactory.SaveLinked(db, door, ActivityType.Added);

            // The new door's partition is taken from its parent panel's partition id.
            await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Doors, panel.PartitionId,
                door);

            await _deviceFeatureCache.UpdateDoorFeaturesAsync(session.TenantId, door.Id);

            var status = _statusTracker.Get(session.TenantId, StatusEntityCategory.Panel, door.ParentPanelId);
            // The door joins live tracking only when its panel already has a status entry and the
            // door has an index on the panel.
            if (status != null && door.IndexOnPanel.HasValue)
                status.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, door.IndexOnPanel.Value, "Managed");

            return new OkObjectResult(new GenericAddResponse { Id = door.Id });
        }
        catch (ValidationErrorException e)
        {
            return await ReturnValidationError(request, e.ValidationResults);
        }
    }
    #endregion
}
