/*
 * Maps one row of the LocksetIntegrationSnapshots table: the hash of the data last synced for one
 * record (type and id) of one lockset, with the vendor's id for it and when it was synced and
 * updated.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Db;

[Table("LocksetIntegrationSnapshots")]
public class LocksetIntegrationSnapshot
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    [Required]
    [MaxLength(128)]
    public string LocksetExternalId { get; set; } = null!;

    [Required]
    [MaxLength(32)]
    public string RecordType { get; set; } = null!;

    [Required]
    [MaxLength(128)]
    public string RecordId { get; set; } = null!;

    [MaxLength(128)]
    public string? ExternalId { get; set; }

    [Required]
    [MaxLength(64)]
    public string DataHash { get; set; } = null!;

    public DateTime LastSyncedAt { get; set; }

    public DateTime UpdatedAt { get; set; }
}
