/*
 * Entry point of the System Manager. The host reads appsettings.json from the content root
 * (Kestrel's endpoints among its keys: plain HTTP on loopback, port 11002), logs through NLog and
 * leaves the services and the request pipeline to Startup.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog.Web;

namespace App.SystemManager
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder => webBuilder.UseStartup<Startup>())
                .ConfigureLogging(logging => logging.ClearProviders())
                .UseNLog();
    }
}
