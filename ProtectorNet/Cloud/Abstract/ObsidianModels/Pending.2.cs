/*
 * Holds pending values for a hosted deployment's schedule, panel count and deletion. A null
 * schedule or panel count means there is no pending value of that kind.
 */
namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public class Pending
    {
        public virtual int Id { get; set; }
        public HostedDeploymentSchedule? PendingSchedule { get; set; }
        public int? PendingNumOfPanels { get; set; }
        public bool PendingDeletion { get; set; }
    }
}
