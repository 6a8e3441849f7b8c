/*
 * Holds one hosted deployment as a flat record, together with the enums for its billing schedule
 * and status. The Status, NumOfPanels, Schedule and NextPayment fields are also on
 * ObsidianHostedDeployment; Subdomain, ConnectionString, NumOfUsers, Activated and the Guid
 * TenantId are also on Tenant.
 */
using System;

namespace ProtectorNet.Cloud.Abstract
{
    public class HostedDeployment
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public HostedDeploymentStatus Status { get; set; }
        public string Subdomain { get; set; }
        public bool Multicard { get; set; }
        public Guid TenantId { get; set; }
        public int NumOfPanels { get; set; }
        public int NumOfUsers { get; set; }
        public DateTime NextPayment { get; set; }
        public HostedDeploymentSchedule Schedule { get; set; }
        public string ConnectionString { get; set; }
        public bool Activated { get; set; }
    }
    /// <summary>
    /// The members have explicit values 3 and 12 rather than 0 and 1, so (int)Yearly is 12.
    /// default(HostedDeploymentSchedule) is 0, which matches neither member.
    /// </summary>
    public enum HostedDeploymentSchedule
    {
        Quarterly = 3,
        Yearly = 12
    }
    public enum HostedDeploymentStatus
    {
        /// <summary>
        /// Pending is 0, so a Status that was never assigned reads as Pending.
        /// </summary>
        Pending = 0,
        Active = 1,
        PastDue = 2,
        Disabled = 3,
        Incomplete = 4,
        Trial = 5
    }
}
