/*
 * Describes one logged event as a flat row, used by the door, elevator, floor, input, output,
 * RENBELIXAlarm and action plan activity responses and extended by CameraAccessHistory. The names and
 * IDs of each involved device, the user, site and card are kept as they were when the event
 * happened. They sit beside the event's UTC and local times, its message, title and notification
 * key. Door, elevator, floor, panel, reader and user IDs are nullable and can be null. The input,
 * output, action plan, alarm and camera IDs are plain ints that read 0 when not set.
 */
using ProtectorNet.Database.SQL;
using ProtectorNet.Db.VMS;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Base Information about an Event
    /// </summary>
    public class AccessHistory
    {
        /// <summary>
        /// Event Description
        /// </summary>
        public string EventDescription { get; set; }
        /// <summary>
        /// Device with camera association
        /// </summary>
        public string CameraAssociationDevice { get; set; }
        /// <summary>
        /// Playback time on camera of Notification
        /// </summary>
        public string CameraAssociationTime { get; set; }
        /// <summary>
        /// NotificationHas Snapshot
        /// </summary>
        public bool HasSnapshot { get; set; }
        /// <summary>
        /// The card number associated with this event
        /// </summary>
        public string CardNumber { get; set; }
        /// <summary>
        /// The id of customer this user is assigned to
        /// </summary>
        public int CustomerId { get; set; }
        /// <summary>
        /// Door Id at the time of the event
        /// </summary>
        public int? DoorId { get; set; }
        /// <summary>
        /// Door Name at the time of the event
        /// </summary>
        public string Doorname { get; set; }
        /// <summary>
        /// Elevator Id at the time of the event
        /// </summary>
        public int? ElevatorId { get; set; }
        /// <summary>
        /// Elevator Name at the time of the event
        /// </summary>
        public string Elevatorname { get; set; }
        /// <summary>
        /// Partition Id at the time of the event.
        /// </summary>
        public int PartitionId { get; set; }
        /// <summary>
        /// Floor Id at the time of the event
        /// </summary>
        public int? FloorId { get; set; }
        /// <summary>
        /// Floor Name at the time of the event
        /// </summary>
        public string Floorname { get; set; }
        /// <summary>
        /// Id of Event Log
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// Local time event occurred
        /// </summary>
        public DateTime LocalTime { get; set; }
        /// <summary>
        /// Message text of the event, held apart from the brief Title and the EventDescription;
        /// null unless set.
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Notification Key
        /// </summary>
        public string NotificiationIdentifier { get; set; }
        /// <summary>
        /// The panel Id at the time of the event
        /// </summary>
        public int? PanelId { get; set; }
        /// <summary>
        /// The panel name at the time of the event
        /// </summary>
        public string PanelName { get; set; }
        /// <summary>
        /// Reader Id at the time of the event
        /// </summary>
        public int? ReaderId { get; set; }
        /// <summary>
        /// Reader Name at the time of the event
        /// </summary>
        public string ReaderName { get; set; }
        /// <summary>
        /// Site code at the time of the event
        /// </summary>
        public string SiteCode { get; set; }
        /// <summary>
        /// Site Name at the time of the event
        /// </summary>
        public string SiteName { get; set; }
        /// <summary>
        /// Brief description of notification
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// User Id at the time of the event
        /// </summary>
        public int? UserId { get; set; }
        /// <summary>
        /// User Name at the time of the event
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// UTC time event occurred
        /// </summary>
        public DateTime UtcTime { get; set; }
        /// <summary>
        /// Input Name at the time of the event
        /// </summary>
        public string InputName { get; set; }
        /// <summary>
        /// Input Id at the time of the event
        /// </summary>
        public int InputId { get; set; }
        /// <summary>
        /// Output Name at the time of the event
        /// </summary>
        public string OutputName { get; set; }
        /// <summary>
        /// OutputId Id at the time of the event
        /// </summary>
        public int OutputId { get; set; }
        /// <summary>
        /// Action Plan Name at the time of the event
        /// </summary>
        public string ActionPlanName { get; set; }
        /// <summary>
        /// Action Plan Id at the time of the event
        /// </summary>
        public int ActionPlanId { get; set; }
        /// <summary>
        /// AlarmPanel Id at the time of the event
        /// </summary>
        public int AlarmPanelId { get; set; }
        /// <summary>
        /// AlarmPanel Name at the time of the event
        /// </summary>
        public string AlarmPanelName { get; set; }
        /// <summary>
        /// AlarmPartition Name at the time of the event
        /// </summary>
        public string AlarmPartitionName { get; set; }
        /// <summary>
        /// AlarmPartitionId Id at the time of the event
        /// </summary>
        public int AlarmPartitionId { get; set; }
        /// <summary>
        /// AlarmZone Id at the time of the event
        /// </summary>
        public int AlarmZoneId { get; set; }
        /// <summary>
        /// AlarmZone Name at the time of the event
        /// </summary>
        public string AlarmZoneName { get; set; }

        /// <summary>
        /// Camera Id at the time of the event
        /// </summary>
        public int CameraId { get; set; }
        /// <summary>
        /// Camera Name at the time of the event
        /// </summary>
        public string CameraName { get; set; }
        /// <summary>
        /// Metadata Values
        /// </summary>
        public List<string> Metadata { get; set; }
        /// <summary>
        /// Comma delimited string of custom field values for this event.
        /// </summary>
        public string StateValues { get; set; }
        /// <summary>
        /// Unique ID of camera snapshot metadata.
        /// </summary>
        public Guid? UniqueId { get; set; }
        /// <summary>
        /// Custom field values as CustomFieldView objects, beside the comma delimited StateValues
        /// string and the Metadata list; null unless set. As an IEnumerable it may hold a deferred
        /// query that runs again on each enumeration, so materialize it before reading it more than
        /// once.
        /// </summary>
        public IEnumerable<CustomFieldView> CustomFields { get; set; }
    }
}
