/*
 * Reader event data on DeviceTriggerBase, with the device type set to Reader, describing where a
 * read happened and whom it identified. One constructor fills door fields from a DoorBase, the
 * other fills elevator fields from an Elevator. Both copy the optional user and card details, and
 * the nullable user and card fields stay null when those are absent.
 */
using System;
using ProtectorNet.ACE.Abstract;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Triggers
{
    public class ReaderTrigger : DeviceTriggerBase
    {
        /// <summary>
        /// Here ElevatorId stays 0 and ElevatorName null. A literal null for the door is ambiguous
        /// with the elevator overload, so such a call needs a typed argument or a cast.
        /// </summary>
        public ReaderTrigger(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName,
            ReaderTriggers triggerType, DateTime occuredOn, DoorBase door, User user = null,
            Card card = null) : base(panelSession, deviceId, deviceIndex, deviceName, occuredOn)
        {
            DeviceType = ACETriggerType.Reader;
            TriggerType = triggerType;
            if (door != null)
            {
                DoorId = door.Id;
                // A door without an index on the panel gets -1 because the int property cannot
                // hold null; for example, IndexOnPanel null gives DoorIndex -1.
                DoorIndex = door.IndexOnPanel.HasValue ? door.IndexOnPanel.Value : -1;
                DoorName = door.Name;
            }

            if (user != null)
            {
                UserFirstName = user.FirstName;
                UserLastName = user.LastName;
                UserId = user.Id;
            }

            if (card != null)
            {
                UserCardId = card.Id;
                UserCardNumber = card.UnsignedCardNumber;
                UserSiteCode = card.SiteCode;
                UserCardName = card.Name;
            }
        }

        /// <summary>
        /// Here DoorId and DoorIndex stay 0 and DoorName null, so a DoorIndex of 0 does not by
        /// itself mean a door at index 0.
        /// </summary>
        public ReaderTrigger(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName,
            ReaderTriggers triggerType, DateTime occuredOn, Elevator elevator, User user = null,
            Card card = null) : base(panelSession, deviceId, deviceIndex, deviceName, occuredOn)
        {
            DeviceType = ACETriggerType.Reader;
            TriggerType = triggerType;
            if (elevator != null)
            {
                ElevatorId = elevator.Id;
                ElevatorName = elevator.Name;
            }

            if (user != null)
            {
                UserFirstName = user.FirstName;
                UserLastName = user.LastName;
                UserId = user.Id;
            }

            if (card != null)
            {
                UserCardId = card.Id;
                UserCardNumber = card.UnsignedCardNumber;
                UserSiteCode = card.SiteCode;
                UserCardName = card.Name;
            }
        }

        public ReaderTriggers TriggerType { get; set; }
        public string UserFirstName { get; set; }
        public string UserLastName { get; set; }
        public int? UserId { get; set; }
        public uint? UserCardNumber { get; set; }
        public int? UserSiteCode { get; set; }
        public int? UserCardId { get; set; }
        public string UserCardName { get; set; }
        public int DoorId { get; set; }
        public int DoorIndex { get; set; }
        public string DoorName { get; set; }
        public int ElevatorId { get; set; }
        public string ElevatorName { get; set; }
        public int? CameraDeviceId { get; set; }
        public string CameraDeviceType { get; set; }
        public string CameraTime { get; set; }
    }
}
