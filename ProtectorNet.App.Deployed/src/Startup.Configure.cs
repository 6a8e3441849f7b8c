/*
 * The web server's services and request pipeline: MVC with the controllers of the library and of
 * this program, the option sections of appsettings.json, the sign-in schemes the controllers name,
 * and the parts that register themselves through their AddX extensions.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Fido2NetLib;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.FeatureManagement;
using Microsoft.IdentityModel.Tokens;
using ProtectorNet.AdminActivity;
using ProtectorNet.ACE;
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Cameras.Hikvision;
using ProtectorNet.Cameras.Valerus;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Config.Common;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Health;
using ProtectorNet.Intercoms.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.MultiTenant.Deployed;
using ProtectorNet.Notifications;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.RealTime;
using ProtectorNet.StatusManager;
using ProtectorNet.WebAPI;
using ProtectorNet.WebAPI.Middleware;
using ProtectorNet.WebServices;
using ProtectorNet.Reports;
using VendorSpecific;
using ProtectorNet.Lockset.IntegrationWorker;

namespace ProtectorNet.App.Deployed
{
    public partial class Startup
    {
        private readonly IConfiguration _config;
        private AuthOptions authConfig;

        public Startup(IConfiguration config)
        {
            _config = config;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            authConfig = new AuthOptions();
            _config.Bind("Auth", authConfig);
            services.AddSingleton(authConfig);

            var databaseOptions = new DatabaseOptions();
            _config.Bind("Database", databaseOptions);
            services.AddSingleton(databaseOptions);

            var localizationOptions = new LocalizationOptions();
            _config.Bind("Localization", localizationOptions);
            services.AddSingleton(localizationOptions);

            var uiOptions = new UIOptions();
            _config.Bind("UI", uiOptions);
            services.AddSingleton(uiOptions);

            var cloudOptions = new CloudOptions();
            _config.Bind("Cloud", cloudOptions);
            services.AddSingleton(cloudOptions);

            var emailOptions = new EmailOptions();
            _config.Bind("Email", emailOptions);
            services.AddSingleton(emailOptions);

            // The installed layout (WebServer/, SystemManager/, SchlageServer/ under one root) and
            // the settings the other programs' files hold.
            var pathLocator = services.AddPathLocator();
            var settingsManager = services.AddSettingsManager(pathLocator);
            services.AddWebServerOptions(settingsManager);
            services.AddSystemManagerOptions(settingsManager);
            services.AddSchlageServerOptions(settingsManager);

            // The tenants (one, on ConnectionStrings:MainDatabaseContext, unless MultiTenantMode),
            // the locator that opens a tenant's MainDatabaseContext, and the database operations and
            // migrator of the provider; the SQL Server operations (101) join once they build.
            services.Configure<SSPMultiTenantSettings>(_config);
            services.AddSingleton<IMultiTenantConfigurationManager, MultiTenantConfigurationManager>();
            services.AddMultiTenantDatabase();
            services.AddPostgresDatabaseOperations();

            services.AddLocalTimeProvider();
            services.AddInMemoryCacheClient();
            services.AddStatusTracker();
            services.AddDatabaseSizeNotifier(_config);
            services.AddNotificationProcessor();
            services.AddNotificationRuleProcessor();
            ProtectorNet.Notifications.Alerts.DIExtensions.AddAlertProcessor(services);
            services.AddDeployedEmail();
            services.AddAnnouncer(_config);

            // Query values such as ids=[1,2,3] bind to these parameter types through the
            // converters of WebAPI.
            TypeDescriptor.AddAttributes(typeof(int[]), new TypeConverterAttribute(typeof(Int32ArrayTypeConverter)));
            TypeDescriptor.AddAttributes(typeof(List<int>), new TypeConverterAttribute(typeof(Int32ListTypeConverter)));
            TypeDescriptor.AddAttributes(typeof(List<string>), new TypeConverterAttribute(typeof(StringListTypeConverter)));
            TypeDescriptor.AddAttributes(typeof(Dictionary<string, string>), new TypeConverterAttribute(typeof(StringDictionaryTypeConverter)));
            TypeDescriptor.AddAttributes(typeof(Dictionary<int, string>), new TypeConverterAttribute(typeof(StringIntDictionaryTypeConverter)));
            TypeDescriptor.AddAttributes(typeof(List<OrderBy>), new TypeConverterAttribute(typeof(OrderByListTypeConverter)));

            // Licensing: an expired licence refuses what the actions' licence markers do not let through.
            services.AddControllers(options => { options.Filters.Add<IgnoreRouteActionFilter>(); options.Filters.Add<LicenseRequestFilter>(); })
                .AddApplicationPart(typeof(IntercomModelManager).Assembly)
                .AddNewtonsoftJson();
            services.AddSignalR();

            // "Cookies" carries the administrator's session made at sign-in; an API caller
            // without it gets 401 rather than a redirect to a login page.
            services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
                .AddCookie(CookieAuthenticationDefaults.AuthenticationScheme, options =>
                {
                    options.ExpireTimeSpan = System.TimeSpan.FromMinutes(authConfig.SlidingSessionExpiryInMinutes);
                    options.SlidingExpiration = true;
                    if (System.Enum.TryParse<SameSiteMode>(authConfig.CookieSameSitePolicy, true, out var sameSite))
                        options.Cookie.SameSite = sameSite;
                    options.Events.OnRedirectToLogin = context =>
                    {
                        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                        return System.Threading.Tasks.Task.CompletedTask;
                    };
                    options.Events.OnRedirectToAccessDenied = context =>
                    {
                        context.Response.StatusCode = StatusCodes.Status403Forbidden;
                        return System.Threading.Tasks.Task.CompletedTask;
                    };
                })
                // The phone API's bearer tokens as TokenGenerator issues them: from Auth:Issuer, the
                // access token for audience "user-access", the refresh token for "refresh".
                .AddJwtBearer(UserAuthenticationSchemes.AccessScheme, options => options.TokenValidationParameters = UserTokenParameters("user-access"))
                .AddJwtBearer(UserAuthenticationSchemes.RefreshScheme, options => options.TokenValidationParameters = UserTokenParameters("refresh"));
            services.AddAuthorization();
            // The policy names of the attributes (RequiresSysAdmin, Permission<name>, the action-plan
            // and map features) become policies here; each requirement has its handler.
            services.AddSingleton<IAuthorizationPolicyProvider, CustomAuthorizationPolicyProvider>();
            services.AddSingleton<IAuthorizationHandler, RequiresSysAdminHandler>();
            // The vendor build's feature set (IVendorFeatures). [FeatureGate(VendorFeatureFlags.X)]
            // reads the FeatureManagement section, where the vendor build writes its flags
            // (VendorBase.GenerateFeatureConfig).
            _vendorSpecific = services.AddVendorSpecific();
            var vendorFeatureConfig = new ConfigurationBuilder();
            _vendorSpecific.GenerateFeatureConfig(vendorFeatureConfig);
            services.AddFeatureManagement(vendorFeatureConfig.Build());
            services.AddSingleton<IOpenAISignInKeyStore, OpenAISignInKeyStore>();

            services.Configure<IntercomOptions>(_config.GetSection(IntercomOptions.Section));
            services.AddSingleton(sp => sp.GetRequiredService<Microsoft.Extensions.Options.IOptions<IntercomOptions>>().Value);
            var intercomModels = services.AddIntercomIntegration();
            services.AddBasIPIntercomIntegration(intercomModels)
                .AddAkuvoxIntercomIntegration(intercomModels);

            services.AddValerusIntegration()
                .AddHikvisionIntegration();

            // The rule loader of Startup's LoadRules (its rule managers come with AddNotificationProcessor).
            services.AddSingleton<RuleLoader>();

            // Automation: the task manager that runs timer triggers (026) and the linking engine (079).
            services.AddLocalTaskManager();
            services.AddAce(_config);

            // The realtime hub: its sessions, status subscriptions and the emitter of status changes.
            services.AddHttpContextAccessor();
            services.AddSignalRSession();
            // The health tracker, its settings and the software version tracker, for /api/Health and /api/HealthSettings.
            services.AddHealthTracker();
            // Sign-in: permissions, privileges, tenant auth settings and security keys (Fido2, with no
            // metadata service to ask), the partition requirement's handler, the administrator activity
            // log and the session.
            services.AddSingleton<IMetadataService, NoMetadataService>();
            services.AddHCAuth();
            services.AddSingleton<IAuthorizationHandler, RequiresAccessToAnyPartitionHandler>();
            services.AddAdminLogFactories();
            services.AddDistributedMemoryCache();
            services.AddSession();

            // Uploaded files and snapshots: in the Azure Blob container when Cloud:AzureStorageConnectionString
            // is set, else on the local disk under the path locator's upload and snapshot folders.
            if (string.IsNullOrEmpty(cloudOptions.AzureStorageConnectionString))
                services.AddLocalStorage().AddLocalSnapshotStorage();
            else
                services.AddCloudStorage().AddCloudSnapshotStorage();
            // Notifications: the message text and the e-mail sink (started by UseNotificationSinks).
            services.AddMessageGenerator();
            ProtectorNet.Notifications.Sinks.Email.DIExtensions.AddEmailSink(services);
            // ... and the browsers signed in to the notification's partition, through the realtime hub.
            ProtectorNet.Notifications.Sinks.SignalR.DIExtensions.AddSignalRSink(services);
            // The panel change tracker that the tenant database reports configuration changes to (004).
            services.AddSingleton<IPanelChangeTracker, PanelChangeTrackerV1>();
            // Reports: their queries, the generator and the timer of the scheduled e-mail reports (012).
            ProtectorNet.Reports.DIExtensions.AddReportServer(services);
            // Notifications: the realtime reporter and the notification purger (066; UseRealtimeNotifications starts the purger).
            services.AddRealtimeNotifications();
            // ... and the database sink, which stores each notification in the tenant's database (035).
            ProtectorNet.Notifications.Sinks.Database.DIExtensions.AddDatabaseSink(services);
            // The on-premises licence (051): the director, its key manager, the usage calculator and the server identity; in the
            // cloud mode (Cloud:ObsidianConnectionString, the hosting SQL Server database the cloud licence reads) the cloud
            // licence (080) in their place.
            if (string.IsNullOrEmpty(cloudOptions.ObsidianConnectionString))
                services.AddDeployedLicensing();
            else
                services.AddCloudLicensing();
            // Cameras: the actions of each video system (CameraActionFactory finds them); the camera snapshot refresher that the
            // camera integrators controller reschedules comes with AddRecordingServer (below).
            services.AddSingleton<ProtectorNet.Cameras.Common.ICameraActionFactory, ProtectorNet.Cameras.Common.CameraActionFactory>();
            // Sign-in: the OpenAI sign-in key (header OpenAI-SignInKey), a scheme the controllers name beside "Cookies";
            // "apikey" (APIKeyAuthenticationHandler) is added with the directory sync below.
            services.AddAuthentication()
                .AddScheme<AuthenticationSchemeOptions, OpenAIKeyAuthenticationHandler>(OpenAIKeyAuthenticationHandler.AuthenticationScheme, null);
            // Automation: the lock link the linking data manager takes (085), with the vendor cloud at Engage:CloudAddress,
            // and its credential converter as the Schlage Server registers it.
            ProtectorNet.Locksets.Schlage.WebServer.DIExtensions.AddSchlageServerLink(services);
            services.AddSingleton<ProtectorNet.Lockset.Schlage.Common.ICredentialConverter, ProtectorNet.Lockset.Schlage.Common.EngageStringConverter>();
            // The cloud link (036), as AddObsidianClient registers it: its HTTP client (/api/ServerLink), the hub client with the licence, call and push features,
            // the link.key store, and the hosted service that connects the hub once a link is stored (to
            // Obsidian:OverridePortalAddress, this machine). The dormakaba Evo feature comes with AddKabaEventServer below.
            var obsidianConfig = new ProtectorNet.Obsidian.ObsidianConfig();
            _config.Bind("Obsidian", obsidianConfig);
            services.AddSingleton(obsidianConfig);
            services.AddSingleton<ProtectorNet.Obsidian.Features.IObsidianFeature, ProtectorNet.Obsidian.Features.OnlineLicensing>();
            services.AddSingleton<ProtectorNet.Obsidian.Features.IObsidianFeature, ProtectorNet.Obsidian.Features.Calls>();
            services.AddSingleton<ProtectorNet.Obsidian.Features.IObsidianFeature, ProtectorNet.Obsidian.Features.PushNotifications>();
            // ... and the AI assistant: the portal's assistant routes (/api/openai), the tool calls it sends over the hub
            // (run against this web API with the administrator's sign-in key) and the administrators' kept chats.
            services.AddSingleton<ProtectorNet.Obsidian.Features.OpenAI.IOpenAIServer, ProtectorNet.Obsidian.Features.OpenAI.OpenAIServer>();
            services.AddSingleton<ProtectorNet.Obsidian.Features.IObsidianFeature, ProtectorNet.Obsidian.Features.OpenAI.OpenAIHandler>();
            services.AddSingleton<ProtectorNet.Obsidian.ChatHistoryStore>();
            services.AddSingleton<ProtectorNet.Obsidian.ObsidianHTTPClient>();
            services.AddSingleton<ProtectorNet.Obsidian.ObsidianSignalRClientV2>();
            services.AddSingleton<ProtectorNet.Obsidian.LinkCredentialStore>();
            services.AddHostedService<ProtectorNet.Obsidian.ObsidianService>();

            // Anti-passback: the manager of the users' area positions (015 APBManager), for /api/Areas and the door controllers.
            services.AddAntiPassback();

            // Schedules: the preset holiday dates (083) of the holidays controller.
            services.AddSingleton<ProtectorNet.Holidays.IHolidayGenerator, ProtectorNet.Holidays.HolidayGenerator>();

            // Health: the server's disk and memory use, which the server health issues read (108).
            services.AddSingleton<ProtectorNet.Native.Abstract.IServerStats, ProtectorNet.Native.Linux.LinuxServerStats>();

            // Directory sync (065 ADManager, its data and DirSync cookie managers), which the "apikey" scheme's LDAP sign-in asks.
            services.AddActiveDirectoryIntegration();
            services.AddAuthentication()
                .AddScheme<AuthenticationSchemeOptions, APIKeyAuthenticationHandler>(APIKeyAuthenticationHandler.AuthenticationScheme, null);
            // Entra ID (057): the Microsoft Graph link of the linked groups, its sync timers and the credentials check.
            ProtectorNet.EntraID.DIExtensions.AddEntraIDServer(services);
            services.Configure<ProtectorNet.EntraID.EntraIDOptions>(_config.GetSection(ProtectorNet.EntraID.EntraIDOptions.Section));

            // Notifications: the web push sink, its message queue and subscriptions (067; the health tracker's web push action takes the queue).
            ProtectorNet.Notifications.Sinks.WebPush.DIExtensions.AddWebPushSink(services);

            // Alarm panels: the bridges' sessions, the data manager, the links and the panel commands (017).
            services.AddRENBELIXIntegration(_config);
            // The web side's RSA key for the bridges' key exchange (alarm.key beside the program, made at first need).
            services.AddSingleton<ProtectorNet.Security.PKICrypto>();

            // Users, panels and doors: the STid Mobile ID link users' virtual cards are revoked through (077), and the reader-action check.
            ProtectorNet.STID.Server.DIExtensions.AddStidServer(services, _config);
            services.AddTransient<PanelActionValidator>();

            // ASSA ABLOY DSR (071): the session store, the DSR and access-point links, the schedule helper, the log processor and the loader.
            ProtectorNet.Assa.SessionStore.DIExtensions.AddDSRSessionStore(services);

            // Customer settings: the e-mail templates (074); the STid credentials a settings update hands on come from AddStidServer above.
            services.AddSingleton<ProtectorNet.Email.Template.IEmailTemplateManager, ProtectorNet.Email.Template.EmailTemplateManager>();

            // dormakaba Evo (036): the Kaba routes of the cloud link, the credential handler and the event server with its
            // permission tracker, as AddObsidianClient registers them; they go through the ObsidianHTTPClient above.
            ProtectorNet.Obsidian.Kaba.KabaDIExtensions.AddKabaEventServer(services, _config);

            // Users: the mobile credentials' enrollment, update and e-mail (025 MobileCredentialHelper).
            services.AddTransient<ProtectorNet.WebAPI.IMobileCredentialHelper, ProtectorNet.WebAPI.MobileCredentialHelper>();
            // Automation: the handler of the action-plan feature policy ([ActionPlanFeature] on /api/ActionPlans and /api/Triggers).
            services.AddSingleton<IAuthorizationHandler, ActionPlanFeatureHandler>();

            // Biometrics (042): the user, device-configurator and API-client factories, the session refresher and the Suprema
            // BioStar 2 module (048: sessions, API client, WebSocket events, user actions, device configurator).
            ProtectorNet.Biometrics.Extentions.IntegrationExtentions.AddBiometricIntegrations(services);

            // Visitors: the visit managers and e-mails (058), the user manager that makes visitors' credentials (086) and its
            // mobile credential helper (093).
            ProtectorNet.VisitManagement.DIExtensions.AddVisitManagement(services);
            services.AddTransient<ProtectorNet.UserManager.IUserManager, ProtectorNet.UserManager.UserCredentialManager>();
            services.AddTransient<ProtectorNet.Mobile.IMobileCredentialHelper, ProtectorNet.Mobile.MobileCredentialHelper>();

            // Configuration export and import (052): /api/DataMigrator's export, summary and import utilities.
            services.AddDataMigrator(_config);



            // Door controllers (046): the comm server and its settings (Gen1Controllers), the panel table director, the
            // connected panels' sessions, panel data and models, the unknown-panel tracker, the link a deleted partition's
            // panels are disconnected through, the firmware store and UDP firmware server, and the panels' temporary users.
            services.AddGen1CommServer(_config);

            // Notifications: the camera sink (032; presets, recordings and snapshots of the cameras linked to a notification, for the
            // live-camera rules' tags), with the camera analytics (024) it hands its stored snapshots to.
            services.AddCameraAnalytics();
            services.AddCameraSink();
            // Lockset integrations (037 AddLocksetIntegration): the workflow engine (016), the event pipeline, the job and door-command
            // workers, dormakaba E-Plex (064), the status store the status page reads; its background hosts run where the vendor
            // build has E-Plex. Configs are kept encrypted with LocksetIntegration:EncryptionKey.
            services.AddLocksetIntegration(_config, _vendorSpecific);

            // The phone app (025 UserControllers): its tokens (053 TokenGenerator) are signed with the customer's key (025
            // SigningKeyStore), which the "user-access" and "user-refresh" schemes take for the request's tenant.
            services.AddSingleton<ISigningKeyStore, SigningKeyStore>();
            services.AddSingleton<ITokenGenerator, ProtectorNet.Auth.Jwt.TokenGenerator>();
            foreach (var scheme in new[] { UserAuthenticationSchemes.AccessScheme, UserAuthenticationSchemes.RefreshScheme })
                services.AddOptions<JwtBearerOptions>(scheme).Configure<IHttpContextAccessor, ISigningKeyStore, ITenantDatabaseLocator>((options, accessor, keyStore, dbLocator) =>
                    options.TokenValidationParameters.IssuerSigningKeyResolver = (token, securityToken, kid, parameters) => UserSigningKeys(accessor, keyStore, dbLocator));
            // Intercom calls answered on the phone (UserCallService) open the call's door through the door pulse dispatcher.
            services.AddTransient<ProtectorNet.WebAPI.Controllers.IntercomService.DoorPulseDispatcher>();

            // Recording servers (055): their sessions and session store (which the status pages and the hub ask), the
            // configuration, stream and call services, the snapshot refresher and the RSA keys of their login.
            ProtectorNet.Cameras.Recording.DIExtensions.AddRecordingServer(services);
            // Their config service (and the intercom controllers) take the Intercoms settings as the plain class.
            services.AddSingleton(sp => sp.GetRequiredService<Microsoft.Extensions.Options.IOptions<IntercomOptions>>().Value);

            // The cloud link's statistics feature (036): once the hub login is accepted, each tenant's customer and counts go to the portal.
            services.AddSingleton<ProtectorNet.Obsidian.Features.IObsidianFeature, ProtectorNet.Obsidian.Features.Statistics>();
        }

        private static IEnumerable<SecurityKey> UserSigningKeys(IHttpContextAccessor accessor, ISigningKeyStore keyStore, ITenantDatabaseLocator dbLocator)
        {
            if (accessor.HttpContext?.Items["TenantId"] is not System.Guid tenantId) return new List<SecurityKey>();
            using var db = dbLocator.LocateDatabase(tenantId).GetAwaiter().GetResult();
            var customerIds = db.Customers.Select(e => e.Id).ToList();
            return customerIds.Select(id => (SecurityKey)keyStore.GetSigningKey(tenantId, id).GetAwaiter().GetResult()).ToList();
        }

        private TokenValidationParameters UserTokenParameters(string audience) => new TokenValidationParameters
        {
            ValidIssuer = authConfig.Issuer,
            ValidAudience = audience,
        };

        public void Configure(IApplicationBuilder app)
        {
            // Each enabled tenant's database is created or brought up to date and seeded before
            // anything below reads it. Then permissions and each tenant's auth settings are loaded, and the rules.
            UpdateDatabase(app).Wait();
            Seed(app).Wait();
            app.UseHCAuth();
            LoadRules(app).Wait();

            // A request that throws answers 400 with the exception's message, or the validation messages.
            app.UseMiddleware<ProtectorNet.WebAPI.Common.Middleware.ExceptionMiddleware>();
            app.UseRouting();
            app.UseMiddleware<MultiTenantRequestHandler>();
            app.UseSession();
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints(endpoints => endpoints.MapControllers());

            app.UseAnnouncer();

            // Automation: the task manager starts, then the action scheduler and each tenant's timer triggers.
            app.UseLocalTaskManager();
            app.UseACE();
            app.ScheduleTimerTriggers();

            // Browsers join the realtime hub here.
            app.UseEndpoints(endpoints => endpoints.MapHub<NotificationHub>("/rt/notificationHub"));
            // Each tenant's health settings are loaded and the health issues start.
            app.UseHealthTracker();
            // Notifications: every registered sink starts and joins the sink manager.
            app.UseNotificationSinks();
            // Reports: PDFs take their fonts from the web fonts under wwwroot (012 PDFs/FontResolver).
            PdfSharp.Fonts.GlobalFontSettings.FontResolver ??= new ProtectorNet.Reports.PDFs.FontResolver(app.ApplicationServices.GetRequiredService<IPathLocator>());
            // Reports: the scheduled e-mail reports start.
            ProtectorNet.Reports.DIExtensions.UseReportServer(app);
            // Notifications: the purger schedules each tenant's retention purge.
            app.UseRealtimeNotifications();
            // Multi-tenancy: the tenants file is read again when the System Manager changes it.
            app.ApplicationServices.GetRequiredService<IMultiTenantConfigurationManager>().StartMonitor();
            // Hardware configuration: the vendor's panel models join the registry.
            VendorSpecific.DIExtensions.ConfigurePanelModels(app);

            // Anti-passback: the manager starts writing the positions it is given.
            app.UseAntiPassback();

            // Directory sync: the AD manager loads the tenant's LDAP settings and polls its watched groups.
            app.UseActiveDirectoryIntegration();
            // Entra ID: each tenant's sync timer starts.
            ProtectorNet.EntraID.DIExtensions.UseEntraID(app);

            // Alarm panels: the alarm-panel bridges connect here.
            app.UseEndpoints(endpoints => endpoints.MapHub<ProtectorNet.Alarm.RENBELIX.SignalR.RENBELIXSignalRHub>("/rt/alarmHub"));

            // ASSA ABLOY DSR: each tenant's DSR servers connect and are asked to call back (src/Startup.DSRConnections.cs),
            // the log processor is built, and the daily holiday task is scheduled.
            LoadDSRConnections(app).Wait();
            ProtectorNet.Assa.SessionStore.DIExtensions.UseDSRLogs(app);
            ProtectorNet.Assa.SessionStore.DIExtensions.UpdateHolidays(app).Wait();

            // Biometrics: each tenant's BioStar 2 servers are signed in to and their event feeds opened.
            ProtectorNet.Biometrics.Extentions.IntegrationExtentions.UseBiometricIntegrationsAsync(app).Wait();

            // Task manager: the daily purges of old one-time runs and holidays (026); visitors: each tenant's visits get their
            // check-in and check-out tasks again (058).
            app.ScheduleTasks();
            ProtectorNet.VisitManagement.DIExtensions.RearrangeVisit(app).Wait();

            // Door controllers: the comm server listens for panels (Gen1Controllers:Communication:TCP, port 9876) and the
            // UDP firmware server starts.
            app.UseGen1CommServer();
            // Door controllers: the card purge (***System Auto Purge Card***, every hour from 00:00) disables the cards unused for
            // longer than their partition's CardExpiryTime at the connected panels.
            app.SchedulePanelTasks();

            // Notifications: the camera analytics' snapshot consumer starts (the camera sink joined with the other sinks above).
            app.UseCameraAnalytics();
            // Lockset integrations: nothing to add to the pipeline (their hosts start with the web server).
            app.UseLocksetIntegration();

            // Schlage ENGAGE: the lock link connects to the Schlage Server's "GatewayServer" pipe and
            // serves the "EngageWebServer" pipe the Schlage Server calls back on (085).
            ProtectorNet.Locksets.Schlage.WebServer.DIExtensions.UseSchlageServerLink(app);

            // Recording servers: they connect to this hub; the snapshot refresher starts.
            app.UseEndpoints(endpoints => endpoints.MapHub<ProtectorNet.Cameras.Recording.SignalR.RecordingHub>("/rt/recordingHub"));
            ProtectorNet.Cameras.Recording.DIExtensions.UseRecordingServer(app);
        }
    }
}
