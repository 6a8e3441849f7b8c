/*
 * Shape of one event report entry: timestamps, acknowledgment and state text, an optional unique
 * id, the customer and partition it falls under, and a set of optional related actors. Each actor
 * is stored as a nullable id beside its name fields, so an entry can name any subset of actors.
 * Eighteen optional motion values, MotionY0 to MotionY17, sit at the end as separate properties
 * rather than an array. Last come the DeletedOn times of the partition and of each actor, null while
 * it is not deleted.
 */
using ProtectorNet.CommonActors;
using System;

namespace ProtectorNet.Db
{
    public interface IReportEntry
    {
        long Id { get; set; }
        /// <summary>
        /// UtcTime and LocalTime are set independently, and the interface does nothing to tie them
        /// together; UtcDate has no setter, so its value comes from the implementing class.
        /// </summary>
        DateTime UtcTime { get; set; }
        DateTime LocalTime { get; set; }
        /// <summary>
        /// ExpiresOn may be null, but StoredOn is a non-nullable DateTime and always holds a value.
        /// </summary>
        DateTime? ExpiresOn { get; set; }
        DateTime StoredOn { get; set; }

        bool RequiresAck { get; set; }

        string StateType { get; set; }
        string StateVal { get; set; }
        DateTime UtcDate { get; }

        Guid? UniqueId { get; set; }

        // relational
        int CustomerId { get; set; }
        /// <summary>
        /// CustomerId and PartitionId are non-nullable, so every entry sits under exactly one
        /// customer and one partition, unlike the optional actor ids that follow.
        /// </summary>
        int PartitionId { get; set; }

        int? ActionPlanId { get; set; }
        string ActionPlanName { get; set; }

        int? AdministratorId { get; set; }
        string AdministratorFirstName { get; set; }
        string AdministratorLastName { get; set; }

        int? AlarmPanelId { get; set; }
        string AlarmPanelName { get; set; }

        int? AlarmPartitionId { get; set; }
        string AlarmPartitionName { get; set; }

        int? AlarmZoneId { get; set; }
        string AlarmZoneName { get; set; }

        int? ApartmentId { get; set; }
        string ApartmentName { get; set; }

        int? AreaId { get; set; }
        string AreaName { get; set; }

        int? CameraId { get; set; }
        string CameraName { get; set; }
        /// <summary>
        /// Camera references carry two extra fields: an association device string and a nullable
        /// snapshot flag with three states.
        /// </summary>
        string CameraAssociationDevice { get; set; }
        bool? CameraHasSnapshot { get; set; }

        int? CameraProfileId { get; set; }
        string CameraProfileName { get; set; }

        int? CameraIntegratorId { get; set; }
        string CameraIntegratorName { get; set; }

        int? CardId { get; set; }
        string CardName { get; set; }
        /// <summary>
        /// Card references also carry the credential type, site code and number, each nullable like
        /// the card id.
        /// </summary>
        CredentialType? CredentialType { get; set; }
        int? CardSiteCode { get; set; }
        int? CardNumber { get; set; }

        int? DoorId { get; set; }
        string DoorName { get; set; }

        int? ElevatorId { get; set; }
        string ElevatorName { get; set; }

        int? FloorId { get; set; }
        string FloorName { get; set; }

        int? InputId { get; set; }
        string InputName { get; set; }

        int? IntercomId { get; set; }
        string IntercomName { get; set; }

        string Message { get; set; }

        int? OutputId { get; set; }
        string OutputName { get; set; }

        int? PanelId { get; set; }
        string PanelName { get; set; }

        int? ReaderId { get; set; }
        string ReaderName { get; set; }

        int? RecordingStorageId { get; set; }
        string RecordingStorageName { get; set; }

        int? UserId { get; set; }
        string UserFirstName { get; set; }
        string UserLastName { get; set; }

        // Motion Data
        long? MotionY0 { get; set; }
        long? MotionY1 { get; set; }
        long? MotionY2 { get; set; }
        long? MotionY3 { get; set; }
        long? MotionY4 { get; set; }
        long? MotionY5 { get; set; }
        long? MotionY6 { get; set; }
        long? MotionY7 { get; set; }
        long? MotionY8 { get; set; }
        long? MotionY9 { get; set; }
        long? MotionY10 { get; set; }
        long? MotionY11 { get; set; }
        long? MotionY12 { get; set; }
        long? MotionY13 { get; set; }
        long? MotionY14 { get; set; }
        long? MotionY15 { get; set; }
        long? MotionY16 { get; set; }
        long? MotionY17 { get; set; }

        DateTime? PartitionDeletedOn { get; set; }
        DateTime? ActionPlanDeletedOn { get; set; }
        DateTime? AdministratorDeletedOn { get; set; }
        DateTime? AlarmPartitionDeletedOn { get; set; }
        DateTime? AlarmZoneDeletedOn { get; set; }
        DateTime? ApartmentDeletedOn { get; set; }
        DateTime? AreaDeletedOn { get; set; }
        DateTime? CardDeletedOn { get; set; }
        DateTime? DoorDeletedOn { get; set; }
        DateTime? ElevatorDeletedOn { get; set; }
        DateTime? FloorDeletedOn { get; set; }
        DateTime? IntercomDeletedOn { get; set; }
        DateTime? PanelDeletedOn { get; set; }
        DateTime? ReaderDeletedOn { get; set; }
        DateTime? UserDeletedOn { get; set; }
    }
}
