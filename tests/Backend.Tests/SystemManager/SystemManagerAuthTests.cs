/*
 * Exercises the System Manager's /auth sign-in and its administrator management over HTTP, each
 * test on its own SystemManagerHost. The first test checks a refused password and then a session's
 * flags. The second has the first administrator add one without SystemAdmin and checks the
 * duplicate and bad-name refusals. It then signs in as the new administrator to see its calls
 * forbidden.
 */
using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;

namespace Backend.Tests.SystemManager
{
    /// <summary>
    /// Signing in to the System Manager with its own administrators, and their management.
    /// </summary>
    public class SystemManagerAuthTests
    {
        [Fact]
        public async Task SignsInAndRefusesAWrongPassword()
        {
            using var host = new SystemManagerHost();
            using var client = host.CreateClient();

            var wrong = await client.PostAsJsonAsync("/auth", new { UserName = "admin", Password = "wrong-password" });
            Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
            // The failed sign-in left no session, so the protected call answers 401 rather than
            // 403.
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/SystemInfo")).StatusCode);

            // The same client is used, and WebApplicationFactory clients keep cookies by default,
            // so this sign-in's session reaches the next request.
            var right = await client.PostAsJsonAsync("/auth", new { UserName = "admin", Password = "changeme" });
            Assert.Equal(HttpStatusCode.OK, right.StatusCode);
            var session = JObject.Parse(await client.GetStringAsync("/api/IsAuthenticated"));
            Assert.True((bool)session["authenticated"]);
            Assert.True((bool)session["systemAdmin"]);
        }

        /// <summary>
        /// A second administrator, added by the system administrator, signs in; without the
        /// SystemAdmin role it may not list the administrators nor change the settings (host name, time).
        /// </summary>
        [Fact]
        public async Task AddedAdministratorSignsInWithoutSystemAdminRights()
        {
            using var host = new SystemManagerHost();
            using var admin = await host.SignedIn();

            var added = await admin.PostAsJsonAsync("/api/Administrators",
                new { Username = "operator", Password = "operator-pw", Enabled = true, SystemAdmin = false, Language = "en-US" });
            Assert.Equal(HttpStatusCode.OK, added.StatusCode);
            // The same username a second time is refused with 400, so usernames must be unique.
            var again = await admin.PostAsJsonAsync("/api/Administrators",
                new { Username = "operator", Password = "operator-pw", Enabled = true, SystemAdmin = false });
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
            Assert.Contains("must not contain any of the Characters", await (await admin.PostAsJsonAsync("/api/Administrators",
                new { Username = "bad@name", Password = "operator-pw", Enabled = true, SystemAdmin = false })).Content.ReadAsStringAsync());

            var list = JObject.Parse(await admin.GetStringAsync("/api/Administrators"));
            // Order sorts the names, so the check holds whatever order the API lists them in.
            Assert.Equal(["admin", "operator"], list["administrators"].Select(a => (string)a["username"]).Order());

            using var operatorClient = await host.SignedIn("operator", "operator-pw");
            // Both the list and the settings change answer 403: the operator is signed in but
            // lacks the role.
            Assert.Equal(HttpStatusCode.Forbidden, (await operatorClient.GetAsync("/api/Administrators")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await operatorClient.PutAsJsonAsync("/api/Settings", new { Hostname = "appliance-3", NTPEnabled = true })).StatusCode);
        }
    }
}
