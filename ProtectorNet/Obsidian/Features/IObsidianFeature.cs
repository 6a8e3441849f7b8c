/*
 * UsageFlag lists five usage areas numbered 0 to 4. IObsidianFeature is a named unit with an
 * optional vendor feature flag, started with the SignalR client and a token, stopped with a token,
 * and told of authorization and disconnection.
 */
using ProtectorNet.CommonActors;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.Obsidian.Features;

    public enum UsageFlag
    {
        Maps,
        APB,
        Aperio,
        Elevators,
        IO
    }

    public interface IObsidianFeature
    {
        VendorFeatureFlags? FeatureFlag { get; }
        string Name { get; }

        Task StartAsync(ObsidianSignalRClientV2 signalRServer, CancellationToken ct);
        Task StopAsync(CancellationToken ct);
        Task OnAuthorized();
        Task OnDisconnection();
        
    }
