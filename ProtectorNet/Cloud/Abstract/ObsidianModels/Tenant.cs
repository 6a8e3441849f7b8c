/*
 * A tenant with a generated Guid, subdomain, connection string, user count, optional deployment
 * link and a set of CloudAdditions bits; Deleted follows DeletedOn.
 */
using System;

namespace ProtectorNet.Cloud.Abstract.ObsidianModels;

/// <summary>
/// Bits combine, e.g. ActionControlEngine | Maps = 0x0005.
/// </summary>
[Flags]
public enum CloudAdditions
{
    NoFeatures = 0x0000,
    ActionControlEngine = 0x0001,
    Cameras = 0x0002,
    Maps = 0x0004
}

public class Tenant
{
    public virtual int Id { get; set; }

    /// <summary>
    /// Each new Tenant gets a fresh Guid unless one is assigned.
    /// </summary>
    public Guid TenantId { get; set; } = Guid.NewGuid();

    public string? Subdomain { get; set; }

    public string? ConnectionString { get; set; }

    public int NumOfUsers { get; set; }

    public bool Activated { get; set; }

    public DateTime? DeletedOn { get; set; }

    public bool Deleted => DeletedOn != null;

    public int? DeploymentId { get; set; }

    public Deployment Deployment { get; set; }

    public CloudAdditions ExtraOptions { get; set; }
}
