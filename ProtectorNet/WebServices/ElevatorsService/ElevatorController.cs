/*
 * Checks proposed elevator, floor and reader values before they are saved and returns
 * ValidationResult.Success or an error tied to the member name. Every validator takes the database
 * context, the record being changed, the property and the raw new value. Lookups of camera
 * integrators, floor schedules and holiday groups first load the admin session, then require a
 * non-deleted row the admin is permitted to use, in the same partition as the record's parent
 * panel. Uniqueness checks look only at non-deleted rows of the same customer and skip the
 * record's own Id, so re-saving an unchanged value never conflicts.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.ACE.Server;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using System.Transactions;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Obsidian;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using ProtectorNet.Database.SQL;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.RealTime.Abstract;
using ProtectorNet.StatusManager.Abstract;
using HICMPropertyUpdate = Microsoft.AspNetCore.JsonPatch.Operations.Operation<ProtectorNet.Db.Elevator>;
using HICMPropertyUpdateReader = Microsoft.AspNetCore.JsonPatch.Operations.Operation<ProtectorNet.Db.Reader>;
using HICMPropertyUpdateFloor = Microsoft.AspNetCore.JsonPatch.Operations.Operation<ProtectorNet.Db.Floor>;
using System.Text.Json;
using ProtectorNet.Health.Abstract;
using ProtectorNet.ModelBinder;
using ProtectorNet.Notifications.Abstract;
using System.Collections.Concurrent;
using ProtectorNet.AdminActivity;
using ProtectorNet.CacheTools;
using ProtectorNet.MultiTenant.Abstract;
using Microsoft.AspNetCore.Http.Extensions;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Email;
using ProtectorNet.Lang;
using ProtectorNet.Licensing;
using ProtectorNet.Notifications;
using ProtectorNet.TaskManager;
using ProtectorNet.Assa.Session.Abstract;

namespace ProtectorNet.WebServices.ElevatorsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
    [FeatureGate(VendorFeatureFlags.Elevators)]
    public partial class ElevatorController : SydeRo
    {
        private readonly IDatabaseOperations _databaseOperations;
        private readonly IPanelModelManager _panelModelManager;
        private readonly IPanelDataManager _panelDataManager;
        private readonly MessageGenerator _messageGenerator;
        private readonly IStatusTracker _statusTracker;
        private readonly ILicenseDirector _licenseDirector;
        private readonly ITenantCacheClient _cacheClient;

        /// <summary>
        /// Tenant configuration, database locator, linking, admin activity and privilege cache go
        /// to the base class; the remaining services are only kept in readonly fields here.
        /// </summary>
        public ElevatorController(IMultiTenantConfigurationManager multiTenantConfigurationManager,ITenantDatabaseLocator dbLocator,
            ILinkingManager linkingManager, IDatabaseOperations databaseOperations, IPanelModelManager panelModelManager, IPanelDataManager panelDataManager,
            IAdminActivityFactory adminActivityFactory, MessageGenerator messageGenerator,
            IPrivilegeCache privilegeCache, IStatusTracker statusTracker, ILicenseDirector licenseDirector, ITenantCacheClient cacheClient
            )
            : base(multiTenantConfigurationManager,dbLocator, linkingManager, adminActivityFactory, privilegeCache)
        {
            _databaseOperations = databaseOperations;
            _panelModelManager = panelModelManager;
            _panelDataManager = panelDataManager;
            _messageGenerator = messageGenerator;
            _statusTracker = statusTracker;
            _licenseDirector = licenseDirector;
            _cacheClient = cacheClient;
        }
        
        /// <summary>
        /// Rejects a camera integrator Id the admin cannot reach; record.ParentPanel must be
        /// loaded, because its PartitionId bounds the search.
        /// </summary>
        async Task<ValidationResult> ValidateCameraIntegrator(MainDatabaseContext db, Elevator record, System.Reflection.PropertyInfo property, object value)
        {
            HCCustomSession session = await GetAdminSession();

            // A null value clears the integrator, so it passes without a lookup; the session has
            // already been loaded at this point.
            if (value == null) return ValidationResult.Success;

            // The raw value arrives as an object, so it is parsed from its text; a non-numeric
            // value makes int.Parse throw rather than return a validation error.
            int newId = int.Parse(value.ToString());
            // Example: an integrator with Id 7 in partition 2 fails for an elevator whose panel is
            // in partition 3, just as a deleted or unpermitted Id 7 would, and reports
            // CameraIntegratorNotFound.
            if (!await db.CameraIntegrators.FilterSoftDeleted().FilterActorByPermission(session,Db.Permissions.View_Camera_Systems).Where(a => a.Id == newId && a.PartitionId == record.ParentPanel.PartitionId).AnyAsync()) return new ValidationResult(Validation.CameraIntegratorNotFound, new[] { "CameraIntegratorId" });

            return ValidationResult.Success;
        }
        
        /// <summary>
        /// Elevator names must be unique, ignoring case, among elevators whose parent panel is on
        /// the same site; a non-string or null value skips the check.
        /// </summary>
        async Task<ValidationResult> ValidateUniqueElevatorName(MainDatabaseContext db, Elevator record, System.Reflection.PropertyInfo property, object value)
        {

            string newName = value as string;
            if (newName != null)
            {
                // Both sides are lowercased, so "Lobby" conflicts with an existing "LOBBY" and
                // returns NameInUse.
                newName = newName.ToLower();
                bool conflicts = await db.Elevators.Where(a => a.ParentPanel.SiteId == record.ParentPanel.SiteId
                && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName).AnyAsync();
                if (conflicts) return new ValidationResult(Validation.NameInUse, new[] { "Name" });
            }

            return ValidationResult.Success;
        }
        
        /// <summary>
        /// Floor names are unique, ignoring case, only among floors with the same ParentlId; the
        /// same name under a different ParentlId is allowed.
        /// </summary>
        async Task<ValidationResult> ValidateUniqueFloorName(MainDatabaseContext db, Floor record, System.Reflection.PropertyInfo property, object value)
        {

            string newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                // The query lowercases the stored name the same way the new name was lowercased
                // above, so the match is case-insensitive.
                bool conflicts = await db.Floors.Where(a => a.DeletedOn == null
                                                            && a.Id != record.Id
                                                            && a.CustomerId == record.CustomerId
                                                            && a.Name.ToLower() == newName
                                                            && a.ParentlId == record.ParentlId)
                    .AnyAsync();
                if (conflicts) return new ValidationResult(Validation.NameInUse, new[] { "Name" });
            }

            return ValidationResult.Success;
        }
        
        /// <summary>
        /// Floor numbers must be unique among floors with the same ParentlId whose Parent sits on
        /// the same panel, so record.Parent must be loaded.
        /// </summary>
        async Task<ValidationResult> ValidateUniqueFloorNumber(MainDatabaseContext db, Floor record, System.Reflection.PropertyInfo property, object value)
        {

            // The value is read through its text, so a string "3" and an int 3 both parse; a null
            // value throws here before any check.
            if (int.TryParse(value.ToString(), out int newNumber))
            {
                bool conflicts = await db.Floors.Where(a => a.DeletedOn == null
                                                            && a.Id != record.Id
                                                            && a.CustomerId == record.CustomerId
                                                            && a.ParentlId == record.ParentlId
                                                            && a.Parent.ParentPanelId == record.Parent.ParentPanelId
                                                            && a.FloorNumber == newNumber)
                    .AnyAsync();
                // Example: if another live floor under the same parent already uses 3, the message
                // is formatted with 3 and attached to FloorNumber.
                if (conflicts) return new ValidationResult(string.Format(Validation.FloorNumberInUse,newNumber), new[] { "FloorNumber" });
            }
            else
            {
                // Text that is not an integer, such as "3a", is reported as invalid instead of
                // being looked up.
                return new ValidationResult(Validation.FloorNumberInvalid, new[] { "FloorNumber" });
            }

            return ValidationResult.Success;
        }
        
        /// <summary>
        /// Requires a non-deleted floor schedule in the partition of record.Parent.ParentPanel,
        /// filtered by the Access and Use permissions; unlike the camera check, there is no null
        /// case, so the value must be present and numeric.
        /// </summary>
        async Task<ValidationResult> ValidateFloorTimeZone(MainDatabaseContext db, Floor record, System.Reflection.PropertyInfo property, object value)
        {
            HCCustomSession session = await GetAdminSession();

            int newId = int.Parse(value.ToString());
            if (!await db.FloorTimeZones.FilterActorByPermission(session,Db.Permissions.View_Floor_TimeZones,Db.Permissions.Edit_Elevators).FilterSoftDeleted().Where(a => a.Id == newId && a.PartitionId == record.Parent.ParentPanel.PartitionId).AnyAsync()) return new ValidationResult(Validation.ScheduleNotFound, new[] { "FloorTimeZoneId" });

            return ValidationResult.Success;
        }
        /// <summary>
        /// Same pattern as the schedule check, but against holiday floor groups with the Manage and
        /// Use permissions; a failure is reported under HolidayTimeZoneGroupId.
        /// </summary>
        async Task<ValidationResult> ValidateFloorHolidayGroup(MainDatabaseContext db, Floor record, System.Reflection.PropertyInfo property, object value)
        {
            HCCustomSession session = await GetAdminSession();

            int newId = int.Parse(value.ToString());
            if (!await db.HolidayFloorGroups.FilterActorByPermission(session,Db.Permissions.View_Floor_Holiday_Groups,Db.Permissions.Edit_Elevators).FilterSoftDeleted().Where(a => a.Id == newId && a.PartitionId == record.Parent.ParentPanel.PartitionId).AnyAsync()) return new ValidationResult(Validation.HolidayGroupNotFound, new[] { "HolidayTimeZoneGroupId" });

            return ValidationResult.Success;
        }
        
        /// <summary>
        /// Reader names must be unique, ignoring case, among readers on the same site; only readers
        /// are compared, so a reader may share a name with an elevator.
        /// </summary>
        async Task<ValidationResult> ValidateUniqueReaderName(MainDatabaseContext db, Reader record, System.Reflection.PropertyInfo property, object value)
        {

            string newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                // The site comes from record.ParentPanel, which must be loaded for the comparison
                // to be built.
                bool conflicts = await db.Readers.Where(a => a.ParentPanel.SiteId == record.ParentPanel.SiteId
                && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName).AnyAsync();
                if (conflicts) return new ValidationResult(Validation.NameInUse, new[] { "Name" });
            }

            
            return ValidationResult.Success;
        }
        
        /// <summary>
        /// A reader's IndexOnPanel (its port) must not be taken by another live reader of the same
        /// customer on the same parent panel; the value must be numeric or int.Parse throws.
        /// </summary>
        async Task<ValidationResult> ValidateUniqueReaderIndex(MainDatabaseContext db, Reader record, System.Reflection.PropertyInfo property, object value)
        {

            int newIndex= int.Parse(value.ToString());
            bool conflicts = await db.Readers.Where(a => a.DeletedOn == null
                                                         && a.Id != record.Id 
                                                         && a.CustomerId == record.CustomerId
                                                         && a.IndexOnPanel == newIndex
                                                         && a.ParentPanelId == record.ParentPanelId).AnyAsync();
                // Example: if port 2 is already used on that panel, the message is formatted with
                // 2; the same port on a different panel is allowed.
                if (conflicts) return new ValidationResult(String.Format(Validation.ReaderPortInUse,newIndex), new[] { "IndexOnPanel" });

            return ValidationResult.Success;
        }
       
    }
}
