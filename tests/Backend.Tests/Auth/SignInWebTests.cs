using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing.Handlers;
using Backend.Tests.Status;

namespace Backend.Tests.Auth
{
    /// <summary>
    /// The first-run setup (/api/Customer) on an empty database and the administrator's sign-in with a
    /// local password (/auth), through the running web server.
    /// </summary>
    public class SignInWebTests
    {
        /// <summary>
        /// The first-run setup: the customer and its first administrator, annlee; with an SMTP port, its
        /// e-mail goes to that server on 127.0.0.1.
        /// </summary>
        internal static async Task FirstRun(HttpClient client, int smtpPort = 0)
        {
            var setup = JsonSerializer.SerializeToNode(new
            {
                Name = "Northwind", Description = "Head office", ServerAddress = "127.0.0.1",
                FirstName = "Ann", LastName = "Lee", Username = "annlee", EmailAddress = "ann@example.com",
                Password = "Secret#2024", PasswordConfirmation = "Secret#2024",
                TimeZone = "UTC", Language = "en-US", EmailEnableSSL = false,
            })!;
            if (smtpPort > 0)
                (setup["EmailHostAddress"], setup["EmailHostPort"], setup["EmailReplyAddress"]) = ("127.0.0.1", smtpPort, "server@example.com");
            var response = await client.PostAsJsonAsync("/api/Customer", setup);
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// A browser on this machine: its requests come from 127.0.0.1 and it keeps the cookies it is given.
        /// </summary>
        internal static HttpClient Browser(SignedInWebServer server) =>
            new(new CookieContainerHandler { InnerHandler = server.Factory.Server.CreateHandler(c => c.Connection.RemoteIpAddress = IPAddress.Loopback) })
            {
                BaseAddress = new Uri("http://localhost"),
            };

        internal static Task<HttpResponseMessage> SignIn(HttpClient client, string username, string password) =>
            client.PostAsJsonAsync("/auth", new { UserName = username, Password = password });

        [Fact]
        public async Task FirstRunThenSignInListAdministratorsAndSignOut()
        {
            await using var server = new SignedInWebServer();
            var client = Browser(server);
            await FirstRun(client);

            Assert.Equal(HttpStatusCode.OK, (await SignIn(client, "annlee", "Secret#2024")).StatusCode);
            var details = await client.GetAsync("/api/AuthDetails");
            Assert.True(details.IsSuccessStatusCode, await details.Content.ReadAsStringAsync());
            var list = await client.GetAsync("/api/Administrators");
            Assert.Equal(HttpStatusCode.OK, list.StatusCode);
            Assert.Contains("ann@example.com", await list.Content.ReadAsStringAsync());

            Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/auth/logout", null)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/Administrators")).StatusCode);
        }

        [Fact]
        public async Task WrongPasswordsAreRefusedUntilTheAccountLocks()
        {
            await using var server = new SignedInWebServer();
            var client = Browser(server);
            await FirstRun(client);

            // The setup runs once.
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/Customer", new
            {
                Name = "Again", ServerAddress = "127.0.0.1", FirstName = "Bob", LastName = "Ray", Username = "bobray", EmailAddress = "bob@example.com",
                Password = "Secret#2024", PasswordConfirmation = "Secret#2024", TimeZone = "UTC", Language = "en-US", EmailEnableSSL = false,
            })).StatusCode);

            Assert.Equal(HttpStatusCode.Unauthorized, (await SignIn(client, "nobody", "Secret#2024")).StatusCode);
            for (var i = 0; i < 5; i++)
                Assert.Equal(HttpStatusCode.Unauthorized, (await SignIn(client, "annlee", "wrong")).StatusCode);
            // Locked for a while after too many wrong passwords, even with the right one.
            var locked = await SignIn(client, "annlee", "Secret#2024");
            Assert.Equal(HttpStatusCode.BadRequest, locked.StatusCode);
            Assert.Contains("Account locked", await locked.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/Administrators")).StatusCode);
        }
    }
}
