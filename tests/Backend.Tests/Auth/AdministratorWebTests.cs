using System.Net;
using System.Net.Http.Json;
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
    /// signed-in administrator list, and the API key of a service account ("apikey" scheme).
    /// </summary>
    public class AdministratorWebTests
    {
        private static async Task<(Administrator, int)> AddAdministratorInGroup(SignedInWebServer server, bool systemAdmin, params Permissions[] permissions)
        {
            using var db = await server.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            var customer = new Customer { Name = "Northwind", ServerAddress = "127.0.0.1" };
            var partition = new Partition("Main") { Customer = customer };
            var group = new SecurityGroup { Name = "Front desk", Customer = customer, CreatedOn = DateTime.UtcNow };
            var ann = new Administrator("ann", "Lee", "ann", "ann@example.com", systemAdmin) { Customer = customer, Language = "en-US" };
            db.AddRange(customer, partition, group, ann);
            await db.SaveChangesAsync();
            db.Add(new SecurityGroupAdministrator { Administrator = ann, SecurityGroup = group });
            db.AddRange(permissions.Select(p => Privilege.PartitionAllow(p, group, partition.Id)));
            await db.SaveChangesAsync();
            return (ann, group.Id);
        }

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
            var context = await server.Factory.Server.SendAsync(c =>
            {
                c.Request.Method = "GET";
                c.Request.Path = path;
                c.Request.Headers[Vendor.APITokenName] = key;
                c.Connection.RemoteIpAddress = IPAddress.Loopback;
            });
            return (HttpStatusCode)context.Response.StatusCode;
        }

        [Fact]
        public async Task GroupPrivilegesAllowOneListAndRefuseAnother()
        {
            await using var server = new SignedInWebServer();
            var (ann, group) = await AddAdministratorInGroup(server, false, Permissions.View_SecurityGroups, Permissions.Edit_Administrators);
            using var db = await server.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            using var scope = server.Factory.Services.CreateScope();
            var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
            var cookie = server.CookieOf(await context.BuildAdminSession(db, scope.ServiceProvider.GetRequiredService<IPrivilegeCache>(), Guid.Empty, ann));
            var client = server.Factory.CreateClient();

            Assert.Equal(HttpStatusCode.OK, await Get(client, $"/api/SecurityGroups/{group}/Privileges", "Cookie", cookie));
            Assert.Equal(HttpStatusCode.Forbidden, await Get(client, "/api/Administrators/Approve", "Cookie", cookie));
        }

        [Fact]
        public async Task ApiKeyIsAcceptedUntilRevoked()
        {
            await using var server = new SignedInWebServer();
            var (ann, _) = await AddAdministratorInGroup(server, true);
            var client = server.Factory.CreateClient();

            using var make = new HttpRequestMessage(HttpMethod.Post, $"/api/ServiceAccounts/{ann.Id}") { Content = JsonContent.Create(new { Expiry = 12 }) };
            make.Headers.Add("Cookie", server.Cookie);
            var made = await client.SendAsync(make);
            Assert.Equal(HttpStatusCode.OK, made.StatusCode);
            var key = (await made.Content.ReadFromJsonAsync<ServiceAccountResponse>())!.ResponseKey;

            Assert.Equal(HttpStatusCode.OK, await WithKey(server, "/api/Administrators", key));

            using var revoke = new HttpRequestMessage(HttpMethod.Delete, $"/api/ServiceAccounts/{ann.Id}");
            revoke.Headers.Add("Cookie", server.Cookie);
            Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(revoke)).StatusCode);

            Assert.Equal(HttpStatusCode.Unauthorized, await WithKey(server, "/api/Administrators", key));
        }
    }
}
