/*
 * Runs a polling loop that takes one buffered event at a time, forwards it over a SignalR hub
 * connection and then marks it sent. ExecuteAsync asks the buffer helper for the next event, hands
 * it to SendEventToWebServer, then pauses 100 ms before asking again. SendEventToWebServer sends
 * only when the client has a connection and reports itself connected and authorized; otherwise it
 * returns without sending and the event stays unconfirmed. The hub method name is the enum
 * member's name, and each event type passes its own positional argument list. Confirmation is
 * written only after the invoke completes.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using App.RENBELIXServer.SignalR;
using App.RENBELIXServer.EventBuffer;

namespace App.RENBELIXServer.RENBELIXToWebSignalR
{
    public class WebServerEventEmitter : BackgroundService
    {
        /// <summary>
        /// Shared client; its Connection, Connected and Authorized values are read before every
        /// send.
        /// </summary>
        private WebServerSignalRClient _webServerSignalRClient;
        /// <summary>
        /// Source of the next buffered event and target of the sent confirmation.
        /// </summary>
        private RENBELIXDbBufferHelper _renbelixDBBufferHelper;
        private ILogger<WebServerEventEmitter> _logger;

        public WebServerEventEmitter(WebServerSignalRClient webServerSignalRClient,
                                    ILogger<WebServerEventEmitter> logger,
                                    RENBELIXDbBufferHelper renbeLixDbBufferHelper
        )
        {
            this._webServerSignalRClient = webServerSignalRClient;
            this._logger = logger;
            this._renbelixDBBufferHelper = renbeLixDbBufferHelper;

        }
        /// <summary>
        /// Never throws to its caller: any failure in the invoke or the confirmation is caught and
        /// logged, so ExecuteAsync carries on with the next event.
        /// </summary>
        public async Task SendEventToWebServer(BufferEvent<object> bufferEvent)
        {
            try
            {
                // When this gate fails, nothing is sent or confirmed and the event stays
                // unconfirmed in the buffer.
                if (this._webServerSignalRClient != null && this._webServerSignalRClient.Connection != null
                        && this._webServerSignalRClient.Connected
                        && this._webServerSignalRClient.Authorized)
                {
                    _logger.LogInformation($"Sent Event type {bufferEvent.MessageType} to Alarm Panel {bufferEvent.AlarmPanelId}");
                    // Arguments are positional, so each list must keep the order and count the
                    // server's hub method expects for that name.
                    switch (bufferEvent.MessageType)
                    {
                        case BufferEventType.PanelConnected:
                        case BufferEventType.PanelDisconnected:
                        {
                            // For PanelConnected this gives "PanelConnected", which becomes the
                            // hub method name; both connection events share this six-argument
                            // shape.
                            string eventName = Enum.GetName(typeof(BufferEventType), bufferEvent.MessageType);
                            await _webServerSignalRClient.Connection.InvokeAsync(eventName,
                                                bufferEvent.EventId,
                                                bufferEvent.TenantId,
                                                bufferEvent.AlarmPanelId,
                                                bufferEvent.HCPartitionId,
                                                bufferEvent.CustomerId,
                                                bufferEvent.IntegrationId);
                            break;
                        }
                        // Sync carries only the event id, integration id and payload, with no
                        // tenant, panel or partition identifiers.
                        case BufferEventType.SyncPanel:
                        {
                            string evetName = Enum.GetName(typeof(BufferEventType), bufferEvent.MessageType);
                            await _webServerSignalRClient.Connection.InvokeAsync(evetName,
                                                bufferEvent.EventId,
                                                bufferEvent.IntegrationId,
                                                bufferEvent.Message
                                                );
                            break;
                        }
                        // The three status updates share one shape that ends with the Message
                        // payload.
                        case BufferEventType.UpdatePanelStatus:
                        case BufferEventType.UpdatePartitionStatus:
                        case BufferEventType.UpdateZoneStatus:
                        {
                            string evtName = Enum.GetName(typeof(BufferEventType), bufferEvent.MessageType);
                            await _webServerSignalRClient.Connection.InvokeAsync(evtName,
                                                bufferEvent.EventId,
                                                bufferEvent.TenantId,
                                                bufferEvent.AlarmPanelId,
                                                bufferEvent.HCPartitionId,
                                                bufferEvent.IntegrationId,
                                                bufferEvent.Message
                                                );
                            break;
                        }
                        // Unlike the status updates, this passes CustomerId in place of
                        // AlarmPanelId.
                        case BufferEventType.ProcessEvent:
                        {
                            string evName = Enum.GetName(typeof(BufferEventType), bufferEvent.MessageType);
                            await _webServerSignalRClient.Connection.InvokeAsync(evName,
                                                bufferEvent.EventId,
                                                bufferEvent.TenantId,
                                                bufferEvent.HCPartitionId,
                                                bufferEvent.CustomerId,
                                                bufferEvent.IntegrationId,
                                                bufferEvent.Message
                                                );
                            break;
                        }
                        // Alarm triggers pass no partition or customer id; which panel, partition
                        // or zone is meant travels in Message.
                        case BufferEventType.TriggerAlarmPanel:
                        case BufferEventType.TriggerAlarmPartition:
                        case BufferEventType.TriggerAlarmZone:
                        {
                            string eName = Enum.GetName(typeof(BufferEventType), bufferEvent.MessageType);
                            await _webServerSignalRClient.Connection.InvokeAsync(eName,
                                                bufferEvent.EventId,
                                                bufferEvent.TenantId,
                                                bufferEvent.AlarmPanelId,
                                                bufferEvent.IntegrationId,
                                                bufferEvent.Message
                                                );
                            break;
                        }
                        // Every current member has its own case, so this runs only for members
                        // added later or for values outside the enum; it passes EventId, Message,
                        // EventId.
                        default:
                        {
                            await _webServerSignalRClient.Connection.InvokeAsync(
                                                Enum.GetName(typeof(BufferEventType), bufferEvent.MessageType),
                                                bufferEvent.EventId,
                                                bufferEvent.Message,
                                                bufferEvent.EventId
                                            );
                            break;
                        }
                    }
                    // Reached only after the invoke awaited without throwing; a thrown invoke
                    // jumps to the catch and the event is never confirmed.
                    await
                        this._renbelixDBBufferHelper.SetEventSentConfirmation(bufferEvent.EventId.ToString());
                }
            }
            catch (Exception ex)
            {
                // Only the message text is logged, so the stack trace is dropped here.
                this._logger.LogError(ex.Message);
            }
        }
        protected override async Task ExecuteAsync(CancellationToken _ct)
        {
            // Cancellation is checked once per pass; a shutdown during a send waits for that send
            // to finish.
            while (!_ct.IsCancellationRequested)
            {    
                try
                {
                    // One event per pass; null means nothing is waiting, and the loop just sleeps
                    // and asks again.
                    var payload = await this._renbelixDBBufferHelper.GetNextEventAsync();
                    if (payload != null) await SendEventToWebServer(payload);
                    
                    // The pause follows every pass, even one that sent an event, so delivery tops
                    // out near ten events per second: 50 waiting events take at least 5 s. Passing
                    // the token makes shutdown end the wait at once.
                    await Task.Delay(100, _ct);                    
                }
                catch(OperationCanceledException)
                {
                    // Cancellation of the delay is the normal way out of the loop.
                    break;
                }
                catch(Exception ex)
                {
                    // Errors from fetching skip the delay, so a failing buffer is retried
                    // immediately rather than every 100 ms.
                    _logger.LogError(ex, "Failed to process renbelix event " + ex.Message);
                }
            }
        }
    }
}
