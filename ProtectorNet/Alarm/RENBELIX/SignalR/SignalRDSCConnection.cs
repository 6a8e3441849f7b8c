/*
 * Implements IDSCConnection over one bridge's SignalR connection, turning each panel command into
 * a hub message sent to that bridge only. Almost every command awaits the send and returns without
 * any reply from the bridge. A private request/response path tags each outgoing call with a fresh
 * Guid and keeps a pending TaskCompletionSource per Guid. It then waits for either that source to
 * complete or a timeout tied to the connection's abort token. CloseConnection aborts the
 * underlying connection.
 */
using Microsoft.AspNetCore.SignalR;
using ProtectorNet.Alarm.Abstract.Enums;
using ProtectorNet.Alarm.Abstract.SignalR;
using ProtectorNet.CommonActors;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectorNet.Alarm.RENBELIX.SignalR
{
    public class SignalRDSCConnection : IDSCConnection
    {
        private readonly ILogger<SignalRDSCConnection> _logger;
        private readonly IClientProxy _clientProxy;
        private readonly CancellationToken _ct;
        private readonly HubCallerContext _context;
        /// <summary>
        /// Pending replies keyed by request id; Send adds an entry before the message goes out and
        /// removes it when the wait ends without a reply.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<string>> _requests = new ConcurrentDictionary<Guid, TaskCompletionSource<string>>();

        public string ConnectionId { get; set; }
        /// <summary>
        /// Default wait used by SendDefault; ten seconds unless a caller sets it.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);

        public SignalRDSCConnection(ILogger<SignalRDSCConnection> logger, string connectionId, IClientProxy clientProxy, HubCallerContext context)
        {
            this._logger = logger;
            this._clientProxy = clientProxy;
            // Taking the connection's abort token lets a pending wait end as soon as the bridge
            // disconnects, instead of running to its full timeout.
            this._ct = context.ConnectionAborted;
            this._context = context;
            this.ConnectionId = connectionId;
        }

        /// <summary>
        /// Send request to authorize RENBELIX panel with some specific ID, public key and encrypted shared secret key
        /// </summary>
        public async Task Authorize(int newId, string publicKey, string secretCipher)
        {
            // Sends the same message as the explicit IDSCConnection.Authorize below; calls through
            // the interface use that one, calls on the class use this one.
            await _clientProxy.SendAsync("Authorize", newId, publicKey, secretCipher);
        }

        public void CloseConnection()
        {
            // Aborting ends the bridge's SignalR connection, after which SignalR runs the hub's
            // disconnect handling, which closes and removes the session.
            _context.Abort();
        }

        #region Private handle methods to unify and log same way

        /// <summary>
        /// Both wrappers only choose the timeout for Send: the Timeout property here, and a
        /// caller-given value in SendWithTimeout.
        /// </summary>
        private async Task<T> SendDefault<T>(string method, params object[] args)
        {
            return await Send<T>(method, this.Timeout, args);
        }

        private async Task<T> SendWithTimeout<T>(string method, TimeSpan timeout, params object[] args)
        {
            return await Send<T>(method, timeout, args);
        }

        private async Task<T> Send<T>(string method, TimeSpan timeout, params object[] args)
        {
            // A fresh Guid makes a key collision practically impossible; if TryAdd still fails,
            // nothing is sent and default(T) is returned.
            var requestId = Guid.NewGuid();
            var tcs = new TaskCompletionSource<string>();
            if (!_requests.TryAdd(requestId, tcs))
                return default;
            // The request id becomes the first argument, ahead of the caller's; e.g. method "X"
            // with args ("a", 2) goes out as X(id, "a", 2).
            await _clientProxy.SendCoreAsync(method, args.Prepend(requestId).ToArray());
            _logger.LogDebug("Sending {0} {1}({2})", requestId, method, String.Join(", ", args.Select(x => x.ToString())));
            // Linked to the connection's abort token, so the timer ends early when the connection
            // drops as well as when a reply arrives.
            var timerToken = CancellationTokenSource.CreateLinkedTokenSource(_ct);
            // The continuation runs whether the delay completes or is cancelled; it warns only for
            // a real expiry, disposes the token source, and yields default(T) as the timeout
            // result.
            var timer = Task.Delay(timeout, timerToken.Token).ContinueWith((_) =>
                    {
                        if (!timerToken.IsCancellationRequested)
                            _logger.LogWarning("Waiter for {method} expired after {timeout}ms", method, timeout);
                        timerToken.Dispose();
                        return default(T);
                    });
            // Whichever finishes first decides the outcome; a cancelled timer also completes this
            // race, so a dropped connection returns default just like a timeout.
            var result = await Task.WhenAny(tcs.Task, timer);
            if (result == tcs.Task) // exited because of response
            {
                // Cancelling stops the pending delay; the continuation then sees the cancellation
                // and skips the expiry warning.
                timerToken.Cancel();
                timerToken.Dispose();
                // Snapshot replies are logged as a placeholder rather than their content.
                _logger.LogDebug("Received {0} {1} = {2}", requestId, method, method is "RetrieveSnapshot" ? "<SnapshotData>" : tcs.Task.Result);
                // A string result is returned as received, and anything else is parsed as JSON;
                // e.g. reply "true" with T bool gives true.
                if (typeof(T) == typeof(string))
                    return (T)Convert.ChangeType(tcs.Task.Result, typeof(T));
                return JsonConvert.DeserializeObject<T>(tcs.Task.Result);
            }
            else // exited because of timeout
                _requests.TryRemove(requestId, out _);
            return default;
            
        }

        #endregion

        /// <summary>
        /// The interface methods below send their hub message and return once it is sent; none of
        /// them uses the pending-reply path above.
        /// </summary>
        async Task IDSCConnection.Authorize(int newId, string publicKey, string secretCipher)
        {
            await _clientProxy.SendAsync("Authorize", newId, publicKey, secretCipher);
        }
        async Task IDSCConnection.UpdateMasterCode(string integrationId, string masterCode)
        {
            await _clientProxy.SendAsync("UpdateMasterCode", integrationId, masterCode);
        }

        async Task IDSCConnection.DisconnectPanel(string integrationId)
        {
            await _clientProxy.SendAsync("DisconnectPanel", integrationId);
        }

        async Task IDSCConnection.WritePartitionLabel(string integrationId, int index, string partitionLabel)
        {
            await _clientProxy.SendAsync("WritePartitionLabel", integrationId, index, partitionLabel);
        }

        async Task IDSCConnection.WriteZoneLabel(string integrationId, int partitionIndex, int zoneIndex, string zoneLabel)
        {
            await _clientProxy.SendAsync("WriteZoneLabel", integrationId, partitionIndex, zoneIndex, zoneLabel);
        }


        #region API
        async Task IDSCConnection.ArmPartitionAsync(string integrationId, int partitionIndex, AlarmArmState state)
        {
            await _clientProxy.SendAsync("ArmPartitionAsync", integrationId, partitionIndex, state);
        }

        async Task IDSCConnection.DisarmPartitionAsync(string integrationId, int partitionIndex)
        {
            await _clientProxy.SendAsync("DisarmPartitionAsync", integrationId, partitionIndex);
        }

        async Task IDSCConnection.ActivateAlarmAsync(string integrationId, int partitionIndex, ActivateAlarmType type)
        {
            await _clientProxy.SendAsync("ActivateAlarmAsync", integrationId, partitionIndex, type);
        }

        async Task IDSCConnection.SilenceAlarmAsync(string integrationId, int partitionIndex)
        {
            await _clientProxy.SendAsync("SilenceAlarmAsync", integrationId, partitionIndex);
        }

        async Task IDSCConnection.ActivateCommandOutputAsync(string integrationId, int partitionIndex, int outputIndex, ToggleState state)
        {
            await _clientProxy.SendAsync("ActivateCommandOutputAsync", integrationId, partitionIndex, outputIndex, state);
        }

        async Task IDSCConnection.SetDoorChimeStateAsync(string integrationId, int partitionIndex, ToggleState state)
        {
            await _clientProxy.SendAsync("SetDoorChimeStateAsync", integrationId, partitionIndex, state);
        }

        async Task<bool> IDSCConnection.CanUseKeypad(string integrationId)
        {
            // Returns true once the message is sent, whatever the bridge answers, and throws if
            // the send fails.
            await _clientProxy.SendAsync("CanUseKeypad", integrationId);
            return true;
        }

        async Task IDSCConnection.KeyPressed(string integrationId, int partitionIndex, AlarmKeypad key)
        {
            await _clientProxy.SendAsync("KeyPressed", integrationId, partitionIndex, key);
        }

        async Task IDSCConnection.ResetDuress(string integrationId, int partitionIndex)
        {
            await _clientProxy.SendAsync("ResetDuress", integrationId, partitionIndex);
        }

        async Task IDSCConnection.BypassZoneAsync(string integrationId, int partitionIndex, int zoneIndex, bool state)
        {
            await _clientProxy.SendAsync("BypassZoneAsync", integrationId, partitionIndex, zoneIndex, state);
        }

        async Task IDSCConnection.SetZoneBypassEnableAsync(string integrationId, int partitionIndex, int zoneIndex, bool state)
        {
            await _clientProxy.SendAsync("SetZoneBypassEnableAsync", integrationId, partitionIndex, zoneIndex, state);
        }

        async Task IDSCConnection.SetZoneChimeFunctionEnableAsync(string integrationId, int partitionIndex, int zoneIndex, bool state)
        {
            await _clientProxy.SendAsync("SetZoneChimeFunctionEnableAsync", integrationId, partitionIndex, zoneIndex, state);
        }

        async Task IDSCConnection.AddAccessCodeAsync(string integrationId, string name, string value)
        {
            await _clientProxy.SendAsync("AddAccessCodeAsync", integrationId, name, value);
        }

        async Task IDSCConnection.AssignAccessCodeAsync(string integrationId, int index, int[] partitionIndice)
        {
            // The partition index array travels as one argument, so the bridge receives the whole
            // list in a single message.
            await _clientProxy.SendAsync("AssignAccessCodeAsync", integrationId, index, partitionIndice);
        }

        async Task IDSCConnection.UnassignAccessCodeAsync(string integrationId, int index, int[] partitionIndice)
        {
            await _clientProxy.SendAsync("UnassignAccessCodeAsync", integrationId, index, partitionIndice);
        }

        async Task IDSCConnection.RemoveAccessCodeAsync(string integrationId, int index)
        {
            await _clientProxy.SendAsync("RemoveAccessCodeAsync", integrationId, index);
        }

        async Task IDSCConnection.UpdateAccessCodeAsync(string integrationId, int index, string name, string value)
        {
            await _clientProxy.SendAsync("UpdateAccessCodeAsync", integrationId, index, name, value);
        }

        async Task IDSCConnection.SetAccessCodeAttributesAsync(string integrationId, int index, AccessCodeAttributes permission)
        {
            await _clientProxy.SendAsync("SetAccessCodeAttributesAsync", integrationId, index, permission);
        }

        async Task IDSCConnection.SetMessageACK(Guid messageId)
        {
            // Sent under the hub method name "SendAck", not the interface method's name.
            await _clientProxy.SendAsync("SendAck", messageId);
        }

        async Task IDSCConnection.SendMessage(string message)
        {
            await _clientProxy.SendAsync("SendMessage", message);
        }

        async Task IDSCConnection.RemoveWebServerLink(int id)
        {
            // Takes a numeric id rather than an integration id, unlike the panel commands around
            // it.
            await _clientProxy.SendAsync("RemoveWebServerLink", id);
        }

        async Task IDSCConnection.RefreshAlarmPartition(string integrationId, int partitionIndex)
        {
            await _clientProxy.SendAsync("RefreshAlarmPartition", integrationId, partitionIndex);
        }

        async Task IDSCConnection.RefreshAlarmZone(string integrationId, int partitionIndex, int zoneIndex)
        {
            await _clientProxy.SendAsync("RefreshAlarmZone", integrationId, partitionIndex, zoneIndex);
        }
        #endregion
    }

}
