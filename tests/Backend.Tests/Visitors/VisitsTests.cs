/*
 * Drives the visit endpoints end to end through a signed-in test web server. Each test builds a
 * Web fixture: it runs first setup, signs in the first administrator, and writes an access group
 * plus one host and two visitor users straight into the tenant database. The tests then plan,
 * approve, check in, cancel or delete visits over HTTP. They check the resulting rows, the mails
 * caught by the local SMTP catcher, and the tasks the task manager schedules. One test checks the
 * reservation bit merging and a visit's UTC times directly, with no server.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.TaskManager;
using Backend.Tests.Auth;
using Backend.Tests.Notifications;
using Backend.Tests.Status;

namespace Backend.Tests.Visitors
{
    /// <summary>
    /// Visits (/api/Visits) through the running web server after its first run, with the customer's e-mail going to a
    /// mailbox on 127.0.0.1, and the task manager's tasks (026) that the start and the visits schedule.
    /// </summary>
    [Collection("Status metadata")]
    public class VisitsTests
    {
        /// <summary>
        /// Client, PartitionId, GroupId and Users are filled only by Start, and Plan and Planned
        /// read them, so a Web is usable only once Start has returned it.
        /// </summary>
        private sealed class Web : IAsyncDisposable
        {
            /// <summary>
            /// Browser, Tasks and Db all reach into this server, so none of them works once
            /// DisposeAsync has disposed it.
            /// </summary>
            private readonly SignedInWebServer _server = new();
            /// <summary>
            /// Its Port is handed to the first run, so the customer's outgoing mail arrives here
            /// and WaitFor can look it up by recipient and subject.
            /// </summary>
            public SmtpCatcher Mail { get; } = new();
            /// <summary>
            /// Start assigns this right after construction, which is why it starts as null!.
            /// </summary>
            public HttpClient Client { get; private set; } = null!;
            public int PartitionId { get; private set; }
            public int GroupId { get; private set; }
            /// <summary>
            /// Maps each seeded first name to its database id. Plan turns attendee names into ids
            /// through it, so an unknown name throws KeyNotFoundException before any request is
            /// sent.
            /// </summary>
            public Dictionary<string, int> Users { get; } = new();

            /// <summary>
            /// The first run and annlee signed in; the access group and the people the user and group controllers
            /// (which wait for other parts) would add: Hugo the host, Alice and Bob the visitors, with their e-mail addresses.
            /// </summary>
            public static async Task<Web> Start()
            {
                var web = new Web();
                // The same client performs the first run and the sign-in, so later calls through
                // Client act as the administrator signed in here.
                web.Client = SignInWebTests.Browser(web._server);
                await SignInWebTests.FirstRun(web.Client, web.Mail.Port);
                // The status is checked here so that a refused sign-in fails the fixture at once,
                // not as an unexplained refusal further on.
                Assert.Equal(HttpStatusCode.OK, (await SignInWebTests.SignIn(web.Client, "annlee", "Secret#2024")).StatusCode);
                // This context is disposed when Start returns, so only the plain int ids read from
                // it are kept.
                using var db = await web.Db();
                // The first partition, holiday group and security level are used as found, and
                // FirstAsync throws if the first run left none.
                var partition = await db.Partitions.FirstAsync();
                var holidays = await db.HolidayUserGroups.FirstAsync(h => h.PartitionId == partition.Id);
                var level = await db.SecurityLevels.FirstAsync();
                // The group is only added here; the first SaveChangesAsync in the loop writes it
                // along with the first user and gives it its Id.
                var group = new AccessPrivilegeGroup { Name = "Visitors", PartitionId = partition.Id, HolidayTimeZoneGroupId = holidays.Id };
                db.Add(group);
                foreach (var name in new[] { "Hugo", "Alice", "Bob" })
                {
                    var user = new User { FirstName = name, LastName = "Example", Email = name.ToLowerInvariant() + "@example.com", CustomerId = partition.CustomerId, SecurityLevelId = level.Id };
                    // The partition link is set through the navigation property, so one save
                    // writes both the user and its membership row.
                    user.Partitions = [new UserPartitions { User = user, PartitionId = partition.Id }];
                    db.Add(user);
                    // Saving inside the loop assigns each user's Id before it is stored in Users.
                    await db.SaveChangesAsync();
                    web.Users[name] = user.Id;
                }
                await db.SaveChangesAsync();
                (web.PartitionId, web.GroupId) = (partition.Id, group.Id);
                return web;
            }

            /// <summary>
            /// A second client on the same server that has not signed in. It lets a test act as
            /// another administrator without disturbing Client's session.
            /// </summary>
            public HttpClient Browser() => SignInWebTests.Browser(_server);

            /// <summary>
            /// Resolved from the server's services on each access, so it is the same task manager
            /// the controllers schedule visit tasks into.
            /// </summary>
            public ITaskManager Tasks => _server.Factory.Services.GetRequiredService<ITaskManager>();

            /// <summary>
            /// Each call yields a new context that the caller must dispose; the null-forgiving
            /// operator assumes the locator always finds a database.
            /// </summary>
            public async Task<MainDatabaseContext> Db() =>
                (await _server.Factory.Services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!;

            /// <summary>
            /// A visit of the visitors with Hugo as host in the group, starting at this UTC time for that many minutes.
            /// </summary>
            public Task<HttpResponseMessage> Plan(DateTime start, int duration, params string[] attendees) =>
                Client.PostAsJsonAsync("/api/Visits", new
                {
                    PartitionId, Name = "Supplier meeting", Description = "Q1 review", StartTime = start.ToString("yyyy-MM-ddTHH:mm:00"),
                    Duration = duration, Duration2 = 30, TimeZone = "UTC", ClientTimeZone = 0, CredentialType = 0, Recurring = 0,
                    Attendees = attendees.Select(a => Users[a]).ToArray(), Hosts = new[] { Users["Hugo"] }, APGs = new[] { GroupId },
                });

            /// <summary>
            /// Plans a 60-minute visit through Plan and returns its id. The response body goes into
            /// the assertion message, so a refused plan shows the server's reason. Plan formats
            /// StartTime with seconds set to :00, so the start is cut to the whole minute.
            /// </summary>
            public async Task<int> Planned(DateTime start, params string[] attendees)
            {
                var planned = await Plan(start, 60, attendees);
                var body = await planned.Content.ReadAsStringAsync();
                Assert.True(planned.StatusCode == HttpStatusCode.OK, body);
                // The cast throws if the response carries no "id" field.
                return (int)JObject.Parse(body)["id"]!;
            }

            /// <summary>
            /// Tasks are cancelled first, while the server's service provider can still resolve the
            /// task manager. The client, the server and the mail catcher follow.
            /// </summary>
            public async ValueTask DisposeAsync()
            {
                // The visits' tasks would outlive the server in the task manager's timers.
                foreach (var task in Tasks.GetTasks("::visit::"))
                    Tasks.Cancel(task.Key);
                Client?.Dispose();
                await _server.DisposeAsync();
                Mail.Dispose();
            }
        }

        /// <summary>
        /// A visit is planned with two visitors, and all three users get one invitation each. One
        /// visitor checks in with the key stored for it, and a repeat check-in is refused. The
        /// other visitor is removed and gets a cancellation, which leaves a single attendee row.
        /// </summary>
        [Fact]
        public async Task AVisitInvitesItsAttendeesOneChecksInAndTheOtherIsCancelled()
        {
            await using var web = await Web.Start();
            // The customer has no web address: the links go to its server address, not to the page the request names.
            web.Client.DefaultRequestHeaders.Referrer = new Uri("http://elsewhere.example/");

            // Starting 30 minutes ahead keeps the visit in the future, so planning is accepted.
            var id = await web.Planned(DateTime.UtcNow.AddMinutes(30), "Alice", "Bob");

            // Assert.Single on each WaitFor means a duplicated invitation to the same recipient
            // would fail the test.
            var invitation = Assert.Single(await web.Mail.WaitFor("alice@example.com", "Visit Invitation"));
            Assert.Contains("PIN number", invitation);
            Assert.Single(await web.Mail.WaitFor("bob@example.com", "Visit Invitation"));
            Assert.Single(await web.Mail.WaitFor("hugo@example.com", "Visit Invitation"));
            string key;
            using (var db = await web.Db())
                key = (await db.VisitAttendees.SingleAsync(a => a.VisitId == id && a.UserId == web.Users["Alice"])).CheckInKey!;
            // The raw message is parsed with MimeKit so that the link is matched in the decoded
            // HTML body rather than in transfer-encoded text.
            Assert.Contains("http://127.0.0.1:11001/#visitorAccess/checkin/" + key, MimeKit.MimeMessage.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(invitation))).HtmlBody);

            var checkIn = await web.Client.PostAsJsonAsync("/api/Visits/checkin", new { CheckInKey = key });
            Assert.True(checkIn.IsSuccessStatusCode, await checkIn.Content.ReadAsStringAsync());
            Assert.Single(await web.Mail.WaitFor("hugo@example.com", "Check-in"));
            Assert.Single(await web.Mail.WaitFor("alice@example.com", "Check-in"));
            // Only the body text of the repeated check-in is checked, not its status code.
            var again = await web.Client.PostAsJsonAsync("/api/Visits/checkin", new { CheckInKey = key });
            Assert.Contains("Already checked in", await again.Content.ReadAsStringAsync());
            var visit = JObject.Parse(await web.Client.GetStringAsync($"/api/Visits/{id}"))["result"]!;
            // Expected: checkInStatus 1 for the visitor who checked in and 0 for the other. The
            // list is sorted by first name because the endpoint's attendee order is not asserted.
            Assert.Equal(new[] { ("Alice", 1), ("Bob", 0) }, visit["attendees"]!.Select(a => ((string)a["firstName"]!, (int)a["checkInStatus"]!)).OrderBy(a => a.Item1));

            // HttpClient.DeleteAsync takes no content, so a DELETE with a JSON body needs an
            // HttpRequestMessage.
            var cancel = new HttpRequestMessage(HttpMethod.Delete, "/api/Visits/attendee/remove")
            {
                Content = JsonContent.Create(new { VisitId = id, web.PartitionId, UserId = web.Users["Bob"] }),
            };
            Assert.Equal(HttpStatusCode.OK, (await web.Client.SendAsync(cancel)).StatusCode);
            Assert.Single(await web.Mail.WaitFor("bob@example.com", "Visit Cancelled"));
            using (var db = await web.Db())
                Assert.Equal(new[] { web.Users["Alice"] }, await db.VisitAttendees.Where(a => a.VisitId == id).Select(a => a.UserId).ToArrayAsync());
        }

        /// <summary>
        /// A visit with the mobile credential type is planned on a client whose Referrer is left
        /// unset, unlike in the first test. The visitor ends up with exactly one card of that type.
        /// </summary>
        [Fact]
        public async Task AVisitWithAMobileCredentialIsPlannedFromARequestWithoutAReferer()
        {
            await using var web = await Web.Start();

            // Posted inline because Plan always sends CredentialType 0.
            var planned = await web.Client.PostAsJsonAsync("/api/Visits", new
            {
                web.PartitionId, Name = "Supplier meeting", Description = "Q1 review", StartTime = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-ddTHH:mm:00"),
                Duration = 60, Duration2 = 30, TimeZone = "UTC", ClientTimeZone = 0, CredentialType = (int)ProtectorNet.CommonActors.CredentialType.MobileCredential, Recurring = 0,
                Attendees = new[] { web.Users["Alice"] }, Hosts = new[] { web.Users["Hugo"] }, APGs = new[] { web.GroupId },
            });

            Assert.True(planned.StatusCode == HttpStatusCode.OK, await planned.Content.ReadAsStringAsync());
            using var db = await web.Db();
            // SingleAsync also fails if planning created more than one card for the visitor.
            Assert.Equal(ProtectorNet.CommonActors.CredentialType.MobileCredential, (await db.Cards.SingleAsync(c => c.UserId == web.Users["Alice"])).CredentialType);
        }

        /// <summary>
        /// An administrator whose group may only view users and manage their credentials in the
        /// partition gets 403 on createTempUser. The first administrator then adds the same
        /// temporary user.
        /// </summary>
        [Fact]
        public async Task ATemporaryUserIsAddedOnlyToAPartitionTheAdministratorMayAddUsersTo()
        {
            await using var web = await Web.Start();
            var visitor = new { FirstName = "Carl", LastName = "Example", Email = "carl@example.com", IsTemporary = true, web.PartitionId };

            // An administrator who may manage the partition's users' credentials but not add users is refused.
            var group = await web.Client.PostAsJsonAsync("/api/SecurityGroups", new { Name = "Front desk", Members = Array.Empty<int>(), Privileges = new { } });
            // The new group's id is read from the "id" field of the creation response.
            var groupId = (int)JObject.Parse(await group.Content.ReadAsStringAsync())["id"]!;
            // Privileges are keyed by privilege name and then by partition id, each with Mode
            // "All".
            Assert.Equal(HttpStatusCode.OK, (await web.Client.PutAsJsonAsync($"/api/SecurityGroups/{groupId}/Privileges", new
            {
                Privileges = new Dictionary<string, Dictionary<int, object>>
                {
                    ["View_Users"] = new() { [web.PartitionId] = new { Mode = "All" } },
                    ["Manage_Users_Credentials"] = new() { [web.PartitionId] = new { Mode = "All" } },
                },
            })).StatusCode);
            // The new administrator belongs only to this group, so these privileges are all it
            // has.
            Assert.Equal(HttpStatusCode.OK, (await web.Client.PostAsJsonAsync("/api/Administrators", new { FirstName = "Dan", LastName = "Ray", Username = "danray", EmailAddress = "dan@example.com", Password = "Secret#2025", PasswordConfirmation = "Secret#2025", AuthenticationMethod = "Local", Language = "en-US", SecurityGroups = new[] { groupId }, Privileges = new { } })).StatusCode);
            // A separate client keeps this sign-in from replacing the first administrator's
            // session on web.Client.
            using var dan = web.Browser();
            Assert.Equal(HttpStatusCode.OK, (await SignInWebTests.SignIn(dan, "danray", "Secret#2025")).StatusCode);
            // Forbidden rather than BadRequest: the same body succeeds below for the first
            // administrator.
            Assert.Equal(HttpStatusCode.Forbidden, (await dan.PostAsJsonAsync("/api/Visits/createTempUser", visitor)).StatusCode);

            var added = await web.Client.PostAsJsonAsync("/api/Visits/createTempUser", visitor);
            Assert.True(added.StatusCode == HttpStatusCode.OK, await added.Content.ReadAsStringAsync());
            using var db = await web.Db();
            // A count of exactly one also shows that the refused request wrote no user.
            Assert.Equal(1, await db.Users.CountAsync(u => u.Email == "carl@example.com"));
        }

        /// <summary>
        /// A visit is stored as requested and then approved over HTTP. Approval sends the
        /// invitations, mails the creator the new status, and schedules one check-in task.
        /// </summary>
        [Fact]
        public async Task ARequestedVisitApprovedInvitesItsAttendeeAndMailsItsCreatorTheStatus()
        {
            await using var web = await Web.Start();
            int id;
            // As an administrator who may only request visits leaves it: requested, for annlee (administrator 1) to approve.
            using (var db = await web.Db())
            {
                // Tomorrow at 10:00 UTC, so the check-in task scheduled on approval lies in the
                // future.
                var start = DateTime.UtcNow.Date.AddDays(1).AddHours(10);
                var requested = new ProtectorNet.Db.Visitor.Visit(1, web.PartitionId, "Supplier meeting", null, DateOnly.FromDateTime(start), TimeOnly.FromDateTime(start),
                    60, 30, "UTC", ProtectorNet.CommonActors.CredentialType.PinOnly, ProtectorNet.CommonActors.Recurrence.None, null);
                db.Visits.Add(requested);
                // The visit is saved once before its attendee, host and access group are added,
                // and saved again to write those links.
                await db.SaveChangesAsync();
                requested.AddAttendee(web.Users["Alice"], Guid.Empty);
                requested.AddHost(web.Users["Hugo"]);
                requested.AddAPG(web.GroupId);
                await db.SaveChangesAsync();
                id = requested.Id;
            }

            // Approval names both the visit and its partition.
            var approved = await web.Client.PutAsJsonAsync("/api/Visits/approve", new { VisitId = id, web.PartitionId });

            Assert.True(approved.IsSuccessStatusCode, await approved.Content.ReadAsStringAsync());
            Assert.Contains("PIN number", Assert.Single(await web.Mail.WaitFor("alice@example.com", "Visit Invitation")));
            Assert.Single(await web.Mail.WaitFor("hugo@example.com", "Visit Invitation"));
            // The status template's subject is the cancellation's (EmailTemplate's default subjects).
            Assert.Contains("status has been updated to Approved", Assert.Single(await web.Mail.WaitFor("ann@example.com", "Visit Cancelled")));
            // The check-in task key is built from Guid.Empty, "::visit::checkin::" and the visit
            // id, and exactly one such task must exist.
            Assert.Single(web.Tasks.GetTasks($"{Guid.Empty}::visit::checkin::{id}"));
        }

        /// <summary>
        /// A room's local day ahead of UTC takes its first slots from the last slots of the UTC day before: at UTC+2
        /// the UTC 23:45 slot is the local 01:45 slot, at UTC+13 the UTC 12:30 slot is the local 01:30 slot.
        /// A visit at 09:00 on a summer day in Berlin (UTC+2) starts at 07:00 UTC, as made and as updated.
        /// </summary>
        [Fact]
        public void ARoomsLocalDayTakesItsFirstSlotsFromTheUtcDayBefore()
        {
            // Traced: bit 95 of the first value with offset 8 lands at 95 + 8 − 96 = 7. Bit 50
            // with offset 52 lands at 50 + 52 − 96 = 6. Bit 0 of the second value is shifted up by
            // 8, giving bit 8.
            Assert.Equal((UInt128)1 << 7, ProtectorNet.Db.Visitor.Reservation.MergeBits((UInt128)1 << 95, (UInt128)0, 8));
            Assert.Equal((UInt128)1 << 6, ProtectorNet.Db.Visitor.Reservation.MergeBits((UInt128)1 << 50, (UInt128)0, 52));
            Assert.Equal((UInt128)1 << 8, ProtectorNet.Db.Visitor.Reservation.MergeBits((UInt128)0, (UInt128)1, 8));

            // A summer day puts Berlin on daylight time, UTC+2, so 09:00 local is 07:00 UTC.
            var summer = new DateOnly(2027, 7, 15);
            var visit = new ProtectorNet.Db.Visitor.Visit(1, 1, "Audit", null, summer, new TimeOnly(9, 0), 60, 30, "Europe/Berlin",
                ProtectorNet.CommonActors.CredentialType.QRCode, ProtectorNet.CommonActors.Recurrence.None, null);
            Assert.Equal(new DateTime(2027, 7, 15, 7, 0, 0), visit.UtcStartTime);
            // Updating with the same values must keep the start at 07:00 UTC. The end is 60
            // minutes later, at 08:00, and the automatic check-out is 30 minutes after that, at
            // 08:30.
            visit.Update("Audit", null, summer, new TimeOnly(9, 0), 60, 30, "Europe/Berlin");
            Assert.Equal(new[] { new DateTime(2027, 7, 15, 7, 0, 0), new DateTime(2027, 7, 15, 8, 0, 0), new DateTime(2027, 7, 15, 8, 30, 0) },
                new[] { visit.UtcStartTime, visit.UtcEndTime, visit.UtcAutoCheckOutTime });
        }

        /// <summary>
        /// A negative duration and a start a day in the past are each refused with 400 and their
        /// own message, and neither leaves a visit row.
        /// </summary>
        [Fact]
        public async Task AVisitThatEndsBeforeItStartsOrHasPassedIsRefusedWithItsMessage()
        {
            await using var web = await Web.Start();

            var backwards = await web.Plan(DateTime.UtcNow.AddDays(1), -60, "Alice");
            Assert.Equal(HttpStatusCode.BadRequest, backwards.StatusCode);
            Assert.Contains("Minimum duration is 15 minutes", await backwards.Content.ReadAsStringAsync());
            var passed = await web.Plan(DateTime.UtcNow.AddDays(-1), 60, "Alice");
            Assert.Equal(HttpStatusCode.BadRequest, passed.StatusCode);
            Assert.Contains("Cannot schedule a date in the past", await passed.Content.ReadAsStringAsync());
            using var db = await web.Db();
            // An empty visits table shows that neither refused request stored anything.
            Assert.Empty(await db.Visits.ToListAsync());
        }

        /// <summary>
        /// The two daily system tasks are due at the next local midnight. A planned visit's
        /// check-in and check-out tasks are scheduled on its day and are cancelled when the visit
        /// is deleted.
        /// </summary>
        [Fact]
        public async Task TheTaskManagerRunsTheDailyPurgesAndAVisitsCheckInAndCheckOutUntilItIsDeleted()
        {
            await using var web = await Web.Start();
            // The next local midnight is converted to UTC, and each daily task's due time must
            // fall within two seconds of it.
            var midnight = DateTime.Now.Date.AddDays(1).ToUniversalTime();
            foreach (var daily in new[] { "***System OTR Task***", "***System Holiday Task***" })
            {
                var task = Assert.Single(web.Tasks.GetTasks(daily)).Value;
                Assert.Equal(TaskType.System, task.TaskType);
                Assert.Equal(midnight, task.WillExecuteOn, TimeSpan.FromSeconds(2));
            }

            // A start at 10:00 UTC two days ahead keeps both tasks on the same UTC day and in the
            // future.
            var twoDaysAhead = DateTime.UtcNow.Date.AddDays(2);
            var id = await web.Planned(twoDaysAhead.AddHours(10), "Alice");

            // Check-in an hour before the start, check-out after the visit's 60 and 30 minutes, both on the visit's day.
            var checkIn = Assert.Single(web.Tasks.GetTasks($"{Guid.Empty}::visit::checkin::{id}")).Value;
            var checkOut = Assert.Single(web.Tasks.GetTasks($"{Guid.Empty}::visit::checkout::{id}")).Value;
            // Rounded to whole minutes so that sub-minute offsets in WillExecuteOn do not break
            // the check. Traced: 10:00 − 60 min = 09:00, and 10:00 + 60 + 30 min = 11:30.
            Assert.Equal(new TimeSpan(9, 0, 0), TimeSpan.FromMinutes(Math.Round(checkIn.WillExecuteOn.TimeOfDay.TotalMinutes)));
            Assert.Equal(new TimeSpan(11, 30, 0), TimeSpan.FromMinutes(Math.Round(checkOut.WillExecuteOn.TimeOfDay.TotalMinutes)));
            Assert.Equal(new[] { twoDaysAhead, twoDaysAhead }, new[] { checkIn.WillExecuteOn.Date, checkOut.WillExecuteOn.Date });
            Assert.Equal(ExecutionStatus.Waiting, checkIn.Status);

            Assert.Equal(HttpStatusCode.OK, (await web.Client.DeleteAsync($"/api/Visits/{id}")).StatusCode);
            Assert.Empty(web.Tasks.GetTasks($"::visit::"));
            // checkIn was fetched before the delete, so its Cancelled status shows that the
            // scheduled task itself was cancelled, not merely dropped from the list.
            Assert.Equal(ExecutionStatus.Cancelled, checkIn.Status);
        }
    }
}
