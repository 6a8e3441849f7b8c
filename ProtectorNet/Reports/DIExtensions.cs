/*
 * Registers the report generator, query and timer services as singletons, then at application
 * start takes the timer service from the built provider and starts it in the background.
 * AddReportServer must run while the service collection is being built, before UseReportServer
 * resolves the timer.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace ProtectorNet.Reports
{
    /// <summary>
    /// Dependency Injection Extension Methods
    /// </summary>
    public static class DIExtensions
    {
        public static IServiceCollection AddReportServer(this IServiceCollection serviceCollection)
        {
            // Each service is a singleton: one instance for the application's lifetime, shared by
            // every caller.
            serviceCollection.AddSingleton<IReportGenerator, ReportGenerator>();
            serviceCollection.AddSingleton<IReportQueries, ReportQueries>();
            serviceCollection.AddSingleton<IReportTimerServer, ReportTimerServer>();
            return serviceCollection;
        }

        public static IApplicationBuilder UseReportServer(this IApplicationBuilder appBuilder)
        {
            // GetRequiredService throws when the timer service is not registered, so calling this
            // without AddReportServer fails here.
            IReportTimerServer reportTimerServer = appBuilder.ApplicationServices.GetRequiredService<IReportTimerServer>();
            if (reportTimerServer == null)
            {
                throw new System.Exception("Engage Link is not registed in Dependency Injection");
            }
            else
            {
                // Start runs on the thread pool and is not awaited, so this method returns without
                // waiting for it.
                System.Threading.Tasks.Task.Run(() =>
                {
                    return reportTimerServer.Start();
                });
            }
            return appBuilder;
        }
        
    }
}
