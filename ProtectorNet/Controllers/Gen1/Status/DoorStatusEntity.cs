/*
 * Keeps the live status of one door on a panel. The door is built with its parent panel and
 * tenant, and its StatusId joins the panel's MAC address, a category label and the entity ID.
 * Every reading is a nullable property: the setter passes the value as text to UpdateState under
 * that reading's own property name, and the getter reads it back through a typed base helper
 * (GetEnum, GetUint, GetBool or GetInt). Attributes on each reading list the door kinds it is
 * tracked for and the values or bounds that count as warning or critical. TryGetFeatures asks the
 * shared feature cache for this door's DoorFeatures.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ProtectorNet.Controllers.Gen1.Status
{
    /// <summary>
    /// Under DataContract only the members marked DataMember are serialized, so a new reading needs
    /// that attribute to be sent.
    /// </summary>
    [DataContract]
    public class DoorStatusEntity : BaseStatusEntity
    {
        [DataMember]
        public override StatusEntityCategory Category => StatusEntityCategory.Door;

        [DataMember]
        public override string StatusId { get; }

        /// <summary>
        /// The parent panel supplies both the partition and the MAC address used in the ID, so it
        /// must not be null; the tenant comes from the caller, not from the parent.
        /// </summary>
        public DoorStatusEntity(Guid tenantId, int entityId, string entityType, PanelStatusEntity parent,
                         ITimeProvider timeProvider, IDeviceFeatureCache featureCache, IHealthSettingsManager settingsManager)
                            : base(timeProvider, featureCache, settingsManager)
        {
            TenantId = tenantId;
            PartitionId = parent.PartitionId;

            EntityId = entityId;
            EntityType = entityType;
            Parent = parent;

            #region Id

            // Managed and Aperio doors share the Door label, so a Managed door and an Aperio door
            // with the same entity ID on one panel get the same StatusId. Each other known kind
            // has its own label; for example Monitored door 3 on a panel with MAC M becomes
            // "M::MonitoredDoor::3", since an enum value prints as its name.
            switch (Enum.TryParse<DoorEntityType>(entityType, out var kind) ? kind : (DoorEntityType?)null)
            {
                case DoorEntityType.Managed:
                    StatusId = $"{parent.MacAddress}::{StatusEntityCategory.Door}::{entityId}";
                    break;
                case DoorEntityType.Aperio:
                    StatusId = $"{parent.MacAddress}::{StatusEntityCategory.Door}::{entityId}";
                    break;
                case DoorEntityType.Unmanaged:
                    StatusId = $"{parent.MacAddress}::UnmanagedDoor::{entityId}";
                    break;
                case DoorEntityType.Monitored:
                    StatusId = $"{parent.MacAddress}::MonitoredDoor::{entityId}";
                    break;
                case DoorEntityType.EngageLockset:
                    StatusId = $"{parent.MacAddress}::SchlageLockset::{entityId}";
                    break;
                case DoorEntityType.AssaLockset:
                    StatusId = $"{parent.MacAddress}::AssaLockset::{entityId}";
                    break;
                case DoorEntityType.EvoSaffire:
                    StatusId = $"{parent.MacAddress}::EvoSaffire::{entityId}";
                    break;
                case DoorEntityType.TorneTra:
                    StatusId = $"{parent.MacAddress}::TorneTra::{entityId}";
                    break;
                // Any kind not matched above, LocksetIntegration included, uses the raw entityType
                // string as the middle part of the ID.
                default:
                    StatusId = $"{parent.MacAddress}::{entityType}::{entityId}";
                    break;
            }

            #endregion
        }

        /// <summary>
        /// A door has no children.
        /// </summary>
        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Passes this entity itself so the cache can find the features for this door; the result
        /// is false when the cache has none.
        /// </summary>
        public bool TryGetFeatures(out DoorFeatures features)
        {
            return _featureCache.TryGetFeatures<DoorFeatures>(this, out features);
        }

        #region Properties

        /// <summary>
        /// Position is the only reading tied to a DoorFeatures value as well as to door kinds, and
        /// the only one listing Monitored doors; Forced_Open counts as a warning, while Held_Open,
        /// Short and NotConnected count as critical.
        /// </summary>
        [Status(false,
            DoorFeatures.DoorContact,
            DoorEntityType.Managed,
            DoorEntityType.Aperio,
            DoorEntityType.Unmanaged,
            DoorEntityType.Monitored,
            DoorEntityType.EngageLockset,
            DoorEntityType.AssaLockset,
            DoorEntityType.LocksetIntegration
            )]
        [StatusWarning(DoorStatus.Forced_Open)]
        [StatusCritical(DoorStatus.Held_Open, DoorStatus.Short, DoorStatus.NotConnected)]
        [DataMember]
        public DoorStatus? Position
        {
            // The same pattern holds for every reading below: the setter sends value.ToString()
            // under a message type specific to this property, and the getter returns the stored
            // state as the property's type.
            get => GetEnum<DoorStatus>(nameof(Position));
            set => UpdateState(nameof(Position), value.ToString());
        }

        /// <summary>
        /// Lock lists every kind except Monitored, TorneTra and EvoSaffire; only Jammed counts as
        /// critical.
        /// </summary>
        [Status(false,
            DoorEntityType.Managed,
            DoorEntityType.Aperio,
            DoorEntityType.Unmanaged,
            DoorEntityType.EngageLockset,
            DoorEntityType.AssaLockset,
            DoorEntityType.LocksetIntegration
            )]
        [StatusCritical(DoorLockState.Jammed)]
        [DataMember]
        public DoorLockState? Lock
        {
            get => GetEnum<DoorLockState>(nameof(Lock));
            set => UpdateState(nameof(Lock), value.ToString());
        }

        /// <summary>
        /// Time-zone mode has no warning or critical values attached, so it is reported without a
        /// severity.
        /// </summary>
        [Status(false,
            DoorEntityType.Managed,
            DoorEntityType.Unmanaged,
            DoorEntityType.Aperio,
            DoorEntityType.EngageLockset,
            DoorEntityType.LocksetIntegration
            )]
        [DataMember]
        public DoorTimeZoneMode? TimeZone
        {
            get => GetEnum<DoorTimeZoneMode>(nameof(TimeZone));
            set => UpdateState(nameof(TimeZone), value.ToString());
        }

        /// <summary>
        /// Override has no critical or warning values.
        /// </summary>
        [Status(false,
            DoorEntityType.Managed,
            DoorEntityType.Aperio,
            DoorEntityType.Unmanaged,
            DoorEntityType.EngageLockset,
            DoorEntityType.LocksetIntegration
            )]
        [DataMember]
        public OverrideType? Override
        {
            get => GetEnum<OverrideType>(nameof(Override));
            set => UpdateState(nameof(Override), value.ToString());
        }

        /// <summary>
        /// Auto-opener output is tracked for Managed doors only and carries no severity values.
        /// </summary>
        [Status(false,
            DoorEntityType.Managed
            )]
        [DataMember]
        public OutputStatus? AutoOpener
        {
            get => GetEnum<OutputStatus>(nameof(AutoOpener));
            set => UpdateState(nameof(AutoOpener), value.ToString());
        }

        /// <summary>
        /// Both Short and NotConnected are critical, so a fault on the REX input in either direction is
        /// flagged.
        /// </summary>
        [Status(false,
            DoorEntityType.Managed,
            DoorEntityType.Aperio,
            DoorEntityType.Unmanaged,
            DoorEntityType.EngageLockset,
            DoorEntityType.AssaLockset
            )]
        [StatusCritical(InputStatus.Short, InputStatus.NotConnected)]
        [DataMember]
        public InputStatus? REX
        {
            get => GetEnum<InputStatus>(nameof(REX));
            set => UpdateState(nameof(REX), value.ToString());
        }


        /// <summary>
        /// Motion is listed only for Managed and Unmanaged doors and uses the same Short/NotConnected
        /// critical pair as the other inputs.
        /// </summary>
        [Status(false,
            DoorEntityType.Managed,
            DoorEntityType.Unmanaged
            )]
        [StatusCritical(InputStatus.Short, InputStatus.NotConnected)]
        [DataMember]
        public InputStatus? Motion
        {
            get => GetEnum<InputStatus>(nameof(Motion));
            set => UpdateState(nameof(Motion), value.ToString());
        }

        /// <summary>
        /// OpenerREX and OpenerRTE below are tracked for Managed doors only.
        /// </summary>
        [Status(false,
           DoorEntityType.Managed

           )]
        [StatusCritical(InputStatus.Short, InputStatus.NotConnected)]
        [DataMember]
        public InputStatus? OpenerREX
        {
            get => GetEnum<InputStatus>(nameof(OpenerREX));
            set => UpdateState(nameof(OpenerREX), value.ToString());
        }

        [Status(false,
         DoorEntityType.Managed

         )]
        [StatusCritical(InputStatus.Short, InputStatus.NotConnected)]
        [DataMember]
        public InputStatus? OpenerRTE
        {
            get => GetEnum<InputStatus>(nameof(OpenerRTE));
            set => UpdateState(nameof(OpenerRTE), value.ToString());
        }
        /// <summary>
        /// Read back as an unsigned number; it is the only reading with a numeric warning bound,
        /// StatusWarningMax(0), rather than listed enum values.
        /// </summary>
        [Status(true,
       DoorEntityType.Managed,
       DoorEntityType.Aperio
       )]
        [DataMember]
        [StatusWarningMax(0)]
        public uint? CrisisLevel
        {
            get => GetUint(nameof(CrisisLevel));
            set => UpdateState(nameof(CrisisLevel), value.ToString());
        }
        /// <summary>
        /// Mantrap is tracked for Managed doors only and uses the same Short/NotConnected critical pair
        /// as the other inputs.
        /// </summary>
        [Status(true,
            DoorEntityType.Managed)]
        [StatusCritical(InputStatus.Short, InputStatus.NotConnected)]
        [DataMember]
        public InputStatus? Mantrap
        {
            get => GetEnum<InputStatus>(nameof(Mantrap));
            set => UpdateState(nameof(Mantrap), value.ToString());
        }

        /// <summary>
        /// A plain true/false reading read through GetBool, with no severity attached.
        /// </summary>
        [Status(true,
            DoorEntityType.Managed,
            DoorEntityType.Aperio
            )]
        [DataMember]
        public bool? Armed
        {
            get => GetBool(nameof(Armed));
            set => UpdateState(nameof(Armed), value.ToString());
        }

        /// <summary>
        /// Managed, Unmanaged and Monitored doors are not listed for Connection, and Offline is the
        /// only critical value.
        /// </summary>
        [Status(true,
            DoorEntityType.Aperio,
            DoorEntityType.EngageLockset,
            DoorEntityType.AssaLockset,
            DoorEntityType.EvoSaffire,
            DoorEntityType.LocksetIntegration,
            DoorEntityType.LocksetIntegration)]
        [StatusCritical(ConnectionStatus.Offline)]
        [DataMember]
        public ConnectionStatus? Connection
        {
            get => GetEnum<ConnectionStatus>(nameof(Connection));
            set => UpdateState(nameof(Connection), value.ToString());
        }

        [Status(true,
            DoorEntityType.Aperio,
            DoorEntityType.EngageLockset,
            DoorEntityType.AssaLockset)]
        [StatusCritical(TamperStatus.Tamper)]
        [DataMember]
        public TamperStatus? Tamper
        {
            get => GetEnum<TamperStatus>(nameof(Tamper));
            set => UpdateState(nameof(Tamper), value.ToString());
        }

        /// <summary>
        /// Low counts as a warning, while Shorted and VeryLow count as critical.
        /// </summary>
        [Status(true,
            DoorEntityType.Aperio,
            DoorEntityType.EngageLockset,
            DoorEntityType.AssaLockset,
            DoorEntityType.EvoSaffire,
            DoorEntityType.LocksetIntegration)]
        [StatusWarning(BatteryStatus.Low)]
        [StatusCritical(BatteryStatus.Shorted, BatteryStatus.VeryLow)]
        [DataMember]
        public BatteryStatus? Battery
        {
            get => GetEnum<BatteryStatus>(nameof(Battery));
            set => UpdateState(nameof(Battery), value.ToString());
        }

        /// <summary>
        /// Obstructed counts as a warning, while Fair and Weak count as critical.
        /// </summary>
        [Status(true,
            DoorEntityType.Aperio,
            DoorEntityType.EngageLockset,
            DoorEntityType.LocksetIntegration)]
        [StatusWarning(SignalStrength.Obstructed)]
        [StatusCritical(SignalStrength.Fair, SignalStrength.Weak)]
        [DataMember]
        public SignalStrength? Signal
        {
            get => GetEnum<SignalStrength>(nameof(Signal));
            set => UpdateState(nameof(Signal), value.ToString());
        }

        /// <summary>
        /// Severity for this reading comes from the RemoteLocksetBatteryStatus health setting
        /// rather than from fixed values, and it reaches that setting through the settings manager
        /// given to the base.
        /// </summary>
        [Status(true,
            DoorEntityType.EvoSaffire)]
        [StatusSetting(HealthIssueType.DeviceLowBattery)]
        [DataMember]
        public int? BatteryPercent
        {
            get => GetInt(nameof(BatteryPercent));
            set => UpdateState(nameof(BatteryPercent), value.ToString());
        }

        /// <summary>
        /// The critical bound is a fixed minimum of -70 on the integer reading, not a health
        /// setting.
        /// </summary>
        [Status(true,
            DoorEntityType.EvoSaffire)]
        [StatusCriticalMin(-70)]
        [DataMember]
        public int? WifiLevel
        {
            get => GetInt(nameof(WifiLevel));
            set => UpdateState(nameof(WifiLevel), value.ToString());
        }
        #endregion
    }
}
