/*
 * Counts of one device kind per hosted deployment, with an optional pending amount; KabaDevice
 * holds a site's door count and renewal date.
 */
using System;

namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public class HostedDevice
    {

        public int Id { get; set; }

        public int Amount { get; set; }

        public int? PendingAmount { get; set; }

        public Device Device { get; set; }

        public int DeploymentId { get; set; }

        public virtual ObsidianHostedDeployment Deployment { get; set; }

        /// <summary>
        /// Leaves Amount at 0 and Device at Doors, its 0 value.
        /// </summary>
        public HostedDevice() { }

        /// <summary>
        /// Copies deployment.Id at call time, so deployment must not be null and a later change to
        /// its Id won't reach DeploymentId.
        /// </summary>
        public HostedDevice (Device device, int amount, ObsidianHostedDeployment deployment)
        {
            Amount = amount;
            DeploymentId = deployment.Id;
            Deployment = deployment;
            Device = device;
        }
    }

    public class KabaDevice
    {
        public string? SiteId { get; set; }
        public int DoorCount { get; set; }
        public DateTime RenewalDate { get; set; }
        public bool Deleted { get; set; }
        public virtual ObsidianHostedDeployment Deployment { get; set; }
    }
}
