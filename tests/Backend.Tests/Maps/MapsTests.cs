/*
 * Runs the maps API end to end against an in-process web host switched to the embedded vendor
 * services. A door is seeded straight into the tenant database along with its customer, partition,
 * site, panel and area, and only their ids are kept. A system administrator's client then uploads
 * a generated PNG as a map and places the door on it. It reads back the map's size, the served
 * image, the thumbnail stored beside the file and the placed object, and finally deletes the map
 * and checks that its file is gone.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using SkiaSharp;
using Backend.Tests.Status;

namespace Backend.Tests.Maps
{
    /// <summary>
    /// Maps (/api/Maps) as the embedded vendor build runs them: an uploaded floor plan kept by the
    /// file storage and a door placed on it.
    /// </summary>
    // The web server's start loads the status metadata cache, which loads once per process.
    [Collection("Status metadata")]
    public class MapsTests
    {
        /// <summary>
        /// Wraps JSON text as a UTF-8 request body with the application/json media type, so the
        /// controllers bind it as JSON.
        /// </summary>
        private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

        /// <summary>
        /// Builds a solid-colour PNG of the given size and returns it as a base64 data URL.
        /// Png(800, 600) gives an 800×600 image, and the test later expects that size back from the
        /// map and half of it in the thumbnail.
        /// </summary>
        private static string Png(int width, int height)
        {
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(SKColors.SteelBlue);
            using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
            return "data:image/png;base64," + Convert.ToBase64String(data.ToArray());
        }

        [Fact]
        public async Task AFloorPlanIsUploadedAndADoorPlacedOnIt()
        {
            await using var web = new SignedInWebServer();
            // The derived factory carries the embedded vendor services. The seeding below and the
            // HTTP client both use this same factory, so they share its services and its database.
            var factory = web.Factory.WithWebHostBuilder(host => host.ConfigureTestServices(SignedInWebServer.UseEmbeddedVendor));
            int partitionId, siteId, doorId;
            // The context is disposed before any request is sent, so the API only sees rows that
            // have already been saved.
            using (var db = await factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var customer = SignedInWebServer.InTrial(factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var partition = new Partition("Main") { Customer = customer };
                var site = new Site("HQ", null, "UTC") { Customer = customer, Partition = partition };
                var panel = new DoorPanel { Name = "Lobby", PanelMacAddress = "001122334455", PanelModel = "PRS-Door-Master", Customer = customer, Partition = partition, Site = site };
                var area = new Area("Outside", 0) { Site = site, Partition = partition };
                var door = new Door
                {
                    Name = "Front door", ParentPanel = panel, IndexOnPanel = 0, Customer = customer, SecurityLevel = new SecurityLevel { Name = "Normal", Customer = customer },
                    DoorTimeZone = new DoorTimeZone("Always") { Partition = partition }, HolidayTimeZoneGroup = new HolidayDoorGroup("Holidays") { Partition = partition },
                    InsideArea = area, OutsideArea = area
                };
                // Only the administrator and the door are added explicitly. The customer,
                // partition, site, panel, area, security level, time zone and holiday group are
                // reached through their navigation properties and are inserted with them.
                db.AddRange(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer }, door);
                // The generated ids exist only after this save, which is why they are read on the
                // next line.
                await db.SaveChangesAsync();
                (partitionId, siteId, doorId) = (partition.Id, site.Id, door.Id);
            }
            using var client = factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", SignedInWebServer.CookieOf(factory, SignedInWebServer.SysAdmin()));

            var added = await client.PostAsync("/api/Maps", Json(
                $"{{\"Name\":\"Ground floor\",\"PartitionId\":{partitionId},\"SiteId\":{siteId},\"ImageData\":\"{Png(800, 600)}\"}}"));
            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            var mapId = (int)JObject.Parse(await added.Content.ReadAsStringAsync())["id"]!;
            // Type 0 with a DoorId places the seeded door at pixel (120, 80), the point that is
            // checked back from the objects list below.
            var placed = await client.PostAsync($"/api/Maps/{mapId}/Objects", Json($"{{\"Type\":0,\"X\":120,\"Y\":80,\"DoorId\":{doorId}}}"));
            Assert.True(placed.StatusCode == HttpStatusCode.OK, await placed.Content.ReadAsStringAsync());

            var map = JObject.Parse(await client.GetStringAsync($"/api/Maps/{mapId}"))["result"]!;
            Assert.Equal(("Ground floor", 800, 600), ((string)map["name"]!, (int)map["width"]!, (int)map["height"]!));
            // The stored file's path is rebuilt from the path locator's map upload folder plus the
            // map id and .png. It is compared byte for byte with what /content/cloud serves.
            var onDisk = Path.Combine(factory.Services.GetRequiredService<IPathLocator>().GetUploadPath(Guid.Empty, UploadType.Map), mapId + ".png");
            var served = await client.GetAsync($"/content/cloud/Maps/{mapId}.png");
            Assert.Equal(HttpStatusCode.OK, served.StatusCode);
            Assert.Equal(await File.ReadAllBytesAsync(onDisk), await served.Content.ReadAsByteArrayAsync());
            // ChangeExtension with null strips .png, so 7.png becomes 7-thumb.png. For an 800×600
            // upload the thumbnail is expected at 400×300.
            using (var thumb = SKBitmap.Decode(Path.ChangeExtension(onDisk, null) + "-thumb.png"))
                Assert.Equal((400, 300), (thumb.Width, thumb.Height));
            var placedDoor = Assert.Single(JObject.Parse(await client.GetStringAsync($"/api/Maps/{mapId}/Objects"))["results"]!);
            Assert.Equal(("Front door", 120, 80), ((string)placedDoor["name"]!, (int)placedDoor["x"]!, (int)placedDoor["y"]!));

            Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/Maps/{mapId}")).StatusCode);
            // Deleting the map must also remove its image from the upload folder.
            Assert.False(File.Exists(onDisk));
        }
    }
}
