/*
 * Relays call signalling from this site to the cloud hub, so that users' phones ring and then stop
 * ringing. StartAsync stores the hub client. Until it has run, both push methods return without
 * sending anything. The stop, authorization and disconnection hooks do no work.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Cameras.Common.Recording;
using ProtectorNet.Db.Intercoms;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.Obsidian.Features
{
    public class Calls : IObsidianFeature
    {
        private ObsidianSignalRClientV2 _signalR;
        /// <summary>
        /// Ties this feature to the Calling vendor flag.
        /// </summary>
        public VendorFeatureFlags? FeatureFlag => VendorFeatureFlags.Intercom;

        public string Name => "Calls";

        public Calls()
        {

        }

        public Task StartAsync(ObsidianSignalRClientV2 signalRClient, CancellationToken ct)
        {
            _signalR = signalRClient;
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken ct)
        {
            return Task.CompletedTask;
        }

        public Task OnAuthorized()
        {
            return Task.CompletedTask;
        }

        public Task OnDisconnection()
        {
            return Task.CompletedTask;
        }

        public async Task PushCallRinging(Guid callId, string pushToken, string deviceOS, CallSourceType sourceType, int sourceId, string sourceName, string extension, bool supportsVideo, int timeout)
        {
            // The null check turns a ring before StartAsync into a silent no-op rather than an
            // error. The extension must parse as an int; otherwise Int32.Parse throws before
            // anything is sent.
            if (_signalR != null)
                // Emit call ringing event
                await _signalR.Connection.SendAsync("NotifyUserCall", new NotifyUserCall
                {
                    CallId = callId,
                    PushToken = pushToken,
                    DeviceOS = deviceOS,
                    SourceType = sourceType,
                    SourceId = sourceId,
                    SourceName = sourceName,
                    Extension = Int32.Parse(extension),
                    Timeout = timeout,
                    SupportsVideo = supportsVideo
                });
        }

        /// <summary>
        /// The end event is an anonymous object whose property names form the payload; answered
        /// defaults to false when the caller leaves it out.
        /// </summary>
        public async Task PushCallEnd(Guid callId, string pushToken, bool answered = false)
        {
            if (_signalR != null)
                await _signalR.Connection.SendAsync("NotifyUserCallEnd", new { CallId = callId, PushToken = pushToken, Answered = answered});
        }
    }

    /// <summary>
    /// Payload of the NotifyUserCall hub message, with the extension already converted to an int.
    /// </summary>
    public class NotifyUserCall
    {
        public Guid CallId { get; set; }
        public string PushToken { get; set; }
        public string DeviceOS { get; set; }
        public CallSourceType SourceType { get; set; }
        public string SourceName { get; set; }
        public int SourceId { get; set; }
        public int Extension { get; set; }
        public int Timeout { get; set; }
        public bool SupportsVideo { get; set; }
    }
}
