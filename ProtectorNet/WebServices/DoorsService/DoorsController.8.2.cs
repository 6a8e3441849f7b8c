/*
 * Handles a POST that adds a monitored door for the signed-in admin's customer. It checks, in
 * turn, the customer, the chosen input, whether another monitored door already uses that input,
 * the license, the input's parent panel under the Add_Doors permission, and the name's uniqueness
 * within the panel's site. The first failing check returns a validation error. If all pass, it
 * saves the door, adds it to a partition and returns its new Id.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Services;
using ProtectorNet.Lockset.Common;
using ProtectorNet.Licensing;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.WebAPI.Actions.DoorController;
using ProtectorNet.Auth;
using ProtectorNet.AdminActivity.Logging;
using ProtectorNet.CommonValidators.Common;
using System.Linq;
using System;
using ProtectorNet.STID.Server;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.PromoteAdmin;
using ProtectorNet.SchlageLockset.Common;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.HIDSeos;
using ProtectorNet.PanelDataVersioning.Common;
using ProtectorNet.SmartWave;

namespace ProtectorNet.WebServices.DoorsService
{
    public partial class DoorsController : SydeRo
    {
        [HttpPost("MonitoredDoor")]
        [ProtectorNet.WebAPI.Documentation.Abstract.EndpointMethod(NamingTemplate = "AddMonitoredDoor")]
        public async Task<ActionResult<GenericAddResponse>> AddMonitoredDoor([FromBody] AddMonitoredDoor request)
        {
            var _context = await GetDb();
            var session = await GetAdminSession();
            var customer = await _context.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
            if (customer == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.CustomerNotFound));

            // The input must match one of two pairs: board type "POE-IO-64" with
            // PortType.Input_Door, or "PRS-IO-Master" with PortType.Master_Input_Door.
            var input = await _context.InputConfigurationItems.Where(a => a.Id == request.InputId).WhereInputTypeIs(new[] { "POE-IO-64" }, PortType.Input_Door, new[] { "PRS-IO-Master" }, PortType.Master_Input_Door).FirstOrDefaultAsync();
            if (input == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.InputNotFound, new[] { "InputId" }));
            // The matching door's name is put into the InputInUse message.
            var isInputUsed = await _context.MonitoredDoors.FilterSoftDeleted().FirstOrDefaultAsync(e => e.InputId == input.Id);
            if (isInputUsed != null)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.InputInUse, isInputUsed.Name), new[] { "InputId" }));
            var license = await _licenseDirector.GetLicense(session.TenantId, customer);
            // The error text is formatted with the license's NumberOfDoorsSupported.
            if (!license.SupportsMonitoredDoors)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Validation.LicenseNoMonitoredDoors, license.NumberOfDoorsSupported)));

            // Only IOPanel rows that pass the Add_Doors permission filter are searched. A null
            // result covers both a missing parent panel and one the admin may not use, and both
            // are reported against InputId.
            var panelHW = await _context.Panels.Where(t => t is IOPanel).Select(a => (IOPanel)a)
                .FilterActorByPermission(session, Permissions.Add_Doors)
                .Where(a => a.Id == input.ParentPanelId).FirstOrDefaultAsync();
            if (panelHW == null)
                return await ReturnValidationError(request, new ValidationResult(Validation.PanelNotFound, new[] { "InputId" }));

            // Both sides are lowercased, so "Lobby" and "lobby" clash. Only undeleted doors of
            // this customer on panels in the same site count.
            var nameInUse = await _context.MonitoredDoors.Where(a => a.CustomerId == customer.Id &&
                a.ParentPanel.SiteId == panelHW.SiteId && a.DeletedOn == null && a.Name.ToLower() == request.Name.ToLower()).AnyAsync();
            if (nameInUse)
                return await ReturnValidationError(request, new ValidationResult(Validation.NameInUse, new[] { nameof(request.Name) }));

            var newMonitoredDoor = new MonitoredDoor(customer, panelHW, input, request.Name, request.Description);
            _context.AllDoors.Add(newMonitoredDoor);
            await _context.SaveChangesAsync();
            // Partitioning uses the panel's PartitionId and runs only after the door has been
            // saved.
            await _context.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Doors, panelHW.PartitionId, newMonitoredDoor);
            // Id is read after SaveChangesAsync has run.
            return new OkObjectResult(new GenericAddResponse { Id = newMonitoredDoor.Id });
        }
    }
}
