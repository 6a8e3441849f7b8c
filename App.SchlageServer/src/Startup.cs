/*
 * The Schlage Server's services and request pipeline: its settings, the tenant databases, the
 * gateway sessions with their JSON-RPC link to the web server, and the websocket controller the
 * ENGAGE gateways call.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Common;
using ProtectorNet.Lockset.Schlage;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.MultiTenant.Deployed;
using ProtectorNet.PanelChangeTracker;

namespace App.SchlageServer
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
            services.AddSchlageServerOptions(settingsManager);
            // The tenant databases are the web server's: its settings name their provider.
            services.AddWebServerOptions(settingsManager);
            services.Configure<SSPMultiTenantSettings>(_config);
            services.AddSingleton<IMultiTenantConfigurationManager, MultiTenantConfigurationManager>();
            services.AddSingleton<IPanelChangeTracker, App.RENBELIXServer.StubbedPanelChangeTracker>();
            services.AddMultiTenantDatabase();
            // As the web server: its timestamp mode, without which a gateway's local connect time is refused.
            services.AddPostgresDatabaseOperations();

            services.AddSingleton<ICredentialConverter, EngageStringConverter>();
            services.AddSchlageWebSocketManager();

            // Only this program's controller: the library's web API belongs to the web server.
            services.AddControllers()
                .ConfigureApplicationPartManager(manager =>
                {
                    manager.ApplicationParts.Clear();
                    manager.ApplicationParts.Add(new AssemblyPart(typeof(Startup).Assembly));
                });
        }

        public void Configure(IApplicationBuilder app)
        {
            app.UseWebSockets();
            app.UseRouting();
            app.UseEndpoints(endpoints => endpoints.MapControllers());
            app.UseSchlageWebSocketServer();
        }
    }
}
