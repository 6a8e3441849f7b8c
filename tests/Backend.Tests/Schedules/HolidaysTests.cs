/*
 * Exercises holiday creation through /api/Holidays and calls the preset date generator directly.
 * The first test seeds its own customer, partition, administrator, door holiday group and holiday
 * time zone, then posts a recurring Independence Day preset for that group. It finds the holiday
 * by the id read from the database and checks the stored preset type and its single door group
 * link. It also calls the preset initial dates endpoint and shows that a second holiday on the
 * same day is refused. The two other tests pass a year string and a preset to HolidayGenerator and
 * compare the date it returns.
 */
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.Schedules
{
    /// <summary>
    /// The web server's holidays (/api/Holidays): a preset holiday added to a door holiday group with
    /// its holiday time zone, found, and the preset dates the holiday generator (083) gives.
    /// </summary>
    public class HolidaysTests
    {
        [Fact]
        public async Task APresetHolidayIsAddedToADoorHolidayGroupAndFound()
        {
            await using var web = new SignedInWebServer();
            int groupId, timeZoneId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                // The partition is added only through the group and time zone that reference it,
                // and the customer only through the partition and administrator; EF Core adds
                // every entity reachable from the added ones, so one SaveChangesAsync stores them
                // all.
                var customer = SignedInWebServer.InTrial(web.Factory.Services, new Customer { Name = "Customer", ServerAddress = "127.0.0.1", ServerPort = 11000 });
                var partition = new Partition("Partition") { Customer = customer };
                // The signed-in administrator (id 1), whom the activity log names.
                db.Administrators.Add(new Administrator("Ada", "Admin", "admin", "admin@example.com", true) { Customer = customer });
                var group = new HolidayDoorGroup("Front doors") { Partition = partition };
                var timeZone = new HolidayDoorGroupTimeZone("Closed", null) { Partition = partition };
                db.AddRange(group, timeZone);
                await db.SaveChangesAsync();
                (groupId, timeZoneId) = (group.Id, timeZone.Id);
            }
            // The client is built by hand here instead of through Schedule.Client, but it carries
            // the same sign-in cookie.
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            // PresetHolidayType is sent as the enum's integer value, and DoorGroups pairs the
            // seeded group with the time zone it takes on the holiday.
            var added = await client.PostAsync("/api/Holidays", new StringContent(
                $"{{\"Name\":\"Independence Day\",\"InitialDate\":\"2027-07-04\",\"WillReoccur\":true,\"PresetHolidayType\":{(int)HolidayEnums.IndependenceDay}," +
                $"\"DoorGroups\":[{{\"Id\":{groupId},\"TimeZoneId\":{timeZoneId}}}]}}", Encoding.UTF8, "application/json"));

            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            // The add answers no id (one request may add a holiday in several partitions).
            int id;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
                id = (await db.Holidays.SingleAsync()).Id;
            // The GET uses the id found in the database, because the POST's answer is not read for
            // one.
            var found = await client.GetAsync($"/api/Holidays/{id}");
            Assert.True(found.StatusCode == HttpStatusCode.OK, await found.Content.ReadAsStringAsync());
            Assert.Contains("Independence Day", await found.Content.ReadAsStringAsync());
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var holiday = await db.Holidays.Include(a => a.HolidayDoorGroups).SingleAsync(a => a.Id == id);
                Assert.Equal(HolidayEnums.IndependenceDay, holiday.PresetHolidayType);
                Assert.Equal(groupId, Assert.Single(holiday.HolidayDoorGroups).DoorGroupId);
            }
            // Only the status of the preset dates is checked here, not their content.
            var presets = await client.GetAsync("/api/Holidays/Preset/GetInitialDates");
            Assert.True(presets.StatusCode == HttpStatusCode.OK, await presets.Content.ReadAsStringAsync());

            // A second holiday on the same day, at another hour, is a duplicate.
            var again = await client.PostAsync("/api/Holidays", new StringContent(
                $"{{\"Name\":\"Fourth\",\"InitialDate\":\"2027-07-04T10:00:00\",\"WillReoccur\":false," +
                $"\"DoorGroups\":[{{\"Id\":{groupId},\"TimeZoneId\":{timeZoneId}}}]}}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        }

        [Fact]
        public void PresidentsDayIsTheThirdMondayInFebruary()
        {
            // The year goes in as a string; equality with a date-only DateTime requires the
            // returned value to carry no time of day.
            Assert.Equal(new DateTime(2026, 2, 16), new ProtectorNet.Holidays.HolidayGenerator().GetHolidayDate("2026", HolidayEnums.PresidentsDay));
        }

        [Fact]
        public void SukkotDaysFollowOneAnother()
        {
            var generator = new ProtectorNet.Holidays.HolidayGenerator();
            Assert.Equal(new DateTime(2030, 10, 13), generator.GetHolidayDate("2030", HolidayEnums.Sukkot2));
        }
    }
}
