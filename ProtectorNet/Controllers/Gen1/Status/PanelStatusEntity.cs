/*
 * Keeps the live status of one panel and is the root of its door, elevator, input, output and
 * reader records. Its ID is the panel's MAC address. Each reading is stored as text in the base class's
 * state map under the property's own name; the getter reads it back through a typed base helper.
 * GetOrAddChild builds a child on first request, subscribes it to the status tracker, and the
 * child takes the panel's tenant and partition. MapPanelModel turns a panel model identifier into
 * the PanelEntityType that the panel's record carries.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.Gen1.Status.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.Health.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using System.Runtime.Serialization;

namespace ProtectorNet.Controllers.Gen1.Status
{
    /// <summary>
    /// Only members marked DataMember are part of the data contract, so a reading added to this
    /// class without that attribute is left out when the entity is serialized.
    /// </summary>
    [DataContract]
    public class PanelStatusEntity : BaseStatusEntity
    {
        /// <summary>
        /// The category is a constant, so every panel reports Panel whichever model or constructor
        /// built it.
        /// </summary>
        [DataMember]
        public override StatusEntityCategory Category => StatusEntityCategory.Panel;

        /// <summary>
        /// Set once in the constructor to the MAC address, so two panels built with the same
        /// address share one status ID.
        /// </summary>
        [DataMember]
        public override string StatusId { get; }

        /// <summary>
        /// Children build their own IDs from this value, not from StatusId: for a panel with MAC
        /// address M, input 3 gets M::Input::3 and reader 1 gets M::Reader::1.
        /// </summary>
        [DataMember]
        public string MacAddress { get; }

        [DataMember]
        public int SiteId { get; }

        /// <summary>
        /// The other two constructors chain into this one and do not pass a health settings
        /// manager, so only panels built here can hand one to the base class and on to their doors.
        /// </summary>
        public PanelStatusEntity(Guid tenantId, uint panelId, string macAddress, PanelEntityType entityType, int partitionId, int siteId,
                                 ITimeProvider timeProvider, IDeviceFeatureCache featureCache, IHealthSettingsManager healthSettingsManager = null)
                                    : base(timeProvider, featureCache, healthSettingsManager)
        {
            TenantId = tenantId;
            PartitionId = partitionId;
            SiteId = siteId;

            // The uint is cast without a checked context, so an ID above int.MaxValue wraps to a
            // negative number, for example 4294967295 becomes -1.
            EntityId = (int)panelId;
            // The entity type is kept as the enum member's name, so PanelEntityType.IO64 is stored
            // as "IO64".
            EntityType = entityType.ToString();
            MacAddress = macAddress;
            StatusId = macAddress;
        }

        /// <summary>
        /// The comm server knows a panel by its registered model; the model's identifier gives the
        /// entity type.
        /// </summary>
        public PanelStatusEntity(Guid tenantId, uint panelId, string macAddress, IPanelModel model, int partitionId, int siteId,
                                 ITimeProvider timeProvider, IDeviceFeatureCache featureCache)
            : this(tenantId, panelId, macAddress, MapPanelModel(model?.Identifier), partitionId, siteId, timeProvider, featureCache)
        {
        }

        /// <summary>
        /// The firmware updater knows a panel in its bootloader by the model name alone, without
        /// the feature cache.
        /// </summary>
        public PanelStatusEntity(Guid tenantId, uint panelId, string macAddress, string panelModel, int partitionId, int siteId,
                                 ITimeProvider timeProvider)
            : this(tenantId, panelId, macAddress, MapPanelModel(panelModel), partitionId, siteId, timeProvider, null)
        {
        }

        /// <summary>
        /// A model identifier (PanelModelNames) or a PanelEntityType name gives its PanelEntityType;
        /// anything else gives the default, ODM.
        /// </summary>
        public static PanelEntityType MapPanelModel(string panelModel) => panelModel switch
        {
            PanelModelNames.ODMBase or PanelModelNames.ODMMotion or PanelModelNames.ODMWireless or PanelModelNames.ODMWirelessMotion => PanelEntityType.ODM,
            PanelModelNames.TDMBase => PanelEntityType.TDM,
            PanelModelNames.MDM2Door or PanelModelNames.MDM4Door or PanelModelNames.MDM8Door => PanelEntityType.Aperio,
            PanelModelNames.Elevator64 => PanelEntityType.ELEV64,
            PanelModelNames.IO64 => PanelEntityType.IO64,
            PanelModelNames.PRSMasterDoor => PanelEntityType.PRSDoor,
            PanelModelNames.PRSMasterIO => PanelEntityType.PRSIO,
            PanelModelNames.PRSMasterElevator => PanelEntityType.PRSElev,
            PanelModelNames.PRSMasterDoorOSDP => PanelEntityType.PRSDoorOSDP,
            PanelModelNames.SchlageEngageGateway => PanelEntityType.EngageGateway,
            _ => Enum.TryParse<PanelEntityType>(panelModel, out var type) ? type : default,
        };

        /// <summary>
        /// Whatever the caller passes in through the ref parameter is overwritten by the cache's
        /// out value. The method returns only the cache's answer for this entity.
        /// </summary>
        public bool TryGetFeatures(ref PanelFeatures features)
        {
            return _featureCache.TryGetFeatures<PanelFeatures>(this, out features);
        }

        /// <summary>
        /// The lookup has two levels. The panel's own _children map is checked first. Only when the
        /// key is missing there is the tracker asked under the same key, and the child the tracker
        /// returns is then kept in _children.
        /// </summary>
        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null)
        {
            return _children.GetOrAdd(GetChildKey(entityCategory, entityId), (id) =>
                statusTracker.GetOrAdd(GetChildKey(entityCategory, entityId), (e) =>
                {
                    // The child is built and subscribed inside the tracker's factory, so
                    // subscription happens only when the tracker runs that factory. An entity the
                    // tracker already holds is cached here without being subscribed again.
                    IStatusEntity newChild = CreateChildEntity(entityCategory, entityId, entityType);
                    // Subscribing before returning means the tracker holds the new child before
                    // any caller can write readings to it.
                    statusTracker.Subscribe(newChild);
                    return newChild;
                }));
        }

        /// <summary>
        /// Each child gets this panel as its parent, so its tenant, partition and ID prefix come
        /// from here.
        /// </summary>
        private IStatusEntity CreateChildEntity(StatusEntityCategory category, int entityId, string entityType)
        {
            // Only doors receive the health settings manager; the other child types pass null to
            // their base. Any other category, such as Floor or Panel, throws, and the exception
            // passes out through GetOrAddChild. Floors are children of elevators, not panels.
            return category switch
            {
                StatusEntityCategory.Door => new DoorStatusEntity(TenantId, entityId, entityType, this, _timeProvider, _featureCache, _healthSettingsManager),
                StatusEntityCategory.Elevator => new ElevatorStatusEntity(TenantId, entityId, entityType, this, _timeProvider, _featureCache),
                StatusEntityCategory.Input => new InputStatusEntity(TenantId, entityId, entityType, this, _timeProvider, _featureCache),
                StatusEntityCategory.Output => new OutputStatusEntity(TenantId, entityId, entityType, this, _timeProvider, _featureCache),
                StatusEntityCategory.Reader => new ReaderStatusEntity(TenantId, entityId, entityType, this, _timeProvider, _featureCache),
                _ => throw new NotImplementedException($"{category} is not supported"),
            };
        }

        #region Properties

        /// <summary>
        /// Each setter stores the value's text under the property name. A null value has ToString
        /// give an empty string, so clearing a reading stores "" rather than removing the key. How
        /// that reads back depends on the base helper.
        /// </summary>
        [Status(false)]
        [DataMember]
        public TamperStatus? Tamper
        {
            get => GetEnum<TamperStatus>(nameof(Tamper));
            set => UpdateState(nameof(Tamper), value.ToString());
        }

        [Status(false)]
        [DataMember]
        public BatteryStatus? Battery
        {
            get => GetEnum<BatteryStatus>(nameof(Battery));
            set => UpdateState(nameof(Battery), value.ToString());
        }

        [Status(false)]
        [DataMember]
        public BatteryChargeMode? BatteryCharge
        {
            get => GetEnum<BatteryChargeMode>(nameof(BatteryCharge));
            set => UpdateState(nameof(BatteryCharge), value.ToString());
        }

        /// <summary>
        /// The alarm-armed and emergency-alarm readings reuse the InputStatus enum, so they take
        /// the same values as an input's wiring state.
        /// </summary>
        [Status(false)]
        [DataMember]
        public InputStatus? AlarmArmed
        {
            get => GetEnum<InputStatus>(nameof(AlarmArmed));
            set => UpdateState(nameof(AlarmArmed), value.ToString());
        }

        [Status(false)]
        [DataMember]
        public InputStatus? EmergencyAlarm
        {
            get => GetEnum<InputStatus>(nameof(EmergencyAlarm));
            set => UpdateState(nameof(EmergencyAlarm), value.ToString());
        }

        /// <summary>
        /// Offline is the only value that StatusCritical lists for the connection reading.
        /// </summary>
        [Status(false)]
        [StatusCritical(ConnectionStatus.Offline)]
        [DataMember]
        public ConnectionStatus? Connection
        {
            get => GetEnum<ConnectionStatus>(nameof(Connection));
            set => UpdateState(nameof(Connection), value.ToString());
        }

        [Status(false)]
        [DataMember]
        public DateTime? ConnectionTime
        {
            get => GetDate(nameof(ConnectionTime));
            // DateTime.ToString uses the current culture's format, so the stored text only reads
            // back correctly if GetDate parses it under a matching culture.
            set => UpdateState(nameof(ConnectionTime), value.ToString());
        }

        [Status(false)]
        [DataMember]
        public DateTime? StartTime
        {
            get => GetDate(nameof(StartTime));
            set => UpdateState(nameof(StartTime), value.ToString());
        }

        [Status(false)]
        [DataMember]
        public FirmwareVersionStatus? FirmwareVersion
        {
            get => GetEnum<FirmwareVersionStatus>(nameof(FirmwareVersion));
            set => UpdateState(nameof(FirmwareVersion), value.ToString());
        }

        [Status(false)]
        [DataMember]
        public FirmwareUpdateStatus? FirmwareUpdate
        {
            get => GetEnum<FirmwareUpdateStatus>(nameof(FirmwareUpdate));
            set => UpdateState(nameof(FirmwareUpdate), value.ToString());
        }

        /// <summary>
        /// The update percentage is a double with no range check here, so any value, including one
        /// outside 0 to 100, is stored as text as given.
        /// </summary>
        [Status(false)]
        [DataMember]
        public double? FirmwareUpdatePercent
        {
            get => GetDouble(nameof(FirmwareUpdatePercent));
            // double.ToString also follows the current culture, for example its decimal separator,
            // which GetDouble must match when it parses the text.
            set => UpdateState(nameof(FirmwareUpdatePercent), value.ToString());
        }

        [Status(false)]
        [DataMember]
        public TableUpdateStatus? TableUpdate
        {
            get => GetEnum<TableUpdateStatus>(nameof(TableUpdate));
            set => UpdateState(nameof(TableUpdate), value.ToString());
        }

        /// <summary>
        /// The ten expander slots follow one pattern. Each is stored under its own property name
        /// and lists Offline as its critical value. Because the state key comes from nameof,
        /// another slot needs its own property.
        /// </summary>
        [Status(false)]
        [StatusCritical(ExpanderStatus.Offline)]
        [DataMember]
        public ExpanderStatus? Expander1
        {
            get => GetEnum<ExpanderStatus>(nameof(Expander1));
            set => UpdateState(nameof(Expander1), value.ToString());
        }

        [Status(false)]
        [StatusCritical(ExpanderStatus.Offline)]
        [DataMember]
        public ExpanderStatus? Expander2
        {
            get => GetEnum<ExpanderStatus>(nameof(Expander2));
            set => UpdateState(nameof(Expander2), value.ToString());
        }

        [Status(false)]
        [StatusCritical(ExpanderStatus.Offline)]
        [DataMember]
        public ExpanderStatus? Expander3
        {
            get => GetEnum<ExpanderStatus>(nameof(Expander3));
            set => UpdateState(nameof(Expander3), value.ToString());
        }

        [Status(false)]
        [StatusCritical(ExpanderStatus.Offline)]
        [DataMember]
        public ExpanderStatus? Expander4
        {
            get => GetEnum<ExpanderStatus>(nameof(Expander4));
            set => UpdateState(nameof(Expander4), value.ToString());
        }

        [Status(false)]
        [StatusCritical(ExpanderStatus.Offline)]
        [DataMember]
        public ExpanderStatus? Expander5
        {
            get => GetEnum<ExpanderStatus>(nameof(Expander5));
            set => UpdateState(nameof(Expander5), value.ToString());
        }

        [Status(false)]
        [StatusCritical(ExpanderStatus.Offline)]
        [DataMember]
        public ExpanderStatus? Expander6
        {
            get => GetEnum<ExpanderStatus>(nameof(Expander6));
            set => UpdateState(nameof(Expander6), value.ToString());
        }

        [Status(false)]
        [StatusCritical(ExpanderStatus.Offline)]
        [DataMember]
        public ExpanderStatus? Expander7
        {
            get => GetEnum<ExpanderStatus>(nameof(Expander7));
            set => UpdateState(nameof(Expander7), value.ToString());
        }

        [Status(false)]
        [StatusCritical(ExpanderStatus.Offline)]
        [DataMember]
        public ExpanderStatus? Expander8
        {
            get => GetEnum<ExpanderStatus>(nameof(Expander8));
            set => UpdateState(nameof(Expander8), value.ToString());
        }

        [Status(false)]
        [StatusCritical(ExpanderStatus.Offline)]
        [DataMember]
        public ExpanderStatus? Expander9
        {
            get => GetEnum<ExpanderStatus>(nameof(Expander9));
            set => UpdateState(nameof(Expander9), value.ToString());
        }

        [Status(false)]
        [StatusCritical(ExpanderStatus.Offline)]
        [DataMember]
        public ExpanderStatus? Expander10
        {
            // Since nameof ties every state key to a property name, renaming any property here
            // changes the key its reading is stored and read under.
            get => GetEnum<ExpanderStatus>(nameof(Expander10));
            set => UpdateState(nameof(Expander10), value.ToString());
        }

        #endregion
    }
}
