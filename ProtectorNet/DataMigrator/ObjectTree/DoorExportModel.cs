/*
 * Converts a door between its database entity and a YAML-serialisable shape for the data migrator.
 * On export, PopulateFromModel copies the door's scalar settings, builds nested DisableSettings,
 * AutoOpenerSettings and APBSettings objects, and resolves time zone, holiday group, area and
 * crisis level references by searching models already placed in the ContainerExportModel. On
 * import, PopulateFromExportModel writes those values back onto a DoorBase. It maps each exported
 * reference to its imported counterpart through container.References, by original id or by name,
 * and records most unresolved ones as missing-reference errors on the returned result. HasConflict
 * decides which existing door an imported one replaces.
 */
namespace ProtectorNet.DataMigrator.ObjectTree
{
    using Microsoft.Extensions.Logging;
    using ProtectorNet.Controllers.Gen1.Abstract;
    using ProtectorNet.CommonActors;
    using ProtectorNet.DataMigrator.Exporter;
    using ProtectorNet.DataMigrator.Importer;
    using ProtectorNet.Db;
    using ProtectorNet.Lang;
    using SharpYaml.Serialization;
    using System;
	using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Each populate direction first calls the base class's common handler (HandleCommonProperties
    /// or HandleCommonImportProperties). The YamlMember names are the keys written to and read from
    /// the file, so renaming one stops files exported earlier from supplying that value.
    /// </summary>
    public class DoorExportModel : DoorExportModelBase,
                                   IExportableObject<Door, DoorExportModel>,
                                   IImportableObject<DoorBase, DoorExportModel>,
                                   ISupportDefaultValues
    {
        /// <summary>
        /// Every instance built through this constructor passes through SetDefaults before any
        /// populate call, so a property that is not assigned afterwards keeps the value
        /// DefaultsModelManager gave it.
        /// </summary>
        public DoorExportModel()
        {
            SetDefaults();
        }

        [DefaultValue(false)]
        [YamlMember("dualReqSup")]
        public bool DualCredentialFirstCardMustBeSupervisor { get; set; }

        [DefaultValue(false)]
        [YamlMember("sound")]
        public bool PlaySoundOnDoorOpen { get; set; }

        [DefaultValue(false)]
        [YamlMember("alarm")]
        public bool ComplyWithAlarmControl { get; set; }

        /// <summary>
        /// Nullable so a door without an Aperio address round-trips as null instead of being given
        /// a numeric value.
        /// </summary>
        [DefaultValue(null)]
        [YamlMember("aperio")]
        public byte? AperioAddress { get; set; }

        [DefaultValue(false)]
        [YamlMember("disableUnlockIfOpen")]
        public bool DoNotUnlockIfPairedDoorOpen { get; set; }

        [DefaultValue(false)]
        [YamlMember("disableUnlockOnAlarm")]
        public bool DoNotUnlockOnEmergencyAlarm { get; set; }

        [DefaultValue(true)]
        [YamlMember("smrtPower")]
        public bool SmartPowerControl { get; set; }

        /// <summary>
        /// Stays null on export unless the door has APB enabled or reports user location; on import
        /// a null value skips the APB step, so the door's APB fields are left as they were.
        /// </summary>
        [DefaultValue(null)]
        [YamlMember("apb")]
        public APBSettings APB { get; set; }

        /// <summary>
        /// Only filled on export when the door has a handicap opener; when null on import the
        /// door's opener fields are not touched.
        /// </summary>
        [DefaultValue(null)]
        [YamlMember("autoOpen")]
        public AutoOpenerSettings AutoOpener { get; set; }

        /// <summary>
        /// Carries no DefaultValue and is always filled on export, yet import still checks it for
        /// null because a file may lack the key.
        /// </summary>
        [YamlMember("disable")]
        public DisableSettings Disable { get; set; }

        /// <summary>
        /// Holds the exported area object itself; on import only its Id is used, to look up the
        /// area created from it.
        /// </summary>
        [DefaultValue(null)]
        [YamlMember("inArea")]
        public AreaExportModel InsideArea { get; set; }

        [DefaultValue(null)]
        [YamlMember("outArea")]
        public AreaExportModel OutsideArea { get; set; }

        /// <summary>
        /// Null after export when no exported time zone matched the door's id; on import a null
        /// value produces a missing-reference error rather than being ignored.
        /// </summary>
        [YamlMember("tz")]
        public DoorTimeZoneExportModel TimeZone { get; set; }

        [YamlMember("hg")]
        public HolidayDoorGroupExportModel HolidayGroup { get; set; }

        [YamlMember("apbOverride")]
        [DefaultValue(false)]
        public bool OverrideSiteAPB { get; set; }

        [YamlMember("defaultCrisis")]
        [DefaultValue(null)]
        public CrisisLevelExportModel DefaultCrisisLevel { get; set; }

        [YamlMember("rexUnlock")]
        [DefaultValue(0)]
        public int REXUnlockTime { get; set; }

        [YamlMember("suppressMotion")]
        [DefaultValue(false)]
        public bool SuppressMotionOnDoorOpen { get; set; }

        [YamlMember("hoPublic")]
        [DefaultValue(false)]
        public bool EnableHeldOpenInPublicMode { get; set; }

        [YamlMember("hoPreWarn")]
        [DefaultValue(false)]
        public bool DisableHeldOpenPreWarning { get; set; }

        [YamlMember("hoTime")]
        [DefaultValue(HeldOpenDuration.OneMinute)]
        public HeldOpenDuration HeldOpenBuzzerTime { get; set; }

        [YamlMember("hoPubTime")]
        [DefaultValue(HeldOpenDuration.OneMinute)]
        public HeldOpenDuration HeldOpenPublicBuzzerTime { get; set; }

        /// <summary>
        /// Reference lookups below only find objects already present in the container's partitions,
        /// so partitions, sites, areas, time zones, door groups and crisis levels must be exported
        /// into the container before doors are.
        /// </summary>
        public DoorExportModel PopulateFromModel(ContainerExportModel container, Door model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
        {
            HandleCommonProperties(container, model, _log, serviceProvider);

            OverrideSiteAPB = model.OverrideSiteAPBSettings;
            DualCredentialFirstCardMustBeSupervisor = model.DualCredentialFirstCardMustBeSupervisor;
            PlaySoundOnDoorOpen = model.PlaySoundOnDoorOpen;
            ComplyWithAlarmControl = model.ComplyWithAlarmControl;
            AperioAddress = model.AperioAddress;
            DoNotUnlockIfPairedDoorOpen = model.DoNotUnlockIfPairedDoorOpen;
            DoNotUnlockOnEmergencyAlarm = model.DoNotUnlockOnEmergencyAlarm;
            SmartPowerControl = model.SmartPowerControl;
            REXUnlockTime = model.REXUnlockTime;
            SuppressMotionOnDoorOpen = model.SuppressMotionOnDoorOpen;
            EnableHeldOpenInPublicMode = model.EnableHeldOpenInPublicMode;
            DisableHeldOpenPreWarning = model.DisableHeldOpenPreWarning;
            HeldOpenBuzzerTime = model.HeldOpenBuzzerTime;
            HeldOpenPublicBuzzerTime = model.HeldOpenPublicBuzzerTime;

            // Always built, unlike AutoOpener and APB, so every exported door carries its disable
            // flags.
            Disable = new DisableSettings().PopulateFromModel(container, model, _log, serviceProvider);

            // Keyed on HandicapOpenerExists: a door with no opener exports no autoOpen section at
            // all, even if its other opener fields hold values.
            if (model.HandicapOpenerExists)
                AutoOpener = new AutoOpenerSettings().PopulateFromModel(container, model, _log, serviceProvider);

            // Either flag is enough; a door with APB disabled but location reporting on still
            // exports its APB settings.
            if (model.EnableAPB || model.APBReportUserLocation)
                APB = new APBSettings().PopulateFromModel(container, model, _log, serviceProvider);

            // Searches door time zones across every partition; FirstOrDefault yields null when the
            // door's DoorTimeZoneId was not exported, and the first match wins if several
            // partitions share an id.
            TimeZone = (from p in container.Partitions
                       from d in p.DoorTimeZones
                       where d.Id == model.DoorTimeZoneId
                       select d).FirstOrDefault();

            HolidayGroup = (from p in container.Partitions
                           from dhg in p.DoorGroups
                           where dhg.Id == model.HolidayTimeZoneGroupId
                           select dhg).FirstOrDefault();

            // Areas sit two levels down, partition then site then area, so an area is found only
            // if its site was exported under a partition in the container.
            InsideArea = (from p in container.Partitions
                         from s in p.Sites
                         from a in s.Areas
                         where a.Id == model.InsideAreaId
                         select a).FirstOrDefault();

            OutsideArea = (from p in container.Partitions
                          from s in p.Sites
                          from a in s.Areas
                          where a.Id == model.OutsideAreaId
                          select a).FirstOrDefault();

            // The crisis level is looked up in the container's top-level list, not per partition,
            // and only when the door has a security level id; otherwise the property keeps its
            // default.
            if (model.SecurityLevelId.HasValue)
                DefaultCrisisLevel = container.CrisisLevels.Where(sls => sls.Id == model.SecurityLevelId).FirstOrDefault();

            return this;
        }

        /// <summary>
        /// Returns a result wrapping the same model that was passed in, so all assignments here
        /// change the caller's entity directly; unresolved references are recorded on the result
        /// instead of stopping the import.
        /// </summary>
        public IImportableAssignmentResult<DoorBase, DoorExportModel> PopulateFromExportModel(Customer customer, IImportContainer container, DoorBase model)
        {
            ImportableAssignmentResult<DoorBase, DoorExportModel> result = new ImportableAssignmentResult<DoorBase, DoorExportModel>(model);

            HandleCommonImportProperties(customer, container, model, result);

            // The as cast gives null for a DoorBase that is not a Door, which skips every
            // Door-only setting in the block below.
            Door door = model as Door;

            if (door != null)
            {
                door.OverrideSiteAPBSettings = OverrideSiteAPB;

                // Nested sections write straight onto the door; a section missing from the file
                // leaves those door fields untouched instead of resetting them.
                if (APB != null)
                    APB.PopulateFromExportModel(customer, container, door);

                if (AutoOpener != null)
                    AutoOpener.PopulateFromExportModel(customer, container, door);

                if (Disable != null)
                    Disable.PopulateFromExportModel(customer, container, door);

                door.DualCredentialFirstCardMustBeSupervisor = DualCredentialFirstCardMustBeSupervisor;
                door.PlaySoundOnDoorOpen = PlaySoundOnDoorOpen;
                door.ComplyWithAlarmControl = ComplyWithAlarmControl;
                door.AperioAddress = AperioAddress;
                door.DoNotUnlockIfPairedDoorOpen = DoNotUnlockIfPairedDoorOpen;
                door.DoNotUnlockOnEmergencyAlarm = DoNotUnlockOnEmergencyAlarm;
                door.SmartPowerControl = SmartPowerControl;
                door.REXUnlockTime = REXUnlockTime;
                door.SuppressMotionOnDoorOpen = SuppressMotionOnDoorOpen;
                door.EnableHeldOpenInPublicMode = EnableHeldOpenInPublicMode;
                door.DisableHeldOpenPreWarning = DisableHeldOpenPreWarning;
                door.HeldOpenBuzzerTime = HeldOpenBuzzerTime;
                door.HeldOpenPublicBuzzerTime = HeldOpenPublicBuzzerTime;
            }

            // These two reference steps run outside the Door check and assign through a Door cast.
            ImportDoorTimeZoneReference(container, model, result);
            ImportDoorHolidayReference(container, model, result);

            // An area that was exported but not imported is reported as a missing reference and
            // the door's InsideAreaId keeps its previous value.
            if (InsideArea != null)
            {
                Area insideArea = container.References.FindReferenceByOriginalId<Area>(InsideArea.Id);

                if (insideArea == null)
                    result.AddMissingReferenceError<Area>(InsideArea.Id);
                else
                    ((Door)model).InsideAreaId = insideArea.Id;
            }

            if (OutsideArea != null)
            {
                Area outsideArea = container.References.FindReferenceByOriginalId<Area>(OutsideArea.Id);

                if (outsideArea == null)
                    result.AddMissingReferenceError<Area>(OutsideArea.Id);
                else
                    ((Door)model).OutsideAreaId = outsideArea.Id;
            }

            // Unlike areas, an unresolved crisis level is dropped silently: no error is added and
            // SecurityLevelId is left as it was.
            if (DefaultCrisisLevel != null)
            {
                SecurityLevel securityLevel = container.References.FindReferenceByOriginalId<SecurityLevel>(DefaultCrisisLevel.Id);

                if (securityLevel != null)
                    ((Door)model).SecurityLevelId = securityLevel.Id;
            }

            return result;
        }


        /// <summary>
        /// Finds an existing, non-deleted door to replace by matching name and parent panel
        /// together.
        /// </summary>
        public ReplacementResult<DoorBase> HasConflict(IQueryable<DoorBase> models, DoorBase model)
        {
            // For example, importing "Front Entry" under panel 7 replaces an existing "Front
            // Entry" on panel 7, while a door with that name on panel 8 is not a conflict.
            return InputReplacementHelpers.ByCustomFilterIgnoreDeleted<DoorBase>(models, ErrorActionTaken.Replace, (a) => a.Name == model.Name && a.ParentPanelId == model.ParentPanel.Id);
        }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults<DoorExportModel>(this);
        }

        #region Imports

        /// <summary>
        /// Resolves the holiday group in one of two ways, depending on whether holidays are part of
        /// this import.
        /// </summary>
        private void ImportDoorHolidayReference(IImportContainer container, DoorBase model, ImportableAssignmentResult<DoorBase, DoorExportModel> result)
        {
            // Bitwise test of the Holidays flag; other flags set in ToImport do not affect it.
            if ((container.ToImport & DataMigratorOptions.Holidays) == DataMigratorOptions.Holidays)
            {
                // With holidays imported, the group created from this export is found by its
                // original id; a null HolidayGroup skips the lookup and goes straight to the
                // error.
                HolidayDoorGroup holidayDoorGroup = HolidayGroup == null ? null : container.References.FindReferenceByOriginalId<HolidayDoorGroup>(HolidayGroup.Id);

                // When HolidayGroup is null the error carries the id type's default value instead
                // of a real id.
                if (holidayDoorGroup == null)
                    result.AddMissingReferenceError<HolidayDoorGroup>(HolidayGroup?.Id ?? default);
                else
                    ((Door)model).HolidayTimeZoneGroupId = holidayDoorGroup.Id;
            }
            else
            {
                // Without a holiday import, the group is matched by name against groups that
                // already exist in the target.
                HolidayDoorGroup holidayDoorGroup = HolidayGroup == null ? null : container.References.FindReferenceByOriginalFilter<HolidayDoorGroup>((a) => a.Name == HolidayGroup.Name);

                if (holidayDoorGroup == null)
                {
                    // Fallback: if no group has the exported name, or none was exported, the door
                    // gets the group named Generic.NoHolidays. For example, an exported group
                    // "Summer Closure" that is absent from the target leaves the door on that
                    // group, and only if it too is missing is an error added.
                    holidayDoorGroup = container.References.FindReferenceByOriginalFilter<HolidayDoorGroup>((a) => a.Name == Generic.NoHolidays);

                    if (holidayDoorGroup == null)
                        result.AddMissingReferenceError<HolidayDoorGroup>(HolidayGroup?.Id ?? default);
                    else
                        ((Door)model).HolidayTimeZoneGroupId = holidayDoorGroup.Id;
                }
                else
                    ((Door)model).HolidayTimeZoneGroupId = holidayDoorGroup.Id;
            }
        }

        /// <summary>
        /// A null TimeZone or an unresolved id both end in a missing-reference error; only a
        /// resolved time zone sets DoorTimeZoneId.
        /// </summary>
        private void ImportDoorTimeZoneReference(IImportContainer container, DoorBase model, ImportableAssignmentResult<DoorBase, DoorExportModel> result)
        {
            DoorTimeZone doorTimeZone = TimeZone == null ? null : container.References.FindReferenceByOriginalId<DoorTimeZone>(TimeZone.Id);

            if (doorTimeZone == null)
                result.AddMissingReferenceError<DoorTimeZone>(TimeZone?.Id ?? default);
            else
                ((Door)model).DoorTimeZoneId = doorTimeZone.Id;
        }
        #endregion Imports

        /// <summary>
        /// Auto-opener settings of a door, exported as one nested section; the export names differ
        /// from the Door properties they map to (Handicap* and AutoOpener* fields).
        /// </summary>
        public class AutoOpenerSettings : IExportableObject<Door, AutoOpenerSettings>,
                                          IImportableObject<Door, AutoOpenerSettings>,
                                          ISupportDefaultValues
        {
            public AutoOpenerSettings()
            {
                SetDefaults();
            }

            [DefaultValue(500)]
            [YamlMember("unlockTime")]
            public int UnlockTime { get; set; }

            [DefaultValue(false)]
            [YamlMember("exists")]
            public bool Exists { get; set; }

            [DefaultValue(true)]
            [YamlMember("disOWCard")]
            public bool NotOpenedWithCard { get; set; }

            [DefaultValue(100)]
            [YamlMember("unlockDelay")]
            public int UnlockDelay { get; set; }

            [DefaultValue(false)]
            [YamlMember("oWRex")]
            public bool OpenWithRex { get; set; }

            [DefaultValue(false)]
            [YamlMember("oWMotion")]
            public bool OpenWithMotion { get; set; }

            /// <summary>
            /// Copies all six fields unconditionally; the decision whether to export this section
            /// at all is made by the caller.
            /// </summary>
            public AutoOpenerSettings PopulateFromModel(ContainerExportModel container, Door model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
            {
                UnlockTime = model.HandicapUnlockTime;
                Exists = model.HandicapOpenerExists;
                NotOpenedWithCard = model.AutoOpenerNotOpenedWithCard;
                UnlockDelay = model.HandicapUnlockDelay;
                OpenWithRex = model.AutoOpenerOpenWithRex;
                OpenWithMotion = model.AutoOpenerOpenWithMotion;

                return this;
            }

            /// <summary>
            /// Every field is overwritten, so a partial section in the file falls back to the
            /// constructor defaults rather than keeping the door's current values.
            /// </summary>
            public IImportableAssignmentResult<Door, AutoOpenerSettings> PopulateFromExportModel(Customer customer, IImportContainer container, Door model)
            {
                ImportableAssignmentResult<Door, AutoOpenerSettings> result = new ImportableAssignmentResult<Door, AutoOpenerSettings>(model);

                model.HandicapUnlockTime = UnlockTime;
                model.HandicapOpenerExists = Exists;
                model.AutoOpenerNotOpenedWithCard = NotOpenedWithCard;
                model.HandicapUnlockDelay = UnlockDelay;
                model.AutoOpenerOpenWithRex = OpenWithRex;
                model.AutoOpenerOpenWithMotion = OpenWithMotion;

                return result;
            }

            /// <summary>
            /// Never reports a conflict, so any replacement decision is left to the parent door's
            /// HasConflict.
            /// </summary>
            public ReplacementResult<Door> HasConflict(IQueryable<Door> models, Door model)
            {
                return ReplacementResult<Door>.None();
            }

            public void SetDefaults()
            {
                DefaultsModelManager.SetToDefaults<AutoOpenerSettings>(this);
            }
        }

        /// <summary>
        /// Disable flags shared by managed and unmanaged doors; each pair of overloads applies the
        /// same eight mappings to Door or to UnmanagedDoor.
        /// </summary>
        public class DisableSettings : IExportableObject<Door, DisableSettings>,
                                       IImportableObject<Door, DisableSettings>,
                                       IExportableObject<UnmanagedDoor, DisableSettings>,
                                       IImportableObject<UnmanagedDoor, DisableSettings>,
                                       ISupportDefaultValues
        {
            public DisableSettings()
            {
                SetDefaults();
            }

            /// <summary>
            /// All flags are nullable so an unset value on the entity survives export and import as
            /// null instead of becoming false.
            /// </summary>
            [DefaultValue(false)]
            [YamlMember("fOpen")]
            public bool? ForcedOpen { get; set; }

            [DefaultValue(false)]
            [YamlMember("hOpen")]
            public bool? HeldOpen { get; set; }

            [DefaultValue(false)]
            [YamlMember("fOpenBuz")]
            public bool? ForcedOpenBuzzer { get; set; }

            [DefaultValue(false)]
            [YamlMember("fOpenBuzDC")]
            public bool? ForcedOpenBuzzerStoppedByDoorClose { get; set; }

            [DefaultValue(false)]
            [YamlMember("hOpenBuz")]
            public bool? HeldOpenBuzzer { get; set; }

            [DefaultValue(false)]
            [YamlMember("hOpenBuzDC")]
            public bool? HeldOpenBuzzerStoppedByDoorClose { get; set; }

            /// <summary>
            /// The only flag here whose default is true; the others default to false.
            /// </summary>
            [DefaultValue(true)]
            [YamlMember("unlockMotion")]
            public bool? UnlockByMotion { get; set; }

            [DefaultValue(false)]
            [YamlMember("lockAfterDO")]
            public bool? LockAfterDoorOpen { get; set; }

            /// <summary>
            /// Door overload; the UnmanagedDoor overload below copies the same eight properties.
            /// </summary>
            public DisableSettings PopulateFromModel(ContainerExportModel container, Door model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
            {
                ForcedOpen = model.DisableForcedOpen;
                HeldOpen = model.DisableHeldOpen;
                ForcedOpenBuzzer = model.DisableForcedOpenBuzzer;
                ForcedOpenBuzzerStoppedByDoorClose = model.DisableForcedOpenBuzzerStoppedByDoorClose;
                HeldOpenBuzzer = model.DisableHeldOpenBuzzer;
                HeldOpenBuzzerStoppedByDoorClose = model.DisableHeldOpenBuzzerStoppedByDoorClose;
                LockAfterDoorOpen = model.DisableLockAfterDoorOpen;
                UnlockByMotion = model.DisableUnlockByMotion;

                return this;
            }

            public DisableSettings PopulateFromModel(ContainerExportModel container, UnmanagedDoor model, ILogger<DataExportUtility> _log, IServiceProvider serviceProvider)
            {
                ForcedOpen = model.DisableForcedOpen;
                HeldOpen = model.DisableHeldOpen;
                ForcedOpenBuzzer = model.DisableForcedOpenBuzzer;
                ForcedOpenBuzzerStoppedByDoorClose = model.DisableForcedOpenBuzzerStoppedByDoorClose;
                HeldOpenBuzzer = model.DisableHeldOpenBuzzer;
                HeldOpenBuzzerStoppedByDoorClose = model.DisableHeldOpenBuzzerStoppedByDoorClose;
                LockAfterDoorOpen = model.DisableLockAfterDoorOpen;
                UnlockByMotion = model.DisableUnlockByMotion;

                return this;
            }

            /// <summary>
            /// Nulls are written back as-is, so a null flag in the file clears the entity's value
            /// instead of leaving it.
            /// </summary>
            public IImportableAssignmentResult<Door, DisableSettings> PopulateFromExportModel(Customer customer, IImportContainer container, Door model)
            {
                ImportableAssignmentResult<Door, DisableSettings> result = new ImportableAssignmentResult<Door, DisableSettings>(model);

                model.DisableForcedOpen = ForcedOpen;
                model.DisableHeldOpen = HeldOpen;
                model.DisableForcedOpenBuzzer = ForcedOpenBuzzer;
                model.DisableForcedOpenBuzzerStoppedByDoorClose = ForcedOpenBuzzerStoppedByDoorClose;
                model.DisableHeldOpenBuzzer = HeldOpenBuzzer;
                model.DisableHeldOpenBuzzerStoppedByDoorClose = HeldOpenBuzzerStoppedByDoorClose;
                model.DisableLockAfterDoorOpen = LockAfterDoorOpen;
                model.DisableUnlockByMotion = UnlockByMotion;

                return result;
            }

            public ReplacementResult<Door> HasConflict(IQueryable<Door> models, Door model)
            {
                return ReplacementResult<Door>.None();
            }

            /// <summary>
            /// Same mapping as the Door overload, targeting an unmanaged door.
            /// </summary>
            public IImportableAssignmentResult<UnmanagedDoor, DisableSettings> PopulateFromExportModel(Customer customer, IImportContainer container, UnmanagedDoor model)
            {
                ImportableAssignmentResult<UnmanagedDoor, DisableSettings> result = new ImportableAssignmentResult<UnmanagedDoor, DisableSettings>(model);

                model.DisableForcedOpen = ForcedOpen;
                model.DisableHeldOpen = HeldOpen;
                model.DisableForcedOpenBuzzer = ForcedOpenBuzzer;
                model.DisableForcedOpenBuzzerStoppedByDoorClose = ForcedOpenBuzzerStoppedByDoorClose;
                model.DisableHeldOpenBuzzer = HeldOpenBuzzer;
                model.DisableHeldOpenBuzzerStoppedByDoorClose = HeldOpenBuzzerStoppedByDoorClose;
                model.DisableLockAfterDoorOpen = LockAfterDoorOpen;
                model.DisableUnlockByMotion = UnlockByMotion;

                return result;
            }

            /// <summary>
            /// As for Door, this section never reports a conflict of its own.
            /// </summary>
            public ReplacementResult<UnmanagedDoor> HasConflict(IQueryable<UnmanagedDoor> models, UnmanagedDoor model)
            {
                return ReplacementResult<UnmanagedDoor>.None();
            }

            public void SetDefaults()
            {
                DefaultsModelManager.SetToDefaults<DisableSettings>(this);
            }
        }
    }
}
