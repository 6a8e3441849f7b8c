/*
 * Maps one row of the LocksetIntegrationPendingConfigures table: a record sent for a lockset under
 * a job item and integration config. The row carries a required hash of its data and an optional
 * JSON copy of it. It also holds send and expiry times, the last reported activity and percent
 * done, and an optional confirmation time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

[Table("LocksetIntegrationPendingConfigures")]
public class LocksetIntegrationPendingConfigure
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    public int JobId { get; set; }

    public int JobItemId { get; set; }

    public int IntegrationConfigId { get; set; }

    [Required]
    [MaxLength(128)]
    public string LocksetExternalId { get; set; } = null!;

    [Required]
    [MaxLength(32)]
    public string RecordType { get; set; } = null!;

    [Required]
    [MaxLength(128)]
    public string RecordId { get; set; } = null!;

    [Required]
    [MaxLength(64)]
    public string DataHash { get; set; } = null!;

    public string? DataJson { get; set; } = null;

    [MaxLength(128)]
    public string? ExternalId { get; set; }

    /// <summary>
    /// Set to the UTC time at construction; for rows read from the database, Entity Framework
    /// overwrites it with the stored value.
    /// </summary>
    public DateTime SentAt { get; set; } = DateTime.UtcNow;

    public DateTime ExpiresAt { get; set; }

    public DateTime? LastActivityAt { get; set; }

    public int LastPercentDone { get; set; }

    public DateTime? ConfirmedAt { get; set; }
}
