/*
 * Drives the running web server with real HTTP requests and checks what comes back. Some tests
 * seed the tenant database directly with a customer, a partition, a security group and one
 * administrator, and then build a session by hand. Others go through the first-run and sign-in
 * helpers of SignInWebTests and create groups, administrators and service-account requests through
 * the API. API keys are sent on a request built on the test server itself, so that the caller's
 * address can be set. Each test starts its own server, so the tests share no state.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI;
using ProtectorNet.WebServices;
using Backend.Tests.Status;

namespace Backend.Tests.Auth
{
    /// <summary>
    /// Administrators through the running web server: what a security group's privileges let a
    /// signed-in administrator list, the API key of a service account ("apikey" scheme) and the
    /// service-account request whose key goes to its callback.
    /// </summary>
    public class AdministratorWebTests
    {
        /// <summary>
        /// Seeds the tenant whose id is Guid.Empty and returns the new administrator together with
        /// the id of the one group it is in. When no permissions are passed, the group gets no
        /// privilege rows at all.
        /// </summary>
        private static async Task<(Administrator, int)> AddAdministratorInGroup(SignedInWebServer server, bool systemAdmin, params Permissions[] permissions)
        {
            using var db = await server.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = SignedInWebServer.InTrial(server.Factory.Services, new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" });
            var partition = new Partition("Main") { Customer = customer };
            var group = new SecurityGroup { Name = "Front desk", Customer = customer, CreatedOn = DateTime.UtcNow };
            var ann = new Administrator("ann", "Lee", "ann", "ann@example.com", systemAdmin) { Customer = customer, Language = "en-US" };
            // The first save gives the rows their keys, so partition.Id is set before the
            // privileges below read it.
            db.AddRange(customer, partition, group, ann);
            await db.SaveChangesAsync();
            db.Add(new SecurityGroupAdministrator { Administrator = ann, SecurityGroup = group });
            // Adds one partition-scoped allow per permission, all on the same group and partition.
            // Each element of the array becomes its own row.
            db.AddRange(permissions.Select(p => Privilege.PartitionAllow(p, group, partition.Id)));
            await db.SaveChangesAsync();
            return (ann, group.Id);
        }

        /// <summary>
        /// Sends a GET with one extra header, used here for the session cookie, and keeps only the
        /// status code.
        /// </summary>
        private static async Task<HttpStatusCode> Get(HttpClient client, string path, string header, string value)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Add(header, value);
            return (await client.SendAsync(request)).StatusCode;
        }

        /// <summary>
        /// A request from 127.0.0.1 (the key handler checks the caller's address) with the key in its header.
        /// </summary>
        private static async Task<HttpStatusCode> WithKey(SignedInWebServer server, string path, string key)
        {
            // TestServer.SendAsync builds the HttpContext directly, which lets the test set
            // Connection.RemoteIpAddress. A request sent through an HttpClient could not choose
            // that address.
            var context = await server.Factory.Server.SendAsync(c =>
            {
                c.Request.Method = "GET";
                c.Request.Path = path;
                c.Request.Headers[Vendor.APITokenName] = key;
                c.Connection.RemoteIpAddress = IPAddress.Loopback;
            });
            // The status is read off the finished context, since no HttpResponseMessage is made on
            // this path.
            return (HttpStatusCode)context.Response.StatusCode;
        }

        /// <summary>
        /// A non-system administrator holding View_SecurityGroups and Edit_Administrators may read
        /// its group's privileges but is refused the approve list. So Edit_Administrators on its
        /// own does not open that path.
        /// </summary>
        [Fact]
        public async Task GroupPrivilegesAllowOneListAndRefuseAnother()
        {
            await using var server = new SignedInWebServer();
            var (ann, group) = await AddAdministratorInGroup(server, false, Permissions.View_SecurityGroups, Permissions.Edit_Administrators);
            using var db = await server.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            using var scope = server.Factory.Services.CreateScope();
            var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
            // The session is built straight from the tenant database and the privilege cache
            // instead of through the sign-in endpoint. The DefaultHttpContext only carries the
            // scope's services as RequestServices.
            var cookie = server.CookieOf(await context.BuildAdminSession(db, scope.ServiceProvider.GetRequiredService<IPrivilegeCache>(), Guid.Empty, ann));
            // Each request below adds the cookie header explicitly with the value built above.
            var client = server.Factory.CreateClient();

            Assert.Equal(HttpStatusCode.OK, await Get(client, $"/api/SecurityGroups/{group}/Privileges", "Cookie", cookie));
            Assert.Equal(HttpStatusCode.Forbidden, await Get(client, "/api/Administrators/Approve", "Cookie", cookie));
        }

        [Fact]
        public async Task ApiKeyIsAcceptedUntilRevoked()
        {
            await using var server = new SignedInWebServer();
            // A system administrator with no group privileges, seeded only so that the service
            // account has an administrator id to hang on.
            var (ann, _) = await AddAdministratorInGroup(server, true);
            var client = server.Factory.CreateClient();

            // The service account is created with the server's own signed-in cookie, not one for
            // the seeded administrator. The ResponseKey of the reply is the API key used below.
            using var make = new HttpRequestMessage(HttpMethod.Post, $"/api/ServiceAccounts/{ann.Id}") { Content = JsonContent.Create(new { Expiry = 12 }) };
            make.Headers.Add("Cookie", server.Cookie);
            var made = await client.SendAsync(make);
            Assert.Equal(HttpStatusCode.OK, made.StatusCode);
            var key = (await made.Content.ReadFromJsonAsync<ServiceAccountResponse>())!.ResponseKey;

            // The key is accepted on the administrator list before revocation. After the DELETE on
            // the same path, the same key gets 401 rather than 403.
            Assert.Equal(HttpStatusCode.OK, await WithKey(server, "/api/Administrators", key));

            using var revoke = new HttpRequestMessage(HttpMethod.Delete, $"/api/ServiceAccounts/{ann.Id}");
            revoke.Headers.Add("Cookie", server.Cookie);
            Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(revoke)).StatusCode);

            Assert.Equal(HttpStatusCode.Unauthorized, await WithKey(server, "/api/Administrators", key));
        }

        /// <summary>
        /// Covers the whole chain through the API: a group with two privileges, a new administrator
        /// placed in it, a sign-in as that administrator, and removal from the group.
        /// </summary>
        [Fact]
        public async Task AddedInANewGroupSignsInAndSeesOneListAllowedAndOneRefused()
        {
            await using var server = new SignedInWebServer();
            var ann = SignInWebTests.Browser(server);
            await SignInWebTests.FirstRun(ann);
            await SignInWebTests.SignIn(ann, "annlee", "Secret#2024");

            // The group starts with no members and no privileges. Its id is read from the "id"
            // property of the JSON that comes back.
            var group = await ann.PostAsJsonAsync("/api/SecurityGroups", new { Name = "Front desk", Members = Array.Empty<int>(), Privileges = new { } });
            var groupId = (await group.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
            // Administrators are seen across the tenant, users in the Default partition (1) of the first run.
            var privileges = await ann.PutAsJsonAsync($"/api/SecurityGroups/{groupId}/Privileges", new
            {
                Privileges = new Dictionary<string, Dictionary<int, object>>
                {
                    ["View_Administrators"] = new() { [0] = new { Mode = "All" } },
                    ["View_Users"] = new() { [1] = new { Mode = "All" } },
                },
            });
            Assert.Equal(HttpStatusCode.OK, privileges.StatusCode);
            // An anonymous object, so `with` can copy it below with a few properties changed.
            var bob = new { FirstName = "Bob", LastName = "Ray", Username = "bobray", EmailAddress = "bob@example.com", Password = "Secret#2025", PasswordConfirmation = "Secret#2025", AuthenticationMethod = "Local", Language = "en-US", SecurityGroups = new[] { groupId }, Privileges = new { } };
            var added = await ann.PostAsJsonAsync("/api/Administrators", bob);
            Assert.Equal(HttpStatusCode.OK, added.StatusCode);

            // The copy also changes the username and e-mail address so that they do not clash with
            // the administrator just added. The 400 then carries the first-name message.
            var unnamed = await ann.PostAsJsonAsync("/api/Administrators", bob with { FirstName = "", Username = "carlray", EmailAddress = "carl@example.com" });
            Assert.Equal(HttpStatusCode.BadRequest, unnamed.StatusCode);
            Assert.Contains("The First name field is required.", await unnamed.Content.ReadAsStringAsync());

            var asBob = SignInWebTests.Browser(server);
            // A fresh client signs in as the new administrator. View_Administrators lets it list
            // administrators, but without View_SecurityGroups the group's privilege list is
            // forbidden.
            Assert.Equal(HttpStatusCode.OK, (await SignInWebTests.SignIn(asBob, "bobray", "Secret#2025")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await asBob.GetAsync("/api/Administrators")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await asBob.GetAsync($"/api/SecurityGroups/{groupId}/Privileges")).StatusCode);
            // Lists the administrators holding View_Administrators. The first-run administrator's
            // full name appears; the new administrator's does not.
            var others = await asBob.GetStringAsync("/api/Administrators/ByPrivilege/View_Administrators/true");
            // Only the id and name of each administrator come back, not the whole account.
            Assert.Contains("\"name\":\"Ann Lee\"", others);
            Assert.DoesNotContain("Bob Ray", others);
            Assert.DoesNotContain("firstName", others);

            // Taken out of the group, Bob loses its privileges at once.
            var bobId = (await added.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
            // Removing the membership through the group's API is enough. The new administrator's
            // session, already signed in, is refused on its next request without signing in again.
            Assert.Equal(HttpStatusCode.OK, (await ann.DeleteAsync($"/api/SecurityGroups/{groupId}/Administrators/{bobId}")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await asBob.GetAsync("/api/Administrators")).StatusCode);
        }

        /// <summary>
        /// Approving a service-account request makes the server post the new account's key, as the
        /// request body, to the callback URL the request named.
        /// </summary>
        [Fact]
        public async Task ApprovedAccountRequestPostsItsKeyToTheCallback()
        {
            await using var server = new SignedInWebServer();
            var ann = SignInWebTests.Browser(server);
            await SignInWebTests.FirstRun(ann);
            await SignInWebTests.SignIn(ann, "annlee", "Secret#2024");
            // Binding a TcpListener to port 0 makes the system pick a free port. The listener is
            // stopped so the HttpListener can take that port; HttpListener prefixes must end in a
            // slash.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var callback = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/key/";
            free.Stop();
            using var listener = new HttpListener { Prefixes = { callback } };
            listener.Start();
            // The task for the first incoming callback request is taken now and awaited only after
            // the approval has been sent.
            var posted = listener.GetContextAsync();

            var request = await ann.PostAsJsonAsync("/api/ServiceAccountRequests", new { Name = "Door sync", CallbackURL = callback, RequestedPermissionsCSV = "View_Users" });
            var id = (await request.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
            // The approval is not awaited yet. The callback's request is read and its response
            // closed first, and only then is the approval's status checked.
            var approve = ann.PostAsJsonAsync("/api/ServiceAccountRequests/Approve", new
            {
                Id = id, EmailAddress = "sync@example.com", SystemAdmin = false,
                Privileges = new[] { new { PartitionId = 1, Permissions = new[] { "View_Users" } } },
            });
            var context = await posted;
            var key = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            // Closing the response answers the server's post to the callback.
            context.Response.Close();
            Assert.Equal(HttpStatusCode.OK, (await approve).StatusCode);

            // The key read from the callback body works as an API key on the security-group list,
            // sent from the loopback address.
            Assert.Equal(HttpStatusCode.OK, await WithKey(server, "/api/SecurityGroups", key));
        }
    }
}
