/*
 * Builds a PermissionManager over a vendor whose only varying property is its feature-flag set,
 * loads the catalogue and checks single entries. Each Load call makes a new manager, calls
 * LoadPermissions and then GetPermissions, in that order. One test reads the Add_Sites entry. The
 * other compares two flag sets that differ by one flag to see whether Reporting_APB is kept.
 */
using Microsoft.Extensions.Logging.Abstractions;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;

namespace Backend.Tests.Vocabulary
{
    /// <summary>
    /// The permission catalogue is read from the attributes on the Permissions enum, and a permission
    /// whose vendor feature the product lacks is left out of it.
    /// </summary>
    public class PermissionCatalogueTests
    {
        /// <summary>
        /// Every member except FeatureFlags returns a fixed default, null or empty value, so the
        /// catalogue in each test depends on the flags alone.
        /// </summary>
        private class Vendor : IVendorFeatures
        {
            public VendorFeatureFlags FeatureFlags { get; init; }
            public string VersionType => "test";
            public OEMPartner OEMPartner => default;
            public CardType DefaultCardType => default;
            public int LicenseGracePeriod => 0;
            public int TrialPeriod => 0;
            public IEnumerable<ProtectorNet.Cameras.Abstract.CameraIntegratorType> CameraIntegrators => [];
            public IEnumerable<ProtectorNet.Intercoms.Abstract.IntercomIntegrationType> IntercomIntegrators => [];
            public string ObsidianAuthServer => null;
            public string ObsidianPortalServer => null;
            public IKeygenParameters KeygenParameters => null;
            public IKeygenParameters OldParameters => null;
            public void GenerateFeatureConfig(Microsoft.Extensions.Configuration.IConfigurationBuilder builder) { }
        }

        /// <summary>
        /// A new manager per call keeps one test's flags from reaching another's catalogue.
        /// </summary>
        private static IDictionary<Permissions, ProtectorNet.Auth.Abstract.PermissionMetadata> Load(VendorFeatureFlags features)
        {
            var manager = new PermissionManager(new Vendor { FeatureFlags = features }, NullLogger<PermissionManager>.Instance);
            manager.LoadPermissions();
            return manager.GetPermissions();
        }

        [Fact]
        public void PermissionComesWithItsMetadataAndPrerequisites()
        {
            // The indexer is used rather than TryGetValue, so the test fails at once if Add_Sites
            // were left out under these flags.
            var addSites = Load(VendorFeatureFlags.AntiPassback)[Permissions.Add_Sites];

            Assert.Equal(PermissionScope.Partition, addSites.Scope);
            Assert.Equal(PermissionActor.Site, addSites.Actor);
            Assert.Equal("plus", addSites.Icon);
            // Assert.Equal compares the sequences element by element, so Prerequsites must hold
            // View_Sites and nothing else.
            Assert.Equal([Permissions.View_Sites], addSites.Prerequsites);
        }

        [Fact]
        public void PermissionOfAFeatureTheVendorLacksIsLeftOut()
        {
            // The two flag sets differ only by AntiPassback, which ties Reporting_APB's presence
            // to that one flag; Cameras alone does not bring it in.
            Assert.DoesNotContain(Permissions.Reporting_APB, Load(VendorFeatureFlags.Cameras).Keys);
            Assert.Contains(Permissions.Reporting_APB, Load(VendorFeatureFlags.Cameras | VendorFeatureFlags.AntiPassback).Keys);
        }
    }
}
