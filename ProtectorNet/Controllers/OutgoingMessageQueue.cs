/*
 * Sends a panel's outgoing packets one at a time and waits for each packet that needs a reply
 * before sending the next. Commands are split into packets and placed in either a priority queue
 * or a normal queue, and the priority queue is always drained first. QueCommand,
 * ReceivedResponseFor and the response timer each take _stateLock before touching the shared
 * state: the awaited packet, the sending and pending flags, and the timer. Results are reported
 * through CommandCompleted, which is raised once all of a command's packets are acknowledged or as
 * soon as one is refused.
 */
namespace ProtectorNet.Controllers
{
    using Microsoft.Extensions.Logging;

    using ProtectorNet.CommonActors;
    using ProtectorNet.DateHelpers;
    using ProtectorNet.Utilities;
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class OutgoingMessageQueue : IDisposable
    {
        /// <summary>
        /// Per-queue limit; QueCommandLocked refuses a packet once its queue holds 500,000.
        /// </summary>
        public const int MaxInQueue = 500000;
        /// <summary>
        /// Milliseconds before an unanswered packet's timer first fires, and the period at which it
        /// fires again.
        /// </summary>
        public const int TimeBeforeCommandExpires = 10000;
        public const int DelayBetweenSequentialCommands = 500;
        private const int MaxAttemptsForNacks = 2;

        /// <summary>
        /// Guards only packetIdNumber, which Send reads through GetNextPacketId.
        /// </summary>
        private readonly object packetIdLock = new object();
        /// <summary>
        /// Single permit, held across awaits by QueCommand, ReceivedResponseFor and
        /// OnResponseTimeoutAsync, so the private Locked and Send methods run with it already held.
        /// </summary>
        private readonly SemaphoreSlim _stateLock = new SemaphoreSlim(1, 1);
        private readonly ILogger<OutgoingMessageQueue> _log;
        private readonly ITimeProvider _timeProvider;
        private readonly BlockingCollection<TablePacket> queue;
        private readonly BlockingCollection<TablePacket> priorityQueue;
        private System.Threading.Timer timeoutTimer;
        /// <summary>
        /// The packet that was sent and is still awaiting its reply; IsPendingResponse reports on
        /// this field.
        /// </summary>
        private TablePacket waitingOnResponseFor;
        /// <summary>
        /// True while a piece is being sent, so a second SendNextCommandPiece call throws instead
        /// of interleaving with the first.
        /// </summary>
        private bool isSending;
        private byte packetIdNumber = 1;
        private bool isPendingResponse;
        /// <summary>
        /// Set when the timer fires; it makes SendNextCommandPiece resend waitingOnResponseFor
        /// instead of taking a new packet.
        /// </summary>
        private bool lastCommandTimedOut;

        public OutgoingMessageQueue(ILogger<OutgoingMessageQueue> log, PanelSession panel, ITimeProvider timeProvider)
        {
            this._log = log;
            _timeProvider = timeProvider;
            this.Panel = panel;
            this.queue = new BlockingCollection<TablePacket>();
            this.priorityQueue = new BlockingCollection<TablePacket>();
        }

        /// <summary>
        /// Raised when a command has either completed successfuly or failed
        /// </summary>
        public event EventHandler<CommandCompletedEventArgs> CommandCompleted;

        /// <summary>
        /// Derived from waitingOnResponseFor rather than from the isPendingResponse field;
        /// AcceptPacketResult clears both together.
        /// </summary>
        public bool IsPendingResponse
        {
            get
            {
                if (this.waitingOnResponseFor is null)
                {
                    return false;
                }

                return true;
            }
        }

        public PanelSession Panel { get; }

        /// <summary>
        /// True only while a timer is armed. TearDownTimer clears it first, so a firing that was
        /// already queued finds it false and does nothing.
        /// </summary>
        public bool CanTimeOut { get; private set; }

        private byte GetNextPacketId()
        {
            lock (this.packetIdLock)
            {
                // Ids cycle 2, 3, …, 255, then 1, and are never 0: starting from 1 the first call
                // returns 2, and after 255 the next call returns 1.
                this.packetIdNumber = this.packetIdNumber > 254 ? (byte)1 : (byte)(this.packetIdNumber + 1);
                return this.packetIdNumber;
            }
        }

        /// <summary>
        /// Packets are added in order while the lock is held, and each is linked to its
        /// ServerCommand. On the first denial the method returns that reason, and packets already
        /// added stay queued.
        /// </summary>
        public async Task<CommandDeniedReason> QueCommand(IGen1Command command, bool isPriority = false)
        {
            ServerCommand serverCommand = command.ToServerCommand(this.Panel);
            await _stateLock.WaitAsync();
            try
            {
                foreach (var packet in serverCommand.Packets)
                {
                    packet.AssocaitedCommand = serverCommand;
                    var result = await QueCommandLocked(packet, isPriority);
                    if (result != CommandDeniedReason.Success)
                    {
                        return result;
                    }
                }
            }
            finally
            {
                _stateLock.Release();
            }

            return CommandDeniedReason.Success;
        }

        private async Task<CommandDeniedReason> QueCommandLocked(TablePacket outgoingPacket, bool isPriority = false)
        {
            try
            {
                // Denies the packet when there is no connected socket to send on.
                if (this.Panel.SendArgs == null || this.Panel.SendArgs.AcceptSocket == null || !this.Panel.SendArgs.AcceptSocket.Connected)
                {
                    return CommandDeniedReason.PanelDisconnected;
                }

                if (isPriority)
                {
                    if (priorityQueue.Count >= MaxInQueue)
                    {
                        return CommandDeniedReason.TooManyCommandsInQue;
                    }
                    priorityQueue.Add(outgoingPacket);
                }
                else
                {
                    if (queue.Count >= MaxInQueue)
                    {
                        return CommandDeniedReason.TooManyCommandsInQue;
                    }
                    queue.Add(outgoingPacket);
                }

                // Starts sending only when idle and this packet made a queue go from empty to one;
                // otherwise the running chain of replies and timeouts picks the packet up later.
                if (!this.isPendingResponse && !this.isSending && (this.queue.Count == 1 || this.priorityQueue.Count == 1))
                {
                    await this.SendNextCommandPiece();
                }

                return CommandDeniedReason.Success;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as UnknownError rather than thrown to the
                // caller.
                _log.LogError(ex, "Error queing command");
                _log.LogError(ex.StackTrace);
                return CommandDeniedReason.UnknownError;
            }
        }

        /// <summary>
        /// Called when we don't receive a response within TimeBeforeCommandExpires
        /// </summary>
        /// <param name="state"></param>
        private void TTLTimerElapsed(object state)
        {
            // The task is not awaited; OnResponseTimeoutAsync catches and logs its own exceptions.
            this.OnResponseTimeoutAsync();
        }

        private async Task OnResponseTimeoutAsync()
        {
            try
            {
                await _stateLock.WaitAsync();
                try
                {
                    // A firing that arrives after the timer has been torn down is ignored.
                    if (this.CanTimeOut)
                    {
                        this.lastCommandTimedOut = true;
                        if (this.Panel is not null && this.Panel.SendArgs != null && this.Panel.SendArgs.AcceptSocket != null && this.Panel.SendArgs.AcceptSocket.Connected)
                        {
                            // With waitingOnResponseFor set and lastCommandTimedOut true, this
                            // call resends the same packet and re-arms its timer.
                            await this.SendNextCommandPiece(true);
                        }
                        else
                        {
                            // The panel is gone, so the timer is stopped to keep it from firing
                            // every 10 seconds.
                            this.TearDownTimer();
                        }
                    }
                }
                finally
                {
                    _stateLock.Release();
                }
            }
            catch (Exception ex)
            {
                _log.LogError(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Picks the next step. For a timed-out awaited packet it resends that packet. While a
        /// reply is still awaited it returns. Otherwise it takes the head of the priority queue, or
        /// of the normal queue when the priority queue is empty, and hands it to Send. With
        /// shouldResend the head is sent without being removed. Callers must hold _stateLock.
        /// </summary>
        private async Task SendNextCommandPiece(bool shouldResend = false, TablePacket command = null)
        {
            if (this.isPendingResponse && !shouldResend && command is null)
            {
                throw new InvalidOperationException("Cannot Send Another Piece as long as a response is pending");
            }

            if (this.isSending)
            {
                throw new InvalidOperationException("Attempt was made to send multiple command pieces at the same time");
            }

            /* Mark that we are currently sending so that no other commands can send */
            this.isSending = true;

            /* Tear down the timer regardless so that we don't timeout while trying to send again*/
            this.TearDownTimer();

            // If we already have a command pending and the last command timed out, resend it
            TablePacket toSend;
            if (this.waitingOnResponseFor != null && this.lastCommandTimedOut)
            {
                toSend = this.waitingOnResponseFor;

                this.lastCommandTimedOut = false;
                await this.Send(toSend);
                return;
            }

            if (!shouldResend && this.waitingOnResponseFor != null && !this.lastCommandTimedOut)
            {
                // Still waiting on a response for the current command
                return;
            }

            bool priority = false;
            TablePacket topCommand;
            // ElementAt(0) only looks at the head; the packet is removed by TryTake below unless
            // shouldResend is set.
            if (priorityQueue.Count > 0)
            {
                topCommand = priorityQueue.ElementAt(0);
                priority = true;
            }
            else
            {
                // Nothing to send, so isSending is cleared and the next QueCommand can start
                // sending again.
                if (this.queue.Count == 0)
                {
                    this.isSending = false;
                    return;
                }
                topCommand = this.queue.ElementAt(0);
            }

            if (!shouldResend)
            {
                if (priority)
                {
                    if (priorityQueue.TryTake(out topCommand))
                    {
                        toSend = topCommand;
                    }
                    else
                    {
                        throw new InvalidOperationException("Unable to remove sent command from queue. Most likely cause is a thread dead lock.");
                    }
                }
                else
                {
                    if (this.queue.TryTake(out topCommand))
                    {
                        toSend = topCommand;
                    }
                    else
                    {
                        throw new InvalidOperationException("Unable to remove sent command from queue. Most likely cause is a thread dead lock.");
                    }
                }
            }
            else
            {
                toSend = topCommand;
            }

            if (toSend != null)
            {
                await this.Send(toSend);
            }
            else
            {
                this.waitingOnResponseFor = null;
                this.isSending = false;
                if (this.queue.Count > 0)
                {
                    _log.LogWarning("Failed to dequeue next packet. Packets in queue: {0}", this.queue.Count);
                }
            }
        }

        private async Task Send(TablePacket toSend)
        {
            // Only commands that require an id get one from GetNextPacketId; the others pass null
            // to GetBytes.
            byte? packetId = toSend.AssocaitedCommand.RequiresId ? (byte?)this.GetNextPacketId() : null;
            var outgoingData = toSend.GetBytes(this.Panel, packetId);
            _log.LogDebug("Panel:{0} Sending Command of Type: {1}", this.Panel.GlobalIdentifier, toSend.PacketType);

            // The packet is marked as awaited and then sent; the 10-second timer starts only after
            // StartSend returns or fails.
            if (toSend.RequiresReponse)
            {
                this.isPendingResponse = true;
                this.waitingOnResponseFor = toSend;
                try
                {
                    await this.Panel.Server.StartSend(this.Panel.SendArgs, outgoingData);
                }
                finally
                {
                    this.isSending = false;
                    this.timeoutTimer = new System.Threading.Timer(this.TTLTimerElapsed, this, TimeBeforeCommandExpires, TimeBeforeCommandExpires);
                    this.CanTimeOut = true;
                }
            }
            else
            {
                // A packet that needs no reply counts as acknowledged once sent, and the next
                // piece follows at once, so a run of such packets goes out in one chain of calls.
                this.isPendingResponse = false;
                toSend.AcknowledgementReceived = true;
                try
                {
                    await this.Panel.Server.StartSend(this.Panel.SendArgs, outgoingData);
                }
                finally
                {
                    this.isSending = false;
                }
                await this.SendNextCommandPiece();
            }
        }

        public async Task ReceivedResponseFor(PanelPacketType packetType)
        {
            await _stateLock.WaitAsync();
            try
            {
                await ReceivedResponseForLocked(packetType);
            }
            finally
            {
                _stateLock.Release();
            }
        }

        private async Task ReceivedResponseForLocked(PanelPacketType packetType)
        {
            _log.LogDebug("Received Response of Type {0}", packetType);
            // Error2_Ack is only logged: it neither completes nor releases the awaited packet.
            if (packetType == PanelPacketType.Error2_Ack)
            {
                _log.LogError("Receiving Error2_Ack From Panel");
                if (!this.IsPendingResponse)
                {
                    return;
                }
            }
            else
            {
                // Any other reply with nothing awaited throws InvalidOperationException to the
                // caller. So does a reply to a packet that needs none, or a type that matches
                // neither expected response.
                if (!this.IsPendingResponse)
                {
                    _log.LogError($"Not Currently Waiting on any responses but received response of type {packetType}");
                    throw new InvalidOperationException($"Not Currently Waiting on any responses but received response of type {packetType}");
                }

                if (!this.waitingOnResponseFor.RequiresReponse)
                {
                    _log.LogError(string.Format("Last command sent doesn't require a response something has gone wrong", packetType));
                    throw new InvalidOperationException($"Last command sent doesn't require a response something has gone wrong");
                }


                // The awaited packet's own success and failure types decide the outcome.
                if (this.waitingOnResponseFor.SuccessfullResponse == packetType)
                {
                    await this.AcceptPacketResult(true);
                }
                else if (this.waitingOnResponseFor.FailedResponse == packetType)
                {
                    _log.LogWarning("Received a Nack Response From Panel For Packet Type {0}.", packetType);
                    await this.AcceptPacketResult(false);
                }
                else
                {
                    _log.LogError("{0} supports response types of [{1},{2}] but received response of type {3}", this.waitingOnResponseFor.PacketType, this.waitingOnResponseFor.SuccessfullResponse, this.waitingOnResponseFor.FailedResponse, packetType);
                    throw new InvalidOperationException($"{this.waitingOnResponseFor.PacketType} supports response types of [{this.waitingOnResponseFor.SuccessfullResponse},{this.waitingOnResponseFor.FailedResponse}] but received response of type {packetType}");
                }
            }
        }

        /// <summary>
        /// Records the reply on the awaited packet and reports it, then clears the awaited state
        /// and sends the next piece. A success raises CommandCompleted only when every piece of its
        /// command is acknowledged. A failure raises it at once with a failure message.
        /// </summary>
        private async Task AcceptPacketResult(bool result)
        {
            this.waitingOnResponseFor.AcknowledgementReceived = true;
            this.waitingOnResponseFor.WasSuccessful = result;

            if (this.waitingOnResponseFor.WasSuccessful == true && this.waitingOnResponseFor.AssocaitedCommand.AllPiecesAcknowledged)
            {
                this.RaiseCommandCompletedEvent(this.waitingOnResponseFor.AssocaitedCommand);
            }
            else if (this.waitingOnResponseFor.WasSuccessful == false)
            {
                this.RaiseCommandCompletedEvent(this.waitingOnResponseFor.AssocaitedCommand, "Failure to Send Packet in Command");
                /* If we got a nack for the APB we should attempt resending it for now, may want to consider adding to error list somehow though */
                if (waitingOnResponseFor.PacketType == ServerPacketType.ApbCommand && this.Panel.SupportsAPB())
                {
                    _log.LogWarning("Panel {0} nacked ApbCommand, requeuing command to be resent", this.Panel.MacAddress);
                    // The packet is added again at the back of the normal queue. isPendingResponse
                    // is still true at this point, so QueCommandLocked does not start sending; the
                    // SendNextCommandPiece call below does.
                    await this.QueCommandLocked(waitingOnResponseFor); // requeue the apb command to be tried again
                }
            }

            // The awaited state and the timer are cleared before SendNextCommandPiece runs,
            // because its guards would otherwise throw or return early.
            this.waitingOnResponseFor = null;
            this.isPendingResponse = false;
            this.TearDownTimer();
            this.isSending = false;
            await this.SendNextCommandPiece();
        }

        public void Dispose()
        {
            this.TearDownTimer();
        }

        /// <summary>
        /// Can be called with no timer armed; disposal errors are swallowed and the field always
        /// ends up null.
        /// </summary>
        private void TearDownTimer()
        {
            this.CanTimeOut = false;
            if (this.timeoutTimer is not null)
            {
                try
                {
                    this.timeoutTimer.Dispose();
                }
                catch (Exception)
                {
                }
                finally
                {
                    this.timeoutTimer = null;
                }
            }
        }

        private void RaiseCommandCompletedEvent(ServerCommand command, string failureMessage = null)
        {
            if (this.CommandCompleted != null)
            {
                // A null or empty message means success; timestamps come from the injected time
                // provider.
                var args = String.IsNullOrEmpty(failureMessage) ? CommandCompletedEventArgs.Success(this.Panel, command, this._timeProvider.UtcNow()) : CommandCompletedEventArgs.Failure(this.Panel, command, this._timeProvider.UtcNow(), failureMessage);
                this.CommandCompleted(this, args);
            }
        }
    }
}
