using Microsoft.Extensions.Configuration;
using ProtectorNet.Intercoms.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// Base of a product build's feature set (VendorSpecific.VendorFeatures and its kin). A build
    /// states its own flags, partner, periods, keygen parameters and camera integrators; it offers
    /// no intercom integrations and no Obsidian servers unless it says otherwise.
    /// </summary>
    public abstract class VendorBase : IVendorFeatures
    {
        public abstract string VersionType { get; }
        public abstract VendorFeatureFlags FeatureFlags { get; }
        public abstract OEMPartner OEMPartner { get; }
        public abstract CardType DefaultCardType { get; }
        public abstract int LicenseGracePeriod { get; }
        public abstract int TrialPeriod { get; }
        public abstract IEnumerable<ProtectorNet.Cameras.Abstract.CameraIntegratorType> CameraIntegrators { get; }
        public virtual IEnumerable<IntercomIntegrationType> IntercomIntegrators => new List<IntercomIntegrationType>();
        public virtual string ObsidianAuthServer => null;
        public virtual string ObsidianPortalServer => null;
        public abstract IKeygenParameters KeygenParameters { get; }
        public abstract IKeygenParameters OldParameters { get; }

        /// <summary>
        /// Every VendorFeatureFlags name becomes a feature of that name in the "FeatureManagement"
        /// section, on only where FeatureFlags holds it, so [FeatureGate(VendorFeatureFlags.X)]
        /// follows this build.
        /// </summary>
        public void GenerateFeatureConfig(IConfigurationBuilder config)
        {
            var features = new Dictionary<string, string>();
            foreach (var name in Enum.GetNames<VendorFeatureFlags>())
                features[$"FeatureManagement:{name}"] = FeatureFlags.HasFlag(Enum.Parse<VendorFeatureFlags>(name)).ToString();

            config.AddInMemoryCollection(features);
        }
    }
}
