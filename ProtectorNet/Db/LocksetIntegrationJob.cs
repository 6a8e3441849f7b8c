/*
 * Maps one row of the LocksetIntegrationJobs table: a run of configuration pushes for a gateway (or
 * one lockset) under an integration config, with its status and when it was triggered, started and
 * finished. Its items are LocksetIntegrationJobItems rows keyed by LocksetJobId.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Db;

[Table("LocksetIntegrationJobs")]
public class LocksetIntegrationJob
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }

    public int IntegrationConfigId { get; set; }

    [MaxLength(128)]
    public string? GatewayExternalId { get; set; }

    [MaxLength(128)]
    public string? LocksetExternalId { get; set; }

    [Required]
    [MaxLength(32)]
    public string Status { get; set; } = null!;

    public DateTime TriggeredAt { get; set; }

    public DateTime? StartedAt { get; set; }

    public DateTime? FinishedAt { get; set; }

    [MaxLength(128)]
    public string? CreatedBy { get; set; }

    public DateTime CreatedAt { get; set; }
}
