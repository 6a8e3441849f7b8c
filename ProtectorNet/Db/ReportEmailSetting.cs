/*
 * Describes one scheduled report e-mail for a tenant and one administrator. It records which
 * report to run, its length, order and time zone, the attachment format, the send frequency and
 * the next send date. It is soft-deleted through DeletedOn rather than removed.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ProtectorNet.CommonActors;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
  public class ReportEmailSetting : ISoftDeletable
  {
    [Key]
    public int Id { get; set; }
    public string Name { get; set; }
    public string Config { get; set; }
    public bool Disable { get; set; }
    public Guid TenantId { get; set; }
    public int AdministratorId { get; set; }
    public Administrator Administrator { get; set; }
    public ReportAttachementType AttachementType { get; set; }
    public int ReportTime { get; set; }
    /// <summary>
    /// LastEmailSent is nullable and may hold no time, while NextDate is not nullable and so always
    /// holds a DateTime, defaulting to DateTime.MinValue if never set.
    /// </summary>
    public DateTime? LastEmailSent { get; set; }
    public DateTime NextDate { get; set; }
    public ReportEmailFrequency Frequency { get; set; }
    public ReportType Type { get; set; }
    public ReportLength ReportLength { get; set; }
    public int? MonthDay { get; set; }
    public bool? InclusiveCustomDates { get; set; }
    public string OrderBy { get; set; }
    public string Timezone { get; set; }
    public bool IncludeDeleted { get; set; }
    [DataMember]
    public DateTime? DeletedOn { get; set; }
    /// <summary>
    /// Deleted is true exactly when DeletedOn holds a value. It has no column and is not
    /// serialized, so DeletedOn alone carries the deleted state.
    /// </summary>
    [NotMapped]
    [IgnoreDataMember]
    public bool Deleted => DeletedOn.HasValue;
  }
}
