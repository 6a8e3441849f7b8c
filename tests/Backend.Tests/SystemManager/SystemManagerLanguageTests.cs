using Newtonsoft.Json.Linq;

namespace Backend.Tests.SystemManager
{
    /// <summary>
    /// The System Manager's texts in the signed-in administrator's language, from its embedded locale files.
    /// </summary>
    public class SystemManagerLanguageTests
    {
        [Fact]
        public async Task GivesTheLocaleFileOfTheAdministratorsLanguage()
        {
            using var host = new SystemManagerHost();
            using var client = await host.SignedIn();

            Assert.Equal("en-US", (string)JObject.Parse(await client.GetStringAsync("/api/Language"))["language"]);
            var vendor = JObject.Parse(await client.GetStringAsync("/api/Language/vendor"));
            Assert.NotEmpty(vendor.Properties());
        }
    }
}
