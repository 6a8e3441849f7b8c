using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using Newtonsoft.Json.Linq;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.WebAPI;
using Backend.Tests.Status;
using static Backend.Tests.HardwareConfiguration.PanelsTests;

namespace Backend.Tests.AccessPrivileges
{
    /// <summary>
    /// Access privilege groups (/api/AccessPrivilegeGroups) on the readers of a two-door panel: a group with two readers on a
    /// user time zone and two users, the conflict of a user in two groups that share a reader, and its merge in a partition
    /// that merges conflicts.
    /// </summary>
    [Collection("Status metadata")]
    public class AccessPrivilegeGroupsTests
    {
        private sealed record Seeded(int PartitionId, int[] Readers, int TimeZoneId, int HolidayGroupId, int OtherHolidayGroupId, int[] Users);

        private static async Task<Seeded> Seed(SignedInWebServer web, bool mergeConflicts = false)
        {
            var (partitionId, siteId) = await AddSite(web);
            using var client = Client(web);
            var panel = await client.PostAsync("/api/Panels", TwoDoorPanel(siteId, "0012F3000111"));
            Assert.True(panel.StatusCode == HttpStatusCode.OK, await panel.Content.ReadAsStringAsync());
            using var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var partition = await db!.Partitions.SingleAsync(a => a.Id == partitionId);
            partition.MergeAPGConflicts = mergeConflicts;
            var timeZone = new UserTimeZone("Office hours") { Partition = partition };
            var holidays = new HolidayUserGroup(1, "Holidays") { Partition = partition };
            var otherHolidays = new HolidayUserGroup(2, "Other holidays") { Partition = partition };
            var level = new SecurityLevel { Name = "Normal", CustomerId = partition.CustomerId };
            var users = new[] { "Bob", "Cid" }.Select(name => new User(partition.CustomerId, name, "Stone") { SecurityLevel = level }).ToArray();
            db.AddRange(timeZone, holidays, otherHolidays, level);
            db.AddRange(users.Select(user => new UserPartitions { User = user, Partition = partition }));
            await db.SaveChangesAsync();
            var panelId = (int)JObject.Parse(await panel.Content.ReadAsStringAsync())["id"]!;
            var readers = await db.Readers.Where(a => a.ParentPanelId == panelId).Select(a => a.Id).ToArrayAsync();
            return new Seeded(partitionId, readers, timeZone.Id, holidays.Id, otherHolidays.Id, users.Select(a => a.Id).ToArray());
        }

