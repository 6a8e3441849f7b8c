/*
 * Each test starts a server, runs the first-run setup, signs in, and then drives one more way of
 * signing in through the real endpoints. When a password sign-in needs more, it returns 401 with a
 * tfaRequired kind (1 after an authenticator enrolment, 2 after a security key registration) or a
 * passwordExpired flag. The follow-up post to /auth repeats the username and password along with
 * the code, the key's assertion or the new password. The e-mail tests give the first run an
 * SmtpCatcher port and wait for the message it captures. The reset test also reads and edits the
 * stored reset request in the tenant database.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using OtpNet;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Lang;
using ProtectorNet.Security;
using Backend.Tests.Notifications;
using Backend.Tests.Status;

namespace Backend.Tests.Auth
{
    /// <summary>
    /// The sign-in methods beside the password, through the running web server: an authenticator app's
    /// code (TOTP), a security key (FIDO2/WebAuthn), the password reset by e-mail, and the tenant's
    /// password policy as the sign-in prompts for a new password.
    /// </summary>
    public class SignInMethodsWebTests
    {
        [Fact]
        public async Task EnrolledTotpIsAskedForAndItsCodeSignsIn()
        {
            await using var server = new SignedInWebServer();
            var ann = SignInWebTests.Browser(server);
            await SignInWebTests.FirstRun(ann);
            await SignInWebTests.SignIn(ann, "annlee", "Secret#2024");

            var options = await ann.GetFromJsonAsync<JsonElement>("/api/Administrators/TOTP/Options");
            // The "value" in the options is a Base32 secret. The same Totp instance then computes
            // the codes the server expects.
            var totp = new Totp(Base32Encoding.ToBytes(options.GetProperty("value").GetString()));
            // Enrolment is confirmed with a current code before the account starts requiring one.
            var enrol = await ann.PutAsJsonAsync("/api/Administrators/TOTP", new { Code = totp.ComputeTotp() });
            Assert.Equal(HttpStatusCode.OK, enrol.StatusCode);

            var browser = SignInWebTests.Browser(server);
            var asked = await SignInWebTests.SignIn(browser, "annlee", "Secret#2024");
            // After enrolment the password alone no longer signs in: the response is 401 and names
            // the kind of second step.
            Assert.Equal(HttpStatusCode.Unauthorized, asked.StatusCode);
            Assert.Equal(1, (await asked.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("tfaRequired").GetInt32());
            var code = totp.ComputeTotp();
            var signedIn = await browser.PostAsJsonAsync("/auth", new { UserName = "annlee", Password = "Secret#2024", TOTPCode = code });
            Assert.Equal(HttpStatusCode.OK, signedIn.StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await browser.GetAsync("/api/Administrators")).StatusCode);

            // A wrong code in between does not let the code already used sign in again.
            var other = SignInWebTests.Browser(server);
            // Takes the next six-digit code after the used one, wrapping at a million, so 123456
            // gives 123457 and 999999 gives 000000. It always differs from the right code.
            var wrong = ((int.Parse(code) + 1) % 1000000).ToString("D6");
            Assert.Equal(HttpStatusCode.Unauthorized, (await other.PostAsJsonAsync("/auth", new { UserName = "annlee", Password = "Secret#2024", TOTPCode = wrong })).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await other.PostAsJsonAsync("/auth", new { UserName = "annlee", Password = "Secret#2024", TOTPCode = code })).StatusCode);
        }

        [Fact]
        public async Task RegisteredSecurityKeyIsAskedForAndItsAssertionSignsIn()
        {
            await using var server = new SignedInWebServer();
            var ann = SignInWebTests.Browser(server);
            await SignInWebTests.FirstRun(ann);
            await SignInWebTests.SignIn(ann, "annlee", "Secret#2024");

            var key = new SoftwareSecurityKey();
            // The options arrive as a JSON string inside the JSON response, so they are parsed a
            // second time.
            var created = await (await ann.PostAsync("/api/Administrators/FIDO2/Options", null)).Content.ReadFromJsonAsync<string>();
            var options = JsonDocument.Parse(created!).RootElement;
            // The relying party's origin: the customer's address (here its server address) that the icon's address starts with.
            var icon = options.GetProperty("rp").GetProperty("icon").GetString()!;
            // Everything before the first "/content/" is kept. The software key uses this origin
            // both when it is created and when it asserts.
            var origin = icon[..icon.IndexOf("/content/")];
            // The software key answers the creation options, and its registration is posted back
            // wrapped as Options.
            var made = await ann.PostAsJsonAsync("/api/Administrators/FIDO2", new { Options = key.Create(options, origin) });
            Assert.True(made.IsSuccessStatusCode, await made.Content.ReadAsStringAsync());

            var browser = SignInWebTests.Browser(server);
            var asked = await (await SignInWebTests.SignIn(browser, "annlee", "Secret#2024")).Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal(2, asked.GetProperty("tfaRequired").GetInt32());
            // The assertion options also come as a JSON string within the sign-in response and are
            // parsed in turn. The key's answer goes in the Token field.
            var assertion = JsonDocument.Parse(asked.GetProperty("assertionOptions").GetString()!).RootElement;
            var signedIn = await browser.PostAsJsonAsync("/auth", new { UserName = "annlee", Password = "Secret#2024", Token = key.Get(assertion, origin) });
            Assert.True(signedIn.IsSuccessStatusCode, await signedIn.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task PasswordResetIsMailedAndItsCodeSetsANewPassword()
        {
            await using var server = new SignedInWebServer();
            using var smtp = new SmtpCatcher();
            var browser = SignInWebTests.Browser(server);
            // The first run gets the SmtpCatcher's port so the server's mail reaches it.
            await SignInWebTests.FirstRun(browser, smtp.Port);
            // The account is locked by wrong passwords; the reset unlocks it.
            for (var i = 0; i < 5; i++)
                Assert.Equal(HttpStatusCode.Unauthorized, (await SignInWebTests.SignIn(browser, "annlee", "wrong")).StatusCode);

            Assert.Equal(HttpStatusCode.OK, (await browser.PostAsJsonAsync("/api/ResetPassword", new { Username = "annlee" })).StatusCode);
            var (recipients, data) = await smtp.Message.WaitAsync(TimeSpan.FromSeconds(60));
            // The message is addressed only to the account's e-mail address.
            Assert.Equal(["ann@example.com"], recipients);
            Assert.Contains("password reset", data);

            // The code the e-mail's link carries, as the server keeps it.
            using var db = await server.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // Exactly one reset request exists. Its confirmation code is stored encrypted and is
            // decrypted here to get what the e-mail's link carries.
            var sent = await db.PasswordResetRequests.SingleAsync();
            var code = RijndaelEncrypter.Decrypt(sent.ConfirmationCode);
            var reset = new { Username = "annlee", ConfirmationCode = "WRONG", Password = "Better#2025", PasswordConfirmation = "Better#2025" };
            Assert.Equal(HttpStatusCode.BadRequest, (await browser.PostAsJsonAsync("/api/ResetPassword/Confirm", reset)).StatusCode);
            // Its code is refused once the request is older than PasswordResetRequest.HoursBeforeInvalid.
            var requestedOn = sent.RequestedOn;
            // Moving RequestedOn back by one hour more than the limit makes the request stale, so
            // the correct code is then refused.
            sent.RequestedOn = requestedOn.AddHours(-ProtectorNet.Db.PasswordResetRequest.HoursBeforeInvalid - 1);
            await db.SaveChangesAsync();
            Assert.Equal(HttpStatusCode.BadRequest, (await browser.PostAsJsonAsync("/api/ResetPassword/Confirm", reset with { ConfirmationCode = code })).StatusCode);
            // Restoring the time makes the same code valid again, which shows that the age alone
            // caused the refusal.
            sent.RequestedOn = requestedOn;
            await db.SaveChangesAsync();
            Assert.Equal(HttpStatusCode.OK, (await browser.PostAsJsonAsync("/api/ResetPassword/Confirm", reset with { ConfirmationCode = code })).StatusCode);

            // The old password no longer works and the new one does, even after the five failed
            // attempts and the failed old-password sign-in.
            Assert.Equal(HttpStatusCode.Unauthorized, (await SignInWebTests.SignIn(browser, "annlee", "Secret#2024")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await SignInWebTests.SignIn(browser, "annlee", "Better#2025")).StatusCode);
        }

        [Fact]
        public async Task AnInvitedAdministratorIsMailedTheInvitation()
        {
            await using var server = new SignedInWebServer();
            using var smtp = new SmtpCatcher();
            var ann = SignInWebTests.Browser(server);
            await SignInWebTests.FirstRun(ann, smtp.Port);
            await SignInWebTests.SignIn(ann, "annlee", "Secret#2024");
            var config = (await ann.GetFromJsonAsync<JsonObject>("/api/auth/config"))!;
            // The config is read, one flag is changed and the whole object is put back, so every
            // other setting stays as it was loaded.
            config["enableInvitations"] = true;
            Assert.Equal(HttpStatusCode.OK, (await ann.PutAsJsonAsync("/api/auth/config", config)).StatusCode);

            // The invitation's link is made from the page the browser was on.
            ann.DefaultRequestHeaders.Referrer = new Uri("http://127.0.0.1:11001/");
            // The invitation carries no password, only the details and the Invite creation method.
            var dee = new { FirstName = "Dee", LastName = "Fox", Username = "deefox", EmailAddress = "dee@example.com", AuthenticationMethod = "Local", CreationMethod = "Invite", Language = "en-US", SecurityGroups = Array.Empty<int>(), Privileges = new { } };
            Assert.Equal(HttpStatusCode.OK, (await ann.PostAsJsonAsync("/api/Administrators", dee)).StatusCode);

            // Waits up to 60 seconds for the captured mail.
            var (recipients, data) = await smtp.Message.WaitAsync(TimeSpan.FromSeconds(60));
            Assert.Equal(["dee@example.com"], recipients);
            // The vendor's invitation page, with the e-mail images it shows inline.
            Assert.Contains("name=mail.png", data);
            using var db = await server.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty);
            // The invited account exists with an InviteKey set.
            Assert.NotNull((await db.Administrators.SingleAsync(a => a.EmailAddress == "dee@example.com")).InviteKey);
        }

        [Fact]
        public async Task PolicyIsKeptByNewAdministratorsAndByTheNewPasswordTheSignInAsksFor()
        {
            await using var server = new SignedInWebServer();
            var ann = SignInWebTests.Browser(server);
            await SignInWebTests.FirstRun(ann);
            await SignInWebTests.SignIn(ann, "annlee", "Secret#2024");
            var config = (await ann.GetFromJsonAsync<JsonObject>("/api/auth/config"))!;
            config["local"]!["minPasswordLength"] = 10;
            // Lowercase, Uppercase and Number.
            config["local"]!["passwordRequirements"] = 7;
            Assert.Equal(HttpStatusCode.OK, (await ann.PutAsJsonAsync("/api/auth/config", config)).StatusCode);

            // Ten characters, which meets the new minimum, but with no digit, so it fails the
            // Number requirement.
            var bob = new { FirstName = "Bob", LastName = "Ray", Username = "bobray", EmailAddress = "bob@example.com", Password = "Secret#Abc", PasswordConfirmation = "Secret#Abc", AuthenticationMethod = "Local", CreationMethod = "Temporary", Language = "en-US", SecurityGroups = Array.Empty<int>(), Privileges = new { } };
            var weak = await ann.PostAsJsonAsync("/api/Administrators", bob);
            Assert.Equal(HttpStatusCode.BadRequest, weak.StatusCode);
            Assert.Contains(Validation.PasswordRequirements, await weak.Content.ReadAsStringAsync());
            // Adding one digit gives eleven characters with all three required kinds, and the
            // account is created.
            Assert.Equal(HttpStatusCode.OK, (await ann.PostAsJsonAsync("/api/Administrators", bob with { Password = "Secret#Abc1", PasswordConfirmation = "Secret#Abc1" })).StatusCode);

            // A temporary password has expired at the first sign-in, which asks for a new one within the policy.
            var browser = SignInWebTests.Browser(server);
            var asked = await (await SignInWebTests.SignIn(browser, "bobray", "Secret#Abc1")).Content.ReadFromJsonAsync<JsonElement>();
            // The sign-in reports the expired password together with the policy, here a minimum
            // length of 10.
            Assert.True(asked.GetProperty("passwordExpired").GetBoolean());
            Assert.Equal(10, asked.GetProperty("passwordReqs").GetProperty("minPasswordLength").GetInt32());
            var again = new { UserName = "bobray", Password = "Secret#Abc1", NewPassword = "Short#1a" };
            // The repeat post carries the old password and a NewPassword. Eight characters is
            // below the minimum of 10, so it is refused.
            Assert.Equal(HttpStatusCode.BadRequest, (await browser.PostAsJsonAsync("/auth", again)).StatusCode);
            // A twelve-character password with all three kinds is accepted, and a fresh client
            // then signs in with it.
            Assert.Equal(HttpStatusCode.OK, (await browser.PostAsJsonAsync("/auth", again with { NewPassword = "Longer#2025x" })).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await SignInWebTests.SignIn(SignInWebTests.Browser(server), "bobray", "Longer#2025x")).StatusCode);
        }
    }
}
