/*
 * Tests SitesController directly, without HTTP, against a ConfigDatabase that each test creates
 * and disposes. Sites builds a fresh controller from the database's services and passes it through
 * db.Signed. AddSite calls the controller with a UTC time zone in the database's partition and
 * unwraps the new id from the OkObjectResult. The tests check a site with a 26-bit custom card
 * format and its logged addition, the refusal of a name that differs only by case, and card
 * mappings that must carry their values before they mark the partition's panels.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebServices.SitesService;

namespace Backend.Tests.HardwareConfiguration
{
    /// <summary>
    /// The web server's site controller (/api/Sites) on a tenant database of its own: a site with
    /// its default area, its 26-bit card format and card mappings, each change logged and, once
    /// the partition has a panel, flagged for the panel's reconfiguration.
    /// </summary>
    public class SitesTests
    {
        /// <summary>
        /// Two constructor dependencies are passed as null!, which only silences the nullable
        /// check; the others come from the test database's services.
        /// </summary>
        private static SitesController Sites(ConfigDatabase db) => db.Signed(new SitesController(
            db.Get<IMultiTenantConfigurationManager>(), db.Get<ITenantDatabaseLocator>(), null!,
            db.Get<IAdminActivityFactory>(), db.Get<IPrivilegeCache>(), db.Get<ITenantCacheClient>(), null!));

        private static async Task<int> AddSite(ConfigDatabase db, string name)
        {
            // PartitionId ties the new site to the partition ConfigDatabase created, which the
            // first test checks on the stored site.
            var added = await Sites(db).AddSite(new AddSite { Name = name, TimeZone = TimeZoneInfo.Utc.StandardName, PartitionId = db.PartitionId });
            // Assert.IsType fails on any result other than OkObjectResult, so callers get an id
            // only for an accepted site.
            return ((GenericAddResponse)Assert.IsType<OkObjectResult>(added.Result).Value!).Id;
        }

        [Fact]
        public async Task ASiteIsAddedWithItsAreaAndA26BitCardFormatAndLogged()
        {
            await using var db = await ConfigDatabase.Create();

            var siteId = await AddSite(db, "Head office");
            // Start plus length chains the fields: the site code starts at 1 and ends before 1 + 8
            // = 9, where the card number starts, and the card number ends before 9 + 16 = 25.
            var format = await Sites(db).UpdateCustomCardFormat(siteId, new SiteCustomCardFormat
            {
                NumOfBits = 26, SiteCodeStart = 1, SiteCodeLength = 8, CardNumberStart = 9, CardNumberLength = 16
            });
            // A non-zero id shows the format received a database key.
            Assert.NotEqual(0, format.Value!.Id);

            using var ctx = await db.Db();
            var site = await ctx.Sites.Include(a => a.CustomCardFormat).SingleAsync(a => a.Id == siteId);
            Assert.Equal(26, site.CustomCardFormat.NumOfBits);
            Assert.Equal(db.PartitionId, site.PartitionId);
            // Exactly one area exists for the new site, the default one created along with it.
            Assert.Single(await ctx.Areas.Where(a => a.SiteId == siteId).ToListAsync());
            var logged = await ctx.AdministrativeActivity.Where(a => a.TargetId == siteId).ToListAsync();
            Assert.Contains(logged, a => a.ActivityType == ActivityType.Added);
        }

        [Fact]
        public async Task ASecondSiteOfTheSameNameIsRefused()
        {
            await using var db = await ConfigDatabase.Create();
            await AddSite(db, "Warehouse");

            // Only the letter case differs from Warehouse, so the name check ignores case; the
            // result is only required not to be OK, whatever error it carries.
            var again = await Sites(db).AddSite(new AddSite { Name = "WAREHOUSE", TimeZone = TimeZoneInfo.Utc.StandardName, PartitionId = db.PartitionId });

            Assert.IsNotType<OkObjectResult>(again.Result);
            using var ctx = await db.Db();
            // The count covers every site in this test's own database, so 1 means the refused
            // request added nothing.
            Assert.Equal(1, await ctx.Sites.CountAsync());
        }

        [Fact]
        public async Task CardMappingsNeedTheirFlagsValuesAndFlagThePartitionsPanels()
        {
            await using var db = await ConfigDatabase.Create();
            var siteId = await AddSite(db, "Plant");
            using (var ctx = await db.Db())
            {
                var site = await ctx.Sites.Include(a => a.Partition).ThenInclude(a => a.Customer).SingleAsync(a => a.Id == siteId);
                // An installed door panel in the site's partition gives the later mapping a panel
                // whose partition it can mark.
                ctx.Add(new DoorPanel(site.Partition.Customer, site.Partition, "PRS2", site, "Front", "", "001122334455", 0) { Installed = true });
                await ctx.SaveChangesAsync();
            }
            // Marked is cleared after the panel is saved, so only marks made by the mapping calls
            // below are seen.
            db.PanelChanges.Marked.Clear();

            // A MapCard mapping with a site code but no card numbers is refused and marks no
            // partition.
            var missing = await Sites(db).AddSiteCardMapping(siteId, new SiteCardMapping { MappingFlag = CardMappingFlag.MapCard, SiteCodeIn = 12 });
            Assert.IsNotType<GenericAddResponse>(missing.Value);
            Assert.Empty(db.PanelChanges.Marked);

            // With CardNumberIn and CardNumberOut set, the same mapping is stored and the
            // partition's id appears in Marked.
            var added = await Sites(db).AddSiteCardMapping(siteId, new SiteCardMapping { MappingFlag = CardMappingFlag.MapCard, SiteCodeIn = 12, CardNumberIn = 100, CardNumberOut = 200 });
            Assert.NotEqual(0, added.Value!.Id);
            Assert.Contains(db.PartitionId, db.PanelChanges.Marked);
        }
    }
}
