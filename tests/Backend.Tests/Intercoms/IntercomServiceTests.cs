using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.Intercoms
{
    /// <summary>
    /// The intercom controllers (025 IntercomService) as the web server joins them: the main vendor build has no Intercom
    /// flag and answers 404; a build with the flag and the generic SIP integrator lists that integrator.
    /// </summary>
    [Collection("Status metadata")]
    public class IntercomServiceTests
    {
        /// <summary>The main vendor build with the Intercom flag and the generic SIP integrator (neither build here has them).</summary>
        private sealed class IntercomVendor : VendorSpecific.VendorFeatures
        {
            public override VendorFeatureFlags FeatureFlags => base.FeatureFlags | VendorFeatureFlags.Intercom;
            public override IEnumerable<IntercomIntegrationType> IntercomIntegrators => new[] { IntercomIntegrationType.Generic };
        }

        [Fact]
        public async Task TheIntercomRoutesFollowTheVendorsIntercomFlag()
        {
            await using var web = new SignedInWebServer();
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                db!.Customers.Add(SignedInWebServer.InTrial(web.Factory.Services, new Customer("Northwind", "", null, null, null) { ServerAddress = "127.0.0.1" }));
                await db.SaveChangesAsync();
            }
            var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.CookieOf(SignedInWebServer.SysAdmin()));
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/Intercoms/AvailableIntegrators")).StatusCode);

            var factory = web.Factory.WithWebHostBuilder(b => b.ConfigureTestServices(s =>
            {
                var vendor = new IntercomVendor();
                var features = new Microsoft.Extensions.Configuration.ConfigurationBuilder();
                vendor.GenerateFeatureConfig(features);
                s.AddSingleton<IVendorFeatures>(vendor);
                s.AddSingleton<Microsoft.FeatureManagement.IFeatureDefinitionProvider>(new Microsoft.FeatureManagement.ConfigurationFeatureDefinitionProvider(features.Build()));
            }));
            var gated = factory.CreateClient();
            gated.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
            var response = await gated.GetAsync("/api/Intercoms/AvailableIntegrators");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var value = JsonNode.Parse(await response.Content.ReadAsStringAsync())!["value"]!.AsArray();
            Assert.Equal((int)IntercomIntegrationType.Generic, (int)Assert.Single(value)!);
        }
    }
}
