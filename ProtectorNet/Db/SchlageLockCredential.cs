/*
 * Holds one credential entry for a lock: the credential string, start and end times kept as
 * strings, role, the handicap opener flag, the lock's serial number, the schedule number, and the
 * user, card and time zone ids.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
  [DataContract]
  public class SchlageLockCredential
  {
    public int Id { get; set; }
    [DataMember]
    public string CredentialString { get; set; }
    [DataMember]
    public string StartTime { get; set; }
    [DataMember]
    public string EndTime { get; set; }
    [DataMember]
    public string Role { get; set; }
    [DataMember]
    public bool HandicapOpener { get; set; }
    [DataMember]
    public string LockSerialNumber { get; set; }
    [DataMember]
    public string CredentialScheduleNumber { get; set; }

    /// <summary>
    /// SortingString has no column. Under DataContract it is not serialized either, because it
    /// lacks DataMember, so it exists only in memory.
    /// </summary>
    [NotMapped]
    public string SortingString { get; set; }
    [DataMember]
    public int UserId { get; set; }
    [DataMember]
    public int CardId { get; set; }
    [DataMember]
    public int TimeZoneId { get; set; }
  }
}
