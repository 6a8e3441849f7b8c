/*
 * A panel belongs to one deployment through DeploymentId; Deleted is computed from DeletedOn, so
 * setting or clearing that timestamp deletes or restores the panel.
 */
using System;

namespace ProtectorNet.Cloud.Abstract.ObsidianModels;

public class Panel
{
    public virtual int Id { get; set; }

    public string? MacAddress { get; private set; }

    public int DeploymentId { get; private set; }

    public Deployment? Deployment { get; set; }

    public DateTime CreatedOn { get; set; }

    public bool Deleted => DeletedOn != null;

    public DateTime? DeletedOn { get; set; }

    public string? PanelType { get; set; }
}
