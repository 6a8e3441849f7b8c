/*
 * Validation helpers for door, unmanaged door, monitored door and reader edits check a proposed
 * property value against the database before it is accepted. Most take the same four arguments:
 * the context, the record being edited, the property and the new value. Each returns
 * ValidationResult.Success or an error that names the rejected member, so the caller can attach
 * the message to that field. Name and index checks compare the value with other live rows of the
 * same customer under the same site or panel. Reference checks confirm that the chosen item exists
 * in the record's partition and is returned by FilterActorByPermission for the admin session. A
 * nested property bag carries reader settings together with a panel type id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheAbstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Controllers.BaseClasses;
using ProtectorNet.WebAPI.DbHelpers;
using ProtectorNet.WebAPI.ErrorHandling;
using ProtectorNet.WebAPI.Models;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices.DoorsService
{
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [ServiceDescription("Doors Service", "Manage doors and readers")]
    public partial class DoorsController : SydeRo
    {
        /// <summary>
        /// Checks a door name case-insensitively by lowercasing both the value and stored names
        /// inside the query, so "Front" clashes with an existing "FRONT". A null or non-string
        /// value skips the check and passes. Only the Doors set is searched, so an unmanaged or
        /// monitored door may share the name.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueDoorName(MainDatabaseContext db, Door record, PropertyInfo property, object value)
        {
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                // The scope is the same site, reached through the parent panel, and the same
                // customer, with rows that have DeletedOn set ignored. Excluding record.Id lets a
                // door be saved under its own current name.
                var conflicts = await db.Doors
                                        .Where(a => a.ParentPanel.SiteId == record.ParentPanel.SiteId && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName)
                                        .AnyAsync();
                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(Door.Name) });
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Applies the same rule as the Door overload, but only within UnmanagedDoors.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueDoorName(MainDatabaseContext db, UnmanagedDoor record, PropertyInfo property, object value)
        {
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                var conflicts = await db.UnmanagedDoors
                                        .Where(a => a.ParentPanel.SiteId == record.ParentPanel.SiteId && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName)
                                        .AnyAsync();
                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(UnmanagedDoor.Name) });
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Applies the same rule as the Door overload, but only within MonitoredDoors.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueDoorName(MainDatabaseContext db, MonitoredDoor record, PropertyInfo property, object value)
        {
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                var conflicts = await db.MonitoredDoors
                                        .Where(a => a.ParentPanel.SiteId == record.ParentPanel.SiteId && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName)
                                        .AnyAsync();
                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(MonitoredDoor.Name) });
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Unlike the name checks, a missing value is an error here: a monitored door must end up
        /// with a valid input.
        /// </summary>
        private async Task<ValidationResult> ValidateSelectedMonitoredDoorInput(MainDatabaseContext db, MonitoredDoor record, PropertyInfo property, object value)
        {
            var session = await GetAdminSession();
            if (value == null)
                return new ValidationResult(Validation.InputNotFound, new[] { nameof(MonitoredDoor.InputId) });

            // Any value whose text is not an integer, such as "abc", is reported as InputNotFound
            // rather than throwing.
            if (!int.TryParse(value.ToString(), out var newId))
                return new ValidationResult(Validation.InputNotFound, new[] { nameof(MonitoredDoor.InputId) });

            // FirstAsync throws if no row matches, so the record's current InputId must point to
            // an existing input configuration item.
            var oldInput = await db.InputConfigurationItems
                                    .Where(a => a.Id == record.InputId)
                                    .FirstAsync();

            var newInput = await db.InputConfigurationItems
                                    .Where(a => a.Id == newId)
                                    .FirstOrDefaultAsync();

            // The new input must exist, must be on the same parent panel as the door's current
            // input, and must have InputUsageVal 2. Any other case yields InputNotFound, so a door
            // cannot move to another panel's input this way.
            if (newInput == null || oldInput.ParentPanelId != newInput.ParentPanelId || newInput.InputUsageVal != 2)
                return new ValidationResult(Validation.InputNotFound, new[] { nameof(MonitoredDoor.InputId) });

            // The current door is excluded here, so re-submitting the input the door already uses
            // passes.
            var otherDoorsUsingThisInput = db.MonitoredDoors
                                            .FilterSoftDeleted()
                                            .Where(a => a.InputId == newInput.Id && a.Id != record.Id)
                                            .FirstOrDefault();

            // The message names the other door that holds the input, so the user can see which
            // door to change.
            if (otherDoorsUsingThisInput != null)
                return new ValidationResult(string.Format(Validation.InputInUse, otherDoorsUsingThisInput.Name), new[] { nameof(MonitoredDoor.InputId) });

            return ValidationResult.Success;
        }

        /// <summary>
        /// A null value means no camera integrator is assigned and passes without a lookup. A
        /// non-null value must parse as an integer, and int.Parse throws for text such as "x".
        /// </summary>
        private async Task<ValidationResult> ValidateCameraIntegrator(MainDatabaseContext db, DoorBase record, PropertyInfo property, object value)
        {
            var session = await GetAdminSession();
            if (value == null)
                return ValidationResult.Success;
            int newId = int.Parse(value.ToString());
            // The integrator must be in the partition of the door's parent panel and must remain
            // after FilterActorByPermission is applied with the session and the Add and
            // AssignCameraIntegrator permissions.
            if (!await db.CameraIntegrators
                        .FilterActorByPermission(session, Permissions.Add, Permissions.AssignCameraIntegrator)
                        .Where(a => a.Id == newId && a.PartitionId == record.ParentPanel.PartitionId)
                        .AnyAsync())
                return new ValidationResult(Validation.CameraIntegratorNotFound, new[] { nameof(DoorBase.CameraIntegratorId) });
            return ValidationResult.Success;
        }

        /// <summary>
        /// Reader names follow the door rule: lowercased comparison, same site and customer,
        /// deleted rows ignored and the reader itself excluded. Only Readers are searched.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueReaderName(MainDatabaseContext db, Reader record, PropertyInfo property, object value)
        {
            var newName = value as string;
            if (newName != null)
            {
                newName = newName.ToLower();
                var conflicts = await db.Readers
                                        .Where(a => a.ParentPanel.SiteId == record.ParentPanel.SiteId && a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.Name.ToLower() == newName)
                                        .AnyAsync();
                if (conflicts)
                    return new ValidationResult(Validation.NameInUse, new[] { nameof(Reader.Name) });
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Ensures no two live readers of a customer share an index on one panel. For example, if
        /// another live reader on panel 7 already has IndexOnPanel 1, setting this reader to 1
        /// fails with ReaderPortInUse formatted with 1.
        /// </summary>
        private async Task<ValidationResult> ValidateUniqueReaderIndex(MainDatabaseContext db, Reader record, PropertyInfo property, object value)
        {
            // A null value falls back to the record's current index, so the existing index is
            // still checked for clashes.
            var newIndex = value == null ? record.IndexOnPanel : int.Parse(value.ToString());
            var conflicts = await db.Readers
                                    .Where(a => a.DeletedOn == null && a.Id != record.Id && a.CustomerId == record.CustomerId && a.IndexOnPanel == newIndex && a.ParentPanelId == record.ParentPanelId)
                                    .AnyAsync();
            if (conflicts)
                return new ValidationResult(string.Format(Validation.ReaderPortInUse, newIndex), new[] { nameof(Reader.IndexOnPanel) });
            return ValidationResult.Success;
        }

        /// <summary>
        /// There is no null branch here, unlike the holiday group check: the value must be present
        /// and numeric before int.Parse. The time zone must be in the door's partition and must
        /// remain after soft-delete and permission filtering.
        /// </summary>
        private async Task<ValidationResult> ValidateDoorTimeZone(MainDatabaseContext db, Door record, PropertyInfo property, object value)
        {
            var session = await GetAdminSession();
            int newId = int.Parse(value.ToString());
            if (!await db.DoorTimeZones
                        .FilterActorByPermission(session, Permissions.View, Permissions.Edit)
                        .FilterSoftDeleted()
                        .Where(a => a.Id == newId && a.PartitionId == record.ParentPanel.PartitionId)
                        .AnyAsync())
                return new ValidationResult(Validation.DoorTimeZoneNotFound, new[] { nameof(Door.DoorTimeZoneId) });
            return ValidationResult.Success;
        }

        private async Task<ValidationResult> ValidateDoorHolidayGroup(MainDatabaseContext db, Door record, PropertyInfo property, object value)
        {
            // A null value clears the holiday group and passes before any session or database
            // work.
            if (value == null)
                return ValidationResult.Success;
            var session = await GetAdminSession();
            int newId = int.Parse(value.ToString());
            // Lookup uses the View_Holidays and Edit permissions and the door's partition. A
            // failure is reported against HolidayTimeZoneGroupId.
            if (!await db.HolidayDoorGroups
                        .FilterActorByPermission(session, Permissions.View_Holidays, Permissions.Edit)
                        .FilterSoftDeleted()
                        .Where(a => a.Id == newId && a.PartitionId == record.ParentPanel.PartitionId)
                        .AnyAsync())
                return new ValidationResult(Validation.HolidayGroupNotFound, new[] { nameof(Door.HolidayTimeZoneGroupId) });
            return ValidationResult.Success;
        }

        /// <summary>
        /// Each selector must be a plain property access such as r =&gt; r.SpecialActionCode0. Its
        /// value is read from the reader through reflection, not taken from a value argument.
        /// Selectors are checked in order, and the first failure is returned.
        /// </summary>
        private async Task<ValidationResult> ValidateReaderSpecialActionCode(MainDatabaseContext db, Reader reader, params Expression<Func<Reader, ReaderSpecialActionCode>>[] props)
        {
            foreach (var propExpression in props)
            {
                // A selector whose body is not a MemberExpression, for example one that wraps the
                // property in a conversion, makes this cast throw.
                var expr = (MemberExpression)propExpression.Body;
                var prop = (PropertyInfo)expr.Member;
                var val = (ReaderSpecialActionCode)prop.GetValue(reader);
                int alarmUsageVal;
                // Every auxiliary output check compares against relay usage value 5. Only the
                // relay index differs between outputs 1 to 3.
                int relayUsageVal = 5;
                switch (val)
                {
                    // All three alarm input codes need the same thing: any relay on the reader's
                    // parent panel with RelayUsageVal 4, at any index.
                    case ReaderSpecialActionCode.AlarmInput1:
                    case ReaderSpecialActionCode.AlarmInput2:
                    case ReaderSpecialActionCode.AlarmInput3:
                        alarmUsageVal = 4;
                        // OfType<DoorPanel> keeps only door panels. If the parent panel is of
                        // another type, the query finds no relays and the check fails.
                        var hasAlarmProgrammed = await db.Panels.FilterSoftDeleted()
                                                        .OfType<DoorPanel>()
                                                        .Where(e => e.Id == reader.ParentPanelId)
                                                        .SelectMany(e => e.RelayConfigurationItems)
                                                        .Where(e => e.RelayUsageVal == 4)
                                                        .AnyAsync();

                        if (!hasAlarmProgrammed)
                            return new ValidationResult(Validation.ReaderNoAlarmConfigured, new[] { prop.Name });
                        break;
                    // The four variants of auxiliary output 1 need a usage-5 relay at IndexOnPanel
                    // 0. Relay indexes are zero-based, so output N maps to index N - 1, while the
                    // message shows the one-based number.
                    case ReaderSpecialActionCode.AuxOutput1:
                    case ReaderSpecialActionCode.AuxOutput1Pulse:
                    case ReaderSpecialActionCode.AuxOutput1PulsePerCard:
                    case ReaderSpecialActionCode.AuxOutput1PulsePerDoorOpen:
                        var hasAuxProgrammed = await db.Panels
                                                    .FilterSoftDeleted()
                                                    .OfType<DoorPanel>()
                                                    .Where(e => e.Id == reader.ParentPanelId)
                                                    .SelectMany(e => e.RelayConfigurationItems)
                                                    .Where(e => e.RelayUsageVal == relayUsageVal && e.IndexOnPanel == 0)
                                                    .AnyAsync();

                        if (!hasAuxProgrammed)
                            return new ValidationResult(string.Format(Validation.ReaderNoAuxOutput, 1), new[] { prop.Name });
                        break;
                    // Auxiliary output 2 variants map to relay index 1.
                    case ReaderSpecialActionCode.AuxOutput2:
                    case ReaderSpecialActionCode.AuxOutput2Pulse:
                    case ReaderSpecialActionCode.AuxOutput2PulsePerCard:
                    case ReaderSpecialActionCode.AuxOutput2PulsePerDoorOpen:
                        hasAuxProgrammed = await db.Panels
                                                .FilterSoftDeleted()
                                                .OfType<DoorPanel>()
                                                .Where(e => e.Id == reader.ParentPanelId)
                                                .SelectMany(e => e.RelayConfigurationItems)
                                                .Where(e => e.RelayUsageVal == relayUsageVal && e.IndexOnPanel == 1)
                                                .AnyAsync();

                        if (!hasAuxProgrammed)
                            return new ValidationResult(string.Format(Validation.ReaderNoAuxOutput, 2), new[] { prop.Name });
                        break;
                    // Auxiliary output 3 variants map to relay index 2.
                    case ReaderSpecialActionCode.AuxOutput3:
                    case ReaderSpecialActionCode.AuxOutput3Pulse:
                    case ReaderSpecialActionCode.AuxOutput3PulsePerCard:
                    case ReaderSpecialActionCode.AuxOutput3PulsePerDoorOpen:
                        hasAuxProgrammed = await db.Panels.FilterSoftDeleted()
                                                .OfType<DoorPanel>()
                                                .Where(e => e.Id == reader.ParentPanelId)
                                                .SelectMany(e => e.RelayConfigurationItems)
                                                .Where(e => e.RelayUsageVal == relayUsageVal && e.IndexOnPanel == 2)
                                                .AnyAsync();

                        if (!hasAuxProgrammed)
                            return new ValidationResult(string.Format(Validation.ReaderNoAuxOutput, 3), new[] { prop.Name });
                        // Codes not listed in the switch need no panel configuration and pass.
                        break;
                }
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// NotMapped keeps Entity Framework from treating this property bag as a mapped entity. It
        /// holds no logic, only reader settings paired with a panel type id.
        /// </summary>
        [NotMapped]
        public class ReaderPanelTypeWrapper
        {
            public int Id { get; set; }
            public string Name { get; set; }

            public string Description { get; set; }

            public int KeyPadInterval { get; set; }

            public int BackToBackInterferenceInterval { get; set; }

            public int BitField { get; set; }

            public int IndexOnPanel { get; set; }

            public DateTime? DeletedOn { get; set; }

            public PanelAction ReaderAction { get; set; }

            /// <summary>
            /// Each nullable id pairs with the navigation property above it. A null id means no
            /// action is set.
            /// </summary>
            public int? ReaderActionId { get; set; }

            /// <summary>
            /// ReaderTSAction0 to ReaderTSAction4 line up by number with SpecialActionCode0Val to
            /// SpecialActionCode4Val below.
            /// </summary>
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

            /// <summary>
            /// The special action codes are stored as raw bytes here rather than as
            /// ReaderSpecialActionCode values.
            /// </summary>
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

            /// <summary>
            /// Belongs to Customer
            /// </summary> 
            public int CustomerId { get; set; }

            /// <summary>
            /// Unlike the numeric ids above, the panel type id is held as a string.
            /// </summary>
            public string PanelTypeId { get; set; }
        }

    }
}
