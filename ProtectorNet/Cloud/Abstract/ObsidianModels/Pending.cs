/*
 * Requested schedule and panel count, each nullable and so optional, and a deletion request flag.
 */
namespace ProtectorNet.Cloud.Abstract.ObsidianModels;

public class Pending
{
    public virtual int Id { get; set; }

    public HostedDeploymentSchedule? PendingSchedule { get; set; }

    public int? PendingNumOfPanels { get; set; }

    public bool PendingDeletion { get; set; }
}
