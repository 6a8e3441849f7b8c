/*
 * Checks patched door and reader values against the database before they are accepted.
 * BindDoorProperties gathers per-property checks for a door's schedule, holiday group, name and
 * camera integrator, adds any caller-supplied checks, and passes them with the patch and database
 * context to the shared model binder. Each check receives the context, the record being patched,
 * the property and the proposed value, runs one existence query, and returns either
 * ValidationResult.Success or a failure naming a member. The schedule and holiday-group checks
 * also load the admin session, so only records the user may view in the door's panel partition
 * count as found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using LinqKit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.ModelBinder;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.WebAPI.Common;

namespace ProtectorNet.WebServices.DoorsService
{
    public partial class DoorsController : SydeRo
    {
        #region Door

        /// <summary>
        /// The generic T lets subtypes of Door reuse the same standard checks. The four built-in
        /// checks always come first in the array, followed by extraChecks in the order given; an
        /// empty params array adds nothing.
        /// </summary>
        private Task BindDoorProperties<T>(T door,
            IEnumerable<PatchPropertyUpdate> properties,
            MainDatabaseContext db,
            params ModelBinderCustomCheck<T, MainDatabaseContext>[] extraChecks) where T : Door
        {
            var checks = new List<ModelBinderCustomCheck<T, MainDatabaseContext>>();
            // Casting each selector to object boxes int and int? ids, giving them the same
            // selector type as the string Name.
            checks.Add(ModelBinderCustomCheck<T, MainDatabaseContext>.Create((a => (object)a.DoorTimeZoneId), ValidateDoorTimeZone));
            checks.Add(ModelBinderCustomCheck<T, MainDatabaseContext>.Create((a => (object)a.HolidayTimeZoneGroupId), ValidateDoorHolidayGroup));
            checks.Add(ModelBinderCustomCheck<T, MainDatabaseContext>.Create((a => (object)a.Name), ValidateUniqueDoorName));
            checks.Add(ModelBinderCustomCheck<T, MainDatabaseContext>.Create(a => (object)a.CameraIntegratorId, ValidateCameraIntegrator));
            checks.AddRange(extraChecks);

            return ProtectorNet.ModelBinder.ModelBinder.Bind(door, properties, db, checks.ToArray());
        }
        #endregion
        #region Reader

        // NOTE: This wrapper model is needed as we cannot rely on setting mappings between the properties returned and the consumed
        // as part of the OData endpoints
        [NotMapped]
        public class ReaderPanelTypeWrapper
        {
            /// <summary>
            /// Flat reader shape: every ReaderTSAction slot pairs a PanelAction navigation with its
            /// nullable id, and ParentPanel is carried as a string beside ParentPanelId.
            /// </summary>
            public int Id { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public int KeyPadInterval { get; set; }
            public int BackToBackInterferenceInterval { get; set; }
            public int BitField { get; set; }
            public int IndexOnPanel { get; set; }
            public DateTime? DeletedOn { get; set; }
            public PanelAction ReaderAction { get; set; }
            public int? ReaderActionId { get; set; }
            public PanelAction ReaderTSAction0 { get; set; }
            public int? ReaderTSAction0Id { get; set; }
            public PanelAction ReaderTSAction1 { get; set; }
            public int? ReaderTSAction1Id { get; set; }
            public PanelAction ReaderTSAction2 { get; set; }
            public int? ReaderTSAction2Id { get; set; }
            public PanelAction ReaderTSAction3 { get; set; }
            public int? ReaderTSAction3Id { get; set; }
            public PanelAction ReaderTSAction4 { get; set; }
            public int? ReaderTSAction4Id { get; set; }
            public byte SpecialActionCode0Val { get; set; }
            public byte SpecialActionCode1Val { get; set; }
            public byte SpecialActionCode2Val { get; set; }
            public byte SpecialActionCode3Val { get; set; }
            public byte SpecialActionCode4Val { get; set; }
            public bool TripleSwipeEnabled { get; set; }
            public bool KeypadEnabled { get; set; }
            public bool BackToBackFilterEnabled { get; set; }
            public int? AreaId { get; set; }
            public int SameCardFilterInterval { get; set; }
            public int ReaderInputInterval { get; set; }
            public bool UserActionDisable { get; set; }
            public bool ReaderActionValidUserOnly { get; set; }
            public bool BlockKeypadAfter5Attempts { get; set; }
            public int ParentPanelId { get; set; }
            public string ParentPanel { get; set; }
            public int CustomerId { get; set; }
            public string PanelTypeId { get; set; }
        }
        
        private async Task<ValidationResult> ValidateUniqueReaderName(MainDatabaseContext db, Reader record, PropertyInfo property, object value)
        {
            // A null or non-string value skips the query and returns success.
            var newName = value as string;
            if (newName != null)
            {
                // Both sides are lowercased, so "Lobby" and "LOBBY" on the same site conflict.
                newName = newName.ToLower();
                // A conflict is another reader that is not deleted, has the same customer, sits on
                // any panel of the same site and has the same name; excluding record.Id lets a
                // reader keep its own name. record.ParentPanel must be loaded to read SiteId.
                var conflicts = await db.Readers.Where(a => a.ParentPanel.SiteId == record.ParentPanel.SiteId
                                                            && a.DeletedOn == null
                                                            && a.Id != record.Id
                                                            && a.CustomerId == record.CustomerId
                                                            && a.Name.ToLower() == newName)
                                                .AnyAsync();
                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { "Name" });
            }

            return ValidationResult.Success;
        }

        private async Task<ValidationResult> ValidateUniqueReaderIndex(MainDatabaseContext db, Reader record, PropertyInfo property, object value)
        {
            // With no value, the reader's current IndexOnPanel is checked again. Otherwise the
            // value is parsed from its text, so a boxed 3 becomes "3" and then 3, and non-numeric
            // text throws FormatException.
            var newIndex = value == null ? record.IndexOnPanel : Int32.Parse(value.ToString());

            // Port uniqueness covers only the same parent panel, not the whole site: index 2 may
            // repeat on two panels but not twice on one.
            var conflicts = await db.Readers.Where(a => a.DeletedOn == null
                                                        && a.Id != record.Id
                                                        && a.CustomerId == record.CustomerId
                                                        && a.IndexOnPanel == newIndex
                                                        && a.ParentPanelId == record.ParentPanelId)
                .AnyAsync();
            if (conflicts)
                return new ValidationResult(string.Format(Validation.ReaderPortInUse, newIndex), new[] { "IndexOnPanel" });
            return ValidationResult.Success;
        }

        #endregion Reader

        #region Door
        private async Task<ValidationResult> ValidateDoorTimeZone(MainDatabaseContext db, Door record, PropertyInfo property, object value)
        {
            // The session is fetched on every call, because the visibility filter depends on the
            // current user.
            var session = await GetAdminSession();
            // The value must be non-null, since ToString is called on it directly.
            var newId = Int32.Parse(value.ToString());
            // A match must be visible under AllowView and PartitionsView, must not be
            // soft-deleted, and must belong to the partition of the door's parent panel. A
            // schedule id from another partition fails even if it exists.
            var exists = await db.DoorTimeZones
                .FilterActorByPermission(session, Permissions.View_Door_TimeZones, Permissions.View_Partitions)
                .FilterSoftDeleted()
                .AnyAsync(a => a.Id == newId && a.PartitionId == record.ParentPanel.PartitionId);
            if (!exists)
                return new ValidationResult(Validation.DoorTimeZoneNotFound, new[] { "DoorTimeZoneId" });
            return ValidationResult.Success;
        }

        /// <summary>
        /// Follows the same steps as ValidateDoorTimeZone, but checks HolidayDoorGroups under
        /// DeviceDatesView. Failures are reported against HolidayTimeZoneGroupId.
        /// </summary>
        private async Task<ValidationResult> ValidateDoorHolidayGroup(MainDatabaseContext db, Door record, PropertyInfo property, object value)
        {
            if (value == null)
                return ValidationResult.Success;
            var session = await GetAdminSession();
            var newId = Int32.Parse(value.ToString());
            var exists = await db.HolidayDoorGroups
                .FilterActorByPermission(session, Permissions.View_Door_Holiday_Groups, Permissions.View_Partitions)
                .FilterSoftDeleted()
                .AnyAsync(a => a.Id == newId && a.PartitionId == record.ParentPanel.PartitionId);
            if (!exists)
                return new ValidationResult(Validation.HolidayGroupNotFound, new[] { "HolidayTimeZoneGroupId" });
            return ValidationResult.Success;
        }
        #endregion
    }
}
