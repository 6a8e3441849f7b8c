/*
 * A tenant is seeded with one door, a user with a card and an administrator, and reports are
 * e-mailed to an SmtpCatcher. One test hands a scheduled daily door activity report to the report
 * timer server. The other sends an action plan activity report directly through
 * IReportGenerator.EmailHelper. Both tests read the PDF attachment back with MimeKit and PdfSharp
 * and require at least one page. Seed returns an open context that its caller disposes.
 */
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using PdfSharp.Pdf.IO;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Reports;
using Backend.Tests.Status;

namespace Backend.Tests.Reports
{
    /// <summary>
    /// The reports of 012 as the web server's services make them, on a tenant with one door: its
    /// activity as rows and as a PDF, and the user list.
    /// </summary>
    public class ReportGeneratorTests
    {
        /// <summary>
        /// The web server with its report server (012); the web fonts the PDFs read are the web
        /// server's own (wwwroot beside it, as installed).
        /// </summary>
        private static WebApplicationFactory<App.WebServer.Program> WithReports(SignedInWebServer web)
        {
            // Copies the deployed web server's webfonts into this server's wwwroot; the source
            // path climbs five folders from the test's output folder.
            var factory = web.Factory;
            var fonts = Path.Combine(factory.Services.GetRequiredService<IPathLocator>().WWWRootPath, "content", "webfonts");
            // CreateDirectory does nothing if the folder already exists, and Copy with overwrite
            // set to true lets repeated runs replace the fonts.
            Directory.CreateDirectory(fonts);
            foreach (var font in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..",
                "ProtectorNet.App.Deployed", "bin", "WebServer", "wwwroot", "content", "webfonts")))
                File.Copy(font, Path.Combine(fonts, Path.GetFileName(font)), true);
            return factory;
        }

        /// <summary>
        /// Saves the data in three rounds. First the customer, partition, site, panel, door, level
        /// and administrator; then a user linked to the partition; then that user's card. Each save
        /// gives the next step the keys it reads. smtpPort points the customer's mail configuration
        /// at a catcher; the default of 25 is the standard SMTP port. Returns the open context, a
        /// report session for the administrator, the partition and the door.
        /// </summary>
        internal static async Task<(MainDatabaseContext, IAdminSession, Partition, Door)> Seed(IServiceProvider services, int smtpPort = 25)
        {
            var db = (await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!;
            var customer = SignedInWebServer.InTrial(services, new Customer
            {
                Name = "Northwind", ServerAddress = "127.0.0.1",
                EmailConfiguration = new EmailConfiguration { Name = "Mail", HostAddress = "127.0.0.1", HostPort = smtpPort, ReplyAddress = "reports@example.com" }
            });
            var partition = new Partition { Name = "Main", Customer = customer };
            var site = new Site("HQ", "", "UTC") { Customer = customer, Partition = partition };
            var panel = new DoorPanel { Name = "Lobby", PanelMacAddress = "001122334455", PanelModel = "PRS-Door-Master", Customer = customer, Partition = partition, Site = site };
            var level = new SecurityLevel { Name = "Normal", Customer = customer };
            var door = new Door
            {
                Name = "Front door", ParentPanel = panel, Customer = customer, SecurityLevel = level,
                DoorTimeZone = new DoorTimeZone("Always") { Partition = partition }, HolidayTimeZoneGroup = new HolidayDoorGroup("Holidays") { Partition = partition },
                InsideArea = new Area("Inside", 1) { Site = site, Partition = partition }, OutsideArea = new Area("Outside", 2) { Site = site, Partition = partition }
            };
            var admin = new Administrator("Ada", "Admin", "ada", "ada@example.com", true) { Customer = customer, Language = "en-US" };
            db.AddRange(customer, partition, site, panel, door, level, admin);
            await db.SaveChangesAsync();
            var user = new User { FirstName = "Ann", LastName = "Lee", Customer = customer, SecurityLevel = level };
            db.Add(new UserPartitions { User = user, Partition = partition });
            await db.SaveChangesAsync();
            // customer.Id is read here, after the earlier saves have set it.
            db.Add(new Card(customer.Id, 12, 3456, 0) { User = user });
            await db.SaveChangesAsync();
            // Built after the saves so that admin.Id and customer.Id are set. The session carries
            // the en-US language and the MM/dd/yyyy date format.
            var session = new ReportAdminSession(services.GetRequiredService<IPrivilegeCache>(), admin.Id, Guid.Empty, true, customer.Id, "Admin", "Ada",
                "en-US", "ada@example.com", "MM/dd/yyyy", true);
            return (db, session, partition, door);
        }

        /// <summary>
        /// A door forced open, stored as the database sink stores it: the notification and its door
        /// link, which the Report views join to the door.
        /// </summary>
        internal static async Task Event(IServiceProvider services, MainDatabaseContext db, Partition partition, Door door, DateTime utc)
        {
            // Both inserts run on the context's own connection. The first writes the notification
            // row with its times set to utc and one left null; the second links the returned id to
            // the door.
            var operations = services.GetRequiredService<IDatabaseOperations>();
            var id = await operations.InsertStoredNotification(db.Database.GetDbConnection(), utc, utc, null, utc, "DOOR_CONTACT_STATE", "FORCED_OPEN",
                partition.Id, partition.CustomerId, false, Guid.NewGuid());
            await operations.InsertDoorNotification(db.Database.GetDbConnection(), id, door.Id);
        }

        /// <summary>
        /// A daily e-mail of yesterday's door activity as PDF, due in a few seconds, given to the web
        /// server's report timer server (012) as its start and refresh hand it each enabled setting: when
        /// its timer runs, the report reaches its owner through the customer's mail server with the PDF
        /// as pages, and the setting moves on to the next day.
        /// </summary>
        [Fact]
        public async Task ScheduledDoorActivityIsMailedAsPdfWhenItsTimerRuns()
        {
            // The catcher is created first so that its port can go into the seeded mail
            // configuration.
            using var smtp = new Backend.Tests.Notifications.SmtpCatcher();
            await using var web = new SignedInWebServer();
            var services = WithReports(web).Services;
            var timers = services.GetRequiredService<IReportTimerServer>();
            // The web server's start runs the timer server's first scheduling; it ends by arming its refresh timer.
            for (var waited = 0; timers.TimerTicks("REPORT_SCHEDULER:REFRESH") is null; waited += 100)
            {
                // Gives the start up to a minute; TimerTicks stays null until the refresh timer
                // exists.
                Assert.True(waited < 60_000, "the report timer server did not start");
                await Task.Delay(100);
            }
            // Seeded after the timer server has started, so this setting reaches it through
            // InitiateTimer below.
            var (db, session, partition, door) = await Seed(services, smtp.Port);
            DateTime due;
            using (db)
            {
                // A NextDate three seconds ahead makes the timer due almost at once. ReportTime
                // 360 counts minutes after midnight, as the final check shows: a setting due at
                // 10:00:03 on one day moves to 06:00 on the next. The door id goes into Config.
                var setting = new ReportEmailSetting
                {
                    Name = "Doors yesterday", TenantId = Guid.Empty, AdministratorId = session.AdministratorId, Type = ReportType.DoorActivity,
                    Frequency = ReportEmailFrequency.Daily, ReportLength = ReportLength.Yesterday, AttachementType = ReportAttachementType.Pdf,
                    Config = "{\"DeviceIds\":[" + door.Id + "]}", Timezone = "UTC", NextDate = DateTime.UtcNow.AddSeconds(3), ReportTime = 360, OrderBy = "Time (Descending)"
                };
                db.ReportEmailSettings.Add(setting);
                await db.SaveChangesAsync();
                // The event is placed at noon on the day before NextDate, inside the Yesterday
                // period, so the report has door activity to show.
                await Event(services, db, partition, door, setting.NextDate.Date.AddDays(-1).AddHours(12));

                // Kept for the final check, because the timer run changes the saved NextDate.
                due = setting.NextDate;
                await timers.InitiateTimer(setting, db);

                // Waits for the first message the catcher completes, for at most 60 seconds.
                var (recipients, data) = await smtp.Message.WaitAsync(TimeSpan.FromSeconds(60));
                Assert.Equal(["ada@example.com"], recipients);
                // MimeKit parses the raw DATA text to reach the subject and the attachment.
                var mail = MimeKit.MimeMessage.Load(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(data)));
                Assert.Equal("Doors yesterday", mail.Subject);
                var attachment = Assert.IsType<MimeKit.MimePart>(Assert.Single(mail.Attachments));
                Assert.EndsWith(".pdf", attachment.FileName);
                var pdf = new MemoryStream();
                // DecodeToAsync undoes the transfer encoding and leaves the PDF bytes; the stream
                // is then rewound for PdfReader.
                await attachment.Content.DecodeToAsync(pdf);
                pdf.Position = 0;
                // Import mode is enough to count pages.
                using (var document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
                    Assert.True(document.PageCount >= 1);
            }
            // A separate context re-reads the setting. AsNoTracking makes each poll return fresh
            // values instead of an entity already tracked with old ones.
            using var reread = (await services.GetRequiredService<ITenantDatabaseLocator>().LocateDatabase(Guid.Empty))!;
            for (var waited = 0; ; waited += 100)
            {
                var saved = await reread.ReportEmailSettings.AsNoTracking().SingleAsync();
                // LastEmailSent being set shows that the run has saved the setting, and only then
                // is NextDate checked.
                if (saved.LastEmailSent is not null)
                {
                    Assert.Equal(due.Date.AddDays(1).AddMinutes(360), saved.NextDate);
                    break;
                }
                // Fails after a minute without a saved send.
                Assert.True(waited < 60_000, "the sent report was not saved");
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Action plan activity asked for as a PDF reaches its owner as a PDF.
        /// </summary>
        [Fact]
        public async Task ActionPlanActivityAskedForAsPdfIsMailedAsPdf()
        {
            using var smtp = new Backend.Tests.Notifications.SmtpCatcher();
            await using var web = new SignedInWebServer();
            var services = WithReports(web).Services;
            // Only the session is needed, so the seeded context is disposed at once.
            var (db, session, _, _) = await Seed(services, smtp.Port);
            db.Dispose();
            // EmailHelper is called directly, without the timer server, and must return true;
            // Config is an empty JSON object.
            Assert.True(await services.GetRequiredService<IReportGenerator>().EmailHelper(new ReportEmailSetting
            {
                Name = "Plans yesterday", TenantId = Guid.Empty, AdministratorId = session.AdministratorId, Type = ReportType.ActionPlansActivity,
                Frequency = ReportEmailFrequency.Daily, ReportLength = ReportLength.Yesterday, AttachementType = ReportAttachementType.Pdf,
                Config = "{}", Timezone = "UTC", NextDate = DateTime.UtcNow, ReportTime = 360, OrderBy = "Time (Descending)"
            }));
            var (_, data) = await smtp.Message.WaitAsync(TimeSpan.FromSeconds(60));
            // The single attachment must be a MimePart, which carries the content decoded below.
            var attachment = Assert.IsType<MimeKit.MimePart>(Assert.Single(MimeKit.MimeMessage.Load(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(data))).Attachments));
            Assert.EndsWith(".pdf", attachment.FileName);
            var pdf = new MemoryStream();
            await attachment.Content.DecodeToAsync(pdf);
            pdf.Position = 0;
            using (var document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
                Assert.True(document.PageCount >= 1);
        }
    }
}
