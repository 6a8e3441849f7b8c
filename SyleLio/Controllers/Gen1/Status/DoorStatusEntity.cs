/*
 * Tracks the live status of one door under a panel, keyed by a StatusId built from the panel's MAC
 * address, a per-type label and the door's id. The constructor copies the tenant from its argument
 * and the partition from the parent panel. Each nullable property then reads through GetEnum and
 * writes through UpdateState under its own name, so the property name is the state key. Attributes
 * on each property list the door types that carry it, whether it is direct-reporting only, and its
 * warning or critical values. DataMember marks the category, the key and every status property for
 * DataContract serialization.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using System;
using System.Runtime.Serialization;

namespace ProtectorNet.Controllers.Gen1.Status
{
    /// <summary>
    /// Live status of a single door under a panel; each property is stored as a string state
    /// through UpdateState and read back with GetEnum.
    /// </summary>
    [DataContract]
    public class DoorStatusEntity : BaseStatusEntity
    {
        /// <summary>
        /// Category is Door for every instance, whatever entityType was passed.
        /// </summary>
        [DataMember]
        public override StatusEntityCategory Category => StatusEntityCategory.Door;
        /// <summary>
        /// StatusId is get-only, so only the constructor can set it and it cannot change
        /// afterwards.
        /// </summary>
        [DataMember]
        public override string StatusId { get; }

        /// <summary>
        /// parent must not be null; its PartitionId and MacAddress are read here.
        /// </summary>
        public DoorStatusEntity(Guid tenantId, int entityId, string entityType, PanelStatusEntity parent, ITimeProvider timeProvider) : base(timeProvider)
        {
            TenantId = tenantId;
            // The door takes its partition from the parent panel rather than from an argument, so
            // it always matches the panel's partition at construction time.
            PartitionId = parent.PartitionId;
            EntityId = entityId;
            EntityType = entityType;
            // StatusId is computed once below from parent.MacAddress, so a later change to the
            // parent's MAC is not reflected in this key.
            Parent = parent;

            // StatusId is "<panel MAC>::<kind>::<entityId>", so each door type gets its own key
            // space within a panel; unlisted types, such as Managed and Aperio, share "Door".
            switch (entityType)
            {
                // Example: entityId 7 of type Unmanaged on a panel whose MacAddress is M gives
                // "M::UnmanagedDoor::7", since nameof yields the bare identifier text.
                case DoorEntityType.Unmanaged: StatusId = $"{parent.MacAddress}::{nameof(UnmanagedDoor)}::{entityId}"; break;
                case DoorEntityType.Monitored: StatusId = $"{parent.MacAddress}::{nameof(MonitoredDoor)}::{entityId}"; break;
                // nameof on a qualified name yields only its last identifier, so the Abstract
                // qualifier never appears in the key.
                case DoorEntityType.EngageLockset: StatusId = $"{parent.MacAddress}::{nameof(Abstract.SchlageLockset)}::{entityId}"; break;
                // entityType is matched by exact, case-sensitive string comparison against the
                // DoorEntityType constants; a null or unmatched value also lands here.
                default: StatusId = $"{parent.MacAddress}::Door::{entityId}"; break;
            }

        }
        /// <summary>
        /// Doors have no child entities; calling this always throws.
        /// </summary>
        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null)
        {
            throw new NotImplementedException();

        }

        /// <summary>
        /// Status marks which door types report this property; StatusWarning and StatusCritical
        /// list the values that raise that severity.
        /// </summary>
        [Status(
            DirectReportingOnly: false,
            EntityTypes: new object[] {
                DoorEntityType.Managed,
                DoorEntityType.Aperio,
                DoorEntityType.Unmanaged,
                DoorEntityType.Monitored,
                DoorEntityType.EngageLockset
            })]
        [StatusWarning(new object[] { })]
        [StatusCritical(new object[] {
            DoorStatus.OpenForced,
            DoorStatus.HeldOpen,
            DoorStatus.ClosedUnlocked })]
        [DataMember]
        public DoorStatus? Position
        {
            // Position's warning list is empty, so only its three critical values are singled out.
            get => GetEnum<DoorStatus>(nameof(Position));
            // Setting null stores the empty string produced by ToString on a null nullable.
            set => UpdateState(nameof(Position), value.ToString());
        }

        /// <summary>
        /// Lock omits Monitored, which Position includes, so Monitored doors carry no lock state.
        /// </summary>
        [Status(
            DirectReportingOnly: false,
            EntityTypes: new object[] {
                DoorEntityType.Managed,
                DoorEntityType.Aperio,
                DoorEntityType.Unmanaged,
                DoorEntityType.EngageLockset
            })]
        [StatusCritical(new object[] { DoorLockState.Jammed })]
        [DataMember]
        public DoorLockState? Lock
        {
            get => GetEnum<DoorLockState>(nameof(Lock));
            // Each accessor passes nameof of its own property, so renaming a property also renames
            // the key that UpdateState writes and GetEnum reads.
            set => UpdateState(nameof(Lock), value.ToString());
        }

        /// <summary>
        /// TimeZone has neither a warning nor a critical list.
        /// </summary>
        [Status(
            DirectReportingOnly: false,
            EntityTypes: new object[] {
                DoorEntityType.Managed,
                DoorEntityType.Unmanaged,
                DoorEntityType.Aperio,
                DoorEntityType.EngageLockset
            })]
        [DataMember]
        public DoorTimeZoneMode? TimeZone
        {
            get => GetEnum<DoorTimeZoneMode>(nameof(TimeZone));
            set => UpdateState(nameof(TimeZone), value.ToString());
        }

        /// <summary>
        /// Override lists warning values only, Close and Direct, and has no critical list.
        /// </summary>
        [Status(
            DirectReportingOnly: false,
            EntityTypes: new object[]
            {
                DoorEntityType.Managed,
                DoorEntityType.Aperio,
                DoorEntityType.Unmanaged,
                DoorEntityType.EngageLockset
            })]
        [StatusWarning(new object[] { OverrideType.Close, OverrideType.Direct })]
        [DataMember]
        public OverrideType? Override
        {
            get => GetEnum<OverrideType>(nameof(Override));
            set => UpdateState(nameof(Override), value.ToString());
        }

        /// <summary>
        /// AutoOpener is listed for Managed doors alone.
        /// </summary>
        [Status(DirectReportingOnly: false, EntityTypes: new object[]
        {
            DoorEntityType.Managed
            
        })]
        [DataMember]
        public OutputStatus? AutoOpener
        {
            get => GetEnum<OutputStatus>(nameof(AutoOpener));
            set => UpdateState(nameof(AutoOpener), value.ToString());
        }

        /// <summary>
        /// REX, Motion, OpenerREX, OpenerRTE and Mantrap all use InputStatus with the same two
        /// critical values; they differ only in door types and in DirectReportingOnly.
        /// </summary>
        [Status(
            DirectReportingOnly: false,
            EntityTypes: new object[]
            {
                DoorEntityType.Managed,
                DoorEntityType.Aperio,
                DoorEntityType.Unmanaged,
                DoorEntityType.EngageLockset
            })]
        [StatusCritical(new object[] {
            InputStatus.MaskOpenOnly, InputStatus.MaskOpenAndCloseViolated })]
        [DataMember]
        public InputStatus? REX
        {
            get => GetEnum<InputStatus>(nameof(REX));
            set => UpdateState(nameof(REX), value.ToString());
        }

        /// <summary>
        /// Motion is limited to Managed and Unmanaged doors.
        /// </summary>
        [Status(
            DirectReportingOnly: false,
            EntityTypes: new object[]
            {
                DoorEntityType.Managed,
                DoorEntityType.Unmanaged
            })]
        [StatusCritical(new object[] {
            InputStatus.MaskOpenOnly, InputStatus.MaskOpenAndCloseViolated, })]
        [DataMember]
        public InputStatus? Motion
        {
            get => GetEnum<InputStatus>(nameof(Motion));
            set => UpdateState(nameof(Motion), value.ToString());
        }

        [Status(
            DirectReportingOnly: false,
            EntityTypes: new object[]
            {
                DoorEntityType.Managed
            })]
        [StatusCritical(new object[] {
            InputStatus.MaskOpenOnly, InputStatus.MaskOpenAndCloseViolated })]
        [DataMember]
        public InputStatus? OpenerREX
        {
            get => GetEnum<InputStatus>(nameof(OpenerREX));
            set => UpdateState(nameof(OpenerREX), value.ToString());
        }


        /// <summary>
        /// OpenerRTE carries exactly the same attributes as OpenerREX: Managed only, with the same
        /// critical values.
        /// </summary>
        [Status(
            DirectReportingOnly: false,
            EntityTypes: new object[]
            {
                DoorEntityType.Managed
            })]
        [StatusCritical(new object[] {
            InputStatus.MaskOpenOnly, InputStatus.MaskOpenAndCloseViolated })]
        [DataMember]
        public InputStatus? OpenerRTE
        {
            get => GetEnum<InputStatus>(nameof(OpenerRTE));
            set => UpdateState(nameof(OpenerRTE), value.ToString());
        }

        /// <summary>
        /// DirectReportingOnly is true for this and the following properties, unlike those above.
        /// </summary>
        [Status(
            DirectReportingOnly: true,
            EntityTypes: new object[]
            {
                DoorEntityType.Managed,
                DoorEntityType.Aperio
            })]
        [DataMember]
        public uint? CrisisLevel
        {
            // CrisisLevel goes through the same GetEnum path as the enum properties. A value of 3
            // is stored as the string "3".
            get => GetEnum<uint>(nameof(CrisisLevel));
            set => UpdateState(nameof(CrisisLevel), value.ToString());
        }

        /// <summary>
        /// Mantrap is the only direct-reporting property with critical input values, and it is
        /// listed for Managed doors only.
        /// </summary>
        [Status(
            DirectReportingOnly: true,
            EntityTypes: new object[]
            {
                DoorEntityType.Managed
            })]
        [StatusCritical(new object[] {
            InputStatus.MaskOpenOnly, InputStatus.MaskOpenAndCloseViolated })]
        [DataMember]
        public InputStatus? Mantrap
        {
            get => GetEnum<InputStatus>(nameof(Mantrap));
            set => UpdateState(nameof(Mantrap), value.ToString());
        }

        [Status(
            DirectReportingOnly: true,
            EntityTypes: new object[]
            {
                DoorEntityType.Managed,
                DoorEntityType.Aperio
            })]
        [DataMember]
        public bool? Armed
        {
            get => GetEnum<bool>(nameof(Armed));
            // bool.ToString stores "True" or "False".
            set => UpdateState(nameof(Armed), value.ToString());
        }

        /// <summary>
        /// Connection, Tamper, Battery and Signal list the same two door types. They are the only
        /// properties not listed for Managed doors.
        /// </summary>
        [Status(
            DirectReportingOnly: true,
            EntityTypes: new object[]
            {
                DoorEntityType.Aperio,
                DoorEntityType.EngageLockset
            })]
        [StatusCritical(new object[] { ConnectionStatus.NotConnected})]
        [DataMember]
        public ConnectionStatus? Connection
        {
            get => GetEnum<ConnectionStatus>(nameof(Connection));
            set => UpdateState(nameof(Connection), value.ToString());
        }

        [Status(
            DirectReportingOnly: true,
            EntityTypes: new object[]
            {
                DoorEntityType.Aperio,
                DoorEntityType.EngageLockset
            })]
        [StatusCritical(new object[] { TamperStatus.Tamper })]
        [DataMember]
        public TamperStatus? Tamper
        {
            get => GetEnum<TamperStatus>(nameof(Tamper));
            // Only the Tamper value is listed as critical here.
            set => UpdateState(nameof(Tamper), value.ToString());
        }


        /// <summary>
        /// Battery is the only property with non-empty lists for both severities: Low is a warning,
        /// while Shorted and VeryLow are critical.
        /// </summary>
        [Status(
            DirectReportingOnly: true,
            EntityTypes: new object[]
            {
                DoorEntityType.Aperio,
                DoorEntityType.EngageLockset
            })]
        [StatusWarning(new object[] { BatteryStatus.Low })]
        [StatusCritical(new object[] { BatteryStatus.Shorted, BatteryStatus.VeryLow })]
        [DataMember]
        public BatteryStatus? Battery
        {
            get => GetEnum<BatteryStatus>(nameof(Battery));
            set => UpdateState(nameof(Battery), value.ToString());
        }

        /// <summary>
        /// Signal lists Obstructed as a warning and has no critical list.
        /// </summary>
        [Status(
            DirectReportingOnly: true,
            EntityTypes: new object[]
            {
                DoorEntityType.Aperio,
                DoorEntityType.EngageLockset
            })]
        [StatusWarning(new object[] { SignalStrength.Obstructed })]
        [DataMember]
        public SignalStrength? Signal
        {
            get => GetEnum<SignalStrength>(nameof(Signal));
            set => UpdateState(nameof(Signal), value.ToString());
        }
    }
}
