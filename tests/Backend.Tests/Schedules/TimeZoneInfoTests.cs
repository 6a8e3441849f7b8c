/*
 * Reads two helper endpoints with a signed-in client. One returns the current time, which is
 * compared with the test machine's local clock. The other lists the door time span states, and an
 * unknown mode name is refused.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Backend.Tests.Status;

namespace Backend.Tests.Schedules
{
    /// <summary>
    /// The helpers the schedule screens read through the web server: the server's current time
    /// and the states a door time span can take.
    /// </summary>
    public class TimeZoneInfoTests
    {
        [Fact]
        public async Task TheCurrentTimeIsTheServersClock()
        {
            await using var web = new SignedInWebServer();
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var time = (string)JObject.Parse(await client.GetStringAsync("/api/CurrentTime"))["time"]!;

            // The time comes as a bare hh:mm:ss string and is parsed exactly, so any other shape
            // throws.
            var read = TimeSpan.ParseExact(time, "hh\\:mm\\:ss", null);
            // Duration makes the gap positive whichever clock is ahead, and one minute of slack
            // absorbs the request's delay.
            Assert.InRange((DateTime.Now.TimeOfDay - read).Duration(), TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }

        [Fact]
        public async Task DoorTimeSpanStatesAreListedAndAnUnknownModeIsRefused()
        {
            await using var web = new SignedInWebServer();
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.Cookie);

            var states = JArray.Parse(await client.GetStringAsync("/api/TimeSpanStates/DoorTimeZoneMode"));
            // Only state index 1 is pinned, by name and colour; the other states may take any
            // values.
            Assert.Contains(states, a => (int)a["index"]! == 1 && (string)a["name"]! == "Card" && (string)a["color"]! == "#ffe400");
            var unknown = await client.GetAsync("/api/TimeSpanStates/NoSuchMode");
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        }
    }
}
