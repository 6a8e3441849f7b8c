/*
 * Builds a site, a panel and a door whose Monday time zone, holiday group and one-time run all
 * belong to that door. It then asks the door's TimeSpan endpoint at three instants, each chosen so
 * that a different source applies. A plain Monday gives the door time zone, a Monday holiday gives
 * the holiday's time zone, and a Monday inside the run gives the run. Finally the site's time zone
 * is changed and the door is asked again, so the instant is read as the site's local time.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Backend.Tests.Status;

namespace Backend.Tests.Schedules
{
    /// <summary>
    /// A door's schedule at a given time (/api/Doors/{id}/TimeSpan): the span of its door time zone for that weekday,
    /// on a holiday of its door holiday group the holiday time zone's, and during a one-time run the run's.
    /// </summary>
    public class DoorTimeSpanTests
    {
        [Fact]
        public async Task ADoorIsInItsTimeZonesSpanOnAHolidayInItsHolidayTimeZonesAndInItsOneTimeRun()
        {
            await using var web = new SignedInWebServer();
            await Schedule.AddPartition(web);
            // Starting from tomorrow keeps the Monday strictly in the future. On a Monday the loop
            // moves on seven days, and on a Sunday it stops after one.
            var monday = DateTime.UtcNow.Date.AddDays(1);
            while (monday.DayOfWeek != DayOfWeek.Monday) monday = monday.AddDays(1);
            // The holiday also falls on a Monday, so office hours would apply without it, and the
            // answer there shows that the holiday wins.
            var holiday = monday.AddDays(7);
            int doorId;
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                var partition = await db.Partitions.Include(a => a.Customer).SingleAsync();
                var site = new Site("HQ", null, "UTC") { Customer = partition.Customer, Partition = partition };
                var panel = new DoorPanel { Name = "Lobby panel", PanelMacAddress = "001122334455", PanelModel = "PRS-Door-Master", Installed = true, Customer = partition.Customer, Partition = partition, Site = site };
                var officeHours = new DoorTimeZone("Office hours") { Partition = partition };
                // Spans are minutes of the day with inclusive stops: 0-479 is 00:00-07:59,
                // 480-1019 is 08:00-16:59 and 1020-1439 is 17:00-23:59, so Monday is covered
                // without a gap.
                foreach (var (start, stop, mode) in new[] { (0, 479, DoorTimeZoneMode.Lockdown), (480, 1019, DoorTimeZoneMode.Card), (1020, 1439, DoorTimeZoneMode.Lockdown) })
                    officeHours.TimeSpans.Add(new DoorTimeSpan(DayOfWeek.Monday, start, stop, mode));
                var group = new HolidayDoorGroup("Holidays") { Partition = partition };
                var door = new Door { Name = "Lobby door", ParentPanel = panel, Customer = partition.Customer, DoorTimeZone = officeHours, HolidayTimeZoneGroup = group,
                    InsideArea = new Area("Inside", 1) { Site = site, Partition = partition }, OutsideArea = new Area("Outside", 2) { Site = site, Partition = partition } };
                var holidayHours = new HolidayDoorGroupTimeZone("Open house", null) { Partition = partition };
                // Here 600-839 is 10:00-13:59, the unlocked span that the holiday query at 10:00
                // falls into.
                foreach (var (start, stop, mode) in new[] { (0, 599, DoorTimeZoneMode.Lockdown), (600, 839, DoorTimeZoneMode.Unlock), (840, 1439, DoorTimeZoneMode.Lockdown) })
                    holidayHours.TimeSpans.Add(new HolidayDoorGroupTimeSpan(start, stop, mode));
                var openHouse = new Holiday("Open house", holiday, false, 1) { Partition = partition };
                openHouse.HolidayDoorGroups.Add(new HolidayDoorGroupAssignment(openHouse, holidayHours, group));
                // The run lies two weeks after the Monday, from 09:00 to 11:00, so the 10:00 query
                // below falls inside it on a day whose office hours would give card mode.
                var run = new DoorOneTimeRunTimeZone { Name = "Move in", Door = door, Partition = partition, StartTime = monday.AddDays(14).AddHours(9), StopTime = monday.AddDays(14).AddHours(11), TimeSpanState = DoorTimeZoneMode.Unlock };
                // Adding these roots also adds the time zones, group and areas that are reached
                // through their navigation properties.
                db.AddRange(site, panel, door, openHouse, run);
                await db.SaveChangesAsync();
                doorId = door.Id;
            }
            using var client = Schedule.Client(web);
            async Task<JObject> At(DateTime time)
            {
                var answer = await client.GetAsync($"/api/Doors/{doorId}/TimeSpan?Date={time:s}");
                Assert.True(answer.StatusCode == HttpStatusCode.OK, await answer.Content.ReadAsStringAsync());
                return JObject.Parse(await answer.Content.ReadAsStringAsync());
            }

            var weekday = await At(monday.AddHours(10));
            var onHoliday = await At(holiday.AddHours(10));
            var inRun = await At(monday.AddDays(14).AddHours(10));

            // The weekday span is reported from 08:00 (minute 480) to 16:59 (minute 1019), its
            // stop being the start of its last minute.
            Assert.Equal(("Timezone", "Office hours", (int)DoorTimeZoneMode.Card, monday.AddHours(8), monday.AddMinutes(1019)),
                ((string)weekday["scheduleType"]!, (string)weekday["scheduleName"]!, (int)weekday["mode"]!, (DateTime)weekday["startTime"]!, (DateTime)weekday["endTime"]!));
            // Minute 600 is 10:00, so the holiday span's start and the queried instant coincide
            // here.
            Assert.Equal(("Holiday", "Open house", (int)DoorTimeZoneMode.Unlock, holiday.AddHours(10)),
                ((string)onHoliday["scheduleType"]!, (string)onHoliday["scheduleName"]!, (int)onHoliday["mode"]!, (DateTime)onHoliday["startTime"]!));
            Assert.Equal(("OTR", "Move in"), ((string)inRun["scheduleType"]!, (string)inRun["scheduleName"]!));

            // The site moved to New York: 12:30 UTC on a July Monday is 08:30 there (daylight time), in the office hours.
            using (var db = await web.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))
            {
                (await db.Sites.SingleAsync(a => a.Name == "HQ")).TimeZone = "Eastern Standard Time";
                await db.SaveChangesAsync();
            }
            // The asked instant is minute 510 of the site's local day, inside the 480-1019 card
            // span of Monday's office hours.
            Assert.Equal(DoorTimeZoneMode.Card, (DoorTimeZoneMode)(int)(await At(new DateTime(2027, 7, 12, 12, 30, 0)))["mode"]!);
        }
    }
}
