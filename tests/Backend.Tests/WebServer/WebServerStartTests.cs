using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Backend.Tests.WebServer
{
    /// <summary>
    /// The web server starts through its Program and Startup (services, option sections, sign-in
    /// schemes, pipeline) and answers a request.
    /// </summary>
    public class WebServerStartTests
    {
        [Fact]
        public async Task StartsAndAnswersARequest()
        {
            using var factory = new WebApplicationFactory<App.WebServer.Program>();
            using var client = factory.CreateClient();

            var response = await client.GetAsync("/no-such-route");

            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }
    }
}
