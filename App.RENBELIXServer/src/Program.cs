/*
 * Entry point of the Windows service. Certificates are written to disk before the host is built,
 * so they already exist when any registered service resolves. The host registers configuration
 * objects, the scoped alarm-processing types, the UDP server's hosted service, the outgoing
 * SignalR client, the event emitter and a minimal web host. The SignalR client is taken from the
 * built container and started before the host runs.
 */
using System;

using System.Net.Sockets;

using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Config.Common;
using NLog.Web;
using Microsoft.Extensions.Logging;
using App.RENBELIXServer.Server;
using BRAVEBEX.RENBELIX_InteractiveSDK;
using NLog.Extensions.Logging;
using App.RENBELIXServer.SDK;
using App.RENBELIXServer.EventBuffer;
using App.RENBELIXServer.SignalR;
using ProtectorNet.Security;
using App.RENBELIXServer.RENBELIXToWebSignalR;
using Microsoft.Extensions.Options;
using App.RENBELIXServer.WebToRENBELIX;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Operators;
using NLog;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Microsoft.AspNetCore.Http.Json;







namespace App.RENBELIXServer
{
    class Program
    {
        static async Task Main(string[] args) 
        {
            var logger = NLog.Web.NLogBuilder.ConfigureNLog("nlog.config").GetCurrentClassLogger();
            var certCreator = new CertificateCreator(logger);
            certCreator.GenerateRENBELIXCertificate();

            var host = CreateHostBuilder(args).Build();
            WebServerSignalRClient webServerSignalRClient =
                host.Services.GetRequiredService<WebServerSignalRClient>();
            // Not awaited, so the connection attempt runs alongside host startup and any exception
            // from it is not observed here.
            webServerSignalRClient.StartAsync(host.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping);

            try
            {
                await host.RunAsync();
            }
            catch (Exception ex)
            {
                //NLog: catch setup errors
                logger.Error(ex, "Host stopped unexpectedly");
                // Rethrowing after logging makes the process exit with the failure instead of
                // ending quietly.
                throw;
            }


        }


        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
            .UseWindowsService()
            .UseContentRoot(AppContext.BaseDirectory)
            .ConfigureServices((hostContext, services) => {
                IPathLocator pathLocator = services.AddPathLocator();
                ISettingsManager settingsManager = services.AddSettingsManager(pathLocator);
                WebServerOptions webServerOptions = services.AddWebServerOptions(settingsManager);
                RENBELIXServerOptions renbelixServerOptions = services.AddRENBELIXServerOptions(settingsManager);


                services.AddOptions();
                services.Configure<RENBELIXServerSettings>(hostContext.Configuration.GetSection("RENBELIXServerSettings"));

                services.AddLogging((loggingBuilder) =>
                {
                    // Removes the default providers so that log output goes only to NLog.
                    loggingBuilder.ClearProviders();

                    loggingBuilder.AddNLog();



                });



                services.AddSingleton<RENBELIXDbBufferHelper>();

                // Scoped types get one instance per created scope, and resolving them from the
                // root provider gives a single shared instance.
                services.AddScoped<RENBELIXAlarmPanelSession>();
                services.AddTransient<IDataStore, RENBELIXAlarmDataStore>();
                services.AddScoped<RENBELIXAlarmDirector>();
                services.AddScoped<RENBELIXEventProcessor>();

                services.AddSingleton<RENBELIXAlarmUDPServer>();
                // RENBELIXServerOptions is also registered by Startup with configured values; when a
                // type has several registrations, a single resolve returns the last one added.
                services.AddSingleton< RENBELIXServerOptions>();

                // Hosted services start in registration order, so the UDP server is started before
                // WebServerEventEmitter.
                services.AddHostedService<HostedService>();
                services.AddSingleton<WebServerSignalRClient>();

                services.AddSingleton<PKICrypto>();

                services.AddHostedService<WebServerEventEmitter>();

                services.AddSingleton<IWebToAlarmLink, WebToAlarmLink>();

                services.AddSignalR();

            })
            .ConfigureWebHostDefaults(webHostBuilder => {
              webHostBuilder.UseStartup<Startup>();
            });

    }
}
