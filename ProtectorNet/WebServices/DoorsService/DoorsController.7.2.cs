/*
 * Adds an unmanaged door under an I/O panel for the customer of the current admin session. A chain
 * of checks runs first, and each one returns a validation error and stops the request: the
 * customer must exist, the license must support monitored doors, the panel must pass the
 * permission, soft-delete and customer filters, the name must be free at the panel's site, and the
 * port must be free on the panel. Only then is the door saved and added to the panel's partition.
 */
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.AutomatedTask;
using ProtectorNet.CbAutomation;
using ProtectorNet.Controllers;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Lockset.Common;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker.Abstract;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.STID.Common;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Modules.Alarm;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.DoorsService {
    public partial class DoorsController : SydeRo {
        [ServiceEndpoint(Description = "Add an unmanaged door to the system")]
        public async Task<ActionResult<GenericAddResponse>> AddUnmanagedDoor([FromBody] AddUnmanagedDoor request) {
            var db = await GetDb();
            var session = await GetAdminSession();
            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.CustomerNotFound));
            var license = await _licenseDirector.GetLicense(session.TenantId, customer, false);
            if (!license.SupportsMonitoredDoors)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.LicenseNoMonitoredDoors, license.NumberOfDoorsSupported)));

            // The panel must be visible under Add_Doors permission and be an IOPanel; its Doors
            // are loaded for the port check below.
            var parentPanel = await db.Panels.FilterActorByPermission(session, Permissions.Add_Doors).Include(a => a.Customer).Include(a => a.Doors).FilterSoftDeleted()
                .BindCustomer(session.CustomerId).Where(a => a.Id == request.ParentPanelId && a is IOPanel).FirstOrDefaultAsync();
            if (parentPanel == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.PanelNotFound, new[] { nameof(request.ParentPanelId) }));
            // Names are compared lower-cased, so "Door A" and "door a" clash across every panel of
            // the same site, ignoring soft-deleted doors.
            if (db.UnmanagedDoors.Any(a => a.CustomerId == customer.Id && a.ParentPanel.SiteId == parentPanel.SiteId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()))
                return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }));
            // Any door already on the panel at the requested index, for example index 3, rejects
            // the request.
            if (parentPanel.Doors.Any(a => a.IndexOnPanel == request.IndexOnPanel))
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.DoorPortInUse, request.IndexOnPanel)));

            var door = new UnmanagedDoor() {
                CustomerId = customer.Id,
                Name = request.Name,
                Description = request.Description,
                ParentPanelId = request.ParentPanelId,
                IndexOnPanel = request.IndexOnPanel,
            };
            db.AllDoors.Add(door);
            // The save comes first so the door's Id is read after storing it, both for the
            // partition step and for the response.
            await db.SaveChangesAsync();

            // Uses the parent panel's partition rather than one from the request.
            await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Doors, parentPanel.PartitionId, door);
            return new OkObjectResult(new GenericAddResponse() { Id = door.Id });
        }
    }
}
