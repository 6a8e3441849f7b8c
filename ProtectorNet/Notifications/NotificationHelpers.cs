/*
 * Collects the facts for one alert in a mutable builder and turns them into a StoredNotification
 * entity. The static NotificationHelpers only start a CreateNotificationContext. Callers then
 * chain With/Add/Set calls that record the state, a message, an expiry, a camera reference, a call
 * id and at most one id per related entity kind. Finalize then reads that shared state and builds
 * the entity with one child record per recorded item. Nothing is written to a database here; the
 * built object is returned to the caller.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.Alarm;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Db.VMS;
using System;
using System.Collections.Generic;
using CameraProfile = ProtectorNet.Db.CameraProfile;

namespace ProtectorNet.Notifications
{
    /// <summary>
    /// Entry points that only forward to the matching CreateNotificationContext constructor, so a
    /// chain can start with NotificationHelpers.CreateNotification(...) and continue with the
    /// fluent calls.
    /// </summary>
    public static class NotificationHelpers
    {
        /// <summary>
        /// The state type is set at once; StateValue still starts empty and is built with
        /// WithStateVal.
        /// </summary>
        public static CreateNotificationContext CreateNotification(int customerId, int partitionId, System.DateTime utcTime, System.DateTime localTime, string stateType)
        {
            return new CreateNotificationContext(customerId, partitionId, utcTime, localTime, stateType);
        }

        /// <summary>
        /// Leaves StateType null, so the caller is expected to supply it later through
        /// WithStateType if one is wanted.
        /// </summary>
        public static CreateNotificationContext CreateNotification(int customerId, int partitionId, System.DateTime utcTime, System.DateTime localTime)
        {
            return new CreateNotificationContext(customerId, partitionId, utcTime, localTime);
        }
    }

    /// <summary>
    /// A fluent builder: every With/Add/Set method changes this instance and returns it, so calls
    /// can be chained and end with Finalize. It is not thread safe and keeps all its state in the
    /// properties below.
    /// </summary>
    public class CreateNotificationContext
    {
        public CreateNotificationContext(int customerId, int partitionId, System.DateTime utcTime, System.DateTime localTime, string stateType)
        {
            this.CustomerId = customerId;
            this.PartitionId = partitionId;
            this.UtcTime = utcTime;
            this.LocalTime = localTime;
            this.StateType = stateType;
            // StateValue must start as the empty string, not null, because WithStateVal uses the
            // empty string to decide whether a ':' separator is needed.
            this.StateValue = string.Empty;
            // Keyed by entity type, so each kind of related entity can hold only one id per
            // notification.
            this.Relationships = new Dictionary<System.Type, int>();
           
        }

        /// <summary>
        /// Same setup as the other constructor except StateType, which stays null here.
        /// </summary>
        public CreateNotificationContext(int customerId, int partitionId, System.DateTime utcTime, System.DateTime localTime)
        {
            this.CustomerId = customerId;
            this.PartitionId = partitionId;
            this.UtcTime = utcTime;
            this.LocalTime = localTime;
            this.StateValue = string.Empty;
            this.Relationships = new Dictionary<System.Type, int>();
        }

        public int CustomerId { get; set; }
        public int PartitionId { get; set; }
        public System.DateTime UtcTime { get; set; }
        public System.DateTime LocalTime { get; set; }
        /// <summary>
        /// Stays null unless SetExpiry is called; Finalize copies it to ExpiresOn as is.
        /// </summary>
        public System.DateTime? Expiry { get; private set; }


        public string? StateType { get; private set; }



        /// <summary>
        /// A colon-joined upper-case list built up by WithStateVal, stored as StateVal on the
        /// notification.
        /// </summary>
        public string StateValue { get; private set; }
        public string? Message { get; private set; }
        /// <summary>
        /// CameraTime and CameraId are set together by the AddCamera(ICameraDeviceReturn, string)
        /// and AddCameraForCamera overloads. They are separate from the Camera entry in
        /// Relationships and stay null until one of those calls is made.
        /// </summary>
        public string CameraTime { get; private set; }
        public string CameraId { get; private set; }

        /// <summary>
        /// Filled by the Add methods and read back through ItemOrDefault; Dictionary.Add throws
        /// ArgumentException when the same type is added twice.
        /// </summary>
        public Dictionary<System.Type, int> Relationships { get; }

        public System.Guid? CallId { get; set; }

        /// <summary>
        /// Overwrites any state type given to the constructor; the last call wins.
        /// </summary>
        public CreateNotificationContext WithStateType(string stateType)
        {
            this.StateType = stateType;
            return this;
        }

        /// <summary>
        /// Appends each value's upper-case text, joined by ':'. For example, WithStateVal("open",
        /// 3) on an empty StateValue gives "OPEN:3", and a later WithStateVal("x") turns it into
        /// "OPEN:3:X". A null or empty array leaves StateValue unchanged.
        /// </summary>
        public CreateNotificationContext WithStateVal(params object[] vals)
        {
            if (vals != null && vals.Length > 0)
            {
                foreach (var val in vals)
                {
                    // The separator is added only when something is already there, so the result
                    // never starts with ':'.
                    StateValue = StateValue + (StateValue == string.Empty ? "" : ":") + val.ToString().ToUpper();
                }
            }

            return this;
        } 

        /// <summary>
        /// Like most object overloads below, a null argument is ignored and nothing is recorded.
        /// </summary>
        public CreateNotificationContext AddDoor(DoorBase? door)
        {
            if (door != null)
                Relationships.Add(typeof(DoorBase), door.Id);
            return this;
        }

        public CreateNotificationContext AddArea(Area? area)
        {
            if (area != null)
                Relationships.Add(typeof(Area), area.Id);
            return this;
        }

        /// <summary>
        /// Stores the plan's Id under the ActionPlan key, the same key GetRelatedIActionPlanId
        /// reads in Finalize.
        /// </summary>
        public CreateNotificationContext AddActionPlan(ProtectorNet.ACE.Abstract.IActionPlan? actionPlan)
        {
            if (actionPlan != null)
                Relationships.Add(typeof(ActionPlan), actionPlan.Id);
            return this;
        }

        /// <summary>
        /// Records the id with no null check; a second action plan id on the same context throws
        /// because the key already exists.
        /// </summary>
        public CreateNotificationContext AddActionPlan(int id, string name)
        {           
            this.Relationships.Add(typeof(ActionPlan), id);
            return this;
        }

        public CreateNotificationContext AddPanel(HardwarePanel? panel)
        {
            if (panel != null)
                Relationships.Add(typeof(HardwarePanel), panel.Id);
            return this;
        }

        public CreateNotificationContext AddElevator(Elevator? elevator)
        {
            if (elevator != null)
                Relationships.Add(typeof(Elevator), elevator.Id);
            return this;
        }

        /// <summary>
        /// Records the elevator and, only when an elevator is given, also the floor. A floor with a
        /// null elevator is dropped. Calling AddElevator and then AddFloor on one context adds the
        /// Elevator key twice and throws.
        /// </summary>
        public CreateNotificationContext AddFloor(Elevator? elevator, Floor? floor)
        {
            if (elevator != null)
            {
                Relationships.Add(typeof(Elevator), elevator.Id);
                if(floor != null)
                    Relationships.Add(typeof(Floor), floor.Id);
            }
            return this;
        }

        /// <summary>
        /// Builds a textual device reference instead of a Relationships entry, so it becomes a
        /// CameraNotificationAssociation in Finalize and not a CameraNotification.
        /// </summary>
        public CreateNotificationContext AddCamera(ProtectorNet.Database.SQL.ICameraDeviceReturn camera, string cameraTime)
        {
            // For example, DeviceType "Camera" and DeviceId 42 give "Camera::42". A second camera
            // call replaces the earlier reference rather than adding to it.
            this.CameraId = camera.DeviceType + "::" + camera.DeviceId;
            this.CameraTime = cameraTime;
            return this;
        }
        /// <summary>
        /// Same reference format with the device type fixed to "Camera", for example "Camera::7"
        /// for camera Id 7.
        /// </summary>
        public CreateNotificationContext AddCameraForCamera(Camera camera, string cameraTime)
        {
            this.CameraId = "Camera::" + camera.Id;
            this.CameraTime = cameraTime;
            return this;
        }
        public CreateNotificationContext AddInput(PanelInputConfiguration? input)
        {
            if (input != null)
                Relationships.Add(typeof(PanelInputConfiguration), input.Id);
            return this;
        }

        public CreateNotificationContext AddOutput(PanelRelayConfiguration? output)
        {
            if (output != null)
                Relationships.Add(typeof(PanelRelayConfiguration), output.Id);
            return this;
        }

        /// <summary>
        /// Records under the Db.ActionPlan key, which GetRelatedIActionPlanId then reads.
        /// </summary>
        public CreateNotificationContext AddIActionPlan(ActionPlan? actionPlan)
        {
            if (actionPlan != null)
                Relationships.Add(typeof(Db.ActionPlan), actionPlan.Id);
            return this;
        }

        public CreateNotificationContext AddIActionPlan(int id, string name)
        {            
            this.Relationships.Add(typeof(Db.ActionPlan), id);
            return this;
        }

        public CreateNotificationContext AddUser(User? user)
        {
            if (user != null)
                Relationships.Add(typeof(User), user.Id);
            return this;
        }

        public CreateNotificationContext AddReader(Reader? reader)
        {
            if (reader != null)
                Relationships.Add(typeof(Reader), reader.Id);
            return this;
        }

        /// <summary>
        /// The card is recorded only together with a user; a card passed with a null user is
        /// ignored. Using this after AddUser(User) on the same context throws on the duplicate User
        /// key.
        /// </summary>
        public CreateNotificationContext AddUser(User? user, Card? card)
        {
            if (user != null)
            {
                Relationships.Add(typeof(User), user.Id);
                if(card != null)
                    Relationships.Add(typeof(Card), card.Id);
            }
            return this;
        }


        /// <summary>
        /// Keeps at most the first 1024 characters; for example, a 1500-character message is cut to
        /// 1024. A null or empty message is stored as given, and Finalize then creates no message
        /// record.
        /// </summary>
        public CreateNotificationContext AddMessage(string message)
        {
            this.Message = message;
            if(!string.IsNullOrEmpty(this.Message) && this.Message.Length > 1024)
            {
                this.Message = this.Message.Substring(0, 1024);                
            }
            return this;
        }

        /// <summary>
        /// The expiry is fixed from UtcTime at the moment of the call, for example 10:00 UTC plus
        /// 30 minutes gives 10:30. Changing UtcTime later does not move it, so set UtcTime first.
        /// </summary>
        public CreateNotificationContext SetExpiry(TimeSpan expiryTime)
        {
            this.Expiry = UtcTime.Add(expiryTime);
            return this;
        }

        public CreateNotificationContext AddAlarmServer(AlarmServer? alarmServer)
        {
            if (alarmServer != null)
                Relationships.Add(typeof(AlarmServer), alarmServer.Id);
            return this;
        }
        /// <summary>
        /// Takes a raw id with no validation; the object overloads above skip null, while these int
        /// overloads always add.
        /// </summary>
        public CreateNotificationContext AddAlarmServer(int alarmServerId)
        {
            Relationships.Add(typeof(AlarmServer), alarmServerId);
            return this;
        }
        public CreateNotificationContext AddAlarmPanel(AlarmPanel? panel)
        {
            if (panel != null)
                Relationships.Add(typeof(AlarmPanel), panel.Id);
            return this;
        }

        public CreateNotificationContext AddAlarmPartition(AlarmPartition? partition)
        {
            if (partition != null)
                Relationships.Add(typeof(AlarmPartition), partition.Id);
            return this;
        }
        public CreateNotificationContext AddAlarmZone(AlarmZone? zone)
        {
            if (zone != null)
                Relationships.Add(typeof(AlarmZone), zone.Id);
            return this;
        }
        public CreateNotificationContext AddCamera(Camera? camera)
        {
            if (camera != null)
                Relationships.Add(typeof(Camera), camera.Id);
            return this;
        }
        /// <summary>
        /// Adds a Camera relationship, which Finalize turns into a CameraNotification; this is
        /// separate from the CameraId text set by the AddCamera overload that takes a device and a
        /// time.
        /// </summary>
        public CreateNotificationContext AddCamera(int cameraId)
        {            
            this.Relationships.Add(typeof(Camera), cameraId);
            return this;
        }
        public CreateNotificationContext AddCameraIntegrator(CameraIntegrator? integrator)
        {
            if (integrator != null)
                Relationships.Add(typeof(CameraIntegrator), integrator.Id);
            return this;
        }
        public CreateNotificationContext AddCameraIntegrator(int integratorId)
        {
            this.Relationships.Add(typeof(CameraIntegrator), integratorId);
            return this;
        }
        public CreateNotificationContext AddCameraProfile(CameraProfile? profile)
        {
            if (profile != null)
                Relationships.Add(typeof(CameraProfile), profile.Id);
            return this;
        }
        public CreateNotificationContext AddCameraProfile(int profileId)
        {            
            this.Relationships.Add(typeof(CameraProfile), profileId);
            return this;
        }
        public CreateNotificationContext AddRecordingStorage(RecordingStorage? storage)
        {
            if (storage != null)
                Relationships.Add(typeof(RecordingStorage), storage.Id);
            return this;
        }
        public CreateNotificationContext AddRecordingStorage(int storageId)
        {
            this.Relationships.Add(typeof(RecordingStorage), storageId);
            return this;
        }
        /// <summary>
        /// Intercom, apartment and administrator links exist only as id overloads, so callers pass
        /// the key directly.
        /// </summary>
        public CreateNotificationContext AddIntercom(int intercomId)
        {
            this.Relationships.Add(typeof(Intercom), intercomId);
            return this;
        }
        public CreateNotificationContext AddApartment(int apartmentId)
        {
            this.Relationships.Add(typeof(Apartment), apartmentId);
            return this;
        }
        public CreateNotificationContext AddAdministrator(int adminId)
        {
            this.Relationships.Add(typeof(Administrator), adminId);
            return this;
        }
        /// <summary>
        /// Sets CallId, which has a public setter, so the same value can also be assigned directly;
        /// the last assignment wins.
        /// </summary>
        public CreateNotificationContext AddCallLog(Guid callId)
        {
            this.CallId = callId;
            return this;
        }



        /// <summary>
        /// Returns the stored id for type T, or null when nothing of that type was added. Each
        /// GetRelated method below is a thin wrapper over this helper.
        /// </summary>
        private int? ItemOrDefault<T>()
        {
            return this.Relationships.ContainsKey(typeof(T)) == false ? default(int?) : this.Relationships[typeof(T)];
        }



        /// <summary>
        /// Each getter reads the key for one entity type; the lookup is by exact System.Type, so an
        /// id is found only under the type it was stored with.
        /// </summary>
        public int? GetRelatedDoorId() { return ItemOrDefault<DoorBase>(); }
        public int? GetRelatedInputId() { return ItemOrDefault<PanelInputConfiguration>(); }
        public int? GetRelatedOutputId() { return ItemOrDefault<PanelRelayConfiguration>(); }
        public int? GetRelatedReaderId() { return ItemOrDefault<Reader>(); }
        public int? GetRelatedFloorId() { return ItemOrDefault<Floor>(); }
        public int? GetRelatedElevatorId() { return ItemOrDefault<Elevator>(); }
        public int? GetRelatedPanelId() { return ItemOrDefault<HardwarePanel>(); }
        public int? GetRelatedUserId() { return ItemOrDefault<User>(); }
        public int? GetRelatedCardId() { return ItemOrDefault<Card>(); }
        public int? GetRelatedIActionPlanId() { return ItemOrDefault<ActionPlan>(); }
        public int? GetRelatedAreaId() { return ItemOrDefault<Area>(); }
        public int? GetRelatedAlarmPanelId() { return ItemOrDefault<AlarmPanel>(); }
        public int? GetReleatedAlarmServerId() { return ItemOrDefault<AlarmServer>(); }
        public int? GetRelatedAlarmPartitionId() { return ItemOrDefault<AlarmPartition>(); }
        public int? GetRelatedAlarmZoneId() { return ItemOrDefault<AlarmZone>(); }
        public int? GetRelatedCameraId() { return ItemOrDefault<Camera>(); }
        public int? GetRelatedCameraIntegratorId() { return ItemOrDefault<CameraIntegrator>(); }
        public int? GetRelatedCameraProfileId() { return ItemOrDefault<CameraProfile>(); }
        public int? GetRelatedRecordingStorageId() { return ItemOrDefault<RecordingStorage>(); }
        public int? GetRelatedIntercomId() { return ItemOrDefault<Intercom>(); }
        public int? GetRelatedApartmentId() { return ItemOrDefault<Apartment>(); }
        public int? GetRelatedAdministratorId() { return ItemOrDefault<Administrator>(); }

        /// <summary>
        /// Mirrors the CallId property so call lookups match the other GetRelated accessors.
        /// </summary>
        public System.Guid? GetRelatedCallId() { return this.CallId; }
        /// <summary>
        /// Copies the builder state into a new StoredNotification. For each recorded relationship
        /// it attaches one child notification record carrying that id, and it skips every item that
        /// was not recorded. Each call builds a fresh object from the current state, so the context
        /// can still be changed and finalized again.
        /// </summary>
        public IProcessableNotification Finalize()
        {
            // RequiresAck is always false here; the times, expiry, account, section and state
            // fields are copied unchanged.
            var newNot = new StoredNotification()
            {
                UtcTime = this.UtcTime,
                LocalTime = this.LocalTime,
                ExpiresOn = this.Expiry,
                CustomerId = this.CustomerId,
                PartitionId = this.PartitionId,
                RequiresAck = false,
                StateType = this.StateType,
                StateVal = this.StateValue
            };

            #region Inner Relationships

            // The camera association is created only after one of the camera-reference calls has
            // set CameraId.
            if (this.CameraId != null)
            {
                newNot.CameraNotificationAssociation = new CameraNotificationAssociation()
                {
                    CameraAssociationDevice = this.CameraId,
                    CameraAssociationTime = this.CameraTime
                };
            }

            {
                // Each braced block scopes its own v, so the same name can be reused for every
                // relationship kind without clashing.
                var v = GetRelatedElevatorId(); if (v != null)
                {
                    newNot.ElevatorNotification = new ElevatorNotification()
                    {
                        ElevatorId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedFloorId(); if (v != null)
                {
                    newNot.FloorNotification = new FloorNotification()
                    {
                        FloorId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedDoorId(); if (v != null)
                {
                    newNot.DoorNotification = new DoorNotification()
                    {
                        DoorId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedUserId(); if (v != null)
                {
                    newNot.UserNotification = new UserNotification()
                    {
                        UserId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedCardId(); if (v != null)
                {
                    newNot.CardNotification = new CardNotification()
                    {
                        CardId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedInputId(); if (v != null)
                {
                    newNot.InputNotification = new InputNotification()
                    {
                        InputId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedOutputId(); if (v != null)
                {
                    newNot.OutputNotification = new OutputNotification()
                    {
                        OutputId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedReaderId(); if (v != null)
                {
                    newNot.ReaderNotification = new ReaderNotification()
                    {
                        ReaderId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedPanelId(); if (v != null)
                {
                    newNot.PanelNotification = new PanelNotification()
                    {
                        PanelId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedIActionPlanId(); if (v != null)
                {
                    newNot.ActionPlanNotification = new ActionPlanNotification()
                    {
                        ActionPlanId = v.Value
                    };
                }
            }

            {
                var v = GetRelatedAreaId(); if (v != null)
                {
                    newNot.AreaNotification = new AreaNotification()
                    {
                        AreaId = v.Value
                    };
                }
            }
            {
                // Unlike the id checks, the message is skipped when it is empty as well as when it
                // is null.
                if (string.IsNullOrEmpty(this.Message) == false)
                {
                    newNot.MessageNotification = new MessageNotification()
                    {
                        Message = this.Message
                    };
                }
            }
            {
                var v = GetRelatedAlarmPanelId(); if (v != null)
                {
                    newNot.AlarmPanelNotification = new AlarmPanelNotification()
                    {
                        AlarmPanelId = v.Value
                    };
                }
            }
            {
                var v = GetReleatedAlarmServerId(); if (v != null)
                {
                    newNot.AlarmServerNotification = new AlarmServerNotification()
                    {
                        AlarmServerId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedAlarmPartitionId(); if (v != null)
                {
                    newNot.AlarmPartitionNotification = new AlarmPartitionNotification()
                    {
                        AlarmPartitionId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedAlarmZoneId(); if (v != null)
                {
                    newNot.AlarmZoneNotification = new AlarmZoneNotification()
                    {
                        AlarmZoneId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedCameraId(); if (v != null)
                {
                    newNot.CameraNotification = new CameraNotification()
                    {
                        CameraId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedCameraIntegratorId(); if (v != null)
                {
                    newNot.CameraIntegratorNotification = new CameraIntegratorNotification()
                    {
                        CameraIntegratorId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedCameraProfileId(); if (v != null)
                {
                    newNot.CameraProfileNotification = new CameraProfileNotification()
                    {
                        CameraProfileId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedRecordingStorageId(); if (v != null)
                {
                    newNot.RecordingStorageNotification = new RecordingStorageNotification()
                    {
                        RecordingStorageId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedIntercomId(); if (v != null)
                {
                    newNot.IntercomNotification = new IntercomNotification()
                    {
                        IntercomId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedApartmentId(); if (v != null)
                {
                    newNot.ApartmentNotification = new ApartmentNotification()
                    {
                        ApartmentId = v.Value
                    };
                }
            }
            {
                var v = GetRelatedAdministratorId(); if (v != null)
                {
                    newNot.AdministratorNotification = new AdministratorNotification()
                    {
                        AdministratorId = v.Value
                    };
                }
            }
            // The call record depends on CallId rather than on Relationships, because call ids are
            // Guids and the dictionary holds only int ids.
            if (this.CallId != null)
            {
                newNot.CallNotification = new()
                {
                    CallId = this.CallId.Value
                };
            }

            #endregion

            // Returned as IProcessableNotification; the caller decides whether and when to save
            // it.
            return newNot;
        }

    }
}
