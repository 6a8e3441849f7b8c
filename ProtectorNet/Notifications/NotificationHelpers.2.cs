/*
 * Builds stored notification records through a fluent builder. A static factory opens a context
 * holding customer, partition and both timestamps, and chained calls add state text, a message, an
 * expiry, a camera reference and ids of related entities. Finalize then copies all of it into a
 * new StoredNotification. Related entities live in one dictionary keyed by entity type, so each
 * kind holds at most one id, and Finalize creates a child association only for the kinds present.
 * Every With, Add and Set call changes this same instance and returns it, so only calls made
 * before Finalize show up in its result.
 */
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Notifications
{
    /// <summary>
    /// Entry points for the builder; each call returns a new, independent context.
    /// </summary>
    public static class NotificationHelpers
    {
        public static CreateNotificationContext CreateNotification(int customerId, int partitionId, DateTime utcTime, DateTime localTime, string stateType)
        {
            return new CreateNotificationContext(customerId, partitionId, utcTime, localTime, stateType);
        }
        /// <summary>
        /// Without a state type the context's StateType stays null unless WithStateType is called
        /// before Finalize.
        /// </summary>
        public static CreateNotificationContext CreateNotification(int customerId, int partitionId, DateTime utcTime, DateTime localTime)
        {
            return new CreateNotificationContext(customerId, partitionId, utcTime, localTime);
        }
    }
    /// <summary>
    /// Mutable builder; nothing is persisted here, Finalize only produces an in-memory notification
    /// object.
    /// </summary>
    public class CreateNotificationContext
    {
        public CreateNotificationContext(int customerId, int partitionId, DateTime utcTime, DateTime localTime, string stateType)
        {
            CustomerId = customerId;
            PartitionId = partitionId;
            UtcTime = utcTime;
            LocalTime = localTime;
            StateType = stateType;
            // Starting from the empty string lets WithStateVal tell the first appended value from
            // later ones, which need a colon separator.
            StateValue = string.Empty;
            // Created here so every Add method can write to it without a null check.
            Relationships = new();
        }
        /// <summary>
        /// Same as the other constructor except StateType is left null.
        /// </summary>
        public CreateNotificationContext(int customerId, int partitionId, DateTime utcTime, DateTime localTime)
        {
            CustomerId = customerId;
            PartitionId = partitionId;
            UtcTime = utcTime;
            LocalTime = localTime;
            StateValue = string.Empty;
            Relationships = new();
        }
        public int CustomerId { get; }
        public int PartitionId { get; }
        public DateTime UtcTime { get; }
        public DateTime LocalTime { get; }
        /// <summary>
        /// Null unless SetExpiry is called, in which case Finalize copies it into ExpiresOn.
        /// </summary>
        public DateTime? Expiry { get; private set; }
        public string StateType { get; private set; }
        public string StateValue { get; private set; }
        public string Message { get; private set; }
        public string ?CameraTime { get; private set; }
        public string? CameraId { get; private set; }
        /// <summary>
        /// Maps an entity type to one id; Dictionary.Add throws ArgumentException when a kind is
        /// added twice, e.g. calling AddDoor for two doors on one context.
        /// </summary>
        public Dictionary<Type, int> Relationships { get; }
        public CreateNotificationContext WithStateType(string stateType)
        {
            StateType = stateType;
            return this;
        }
        /// <summary>
        /// Appends each value's ToString in upper case, joined with colons, to whatever is already
        /// stored. For example WithStateVal("open", 3) on a fresh context gives "OPEN:3", and a
        /// later WithStateVal("x") makes it "OPEN:3:X". A null element in vals throws
        /// NullReferenceException at ToString; a null or empty array leaves the value unchanged.
        /// </summary>
        public CreateNotificationContext WithStateVal(params object[] vals)
        {
            if (vals is not null && vals.Length != 0)
            {
                foreach (var val in vals)
                {
                    StateValue += (StateValue == string.Empty ? "" : ":") + val.ToString()!.ToUpper();
                }
            }

            return this;
        }
        /// <summary>
        /// A null door is ignored and leaves no relationship; this null-skip pattern repeats in the
        /// other single-entity Add methods.
        /// </summary>
        public CreateNotificationContext AddDoor(DoorBase door)
        {
            if (door is not null)
                Relationships.Add(typeof(ProtectorNet.Db.DoorBase), door.Id);

            return this;
        }
        public CreateNotificationContext AddArea(Db.Area area)
        {
            if (area is not null)
                Relationships.Add(typeof(ProtectorNet.Db.Area), area.Id);

            return this;
        }
        /// <summary>
        /// Stored under the Db.ActionPlan key, the same key used by AddIActionPlan, so combining
        /// any two of these action plan methods on one context throws on the duplicate key.
        /// </summary>
        public CreateNotificationContext AddActionPlan(ACE.Abstract.IActionPlan? actionPlan)
        {
            if (actionPlan is not null)
                Relationships.Add(typeof(ProtectorNet.Db.ActionPlan), actionPlan.Id);

            return this;
        }
        /// <summary>
        /// Records the id directly with no null or range check.
        /// </summary>
        public CreateNotificationContext AddActionPlan(int id, string name)
        {
            Relationships.Add(typeof(ProtectorNet.Db.ActionPlan), id);
            return this;
        }      
        public CreateNotificationContext AddPanel(HardwarePanel panel)
        {
            if (panel is not null)
                Relationships.Add(typeof(ProtectorNet.Db.HardwarePanel), panel.Id);

            return this;
        }
        public CreateNotificationContext AddElevator(Elevator elevator)
        {
            if (elevator is not null)
                Relationships.Add(typeof(ProtectorNet.Db.Elevator), elevator.Id);

            return this;
        }
        /// <summary>
        /// The floor is recorded only when an elevator is given, and the elevator key is taken too,
        /// so calling AddElevator as well on the same context throws on the duplicate key.
        /// </summary>
        public CreateNotificationContext AddFloor(Elevator elevator, Floor floor)
        {
            if (elevator is not null)
            {
                Relationships.Add(typeof(ProtectorNet.Db.Elevator), elevator.Id);

                if (floor is not null)
                    Relationships.Add(typeof(ProtectorNet.Db.Floor), floor.Id);
            }
            
            return this;
        }
        /// <summary>
        /// The camera is kept in CameraId and CameraTime rather than in Relationships; camera is
        /// dereferenced without a null check. A camera with DeviceType "CAM" and DeviceId 12 yields
        /// "CAM::12".
        /// </summary>
        public CreateNotificationContext AddCamera(Database.SQL.ICameraDeviceReturn camera, string cameraTime)
        {
            CameraId = camera.DeviceType + "::" + camera.DeviceId.ToString();
            CameraTime = cameraTime;
            return this;
        }
        public CreateNotificationContext AddInput(PanelInputConfiguration input)
        {
            if (input is not null)
                Relationships.Add(typeof(ProtectorNet.Db.PanelInputConfiguration), input.Id);

            return this;
        }
        public CreateNotificationContext AddOutput(PanelRelayConfiguration output)
        {
            if (output is not null)
                Relationships.Add(typeof(ProtectorNet.Db.PanelRelayConfiguration), output.Id);

            return this;
        }
        public CreateNotificationContext AddIActionPlan(ActionPlan? actionPlan)
        {
            if (actionPlan is not null)
                Relationships.Add(typeof(ProtectorNet.Db.ActionPlan), actionPlan.Id);

            return this;
        }
        public CreateNotificationContext AddIActionPlan(int id, string name)
        {
            Relationships.Add(typeof(ProtectorNet.Db.ActionPlan), id);
            return this;
        }
        public CreateNotificationContext AddUser(User user)
        {
            if (user is not null)
                Relationships.Add(typeof(ProtectorNet.Db.User), user.Id);

            return this;
        }
        public CreateNotificationContext AddReader(Reader reader)
        {
            if (reader is not null)
                Relationships.Add(typeof(ProtectorNet.Db.Reader), reader.Id);

            return this;
        }
        /// <summary>
        /// The card is recorded only alongside a non-null user; combining this with the
        /// single-argument AddUser throws on the duplicate User key.
        /// </summary>
        public CreateNotificationContext AddUser(User user, Card card)
        {
            if (user is not null)
            {
                Relationships.Add(typeof(ProtectorNet.Db.User), user.Id);

                if (card is not null)
                    Relationships.Add(typeof(ProtectorNet.Db.Card), card.Id);
            }

            return this;
        }
        /// <summary>
        /// A null message stays null and an empty one stays empty; both are skipped by Finalize.
        /// </summary>
        public CreateNotificationContext AddMessage(string message)
        {
            Message = message;

            //enforce a 1024 length
            if (!string.IsNullOrEmpty(Message) && Message.Length > 1024)
                Message = Message.Substring(0, 1024);

            return this;
        }
        /// <summary>
        /// The expiry is measured from the notification's UtcTime, not from the current clock:
        /// UtcTime 10:00 plus a 30-minute span gives 10:30. A negative span produces an expiry
        /// before UtcTime.
        /// </summary>
        public CreateNotificationContext SetExpiry(TimeSpan expiryTime)
        {
            Expiry = UtcTime.Add(expiryTime);

            return this;
        }
        public CreateNotificationContext AddAlarmPanel(Db.Alarm.AlarmPanel panel)
        {
            if(panel is not null)
            {
                Relationships.Add(typeof(ProtectorNet.Db.Alarm.AlarmPanel), panel.Id);
            }
            return this;
        }
        public CreateNotificationContext AddAlarmPartition(Db.Alarm.AlarmPartition partition)
        {
            if (partition is not null)
            {
                Relationships.Add(typeof(ProtectorNet.Db.Alarm.AlarmPartition), partition.Id);
            }
            return this;
        }
        public CreateNotificationContext AddAlarmZone(Db.Alarm.AlarmZone zone)
        {
            if (zone is not null)
            {
                Relationships.Add(typeof(ProtectorNet.Db.Alarm.AlarmZone), zone.Id);
            }
            return this;
        }
        /// <summary>
        /// Looks up by exact typeof(T), so T must be the same type used as the key in the matching
        /// Add call; returns null when that kind was never added.
        /// </summary>
        private int? ItemOrDefault<T>()
        {
            return Relationships.ContainsKey(typeof(T)) ? Relationships[typeof(T)] : null;
        }
        /// <summary>
        /// Each getter reads one entity kind from Relationships through ItemOrDefault, and Finalize
        /// uses them to decide which child associations to create.
        /// </summary>
        public int? GetRelatedDoorId()
        {
            return ItemOrDefault<DoorBase>();
        }
        public int? GetRelatedInputId()
        {
            return ItemOrDefault<PanelInputConfiguration>();
        }
        public int? GetRelatedOutputId()
        {
            return ItemOrDefault<PanelRelayConfiguration>();
        }
        public int? GetRelatedReaderId()
        {
            return ItemOrDefault<Reader>();
        }
        public int? GetRelatedFloorId()
        {
            return ItemOrDefault<Floor>();
        }
        public int? GetRelatedElevatorId()
        {
            return ItemOrDefault<Elevator>();
        }
        public int? GetRelatedPanelId()
        {
            return ItemOrDefault<HardwarePanel>();
        }
        public int? GetRelatedUserId()
        {
            return ItemOrDefault<User>();
        }
        public int? GetRelatedCardId()
        {
            return ItemOrDefault<Card>();
        }
        public int? GetRelatedIActionPlanId()
        {
            return ItemOrDefault<ActionPlan>();
        }
        public int? GetRelatedAreaId()
        {
            return ItemOrDefault<Area>();
        }
        public int? GetRelatedAlarmPanelId()
        {
            return ItemOrDefault<Db.Alarm.AlarmPanel>();
        }
        public int? GetRelatedAlarmPartitionId()
        {
            return ItemOrDefault<Db.Alarm.AlarmPartition>();
        }
        public int? GetRelatedAlarmZoneId()
        {
            return ItemOrDefault<Db.Alarm.AlarmZone>();
        }
        /// <summary>
        /// Every call builds a fresh StoredNotification from the current state, so calling it twice
        /// gives two separate objects and the context stays usable. RequiresAck is always set to
        /// false here.
        /// </summary>
        public IProcessableNotification Finalize()
        {
            StoredNotification not = new()
            {
                UtcTime = UtcTime,
                LocalTime = LocalTime,
                ExpiresOn = Expiry,
                CustomerId = CustomerId,
                PartitionId = PartitionId,
                RequiresAck = false,
                StateType = StateType,
                StateVal = StateValue
            };

            // The camera association exists only after AddCamera; CameraTime is copied as given
            // and may be null.
            if (CameraId is not null)
                not.CameraNotificationAssociation = new()
                {
                    CameraAssociationDevice = CameraId,
                    CameraAssociationTime = CameraTime
                };

            // Each related id found below becomes its own child association object; kinds never
            // added leave the matching property unset.
            var elvId = GetRelatedElevatorId();
            if (elvId.HasValue)
                not.ElevatorNotification = new()
                {
                    ElevatorId = elvId.Value
                };
            var fId = GetRelatedFloorId();
            if (fId.HasValue)
                not.FloorNotification = new()
                {
                    FloorId = fId.Value
                };
            var dId = GetRelatedDoorId();
            if (dId.HasValue)
                not.DoorNotification = new()
                {
                    DoorId = dId.Value
                };
            var uId = GetRelatedUserId();
            if (uId.HasValue)
                not.UserNotification = new()
                {
                    UserId = uId.Value
                };
            var cId = GetRelatedCardId();
            if (cId.HasValue)
                not.CardNotification = new()
                {
                    CardId = cId.Value
                };
            var iId = GetRelatedInputId();
            if (iId.HasValue)
                not.InputNotification = new()
                {
                    InputId = iId.Value
                };
            var oId = GetRelatedOutputId();
            if (oId.HasValue)
                not.OutputNotification = new()
                {
                    OutputId = oId.Value
                };
            var rId = GetRelatedReaderId();
            if (rId.HasValue)
                not.ReaderNotification = new()
                {
                    ReaderId = rId.Value
                };
            var pId = GetRelatedPanelId();
            if (pId.HasValue)
                not.PanelNotification = new()
                {
                    PanelId = pId.Value
                };
            var apId = GetRelatedIActionPlanId();
            if (apId.HasValue)
                not.ActionPlanNotification = new()
                {
                    ActionPlanId = apId.Value
                };
            var arId = GetRelatedAreaId();
            if (arId.HasValue)
                not.AreaNotification = new()
                {
                    AreaId = arId.Value
                };
            // Uses the message as already truncated by AddMessage, so at most 1024 characters
            // reach the association.
            if (!string.IsNullOrEmpty(Message))
            {
                not.MessageNotification = new()
                {
                    Message = Message
                };
            }


            // The alarm panel, partition and zone associations follow the same present-only rule
            // as the entities above.
            var alarmPanelId = GetRelatedAlarmPanelId();
            if (alarmPanelId.HasValue)
                not.AlarmPanelNotification = new()
                {
                    AlarmPanelId = alarmPanelId.Value
                };

            var alarmPartitionId = GetRelatedAlarmPartitionId();
            if (alarmPartitionId.HasValue)
                not.AlarmPartitionNotification = new()
                {
                    AlarmPartitionId = alarmPartitionId.Value
                };

            var alarmZoneId = GetRelatedAlarmZoneId();
            if (alarmZoneId.HasValue)
                not.AlarmZoneNotification = new()
                {
                    AlarmZoneId = alarmZoneId.Value
                };


            // Returned through the IProcessableNotification interface that StoredNotification
            // implements.
            return not;
        }
    }
}
