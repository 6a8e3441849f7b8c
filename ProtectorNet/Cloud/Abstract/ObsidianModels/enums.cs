/*
 * Enums for the kind of deployment and for a contact's email subscriptions.
 */
using System;

namespace ProtectorNet.Cloud.Abstract.ObsidianModels
{
    /// <summary>
    /// Licensed is 0, Hosted is 1 and Perpetual is 2.
    /// </summary>
    public enum DeploymentType { 
        Licensed, 
        Hosted, 
        Perpetual
    }

    /// <summary>
    /// The shifts give the values 1, 2, 4 and so on up to 64, so subscriptions combine: Billing |
    /// Outages is 1 + 8 = 9, and None (0) means no subscriptions.
    /// </summary>
    [Flags]
    public enum EmailSubscriptionFlags
    {
        None = 0,
        Billing = 1 << 0,
        Pricing = 1 << 1,
        Newsletter = 1 << 2,
        Outages = 1 << 3,
        SoftwareUpdates = 1 << 4,
        Licensing = 1 << 5,
        SystemHealth = 1 << 6,
    }
}
