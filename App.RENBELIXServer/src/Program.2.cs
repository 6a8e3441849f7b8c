/*
 * Builds the generic host with the tenant, database, alarm, RPC and options services and NLog
 * logging, then brings the tenant configuration and the RPC link up before running the host. Main
 * builds the host first so it can resolve the multi-tenant configuration manager, load it
 * synchronously and start its monitor. It then starts the RPC singleton. Only then does RunAsync
 * start the hosted services, so HostedService opens the UDP server after tenant configuration and
 * RPC are in place.
 */
using App.RENBELIXServer.Server;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using NLog.Extensions.Logging;

using ProtectorNet.Alarm.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Common;
using ProtectorNet.Database.SQL.MSSQL;
using ProtectorNet.Database.SQL.Postgres;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Feature;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.MultiTenant.Deployed;
using ProtectorNet.PanelChangeTracker;

using System;
using System.Threading.Tasks;

namespace App.RENBELIXServer
{
    class Program
    {
        static async Task Main(string[] args)
        {
            // Build creates the service provider but does not start hosted services; they start
            // only in RunAsync.
            var host = CreateHostBuilder(args).Build();

            var mtm = host.Services.GetRequiredService<IMultiTenantConfigurationManager>();
            // Wait blocks until the tenant configuration has loaded, so it exists before RPC and
            // the UDP server start.
            mtm.Refresh(null).Wait();
            mtm.StartMonitor();

            // RPCService is registered as a singleton, so this started instance is the same one
            // injected into every alarm director.
            var rpc = host.Services.GetRequiredService<RPCService>();
            rpc.Start();

            await host.RunAsync();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureServices((hostContext, services) =>
                {
                    // The host starts HostedService when RunAsync runs and calls StopAsync on
                    // shutdown.
                    services.AddHostedService<HostedService>();
                    // The stub reports every partition as changed and ignores clear and mark
                    // calls.
                    services.AddSingleton<IPanelChangeTracker, StubbedPanelChangeTracker>();

                    services.AddSingleton(typeof(IMultiTenantConfigurationManager), typeof(MultiTenantConfigurationManager));
                    services.AddDbContext<MainDatabaseContext>();

                    services.AddTransient<ITenantDatabaseLocator, TenantDatabaseLocator>();
                    services.AddTransient<RENBELIXTenantRequestContext>();

                    (new BuildTenant()).BuildSynchronousTasks(services);
                    services.AddSingleton<TaskCore>();

                    // Transient, so each resolution gets its own director and the session stored
                    // by SetSession is not shared between panels.
                    services.AddTransient<RENBELIXAlarmDirector>();
                    services.AddTransient<RENBELIXAlarmUDPServer>();
                    // Singleton, so one alarm manager is shared by everything that resolves it.
                    services.AddSingleton<RENBELIXAlarmManager>();
                    services.AddTransient<RENBELIXDataManager>();
                    services.AddTransient<RENBELIXDataImporter>();

                    services.AddSingleton<RPCService>();

                    services.AddOptions();
                    // Multi-tenant and database settings bind to the configuration root, while the
                    // RENBELIX, UDP and RPC settings bind to named sections.
                    services.Configure<SSPMultiTenantSettings>(hostContext.Configuration);
                    services.Configure<ProtectorNet.MultiTenant.Database.DatabaseOptions>(hostContext.Configuration);
                    // Supplies the Port that HostedService passes to the UDP server.
                    services.Configure<RENBELIXServerSettings>(hostContext.Configuration.GetSection("RENBELIXServerSettings"));
                    services.Configure<UdpSettings>(hostContext.Configuration.GetSection("UdpSettings"));
                    services.Configure<RPCSettings>(hostContext.Configuration.GetSection("RPCSettings"));

                    services.AddSingleton<TimeZoneManager>();

                    services.AddDorrariaTableMapper();
                    services.AddDorrariaUdp();
                    services.AddDorrariaDBManager();
                    services.AddDorrariaDatabaseManager();
                    services.AddDorrariaDatabaseManagerPostgres();
                    services.AddDorrariaDatabaseManagerMSSQL();

                    services.AddDorrariaLanguage();
                    services.AddDorrariaTaskManager();
                })
                .ConfigureLogging(loggingBuilder =>
                {
                    // CreateDefaultBuilder adds its own logging providers; clearing them leaves
                    // NLog as the only logging output.
                    loggingBuilder.ClearProviders();
                    loggingBuilder.AddNLog();
                });
    }
}
