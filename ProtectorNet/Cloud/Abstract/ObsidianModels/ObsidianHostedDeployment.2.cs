/*
 * Deployment subtype for hosting that tracks status, panel count, billing schedule, next payment
 * and licence tier. It has optional links to a Pending record and a Tenant, plus a collection of
 * its Panels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    public class ObsidianHostedDeployment : Deployment
    {
        /// <summary>
        /// Settable only inside the class, so a new instance keeps the default string shown here.
        /// </summary>
        public string HostedDomain { get; private set; } = "defaultposteddomain";

        /// <summary>
        /// New instances start as Incomplete rather than as the enum's zero value, Pending.
        /// </summary>
        public HostedDeploymentStatus Status { get; set; } = HostedDeploymentStatus.Incomplete;

        /// <summary>
        /// Enabled is true only for Active and PastDue; Pending, Disabled, Incomplete and Trial all
        /// read as not enabled.
        /// </summary>
        public bool Enabled => Status == HostedDeploymentStatus.Active || Status == HostedDeploymentStatus.PastDue;

        public int NumOfPanels { get; set; } = 0;

        private const int NUM_OF_PANEL_LIMIT = 2000;

        public HostedDeploymentSchedule Schedule { get; set; }

        public DateTime NextPayment { get; set; }

        public LicenseTierType TierType { get; set; }

        [ForeignKey("Pending")]
        public int? PendingId { get; private set; }
        public Pending Pending { get; private set; }

        [ForeignKey("Tenant")]
        public int? TenantId { get; set; }
        public Tenant Tenant { get; set; }

        public ICollection<Panel> Panels { get; private set; }
    }

    /// <summary>
    /// ProtectorNet is 0 and Odyssey is 1, so an unset TierType reads as ProtectorNet.
    /// </summary>
    public enum LicenseTierType
    {
        ProtectorNet,
        Odyssey
    }
}
