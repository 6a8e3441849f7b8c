using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.ServerAnnouncer;

namespace ProtectorNet
{
    /// <summary>
    /// DI Extensions to allow server dependency injection calls.
    /// </summary>
    public static partial class DIExtensions
    {
        /// <summary>
        /// Add an <see cref="Announcer"/> to the service collection
        /// </summary>
        /// <param name="services">The <see cref="IServiceCollection"/> to add the announcer to</param>
        /// <param name="config">The <see cref="IConfiguration"/> of the application</param>
        /// <returns>The <see cref="IServiceCollection"/> for fluent chaining</returns>
        public static IServiceCollection AddAnnouncer(this IServiceCollection services, IConfiguration config)
        {
            var announcerSettings = new AnnouncerConfiguration();
            // Missing keys leave the defaults in place: disabled, port 0 and an interval of 0.
            config.Bind("announcerSettings", announcerSettings);

            // The same settings instance is shared with the Announcer constructor.
            services.AddSingleton(announcerSettings);
            // A singleton gives one timer and one broadcaster for the whole application.
            services.AddSingleton<IAnnouncer, Announcer>();
            return services;
        }

        /// <summary>
        /// Start the configured <see cref="IAnnouncer"/> in the <see cref="IServiceCollection"/>
        /// </summary>
        /// <param name="appBuilder">The application"s <see cref="IApplicationBuilder"/></param>
        /// <returns>The <see cref="IApplicationBuilder"/> for fluent chaining</returns>
        /// <exception cref="Exception">Thrown when no announcer is registered</exception>
        public static IApplicationBuilder UseAnnouncer(this IApplicationBuilder appBuilder)
        {
            // GetRequiredService already throws when the announcer is not registered, so the null
            // check that follows is never reached.
            var announcer = appBuilder.ApplicationServices.GetRequiredService<IAnnouncer>();

            if(announcer == null)
                throw new Exception("Announcer not registered.  Please call AddAnnouncer before calling UseAnnouncer");
            
            // Start runs without being awaited, so any exception it throws goes unobserved. When
            // Enabled is false it does nothing.
            _ = System.Threading.Tasks.Task.Run(() => announcer.Start());
            return appBuilder;
        }
    }
}
