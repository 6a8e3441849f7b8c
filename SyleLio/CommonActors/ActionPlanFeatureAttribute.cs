/*
 * Attribute holding a VendorFeatureFlags value that the constructor adjusts per tenant. The
 * ActionControlEngine bit is kept only when the tenant's ExtraOptions include
 * CloudAdditions.Ignored1.
 */
using Microsoft.FeatureManagement;
using ProtectorNet.Cloud.Abstract.ObsidianModels;

namespace ProtectorNet.CommonActors
{
    public class ActionPlanFeatureAttribute : Attribute
    {
        public VendorFeatureFlags Feature { get; set; }

        public ActionPlanFeatureAttribute(Tenant tenant, VendorFeatureFlags feature)
        {
            // addition for certain cloud features ONLY
            if (tenant.ExtraOptions.HasFlag(CloudAdditions.Ignored1) && feature.HasFlag(VendorFeatureFlags.ActionControlEngine))
            {
                Feature = feature | VendorFeatureFlags.ActionControlEngine;
            }
            // removing for certain bare flags ONLY
            else if (!tenant.ExtraOptions.HasFlag(CloudAdditions.Ignored1) && feature.HasFlag(VendorFeatureFlags.ActionControlEngine))
            {
                // Example: feature = ActionControlEngine | X for a tenant without Ignored1 gives
                // Feature = X. Flags without that bit reach the last branch unchanged.
                Feature = feature & ~VendorFeatureFlags.ActionControlEngine;
            }
            else
            {
                Feature = feature;
            }
        }
    }
}
