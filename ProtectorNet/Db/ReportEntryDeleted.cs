/*
 * Holds one report log entry in the deleted store and implements IReportEntry, as ReportEntry
 * does. It keeps the same fixed set of ids, names, times and state fields. Each referenced object
 * is held as an id next to its name, so an entry can be read without joining to the object's
 * table.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db
{
  /// <summary>
  /// Its properties match ReportEntry one for one in name and type. This lets an entry be copied
  /// field by field between the two classes, so a property added to one should be added to the
  /// other.
  /// </summary>
  public class ReportEntryDeleted : IReportEntry
  {
    public long Id { get; set; }
    public DateTime UtcTime { get; set; }
    public DateTime LocalTime { get; set; }
    /// <summary>
    /// UtcDate has a private setter, so outside code cannot assign it. It can be set only from
    /// inside this class or by a materializer such as Entity Framework when a row is read.
    /// </summary>
    public DateTime UtcDate { get; private set; }
    public DateTime? ExpiresOn { get; set; }
    public DateTime StoredOn { get; set; }
    public bool RequiresAck { get; set; }
    public String StateType { get; set; }
    public String StateVal { get; set; }
    public Guid? UniqueId { get; set; }
    /// <summary>
    /// CustomerId and PartitionId are non-nullable ints, so every entry carries both. An entry
    /// whose values were never set is stored with zero in each.
    /// </summary>
    public int CustomerId { get; set; }
    public int PartitionId { get; set; }
    /// <summary>
    /// Each referenced object appears as a nullable id plus a name string kept in this row itself.
    /// The name is not looked up through the id, so it keeps whatever text was written with the
    /// entry. A null id means no object of that kind was recorded.
    /// </summary>
    public int? ActionPlanId { get; set; }
    public string ActionPlanName { get; set; }
    public int? AdministratorId { get; set; }
    public string AdministratorFirstName { get; set; }
    public string AdministratorLastName { get; set; }
    public int? AlarmPanelId { get; set; }
    public string AlarmPanelName { get; set; }
    public int? AlarmPartitionId { get; set; }
    public string AlarmPartitionName { get; set; }
    public int? AlarmZoneId { get; set; }
    public string AlarmZoneName { get; set; }
    public int? ApartmentId { get; set; }
    public string ApartmentName { get; set; }
    public int? AreaId { get; set; }
    public string AreaName { get; set; }
    public int? CameraId { get; set; }
    public string CameraName { get; set; }
    public string CameraAssociationDevice { get; set; }
    public Boolean? CameraHasSnapshot { get; set; }
    public int? CameraProfileId { get; set; }
    public string CameraProfileName { get; set; }
    public int? CameraIntegratorId { get; set; }
    public string CameraIntegratorName { get; set; }
    public int? CardId { get; set; }
    public string CardName { get; set; }
    /// <summary>
    /// CredentialType is a nullable enum. An entry with no credential leaves it null instead of
    /// taking the enum's zero value.
    /// </summary>
    public CredentialType? CredentialType { get; set; }
    public int? CardSiteCode { get; set; }
    public int? CardNumber { get; set; }
    public int? DoorId { get; set; }
    public string DoorName { get; set; }
    public int? ElevatorId { get; set; }
    public string ElevatorName { get; set; }
    public int? FloorId { get; set; }
    public string FloorName { get; set; }
    public int? InputId { get; set; }
    public string InputName { get; set; }
    public int? IntercomId { get; set; }
    public string IntercomName { get; set; }
    public string Message { get; set; }
    public int? OutputId  { get; set; }
    public string OutputName { get; set; }
    public int? PanelId  { get; set; }
    public string PanelName { get; set; }
    public int? ReaderId  {get; set;}
    public string ReaderName { get; set; }
    public int? RecordingStorageId  {get; set;}
    public string RecordingStorageName { get; set; }
    public int? UserId  {get; set; }
    public string UserFirstName { get; set; }
    public string UserLastName { get; set; }
    /// <summary>
    /// MotionY0 through MotionY17 are eighteen separate nullable long columns, not a collection.
    /// Each maps to its own column, and any value left unset is stored as null.
    /// </summary>
    public long? MotionY0 { get; set; }
    public long? MotionY1 { get; set; }
    public long? MotionY2 { get; set; }
    public long? MotionY3 { get; set; }
    public long? MotionY4 { get; set; }
    public long? MotionY5 { get; set; }
    public long? MotionY6 { get; set; }
    public long? MotionY7 { get; set; }
    public long? MotionY8 { get; set; }
    public long? MotionY9 { get; set; }
    public long? MotionY10 { get; set; }
    public long? MotionY11 { get; set; }
    public long? MotionY12 { get; set; }
    public long? MotionY13 { get; set; }
    public long? MotionY14 { get; set; }
    public long? MotionY15 { get; set; }
    public long? MotionY16 { get; set; }
    public long? MotionY17 { get; set; }

    /// <summary>
    /// When the partition and each actor were deleted; null while not deleted.
    /// </summary>
    public DateTime? PartitionDeletedOn { get; set; }
    public DateTime? ActionPlanDeletedOn { get; set; }
    public DateTime? AdministratorDeletedOn { get; set; }
    public DateTime? AlarmPartitionDeletedOn { get; set; }
    public DateTime? AlarmZoneDeletedOn { get; set; }
    public DateTime? ApartmentDeletedOn { get; set; }
    public DateTime? AreaDeletedOn { get; set; }
    public DateTime? CardDeletedOn { get; set; }
    public DateTime? DoorDeletedOn { get; set; }
    public DateTime? ElevatorDeletedOn { get; set; }
    public DateTime? FloorDeletedOn { get; set; }
    public DateTime? IntercomDeletedOn { get; set; }
    public DateTime? PanelDeletedOn { get; set; }
    public DateTime? ReaderDeletedOn { get; set; }
    public DateTime? UserDeletedOn { get; set; }

  }
}
