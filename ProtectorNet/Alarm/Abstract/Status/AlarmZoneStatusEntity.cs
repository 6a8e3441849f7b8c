/*
 * Live status record for one alarm zone under a panel. It holds open, bypass, tamper, battery,
 * fault, alarm and alarm-source values. Like the partition record, each property is kept as text
 * in the base class's state map under its own name, so assigning null stores an empty string. The
 * zone takes its tenant from the caller and its PartitionId from its parent, and it refuses
 * children.
 */
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.DateHelpers;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.StatusManager.Abstract.Enums;
using System.Runtime.Serialization;

namespace ProtectorNet.Alarm.Abstract.Status
{
    [DataContract()]
#pragma warning disable CS0618 // Type or member is obsolete
    public class AlarmZoneStatusEntity : BaseStatusEntity
#pragma warning restore CS0618 // Type or member is obsolete
    {
        #region Properties
        #region Device type
        [DataMember()]
        public override StatusEntityCategory Category => StatusEntityCategory.AlarmZone;
        [DataMember()]
        public override string StatusId { get; }

        #endregion

        #region Device data
        [StatusBoolean("Closed", "Open")]
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        public bool? Open { get => GetBool("Open"); set => UpdateState("Open", value.ToString()); }

        /// <summary>
        /// Bypass and BypassEnable are stored under separate keys, so setting one never changes the
        /// other.
        /// </summary>
        [StatusBoolean("No", "Yes")]
        [StatusWarning(true)]
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        /// <summary>
        /// Indicates if zones are being bypassed
        /// </summary>
        public bool? Bypass { get => GetBool("Bypass"); set => UpdateState("Bypass", value.ToString()); }

        [StatusBoolean("No", "Yes")]
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        public bool? BypassEnable { get => GetBool("BypassEnable"); set => UpdateState("BypassEnable", value.ToString()); }

        [StatusBoolean("No", "Yes")]
        [StatusCritical(true)]
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        public bool? Tamper { get => GetBool("Tamper"); set => UpdateState("Tamper", value.ToString()); }

        [StatusBoolean("No", "Yes")]
        [StatusWarning(true)]
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        public bool? LowBattery { get => GetBool("LowBattery"); set => UpdateState("LowBattery", value.ToString()); }

        [StatusBoolean("No", "Yes")]
        [StatusCritical(true)]
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        /// <summary>
        /// Global possible Troubles
        /// </summary>
        public bool? Fault { get => GetBool("Fault"); set => UpdateState("Fault", value.ToString()); }

        [StatusBoolean("Inactive", "Active")]
        [StatusCritical(true)]
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        public bool? Alarm { get => GetBool("Alarm"); set => UpdateState("Alarm", value.ToString()); }

        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        public AlarmSource? AlarmSource { get => GetEnum<AlarmSource>("AlarmSource"); set => UpdateState("AlarmSource", value.ToString()); }

        #endregion
        #endregion

        #region Constructors
#pragma warning disable CS0618 // Type or member is obsolete
        /// <summary>
        /// StatusId follows the partition pattern but with "AlarmZone" in the middle. Panel
        /// EntityId 12 and zone 7 give "12::AlarmZone::7", so a zone and a partition with the same
        /// number still get distinct ids. PartitionId is copied from the parent, and a null parent
        /// throws.
        /// </summary>
        public AlarmZoneStatusEntity(Guid tenantId, int entityId, string entityType, AlarmPanelStatusEntity parent, ITimeProvider timeProvider, IDeviceFeatureCache featureCache)
#pragma warning restore CS0618 // Type or member is obsolete
            : base(timeProvider, featureCache, null)
        {

            TenantId = tenantId;
            PartitionId = parent.PartitionId;
            EntityId = entityId;
            EntityType = entityType;
            Parent = parent;
            StatusId = $"{parent.EntityId}::AlarmZone::{entityId}";
        }

        #endregion
        /// <summary>
        /// This always throws NotSupportedException, because zones have no children.
        /// </summary>
        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null)
        {
            throw new NotSupportedException();
        }
    }
}
