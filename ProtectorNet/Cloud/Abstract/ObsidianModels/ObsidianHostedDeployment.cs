/*
 * Extends Deployment with hosted billing state: subscription status, schedule, panel count, next
 * payment, tier, an optional Pending change, tenant and region ids, and collections of panels and
 * hosted devices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public enum LicenseTierType
    {
        ProtectorNet,
        Odyssey
    }

    public class ObsidianHostedDeployment : Deployment
    {
        private const int NUM_OF_PANEL_LIMIT = 2000;

        /// <summary>
        /// True only for Active and PastDue, so an overdue deployment stays enabled while Pending,
        /// Disabled and Incomplete ones do not.
        /// </summary>
        public bool Enabled => Status == HostedDeploymentStatus.Active || Status == HostedDeploymentStatus.PastDue;

        /// <summary>
        /// New instances start as Incomplete.
        /// </summary>
        public HostedDeploymentStatus Status { get; set; } = HostedDeploymentStatus.Incomplete;

        public HostedDeploymentSchedule Schedule { get; set; }

        public int NumOfPanels { get; set; } = 0;

        public DateTime NextPayment { get; set; }

        public LicenseTierType TierType { get; set; }

        [ForeignKey("Pending")]
        public int? PendingId { get; private set; }

        public Pending? Pending { get; private set; }

        [ForeignKey("Tenant")]
        public int? TenantId { get; set; }

        public Tenant? Tenant { get; set; }
        public int? RegionId { get; set; }

        public DeploymentUpdated? NeedsToBeUpgraded { get; set; }

        public string HostedDomain { get; private set; } = "defaultposteddomain";

        /// <summary>
        /// These hide the base Deployment properties with new; code holding a Deployment reference
        /// reads the base values, which can differ from these.
        /// </summary>
        public new bool ACECardPaid { get; private set; }

        public new bool UserCardPaid { get; private set; }

        public int? NumberOfLocksets { get; set; }

        public ICollection<Panel> Panels { get; private set; }

        public ICollection<HostedDevice>? HostedDevices { get; set; }

    }

}
