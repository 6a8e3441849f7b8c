/*
 * Records one update queued for a lock. It tracks its state, when it was created, sent and
 * completed, and the counts of credentials, additions, updates and deletions. The update contents
 * and schedule map are stored but kept out of serialization.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Microsoft.EntityFrameworkCore;

namespace ProtectorNet.Db
{
  [DataContract]
  public class SchlageLockDbUpdate
  {
    [DataMember]
    public int Id { get; set; }
    [DataMember]
    public DateTime CreatedOn { get; set; }
    /// <summary>
    /// SentOn and CompletedOn are nullable and hold no time until they are set. CreatedOn is not
    /// nullable and always holds a value.
    /// </summary>
    [DataMember]
    public DateTime? SentOn { get; set; }
    [DataMember]
    public DateTime? CompletedOn { get; set; }
    [DataMember]
    public SchlageLockDbUpdateState State { get; set; }
    [IgnoreDataMember]
    public string Contents { get; set; }
    [IgnoreDataMember]
    public string ScheduleMap { get; set; }
    [DataMember]
    public int CredentialCount { get; set; }
    [DataMember]
    public int AddCount { get; set; }
    [DataMember]
    public int UpdateCount { get; set; }
    [DataMember]
    public int DeleteCount { get; set; }
    /// <summary>
    /// OfflineNotified is not mapped, so it lives only on the in-memory object and is false each
    /// time the record is loaded.
    /// </summary>
    [NotMapped]
    public bool OfflineNotified { get; set; }
    [DataMember]
    public int LockId { get; set; }
    public SchlageLock Lock { get; set; }
  }
}
