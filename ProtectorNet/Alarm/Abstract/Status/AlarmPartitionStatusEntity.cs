/*
 * Live status record for one alarm partition, always built as a child of a panel record. Each
 * property is stored as text in the base class's state map under its own name: setters store
 * value.ToString(), and getters parse it back through GetEnum or GetBool. The record has no
 * children of its own.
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
    public class AlarmPartitionStatusEntity : BaseStatusEntity
#pragma warning restore CS0618 // Type or member is obsolete
    {
        #region Properties
        #region Device type
        [DataMember()]
        public override StatusEntityCategory Category => StatusEntityCategory.AlarmPartition;

        [DataMember()]
        public override string StatusId { get; }

        #endregion

        #region Device data

        /// <summary>
        /// Assigning null stores an empty string, because ToString on an empty nullable returns "".
        /// How that text reads back is decided by the base class's GetEnum.
        /// </summary>
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        public AlarmArmState? Armed { get => GetEnum<AlarmArmState>("Armed"); set => UpdateState("Armed", value.ToString()); }

        /// <summary>
        /// AlarmSourceExtensions.ToArray can split this value into its single members.
        /// </summary>
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        public AlarmSource? AlarmSource { get => GetEnum<AlarmSource>("AlarmSource"); set => UpdateState("AlarmSource", value.ToString()); }

        [StatusBoolean("Inactive", "Active")]
        [StatusCritical(true)]
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        /// <summary>
        /// Global possible Alarms
        /// </summary>
        public bool? Alarm { get => GetBool("Alarm"); set => UpdateState("Alarm", value.ToString()); }

        [StatusBoolean("No", "Yes")]
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        /// <summary>
        /// Global possible ready. It can be ready but still busy due to exit delay
        /// </summary>
        public bool? Ready { get => GetBool("Ready"); set => UpdateState("Ready", value.ToString()); }

        [StatusBoolean("No", "Yes")]
        [StatusCritical(true)]
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        /// <summary>
        /// Global possible Troubles
        /// </summary>
        public bool? Trouble { get => GetBool("Trouble"); set => UpdateState("Trouble", value.ToString()); }

        [StatusBoolean("No", "Yes")]
        [StatusWarning(true)]
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        /// <summary>
        /// Indicates if zones are being bypassed
        /// </summary>
        public bool? Bypassed { get => GetBool("Bypassed"); set => UpdateState("Bypassed", value.ToString()); }

        [StatusBoolean("No", "Yes")]
        [Status(false, AlarmPanelType.RENBELIX)]
        [DataMember()]
        /// <summary>
        /// Indicates if something is telling the panel that its busy doing some action
        /// </summary>
        public bool? Busy { get => GetBool("Busy"); set => UpdateState("Busy", value.ToString()); }

        #endregion
        #endregion

        #region Constructors
#pragma warning disable CS0618 // Type or member is obsolete
        /// <summary>
        /// PartitionId comes from the parent panel, not from entityId. StatusId combines the
        /// parent's EntityId with this partition's id: a panel with EntityId 12 and partition 3
        /// give "12::AlarmPartition::3". A null parent throws when PartitionId is read.
        /// </summary>
        public AlarmPartitionStatusEntity(Guid tenantId, int entityId, string entityType, AlarmPanelStatusEntity parent, ITimeProvider timeProvider, IDeviceFeatureCache featureCache)
#pragma warning restore CS0618 // Type or member is obsolete
            : base(timeProvider, featureCache, null)
        {

            TenantId = tenantId;
            PartitionId = parent.PartitionId;
            EntityId = entityId;
            EntityType = entityType;
            Parent = parent;
            StatusId = $"{parent.EntityId}::AlarmPartition::{entityId}";
        }

        #endregion

        /// <summary>
        /// Partitions are leaves: this always throws NotSupportedException, so only a panel record
        /// creates children.
        /// </summary>
        public override IStatusEntity GetOrAddChild(IStatusTracker statusTracker, StatusEntityCategory entityCategory, int entityId, string entityType = null)
        {
            throw new NotSupportedException();
        }
    }
}
