/*
 * Describes what one product build provides: its version type, OEM partner, feature flags and
 * default card type. It also covers the license grace and trial periods, the enabled camera and
 * intercom integrations, the auth and portal server addresses, and two sets of keygen parameters.
 * GenerateFeatureConfig receives an IConfigurationBuilder, so an implementation can add these
 * values as a configuration source that is read through Microsoft.Extensions.Configuration.
 */
using Microsoft.Extensions.Configuration;
using ProtectorNet.Intercoms.Abstract;
using System.Collections.Generic;

namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// FeatureFlags is a VendorFeatureFlags bit set, so checking one feature means testing one bit,
    /// for example (FeatureFlags &amp; VendorFeatureFlags.Maps) != 0.
    /// </summary>
    public interface IVendorFeatures
    {
        /// <summary>What version this build is.</summary>
        string VersionType { get; }

        /// <summary>An flags enum of what features each build has.</summary>
        VendorFeatureFlags FeatureFlags { get; }

        /// <summary>Which OEM this build is for.</summary>
        OEMPartner OEMPartner { get; }

        /// <summary>Default card type for this vendor.</summary>
        CardType DefaultCardType { get; }

        /// <summary>Grace period for online license.</summary>
        int LicenseGracePeriod { get; }

        /// <summary>Trial Period in Days</summary>
        int TrialPeriod { get; }

        /// <summary>What kind of camera's we have enabled.</summary>
        IEnumerable<ProtectorNet.Cameras.Abstract.CameraIntegratorType> CameraIntegrators { get; }

        /// <summary>What kind of intercoms we have enabled</summary>
        IEnumerable<IntercomIntegrationType> IntercomIntegrators { get; }

        /// <summary>Generate the ConfigurationSource based on the values of this specific interface.</summary>
        void GenerateFeatureConfig(IConfigurationBuilder config);

        /// <summary>What is the url for the Auth (Obsidian) server of this product.</summary>
        string ObsidianAuthServer { get; }

        /// <summary>What is the url for the portal (Obsidian) server of this product.</summary>
        string ObsidianPortalServer { get; }

        /// <summary>KeyGen parameters for a specific product support version.</summary>
        IKeygenParameters KeygenParameters { get; }

        /// <summary>KeyGen parameters for a specific product support version.</summary>
        IKeygenParameters OldParameters { get; }
    }
}
