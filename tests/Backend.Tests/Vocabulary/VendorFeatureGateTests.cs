/*
 * Builds configuration from the feature settings that a VendorBase subclass writes for its flags,
 * and registers it as IConfiguration. It then adds feature management and asks IFeatureManager
 * about flags by name. GenerateFeatureConfig must run before Build, because Build reads only the
 * sources added so far.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;
using ProtectorNet.CommonActors;

namespace Backend.Tests.Vocabulary
{
    /// <summary>
    /// [FeatureGate(VendorFeatureFlags.X)] asks the feature manager, which reads the features the
    /// vendor build writes through GenerateFeatureConfig: a feature the vendor lacks is refused.
    /// </summary>
    public class VendorFeatureGateTests
    {
        /// <summary>
        /// Only the abstract members are overridden; VendorBase's own GenerateFeatureConfig runs on
        /// these values.
        /// </summary>
        private class MapsOnlyVendor : VendorBase
        {
            public override string VersionType => "test";
            /// <summary>
            /// The two flags are combined bitwise; every other flag is absent from the set.
            /// </summary>
            public override VendorFeatureFlags FeatureFlags => VendorFeatureFlags.Maps | VendorFeatureFlags.LDAP;
            public override OEMPartner OEMPartner => default;
            public override CardType DefaultCardType => default;
            public override int LicenseGracePeriod => 15;
            public override int TrialPeriod => 30;
            public override IEnumerable<ProtectorNet.Cameras.Abstract.CameraIntegratorType> CameraIntegrators => [];
            public override IKeygenParameters KeygenParameters => null;
            public override IKeygenParameters OldParameters => null;
        }

        [Fact]
        public async Task FeatureTheVendorLacksIsRefused()
        {
            var builder = new ConfigurationBuilder();
            new MapsOnlyVendor().GenerateFeatureConfig(builder);
            var services = new ServiceCollection();
            // The feature manager reads its feature settings from the IConfiguration registered
            // here.
            services.AddSingleton<IConfiguration>(builder.Build());
            services.AddFeatureManagement();
            var features = services.BuildServiceProvider().GetRequiredService<IFeatureManager>();

            // nameof yields the flag's name, for example "Maps", as the feature name.
            Assert.True(await features.IsEnabledAsync(nameof(VendorFeatureFlags.Maps)));
            Assert.True(await features.IsEnabledAsync(nameof(VendorFeatureFlags.LDAP)));
            // Cameras and Intercom are not in the vendor's flags, so both are refused.
            Assert.False(await features.IsEnabledAsync(nameof(VendorFeatureFlags.Cameras)));
            Assert.False(await features.IsEnabledAsync(nameof(VendorFeatureFlags.Intercom)));
        }
    }
}
