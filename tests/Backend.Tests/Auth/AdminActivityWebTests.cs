/*
 * Drives the running web server through an HTTP client signed in as a first administrator created
 * on first run. It makes a security group, adds a second administrator, edits that administrator
 * twice and deletes them, then reads the administrative log and checks that each action left an
 * entry worded as expected. The server and sign-in helpers come from SignInWebTests.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Backend.Tests.Status;

namespace Backend.Tests.Auth
{
    /// <summary>
    /// The administrators' activity log (090) through the running web server: the changes of a
    /// signed-in administrator read back from /api/Reports/AdministrativeLog.
    /// </summary>
    public class AdminActivityWebTests
    {
        [Fact]
        public async Task ChangesAreReadBackFromTheAdministrativeLog()
        {
            await using var server = new SignedInWebServer();
            var ann = SignInWebTests.Browser(server);
            await SignInWebTests.FirstRun(ann);
            await SignInWebTests.SignIn(ann, "annlee", "Secret#2024");
            await ann.PostAsJsonAsync("/api/SecurityGroups", new { Name = "Front desk", Members = Array.Empty<int>(), Privileges = new { } });
            var bob = await ann.PostAsJsonAsync("/api/Administrators", new
            {
                FirstName = "Bob", LastName = "Ray", Username = "bobray", EmailAddress = "bob@example.com", Password = "Secret#2025",
                PasswordConfirmation = "Secret#2025", AuthenticationMethod = "Local", Language = "en-US", SecurityGroups = Array.Empty<int>(), Privileges = new { },
            });
            // The id returned by the create call addresses the later edit and delete.
            var bobId = (await bob.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
            await ann.PutAsJsonAsync($"/api/Administrators/{bobId}", new { Properties = new[] { new { Name = "LastName", Value = "Rayne" } } });
            // An edit that sends Bob's own e-mail address again is no clash with another administrator.
            var sameEmail = await ann.PutAsJsonAsync($"/api/Administrators/{bobId}", new { Properties = new[] { new { Name = "EmailAddress", Value = "bob@example.com" } } });
            // The response body becomes the failure message, so a refusal shows the server's
            // reason.
            Assert.True(sameEmail.IsSuccessStatusCode, await sameEmail.Content.ReadAsStringAsync());
            await ann.DeleteAsync($"/api/Administrators/{bobId}");

            // A window from a day before to a day after now, in UTC, takes in every entry made by
            // this test, whatever the time of day.
            var (from, to) = (DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd"), DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-dd"));
            var log = await ann.GetFromJsonAsync<JsonElement>(
                $"/api/Reports/AdministrativeLog?CurrentPage=1&PageSize=20&TimeZone=UTC&StartDate={from}&StopDate={to}&selectedAdministrators=[]&partitionIds=[]");
            var entries = log.GetProperty("results").EnumerateArray().Select(e => e.GetProperty("logEntry").GetString()).ToList();
            Assert.Contains("Ann Lee login from 127.0.0.1", entries);
            Assert.Contains("Ann Lee added SecurityGroup Front desk", entries);
            Assert.Contains("Ann Lee added Administrator Bob Ray", entries);
            // Matched by prefix, because the modify entry goes on past the administrator's name.
            Assert.Contains(entries, e => e!.StartsWith("Ann Lee modified Administrator Bob Rayne"));
            // The delete entry names the administrator by the last name given in the earlier edit.
            Assert.Contains("Ann Lee deleted Administrator Bob Rayne", entries);
        }
    }
}
