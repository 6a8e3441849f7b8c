using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Backend.Tests.Status;

namespace Backend.Tests.HardwareConfiguration
{
    /// <summary>
    /// Panel firmware update unlock (/api/Panels/FirmwareUpdateUnlock): a wrong one-time code is refused and counted,
    /// and updates stay off. No code is made for the check.
    /// </summary>
    [Collection("Status metadata")]
    public class FirmwareUpdateUnlockTests
    {
        [Fact]
        public async Task AWrongCodeIsRefusedAndCountedAndUpdatesStayOff()
        {
            await using var web = new SignedInWebServer();
            using var client = web.Factory.CreateClient();
            client.DefaultRequestHeaders.Add("Cookie", web.CookieOf(SignedInWebServer.SysAdmin()));

            var refused = await client.PostAsync("/api/Panels/FirmwareUpdateUnlock", new StringContent("\"000000\"", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Contains("4 attempts left", await refused.Content.ReadAsStringAsync());

            var status = JObject.Parse(await client.GetStringAsync("/api/Panels/FirmwareUpdateUnlock"));
            Assert.Equal(JTokenType.Null, status["expiresAt"]!.Type);
        }
    }
}
