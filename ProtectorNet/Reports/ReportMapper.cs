/*
 * Rebuilds a full stored notification object graph from one flat report row. The scalar columns
 * copy straight across. Each optional link, such as door, reader, card or user, is created only
 * when the row carries its key. It gets the row's Id as NotificationId, plus a new stub of the
 * related entity holding just the id and the name columns the row provides. Nothing here reads or
 * writes a database: every object is new and built in memory, so the result reflects only what the
 * row itself contained.
 */
using ProtectorNet.Db.Alarm;
using ProtectorNet.Db.Intercoms;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Static so that ToStoredNotification can be an extension method, callable as
    /// entry.ToStoredNotification() on any Db.IReportEntry.
    /// </summary>
    public static class ReportMapper
    {
        /// <summary>
        /// Returns a new graph on every call, so two calls on the same row share no instances. A
        /// null entry throws NullReferenceException at the first property read, since nothing
        /// checks it. Most stubs, such as Door or Reader, carry only Id and Name. Administrator and
        /// User carry first and last names instead, and Card also carries credential type, card
        /// number and site code. Their other properties keep defaults, so code reading the result
        /// should rely only on those fields.
        /// </summary>
        public static Db.StoredNotification ToStoredNotification(this Db.IReportEntry entry)
        {
            // Links keyed by a nullable id are built whenever the id is not null, so an id of 0
            // still creates one. The message and camera association links instead test
            // string.IsNullOrEmpty, so an empty string gives null. When CardId is set,
            // CredentialType, CardNumber and CardSiteCode must have values. When
            // CameraAssociationDevice is set, CameraHasSnapshot must have one, because .Value on
            // an empty nullable throws InvalidOperationException. Example: a row with DoorId 12
            // and ReaderId null yields a DoorNotification with DoorId 12 and a Door stub with Id
            // 12, while ReaderNotification is null.
            return new Db.StoredNotification()
            {
                Id = entry.Id,
                UtcTime = entry.UtcTime,
                LocalTime = entry.LocalTime,
                ExpiresOn = entry.ExpiresOn,
                StoredOn = entry.StoredOn,
                RequiresAck = entry.RequiresAck,
                StateType = entry.StateType,
                StateVal = entry.StateVal,
                CustomerId = entry.CustomerId,
                PartitionId = entry.PartitionId,
                UniqueId = entry.UniqueId,
                ActionPlanNotification = entry.ActionPlanId == null ? null : new Db.ActionPlanNotification()
                {
                    ActionPlanId = entry.ActionPlanId.Value,
                    NotificationId = entry.Id,
                    ActionPlan = new Db.ActionPlan()
                    {
                        Id = entry.ActionPlanId.Value,
                        Name = entry.ActionPlanName
                    }
                },
                AdministratorNotification = entry.AdministratorId == null ? null : new Db.AdministratorNotification()
                {
                    AdministratorId = entry.AdministratorId.Value,
                    NotificationId = entry.Id,
                    Administrator = new Db.Administrator()
                    {
                        Id = entry.AdministratorId.Value,
                        FirstName = entry.AdministratorFirstName,
                        LastName = entry.AdministratorLastName
                    }
                },
                AlarmPanelNotification = entry.AlarmPanelId == null ? null : new Db.AlarmPanelNotification()
                {
                    AlarmPanelId = entry.AlarmPanelId.Value,
                    NotificationId = entry.Id,
                    Panel = new Db.Alarm.AlarmPanel()
                    {
                        Id = entry.AlarmPanelId.Value,
                        Name = entry.AlarmPanelName,
                    }
                },
                AlarmPartitionNotification = entry.AlarmPartitionId == null ? null : new Db.AlarmPartitionNotification()
                {
                    AlarmPartitionId = entry.AlarmPartitionId.Value,
                    NotificationId = entry.Id,
                    Partition = new Db.Alarm.AlarmPartition()
                    {
                        Id = entry.AlarmPartitionId.Value,
                        Name = entry.AlarmPartitionName
                    }
                },
                AlarmZoneNotification = entry.AlarmZoneId == null ? null : new Db.AlarmZoneNotification()
                {
                    AlarmZoneId = entry.AlarmZoneId.Value,
                    NotificationId = entry.Id,
                    Zone = new Db.Alarm.AlarmZone()
                    {
                        Id = entry.AlarmZoneId.Value,
                        Name = entry.AlarmZoneName
                    }
                },
                ApartmentNotification = entry.ApartmentId == null ? null : new Db.ApartmentNotification()
                {
                    ApartmentId = entry.ApartmentId.Value,
                    NotificationId = entry.Id,
                    Apartment = new Db.Intercoms.Apartment()
                    {
                        Id = entry.ApartmentId.Value,
                        Name = entry.ApartmentName
                    }
                },
                AreaNotification = entry.AreaId == null ? null : new Db.AreaNotification()
                {
                    AreaId = entry.AreaId.Value,
                    NotificationId = entry.Id,
                    Area = new Db.Area()
                    {
                        Id = entry.AreaId.Value,
                        Name = entry.AreaName
                    }
                },
                CameraNotification = entry.CameraId == null ? null : new Db.CameraNotification()
                {
                    CameraId = entry.CameraId.Value,
                    NotificationId = entry.Id,
                    Camera = new Db.Camera()
                    {
                        Id = entry.CameraId.Value,
                        Name = entry.CameraName
                    }
                },
                CameraProfileNotification = entry.CameraProfileId == null ? null : new Db.CameraProfileNotification()
                {
                    CameraProfileId = entry.CameraProfileId.Value,
                    NotificationId = entry.Id,
                    CameraProfile = new Db.CameraProfile()
                    {
                        Id = entry.CameraProfileId.Value,
                        Name = entry.CameraProfileName
                    }
                },
                CameraIntegratorNotification = entry.CameraIntegratorId == null ? null : new Db.CameraIntegratorNotification()
                {
                    CameraIntegratorId = entry.CameraIntegratorId.Value,
                    NotificationId = entry.Id,
                    CameraIntegrator = new Db.CameraIntegrator()
                    {
                        Id = entry.CameraIntegratorId.Value,
                        Name = entry.CameraIntegratorName
                    }
                },
                CameraNotificationAssociation = string.IsNullOrEmpty(entry.CameraAssociationDevice) ? null : new Db.CameraNotificationAssociation()
                {
                    CameraAssociationDevice = entry.CameraAssociationDevice,
                    HasSnapshot = entry.CameraHasSnapshot.Value,
                    NotificationId = entry.Id,
                },
                CardNotification = entry.CardId == null ? null : new Db.CardNotification()
                {
                    CardId = entry.CardId.Value,
                    NotificationId = entry.Id,
                    Card = new Db.Card()
                    {
                        Id = entry.CardId.Value,
                        Name = entry.CardName,
                        CredentialType = entry.CredentialType.Value,
                        CardNumber = entry.CardNumber.Value,
                        SiteCode = entry.CardSiteCode.Value
                    }
                },
                DoorNotification = entry.DoorId == null ? null : new Db.DoorNotification()
                {
                    DoorId = entry.DoorId.Value,
                    NotificationId = entry.Id,
                    Door = new Db.Door()
                    {
                        Id = entry.DoorId.Value,
                        Name = entry.DoorName
                    }
                },
                ElevatorNotification = entry.ElevatorId == null ? null : new Db.ElevatorNotification()
                {
                    ElevatorId = entry.ElevatorId.Value,
                    NotificationId = entry.Id,
                    Elevator = new Db.Elevator()
                    {
                        Id = entry.ElevatorId.Value,
                        Name = entry.ElevatorName
                    }
                },
                FloorNotification = entry.FloorId == null ? null : new Db.FloorNotification()
                {
                    FloorId = entry.FloorId.Value,
                    NotificationId = entry.Id,
                    Floor = new Db.Floor()
                    {
                        Id = entry.FloorId.Value,
                        Name = entry.FloorName
                    }
                },
                InputNotification = entry.InputId == null ? null : new Db.InputNotification()
                {
                    InputId = entry.InputId.Value,
                    NotificationId = entry.Id,
                    Input = new Db.PanelInputConfiguration()
                    {
                        Id = entry.InputId.Value,
                        Name = entry.InputName
                    }
                },
                IntercomNotification = entry.IntercomId == null ? null : new Db.IntercomNotification()
                {
                    IntercomId = entry.IntercomId.Value,
                    NotificationId = entry.Id,
                    Intercom = new Db.Intercoms.Intercom()
                    {
                        Id = entry.IntercomId.Value,
                        Name = entry.IntercomName
                    }
                },
                MessageNotification = string.IsNullOrEmpty(entry.Message) ? null : new Db.MessageNotification()
                {
                    Message = entry.Message,
                    NotificationId = entry.Id,
                },
                OutputNotification = entry.OutputId == null ? null : new Db.OutputNotification()
                {
                    OutputId = entry.OutputId.Value,
                    NotificationId = entry.Id,
                    Output = new Db.PanelRelayConfiguration()
                    {
                        Id = entry.OutputId.Value,
                        Name = entry.OutputName
                    }
                },
                PanelNotification = entry.PanelId == null ? null : new Db.PanelNotification()
                {
                    PanelId = entry.PanelId.Value,
                    NotificationId = entry.Id,
                    Panel = new Db.HardwarePanel()
                    {
                        Id = entry.PanelId.Value,
                        Name = entry.PanelName
                    }
                },
                ReaderNotification = entry.ReaderId == null ? null : new Db.ReaderNotification()
                {
                    ReaderId = entry.ReaderId.Value,
                    NotificationId = entry.Id,
                    Reader = new Db.Reader()
                    {
                        Id = entry.ReaderId.Value,
                        Name = entry.ReaderName
                    }
                },
                RecordingStorageNotification = entry.RecordingStorageId == null ? null : new Db.RecordingStorageNotification()
                {
                    RecordingStorageId = entry.RecordingStorageId.Value,
                    NotificationId = entry.Id,
                    RecordingStorage = new Db.VMS.RecordingStorage()
                    {
                        Id = entry.RecordingStorageId.Value,
                        Name = entry.RecordingStorageName
                    }
                },
                UserNotification = entry.UserId == null ? null : new Db.UserNotification()
                {
                    UserId = entry.UserId.Value,
                    NotificationId = entry.Id,
                    User = new Db.User()
                    {
                        Id = entry.UserId.Value,
                        FirstName = entry.UserFirstName,
                        LastName = entry.UserLastName
                    }
                }
            };
        }
    }
}
