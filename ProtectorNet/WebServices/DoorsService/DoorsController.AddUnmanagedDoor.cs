/*
 * Handles a POST that adds an unmanaged door to an I/O panel, running a chain of checks that each
 * return a validation error and stop before anything is written. The session supplies the customer
 * and tenant, the licence gates door support and door count, the panel lookup confirms the actor
 * can reach it, and names and port indexes are checked for clashes. Only after the door row is
 * saved does it get partition access, a feature cache update and a child node under the panel's
 * live status, all keyed by the new door's Id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebAPI.Common.DTOs;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using ProtectorNet.ACE;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Notifications.Abstract;

namespace ProtectorNet.WebServices.DoorsService
{
    public partial class DoorsController : SydeRo
    {
        #region Unmanaged Door

        /// <summary>
        /// The endpoint is reachable only while the unmanaged-doors feature flag is on, and the
        /// caller needs ViewDoors in at least one partition; access to the specific panel is
        /// checked by the panel query below.
        /// </summary>
        [RequiresAccessToAnyPartition(Permissions.View_Doors)]
        [HttpPost("/api/UnmanagedDoor")]
        [FeatureGate(VendorFeatureFlags.UnmanagedDoors)]
        public async Task<ActionResult<GenericAddResponse>> AddUnmanagedDoor([FromBody]AddUnmanagedDoor request)
        {
            using (var db = await GetDb())
            {
                var session = await GetAdminSession();
                // The customer comes from the session, not the request body, so doors are always
                // added under the caller's own customer.
                var customer = await db.Customers.FirstOrDefaultAsync(a => a.Id == session.CustomerId);
                if (customer == null)
                    return await ReturnValidationError(request, new ValidationResult(Lang.Validation.CustomerNotFound));

                var license = await _licenseDirector.GetLicense(session.TenantId, customer: customer);
                if (!license.SupportsMonitoredDoors)
                    return await ReturnValidationError(request, new ValidationResult(String.Format(Lang.Validation.LicenseNoMonitoredDoors, license.NumberOfDoorsSupported)));

                var currentPanels = await _licenseCalculator.GetLicenseValue(session.TenantId, Licensing.LicenseValueType.Doors);

                // The limit is inclusive: with 10 doors supported and a current count of 10, the
                // request is refused, so an eleventh door is never added here.
                if (currentPanels >= license.NumberOfDoorsSupported)
                    return await ReturnValidationError(request, new ValidationResult(String.Format(Lang.Validation.LicenseMaxDoors, license.NumberOfDoorsSupported)));



                //find the parent panel and its partition id
                var parentPanel = await db.Panels
                    .Include(a => a.Doors) //so we know what indexes are taken after this point
                    .Include(a => a.Customer) //site id
                    .FilterActorByPermission(session, Permissions.View_Doors)
                    .FilterSoftDeleted()
                    .BindCustomer(session.CustomerId)
                    .Where(a => a.Id == request.ParentPanelId)
                    .Where(t => t is IOPanel)
                    .FirstOrDefaultAsync();
                // A null result also covers a panel that is soft-deleted or is not an IOPanel,
                // since the query filters those out too.
                if (parentPanel == null)
                    return await ReturnValidationError(request, new ValidationResult(Lang.Validation.PanelNotFound, new string[] { nameof(request.ParentPanelId) })); //the parent panel is not accessible by the logged in actor, or does not belong to the current customer

                //Do not allow duplicate names
                if (db.UnmanagedDoors.Where(a => a.CustomerId == customer.Id &&
                                                 a.ParentPanel.SiteId == parentPanel.SiteId &&
                                                 a.DeletedOn == null &&
                                                 a.Name.ToLower() == request.Name.ToLower()
                    ).Any())
                    return await ReturnValidationError(request, new ValidationResult(Lang.Validation.NameInUse, new string[] { nameof(request.Name) }));

                //if packet engine I/O panel and the door index is already taken, will cause entire database update to fail
                if (parentPanel.Doors.Any(d => d.IndexOnPanel == request.IndexOnPanel))
                    return await ReturnValidationError(request, new ValidationResult(String.Format(Lang.Validation.DoorPortInUse, request.IndexOnPanel)));

                var item = new UnmanagedDoor()
                {
                    CustomerId = customer.Id,
                    Name = request.Name,
                    Description = request.Description,
                    ParentPanelId = request.ParentPanelId,
                    IndexOnPanel = request.IndexOnPanel,
                };

                //tags
                if (request.Tags.Count > 0)
                {
                    // The query is deferred and runs when the loop below enumerates it; requested
                    // Ids with no live tag are dropped without an error, and a tag whose Id
                    // appears twice in the request is still added once.
                    var tags = db.Tags
                        .FilterSoftDeleted()
                        .Where(t => request.Tags.Contains(t.Id)
                        );

                    foreach (var t in tags)
                        item.Tags.Add(t);
                }

                db.AllDoors.Add(item);
                // The save must come first because the partition grant, the feature cache and the
                // status node below all read item.Id after this save.
                await db.SaveChangesAsync();

                // The new door is placed in the same partition as its parent panel.
                await db.InclusivePartitionAdd(session, _privilegeCache, Permissions.View_Doors, parentPanel.PartitionId, item);
                await _deviceFeatureCache.UpdateDoorFeaturesAsync(session.TenantId, item.Id);

                var statusParent = _statusTracker.Get(session.TenantId, StatusEntityCategory.Panel, item.ParentPanelId);
                // Status children are keyed by port index, so nothing is added when the door has
                // no index or the panel has no live status entry.
                if (statusParent != null && item.IndexOnPanel.HasValue)
                    statusParent.GetOrAddChild(_statusTracker, StatusEntityCategory.Door, item.IndexOnPanel.Value, "Unmanaged");

                return new OkObjectResult(new GenericAddResponse() { Id = item.Id });
            }
        }
        #endregion
    }
}
