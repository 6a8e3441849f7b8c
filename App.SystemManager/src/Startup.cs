/*
 * The System Manager's services and request pipeline: its settings and the web server's, the
 * tenants (their licences, unknown panels and cloud link), its own administrators signed in with
 * the "Cookies" scheme, the appliance's Linux services (systemd units, time, network, reboot,
 * pg_dump), certificates, the log viewer, the update manager with its hub, the tenants' backups and
 * this program's controllers.
 */
using App.SystemManager.Authorization;
using App.SystemManager.Hubs;
using App.SystemManager.LogViewer;
using App.SystemManager.UpdateManager;
using FluentValidation;
using FluentValidation.AspNetCore;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Backups.Backup;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Common;
using ProtectorNet;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.Locksets.Schlage.WebServer;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.MultiTenant.Deployed;
using ProtectorNet.Native.Linux;
using ProtectorNet.Native.Windows;
using ProtectorNet.Obsidian;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.SSLHelper;
using ProtectorNet.WebAPI.Common.Middleware;
using VendorSpecific;

namespace App.SystemManager
{
    public class Startup
    {
        private readonly IConfiguration _config;

        public Startup(IConfiguration config)
        {
            _config = config;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            var pathLocator = services.AddPathLocator();
            var settingsManager = services.AddSettingsManager(pathLocator);
            services.AddSystemManagerOptions(settingsManager);
            // The web server's settings: its database, default language and port.
            services.AddWebServerOptions(settingsManager);
            services.Configure<SSPMultiTenantSettings>(_config);
            services.AddSingleton<IMultiTenantConfigurationManager, MultiTenantConfigurationManager>();
            services.AddMultiTenantDatabase();

            services.AddSingleton<IAuth, FileAuth>();
            // The vendor build's feature set (its version type for sign-in and updates).
            services.AddVendorSpecific();
            // The door-controller models, which ConfigurePanelModels adds at the start.
            services.AddSingleton<IPanelModelManager, PanelModelManager>();
            // The host's services, time, network and database dump: systemd and the pg tools on the
            // appliance (108), Windows services on a Windows install (092).
            if (System.OperatingSystem.IsWindows())
                services.AddWindowsSettings();
            else
                services.AddLinuxSettings();
            services.AddCertHelpers();
            // Backups of the tenants (070): the dump through the platform's pg_dump (108), the
            // settings files in the config folder, and the scheduler of the automatic ones.
            services.AddBackups();
            services.AddSingleton<ILogViewerHelper, LogViewerHelper>();
            services.AddSingleton<IUpdateManager, RAUCUpdateManager>();
            // The tenants (TenantService): their licences (051), the panels no tenant claims
            // (046), the Engage sites' passwords (033) and cloud (085), and the cloud link's client, as
            // 036's AddObsidianClientManager registers it (its DIExtensions does not build yet).
            services.AddLocalTimeProvider();
            services.AddDeployedLicensing();
            services.AddTransient<IUnknownPanelTracker, UnknownPanelTracker>();
            services.AddSingleton<ICredentialConverter, EngageStringConverter>();
            services.AddSingleton<IEngageCloudService, EngageCloudService>();
            var obsidianConfig = new ObsidianConfig();
            _config.Bind("Obsidian", obsidianConfig);
            services.AddSingleton(obsidianConfig);
            services.AddSingleton<LinkCredentialStore>();
            services.AddSingleton<ObsidianHTTPClient>();
            // The panel change tracker that a tenant's database context takes (004), as the web server registers it.
            services.AddSingleton<IPanelChangeTracker, PanelChangeTrackerV1>();

            // Only this program's controllers: the library's web API belongs to the web server.
            services.AddControllers()
                .ConfigureApplicationPartManager(manager =>
                {
                    manager.ApplicationParts.Clear();
                    manager.ApplicationParts.Add(new AssemblyPart(typeof(Startup).Assembly));
                })
                .AddNewtonsoftJson();
            services.AddFluentValidationAutoValidation();
            services.AddValidatorsFromAssemblyContaining<Startup>();
            services.AddSignalR();

            // An API caller without the administrator's cookie gets 401 (403 without the role)
            // rather than a redirect to a login page.
            services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
                .AddCookie(CookieAuthenticationDefaults.AuthenticationScheme, options =>
                {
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
                });
            services.AddAuthorization();
        }

        public void Configure(IApplicationBuilder app)
        {
            // A refused request (an exception of a controller) answers 400 with its message.
            app.UseMiddleware<ExceptionMiddleware>();
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                endpoints.MapHub<UpdateHub>("/rt/updateHub");
            });

            app.ApplicationServices.GetRequiredService<BackupScheduler>().Initialize();
            VendorSpecific.DIExtensions.ConfigurePanelModels(app);
            // The web server writes the tenants file too (a tenant's first run enables it): read it again when it changes.
            app.ApplicationServices.GetRequiredService<IMultiTenantConfigurationManager>().StartMonitor();
        }
    }
}
