/*
 * Data shapes for buffered alarm events. A generic envelope tags a payload with tenant, panel,
 * customer, partition and integration identifiers, a message type and an event time. The payload
 * types cover partition triggers, zone triggers and partition state snapshots, and none of them
 * carries behaviour.
 */
namespace App.RENBELIXServer.EventBuffer
{
    /// <summary>
    /// T is the payload type carried in Message, and MessageType is stored beside it to identify
    /// the event kind.
    /// </summary>
    public class BufferEvent<T>
    {
        public Guid EventId { get; set; }
        public Guid TenantId { get; set; }
        public int AlarmPanelId { get; set; }
        public int CustomerId { get; set; }
        public int HCPartitionId { get; set; }
        public string IntegrationId { get; set; }
        public BufferEventType MessageType { get; set; }
        public DateTime EventTime { get; set; }
        public T Message { get;set; }
    }

    public class APPartitionTrigger
    {
        public string User { get; set; }
        public ProtectorNet.Alarm.Abstract.Enums.AlarmSource[] AlarmTypes { get; set; }
        public ProtectorNet.Alarm.Abstract.Triggers.AlarmPartitionTriggers TriggerType { get; set; }
        public int AlarmPartitionIndex { get; set; }
    }

    public class APZoneTrigger
    {
        public int ZoneIndex { get; set; }
        public ProtectorNet.Alarm.Abstract.Triggers.AlarmZoneTriggers Status { get; set; }
        public ProtectorNet.Alarm.Abstract.Enums.AlarmSource[] Sources { get; set; }
    }

    public class PartitionState
    {
        /// <summary>
        /// Holds string keys with string values for the partition at PartitionIndex.
        /// </summary>
        public Dictionary<string, string> States { get; set; }
        public uint PartitionIndex { get; set; }
    }
}
