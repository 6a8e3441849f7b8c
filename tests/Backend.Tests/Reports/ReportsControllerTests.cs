/*
 * Checks /api/Reports through a signed-in client, on a tenant built by the seeding helpers of
 * ReportGeneratorTests. Two door events are written, only one of them inside the last day, and
 * door activity for that day is then asked for as JSON rows, as CSV and as HTML with the same
 * query. The user list is checked plain and with Include=1, and a report request missing StartDate
 * is checked for its validation message. A direct ReportMapper call checks how camera and camera
 * profile names land in a stored notification.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Backend.Tests.Status;

namespace Backend.Tests.Reports
{
    /// <summary>
    /// The reports of /api/Reports as the signed-in system administrator gets them, on the tenant of
    /// <see cref="ReportGeneratorTests"/> (one door, one user with a card).
    /// </summary>
    public class ReportsControllerTests
    {
        /// <summary>
        /// Both bounds are written as date and time without an offset, together with TimeZone=UTC,
        /// page 1 and 50 rows a page, so one call yields the shared part of each report query.
        /// </summary>
        private static string Range(DateTime start, DateTime stop) =>
            $"StartDate={start:yyyy-MM-ddTHH:mm:ss}&StopDate={stop:yyyy-MM-ddTHH:mm:ss}&TimeZone=UTC&CurrentPage=1&PageSize=50";

        [Fact]
        public async Task DoorActivityOfTheRangeComesAsRowsCsvAndHtml()
        {
            await using var web = new SignedInWebServer();
            // Seed hands back an open database that the caller owns and must dispose, hence the
            // using block here and the Dispose call in the next test.
            var (db, _, partition, door) = await ReportGeneratorTests.Seed(web.Factory.Services);
            using (db)
            {
                await ReportGeneratorTests.Event(web.Factory.Services, db, partition, door, DateTime.UtcNow.AddHours(-2));
                // Three days back lies outside the one-day range of the query below, so of the two
                // events only the one from two hours ago is expected as a row.
                await ReportGeneratorTests.Event(web.Factory.Services, db, partition, door, DateTime.UtcNow.AddDays(-3));
            }
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);
            var query = Range(DateTime.UtcNow.AddDays(-1), DateTime.UtcNow) + "&selectedDoors=" + door.Id;

            var rows = JObject.Parse(await client.GetStringAsync("/api/Reports/DoorActivity?" + query));
            var row = Assert.Single((JArray)rows["results"]!);
            Assert.Equal("Front door", (string)row["doorname"]!);
            Assert.Equal("Door forced open.", (string)row["message"]!);

            var csv = await client.GetAsync("/api/Reports/DoorActivity/CSV?" + query);
            Assert.Equal("application/csv", csv.Content.Headers.ContentType!.MediaType);
            // Splitting drops empty entries, so a trailing newline does not add to the count of
            // two lines.
            Assert.Equal(2, (await csv.Content.ReadAsStringAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);

            var html = await client.GetStringAsync("/api/Reports/DoorActivity/HTML?" + query);
            Assert.Contains("Front door", html);
            // The placeholder must be gone from the page, which shows the report's content was put
            // into the HTML template.
            Assert.DoesNotContain("[[[CONTENT]]]", html);

            // A row's camera profile keeps the profile's own name beside its camera's.
            var mapped = ProtectorNet.Reports.ReportMapper.ToStoredNotification(new ProtectorNet.Db.ReportEntry
                { Id = 7, CameraId = 2, CameraName = "Lobby camera", CameraProfileId = 3, CameraProfileName = "Night" });
            Assert.Equal("Lobby camera", mapped.CameraNotification.Camera.Name);
            Assert.Equal("Night", mapped.CameraProfileNotification.CameraProfile.Name);
        }

        [Fact]
        public async Task UserListHoldsTheTenantsUsersWithTheirCards()
        {
            await using var web = new SignedInWebServer();
            var (db, _, partition, _) = await ReportGeneratorTests.Seed(web.Factory.Services);
            db.Dispose();
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var list = JObject.Parse(await client.GetStringAsync("/api/Reports/UserList?CurrentPage=1&PageSize=50&orderBy=[LastName]"));

            var user = Assert.Single((JArray)list["results"]!);
            Assert.Equal("Lee", (string)user["lastName"]!);
            Assert.Equal("3456", (string)user["cardNumber"]!);

            // One card a user ("1"): the row still carries the user's partitions.
            var oneCard = JObject.Parse(await client.GetStringAsync("/api/Reports/UserList?CurrentPage=1&PageSize=50&orderBy=[LastName]&Include=1"));
            // The collection expression holds the partition seeded above, and the row must list it
            // as its only partition.
            Assert.Equal([partition.Id], Assert.Single((JArray)oneCard["results"]!)["partitions"]!.Select(e => (int)e));
        }

        [Fact]
        public async Task AReportWithoutItsStartDateIsRefusedWithTheRequiredMessage()
        {
            await using var web = new SignedInWebServer();
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var refused = await client.GetAsync("/api/Reports/DoorActivity?StopDate=2026-01-01&TimeZone=UTC&CurrentPage=1&PageSize=50");

            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            var errors = JObject.Parse(await refused.Content.ReadAsStringAsync())["errors"]!;
            // Model validation keys its errors by property name, and the first message under
            // StartDate must be the required-attribute text.
            Assert.Equal(ProtectorNet.Lang.Validation.AttributeRequired, (string)errors["StartDate"]![0]!);
        }
    }
}
