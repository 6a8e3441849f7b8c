/*
 * Flat records for a hosted deployment and its panels, with the billing schedule and status enums;
 * a panel links to its deployment only through HostedDeploymentId.
 */
using System;

namespace ProtectorNet.Cloud.Abstract;

public enum HostedDeploymentSchedule
{
    /// <summary>
    /// Values are set explicitly, so Quarterly casts to 3 and Yearly to 12.
    /// </summary>
    Quarterly = 3,
    Yearly = 12
}

public enum HostedDeploymentStatus
{
    /// <summary>
    /// Numbered implicitly from 0 (Pending) to 4 (Incomplete), so reordering changes the numbers.
    /// </summary>
    Pending,
    Active,
    PastDue,
    Disabled,
    Incomplete
}

public class HostedDeployment
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public HostedDeploymentStatus Status { get; set; }
    public string? Subdomain { get; set; }
    public bool Multicard { get; set; }
    public Guid TenantId { get; set; }
    public int NumOfPanels { get; set; }
    public int NumOfUsers { get; set; }
    public DateTime NextPayment { get; set; }

    public HostedDeploymentSchedule Schedule { get; set; }
    public string? ConnectionString { get; set; }

    public bool Activated { get; set; }
}

public class HostedDeploymentPanel
{
    public int Id { get; set; }
    public int HostedDeploymentId { get; set; }

    public string? MacAddress { get; set; }
}
