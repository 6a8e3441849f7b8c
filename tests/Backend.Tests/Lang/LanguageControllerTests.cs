using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using ProtectorNet.Lang;
using Backend.Tests.WebServer;

namespace Backend.Tests.Lang
{
    /// <summary>
    /// The web server's language endpoints: the language list with the active one (the configured
    /// default for a caller without a session) and a translation file of a language.
    /// </summary>
    // The web server's start loads the status metadata cache, which loads once per process.
    [Collection("Status metadata")]
    public class LanguageControllerTests
    {
        [Fact]
        public async Task TheListFlagsTheDefaultLanguageAndAFileComesAsItsResource()
        {
            using var server = new TestWebServer();
            using var client = server.CreateClient();

            var languages = JArray.Parse(await client.GetStringAsync("/api/Languages"));
            Assert.Equal("en-US", Assert.Single(languages, e => (bool)e["active"]!)["id"]!.ToString());
            Assert.Equal("en-US", JObject.Parse(await client.GetStringAsync("/api/Language"))["language"]!.ToString());

            var file = await client.GetAsync("/api/Language/enums/en-US");
            Assert.Equal(HttpStatusCode.OK, file.StatusCode);
            Assert.Equal("application/json", file.Content.Headers.ContentType?.MediaType);
            Assert.Equal(Encoding.UTF8.GetString(Locales.enums_en_US), await file.Content.ReadAsStringAsync());
            // A file that has no resource in that language is not found.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/Language/enums/xx-XX")).StatusCode);
        }
    }
}
