/*
 * Registers a monitored door through a chain of checks, each of which returns a validation error
 * early, so nothing is written unless every check passes. The customer comes from the admin
 * session, not the request, and the input, licence, parent panel and name are checked in turn
 * against the database. Only then is the door built, tagged, saved, given partition rights and
 * added to the panel's live status.
 */
using System.ComponentModel.DataAnnotations;
using CDS = ProtectorNet.CommonActors;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.Licensing;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.StatusManager.Abstract;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.WebServices.DoorsService
{
    public partial class DoorsController : SydeRo
    {
        [RequiresAccessToAnyPartition(Permissions.Add_Doors)]
        [HttpPost("/api/MonitoredDoor")]
        [FeatureGate(CDS.VendorFeatureFlags.MonitoredDoors)]
        public async Task<ActionResult<GenericAddResponse>> AddMonitoredDoor([FromBody] AddMonitoredDoor request)
        {
            // The context is disposed when the method returns, including on every early validation
            // return.
            using var db = await GetDb();

            var session = await GetAdminSession();

            var customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();

            if (customer == null)
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.CustomerNotFound));

            // These two values are paired with the panel model names in the filter below:
            // POE-IO-64 with the first and PRS-IO-Master with the second.
            int poeInputType = (int)IOInputUsage.Door_Contact;
            int prsInputType = (int)IOInputUsage.Monitored_Door_Contact;

            // An input that exists but fails the model and type filter is reported the same way as
            // one that does not exist.
            var input = await db.InputConfigurationItems
                .Where(a => a.Id == request.InputId)
                .WhereInputTypeIs(new[] { "POE-IO-64" }, poeInputType, new[] { "PRS-IO-Master" }, prsInputType)
                .FirstOrDefaultAsync();

            if (input == null)
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.InputNotFound, new[] { nameof(request.InputId) }));

            // Only soft-deleted doors are excluded, so an input stays taken by any live door, and
            // the error names that door.
            var existing = await db.MonitoredDoors
                .FilterSoftDeleted()
                .Where(e => e.InputId == input.Id)
                .FirstOrDefaultAsync();

            if (existing != null)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Lang.Validation.InputInUse, existing.Name), new[] { nameof(request.InputId) }));

            var license = await _licenseDirector.GetLicense(session.TenantId, customer, false);

            if (!license.SupportsMonitoredDoors)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Lang.Validation.LicenseNoMonitoredDoors, license.NumberOfDoorsSupported)));

            var licenseValue = await _licenseCalculator.GetLicenseValue(session.TenantId, LicenseValueType.MonitoredDoorsWithDSR);

            // The check rejects when the current count has already reached the limit: with a limit
            // of 10, a value of 9 passes and a value of 10 is rejected.
            if (licenseValue >= license.NumberOfDoorsSupported)
                return await ReturnValidationError(request, new ValidationResult(string.Format(Lang.Validation.LicenseMaxDoors, license.NumberOfDoorsSupported)));

            // The panel must be an IOPanel the session may edit or add to, and it must be the
            // input's parent, so missing permission also reports PanelNotFound.
            var panel = await db.Panels.Where(t => t is IOPanel).Select(a => (IOPanel)a).FilterActorByPermission(session, Permissions.Add_Doors)
                .Where(a => a.Id == input.ParentPanelId)
                .FirstOrDefaultAsync();

            if (panel == null)
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PanelNotFound, new[] { nameof(request.InputId) }));

            // Names are compared case-insensitively, only among this customer's undeleted doors on
            // panels at the same site.
            var existingMD = await db.MonitoredDoors
                .Where(a => a.CustomerId == customer.Id && a.ParentPanel.SiteId == panel.SiteId && a.DeletedOn == default &&
                     a.Name.ToLower() == request.Name.ToLower())
                .AnyAsync();

            if (existingMD)
                return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NameInUse, new[] { nameof(request.Name) }));

            var newMonitoredDoor = new MonitoredDoor(customer, panel, input, request.Name, request.Description);

            // tags
            if (request.Tags.Count > 0)
            {
                // The query runs when enumerated, so unknown or deleted tag ids are dropped, and a
                // repeated id adds its tag once.
                var tagItems = db.Tags.FilterSoftDeleted()
                    .Where(t => request.Tags.Contains(t.Id));

                foreach (var tag in tagItems)
                {
                    newMonitoredDoor.Tags.Add(tag);
                }
                    
            }

            db.AllDoors.Add(newMonitoredDoor);

            await db.SaveChangesAsync();

            // The save comes first so the door is stored before partition rights are granted on it
            // under the panel's partition.
            await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.Add_Doors, panel.PartitionId, newMonitoredDoor);

            // The status entry is optional: if the panel is not tracked, the null-conditional call
            // skips it.
            var status = _statusTracker.Get(session.TenantId, StatusEntityCategory.Panel, newMonitoredDoor.ParentPanelId);

            // add a row that shows the monitored door into the panel status
            status?.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, newMonitoredDoor.Id + 64, "Monitored");

            return new OkObjectResult(new GenericAddResponse { Id = newMonitoredDoor.Id });
        }
    }
}
