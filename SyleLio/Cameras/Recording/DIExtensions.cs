/*
 * Registers the recording-server services with dependency injection and then starts the snapshot
 * service when the app is built. AddRecordingServer has to be called before UseRecordingServer.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.Cameras.Abstract.Recording;
using ProtectorNet.Cameras.Recording.Services;
using ProtectorNet.Cameras.Recording.SignalR;
using ProtectorNet.Security;

namespace ProtectorNet.Cameras.Recording
{
    public static class DIExtensions
    {
        public static IServiceCollection AddRecordingServer(this IServiceCollection services)
        {
            // The session store and SnapshotService are singletons shared by every request. The
            // hub makes each connection and RecordingSession, and the session its config, stream
            // and call services, with ActivatorUtilities and their run-time arguments (connection
            // id, session): the container cannot build them, so they are not registered (its
            // validation at the start refused them).
            services.AddSingleton<IRecordingSessionStore, RecordingSessionStore>();
            services.AddSingleton<SnapshotService>();
            services.AddSingleton<PKICrypto>();

            return services;
        }

        /// <summary>
        /// Resolves SnapshotService from the root provider, so it gets the same singleton instance
        /// that the rest of the app uses.
        /// </summary>
        public static IApplicationBuilder UseRecordingServer(this IApplicationBuilder app)
        {
            var snapService = app.ApplicationServices.GetRequiredService<SnapshotService>();
            if (snapService == null)
                throw new Exception("RecordingServer not registered. Please call AddRecordingServer before calling UseRecordingServer");

            // Start runs on the thread pool and is not awaited, so this method returns straight
            // away while the service starts in the background.
            Task.Run(snapService.Start);

            return app;
        }
    }
}
