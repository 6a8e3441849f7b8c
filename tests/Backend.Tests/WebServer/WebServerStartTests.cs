using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.WebServices;

namespace Backend.Tests.WebServer
{
    /// <summary>
    /// The web server starts through its Program and Startup (services, option sections, sign-in
    /// schemes, pipeline) and answers a request.
    /// </summary>
    // The web server makes the status tracker, whose metadata cache loads once per process.
    [Collection("Status metadata")]
    public class WebServerStartTests
    {
        [Fact]
        public async Task StartsAndAnswersARequest()
        {
            using var factory = new TestWebServer();
            using var client = factory.CreateClient();

            var response = await client.GetAsync("/no-such-route");

            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            // The tenant middleware ran: it marks every answer no-cache.
            Assert.True(response.Headers.CacheControl?.NoCache);
        }

        /// <summary>
        /// [RequiresSysAdmin] names a policy that only the web server's policy provider knows; its
        /// handler lets the sysadmin role through and no one else.
        /// </summary>
        [Fact]
        public async Task SysAdminPolicyAdmitsOnlyTheSysAdmin()
        {
            using var factory = new TestWebServer();
            var authorization = factory.Services.GetRequiredService<IAuthorizationService>();
            var policy = new RequiresSysAdminAttribute().Policy;
            ClaimsPrincipal Admin(string role) => new(new ClaimsIdentity([new Claim(ClaimTypes.Role, role)], "Cookies"));

            Assert.True((await authorization.AuthorizeAsync(Admin("sysadmin"), policy)).Succeeded);
            Assert.False((await authorization.AuthorizeAsync(Admin("admin"), policy)).Succeeded);
        }
    }
}
