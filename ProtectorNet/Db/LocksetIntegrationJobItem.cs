/*
 * Maps one row of the LocksetIntegrationJobItems table: one record (type and id) of one lockset to
 * send under a job, with the operation, the sync mode, its status, retries and last error, and
 * when it was processed, confirmed and expires.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Db;

[Table("LocksetIntegrationJobItems")]
public class LocksetIntegrationJobItem
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    public int LocksetJobId { get; set; }

    [Required]
    [MaxLength(128)]
    public string LocksetExternalId { get; set; } = null!;

    [Required]
    [MaxLength(32)]
    public string RecordType { get; set; } = null!;

    [MaxLength(128)]
    public string? RecordId { get; set; }

    [Required]
    [MaxLength(32)]
    public string Operation { get; set; } = null!;

    [MaxLength(32)]
    public string? SyncMode { get; set; }

    [Required]
    [MaxLength(32)]
    public string Status { get; set; } = null!;

    public int RetryCount { get; set; }

    public string? ErrorDetail { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime? ProcessedAt { get; set; }

    public DateTime? ConfirmedAt { get; set; }

    public DateTime? ExpiresAt { get; set; }
}