        private static async Task<int> AddGroup(HttpClient client, Seeded seeded, string name, int holidayGroupId, int[] readers, int[] users)
        {
            var added = await client.PostAsync("/api/AccessPrivilegeGroups", Json(new JObject
            {
                ["GroupType"] = 0, ["Name"] = name, ["HolidayTimeZoneGroupId"] = holidayGroupId, ["PartitionId"] = seeded.PartitionId,
                ["Readers"] = new JArray(readers.Select(r => new JObject { ["ReaderId"] = r, ["TimeZoneId"] = seeded.TimeZoneId })),
                ["Users"] = new JArray(users), ["Floors"] = new JArray(), ["Tags"] = new JArray(),
            }.ToString()));
            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            return (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;
        }

        [Fact]
        public async Task AGroupWithTwoReadersOnATimeZoneAndTwoUsersIsListedAndFlaggedForThePanels()
        {
            await using var web = new SignedInWebServer();
            var seeded = await Seed(web);
            using var client = Client(web);
            var tracker = web.Factory.Services.GetRequiredService<IPanelChangeTracker>();
            await tracker.ClearChanges(Guid.Empty, 1, seeded.PartitionId);

            var id = await AddGroup(client, seeded, "Day staff", seeded.HolidayGroupId, seeded.Readers, seeded.Users);

            var members = JObject.Parse(await client.GetStringAsync($"/api/AccessPrivilegeGroups/{id}/Users"))["results"]!;
            Assert.Equal(seeded.Users.OrderBy(a => a), members.Select(a => (int)a["id"]!).OrderBy(a => a));
            var groups = JObject.Parse(await client.GetStringAsync($"/api/Partitions/{seeded.PartitionId}/AccessPrivilegeGroups"))["results"]!;
            Assert.Equal("Day staff", (string)Assert.Single(groups)["name"]!);
            Assert.True(await tracker.ChangesPending(Guid.Empty, seeded.PartitionId));
        }

        [Fact]
        public async Task AUserInTwoGroupsOnOneReaderIsRefusedUntilTheReaderIsUnassigned()
        {
            await using var web = new SignedInWebServer();
            var seeded = await Seed(web);
            using var client = Client(web);
            var day = await AddGroup(client, seeded, "Day staff", seeded.HolidayGroupId, seeded.Readers, [seeded.Users[0]]);
            var night = await AddGroup(client, seeded, "Night shift", seeded.HolidayGroupId, [seeded.Readers[0]], []);

            var refused = await client.PutAsync($"/api/AccessPrivilegeGroups/{night}/Users/{seeded.Users[0]}", null);
            var unassigned = await client.DeleteAsync($"/api/AccessPrivilegeGroups/{day}/Readers/{seeded.Readers[0]}");
            var added = await client.PutAsync($"/api/AccessPrivilegeGroups/{night}/Users/{seeded.Users[0]}", null);

            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Contains("Access control group conflicts.", await refused.Content.ReadAsStringAsync());
            Assert.True(unassigned.StatusCode == HttpStatusCode.OK, await unassigned.Content.ReadAsStringAsync());
            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AMergingPartitionTakesAUserInTwoGroupsOfOneHolidayGroupAndRefusesTwoHolidayGroups()
        {
            await using var web = new SignedInWebServer();
            var seeded = await Seed(web, mergeConflicts: true);
            using var client = Client(web);
            await AddGroup(client, seeded, "Day staff", seeded.HolidayGroupId, seeded.Readers, seeded.Users);
            var late = await AddGroup(client, seeded, "Late shift", seeded.HolidayGroupId, [seeded.Readers[0]], []);
            var holidays = await AddGroup(client, seeded, "Holiday staff", seeded.OtherHolidayGroupId, [seeded.Readers[0]], []);

            var merged = await client.PutAsync($"/api/AccessPrivilegeGroups/{late}/Users/{seeded.Users[0]}", null);
            var refused = await client.PutAsync($"/api/AccessPrivilegeGroups/{holidays}/Users/{seeded.Users[1]}", null);

            Assert.True(merged.StatusCode == HttpStatusCode.OK, await merged.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Contains("APG holiday conflict edit: Day staff", await refused.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// A vendor build with tag-based access, which neither of the program's vendor builds has.
        /// </summary>
        private sealed class TagVendor : VendorSpecific.VendorFeatures
        {
            public override VendorFeatureFlags FeatureFlags => base.FeatureFlags | VendorFeatureFlags.TagBasedAccess | VendorFeatureFlags.Elevators;
        }

        [Fact]
        public async Task UnderAVendorWithTagBasedAccessATagIsPutOnAGroupAndTakenOff()
        {
            await using var web = new SignedInWebServer();
            var factory = web.Factory.WithWebHostBuilder(host => host.ConfigureTestServices(services =>
            {
                var vendor = new TagVendor();
                var features = new ConfigurationBuilder();
                vendor.GenerateFeatureConfig(features);
                services.AddSingleton<IVendorFeatures>(vendor);
                services.AddSingleton<IFeatureDefinitionProvider>(new ConfigurationFeatureDefinitionProvider(features.Build()));
            }));
            var locator = factory.Services.GetRequiredService<ITenantDatabaseLocator>();
            int groupId, tagId;
            string viewerCookie;
            using (var db = await locator.LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var partition = new Partition("Main") { Customer = customer };
                var holidays = new HolidayUserGroup(1, "Holidays") { Partition = partition };
                var tag = new Tag { Name = "Night", Category = TagCategory.APG };
                db!.AddRange(holidays, tag, new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                await db.SaveChangesAsync();
                var group = new AccessPrivilegeGroup(partition, holidays, "Night staff") { HolidayTimeZoneGroupId = holidays.Id };
                db.Add(group);
                // An administrator who may view the partition's groups and elevators, and nothing more.
                var viewer = new Administrator("Vic", "Viewer", "viewer", "viewer@example.com", false) { Customer = customer, Language = "en-US" };
                db.Add(viewer);
                await db.SaveChangesAsync();
                db.AddRange(Privilege.PartitionAllow(Permissions.View_Access_Privilege_Groups, viewer, partition.Id), Privilege.PartitionAllow(Permissions.View_Elevators, viewer, partition.Id));
                await db.SaveChangesAsync();
                (groupId, tagId) = (group.Id, tag.Id);
                using var scope = factory.Services.CreateScope();
                viewerCookie = SignedInWebServer.CookieOf(factory, await new DefaultHttpContext { RequestServices = scope.ServiceProvider }
                    .BuildAdminSession(db, scope.ServiceProvider.GetRequiredService<IPrivilegeCache>(), Guid.Empty, viewer));
            }
            using var client = factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));
            async Task<string[]> Tags()
            {
                using var db = await locator.LocateDatabase(Guid.Empty);
                return await db!.AccessPrivilegeGroups.Where(a => a.Id == groupId).SelectMany(a => a.Tags).Select(a => a.Name).ToArrayAsync();
            }

            var put = await client.PutAsync($"/api/AccessPrivilegeGroups/{groupId}/Tags/{tagId}", null);

            Assert.True(put.StatusCode == HttpStatusCode.OK, await put.Content.ReadAsStringAsync());
            Assert.Equal(["Night"], await Tags());
            var taken = await client.DeleteAsync($"/api/AccessPrivilegeGroups/{groupId}/Tags/{tagId}");
            Assert.True(taken.StatusCode == HttpStatusCode.OK, await taken.Content.ReadAsStringAsync());
            Assert.Empty(await Tags());

            // The group's viewer is given its unassigned floors (none: the partition has no elevator).
            using var viewerClient = factory.CreateClient();
            viewerClient.DefaultRequestHeaders.Add("Cookie", viewerCookie);
            var floors = await viewerClient.GetAsync($"/api/AccessPrivilegeGroups/{groupId}/Floors/Unassigned");
            Assert.True(floors.StatusCode == HttpStatusCode.OK, await floors.Content.ReadAsStringAsync());
            Assert.Empty(JObject.Parse(await floors.Content.ReadAsStringAsync())["results"]!);
        }
    }
}
