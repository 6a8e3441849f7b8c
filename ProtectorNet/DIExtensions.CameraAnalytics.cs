/*
 * Registers the camera analytics services and starts the snapshot consumer. AddCameraAnalytics
 * must run during service registration, and UseCameraAnalytics only after the service provider is
 * built.
 */
#region

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ProtectorNet.Cameras.Analytics;

#endregion

namespace ProtectorNet;

public static partial class DIExtensions
{
    public static IServiceCollection AddCameraAnalytics(this IServiceCollection services)
    {
        services.AddSingleton<AnalyticsFactory>();
        // Transient, so each engine the factory resolves is a separate instance that holds its own
        // configuration.
        services.AddTransient<DeepstackAnalytics>();
        services.AddSingleton<SnapshotProcessor>();
        return services;
    }

    public static IApplicationBuilder UseCameraAnalytics(this IApplicationBuilder app)
    {
        // start the background consumer that processes queued snapshots
        var snapshotBuffer = app.ApplicationServices.GetRequiredService<SnapshotProcessor>();
        var cts = new CancellationTokenSource();
        app.ApplicationServices.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.Register(cts.Cancel);
        snapshotBuffer.Start(cts.Token);
        return app;
    }
}
