/*
 * Sends push notifications to users' phones through the cloud hub. StartAsync stores the hub
 * client, and SendPushNotification is a silent no-op until it has run; the other lifecycle hooks
 * do nothing.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Obsidian;
using ProtectorNet.Obsidian.Features;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.Obsidian.Features
{
    public class PushNotifications : IObsidianFeature
    {
        private readonly ILogger<Statistics> _logger;
        private ObsidianSignalRClientV2 _signalRClient;

        public PushNotifications()
        {

        }

        public VendorFeatureFlags? FeatureFlag => null;

        public string Name => "Push Notifications";

        public Task StartAsync(ObsidianSignalRClientV2 signalRClient, CancellationToken ct)
        {
            _signalRClient = signalRClient;
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken ct)
        {
            return Task.CompletedTask;
        }

        public Task OnAuthorized() => Task.CompletedTask;

        public Task OnDisconnection() => Task.CompletedTask;

        /// <summary>
        /// The payload is an anonymous object, so these property names form the
        /// ServerPushNotification message. eventTime is passed on as the caller's string, without
        /// parsing.
        /// </summary>
        public async Task SendPushNotification(string pushToken, string title, string message, string eventTime)
        {
            if (_signalRClient != null)
                await _signalRClient.Connection.SendAsync("ServerPushNotification", new { Message = message, PushToken = pushToken, Title = title, EventTime = eventTime });
        }
    }

    /// <summary>
    /// Shape for an administrator push: a token, a title and a message, with no event time.
    /// </summary>
    public class AdminPushNotification
    {
        public string PushToken { get; set; }
        public string Message { get; set; }
        public string Title { get; set; }
    }
}
