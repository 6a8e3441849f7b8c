/*
 * Runs the child side of the channel by splicing this process's console stdin and stdout into one
 * duplex stream. A background task then builds a JsonRpc connection that serves the given
 * TChildRPC object and a TServerRPC proxy for calling the parent. WaitForConnectAsync completes
 * once listening starts, or faults if setup throws. When the connection ends, _running goes false
 * and TryGetRPC reports failure. Dispose cancels the loop's token and releases the stream and
 * connection.
 */
using Microsoft.Extensions.Logging;
using Nerdbank.Streams;
using StreamJsonRpc;
using System.Diagnostics;
using System.Threading;

namespace ProtectorNet.Feature
{
    /// <summary>
    /// Provides a StreamJsonRpc channel to the parent server process
    /// </summary>
    public abstract class ServerRpcConnection<TChildRPC, TServerRPC> : IDisposable
        where TServerRPC : class
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Passed to Task.Run and checked by the connection loop. Dispose cancels it.
        /// </summary>
        private CancellationTokenSource _cts;
        private Stream? _stream;
        private bool _running;
        private JsonRpc? _rpc;
        private TServerRPC? _serverRPC;
        private TChildRPC? _childRPC;
        /// <summary>
        /// Set once by ConnectionTask: true after listening starts, or the setup exception. TrySet
        /// calls do not throw if it is already completed.
        /// </summary>
        private TaskCompletionSource<bool> _runningTcs = new TaskCompletionSource<bool>();

        public ServerRpcConnection(ILogger logger, TChildRPC? childRPC)
        {
            _logger = logger;
            _cts = new CancellationTokenSource();
            _childRPC = childRPC;
        }

        public void Dispose()
        {
            _cts?.Cancel();
            _stream?.Dispose();
            _rpc?.Dispose();
        }

        public Task WaitForConnectAsync() => _runningTcs.Task;

        public bool Start()
        {
            if (_running) return true;
            try
            {
                // Stdin is read and stdout written, mirroring the parent, which reads the child's
                // stdout and writes its stdin.
                _stream = Nerdbank.Streams.FullDuplexStream.Splice(Console.OpenStandardInput(), Console.OpenStandardOutput());
                _logger.LogInformation("Starting server connection task");
                // The task is not awaited, so Start returns true before any connection exists.
                // Callers await WaitForConnectAsync to know when the proxy is ready.
                var ctask = Task.Run(ConnectionTask, _cts.Token);
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to attach to the server process: {Message}", ex.Message);
                _running = false;
                return false;
            }
            return true;
        }

        public bool TryGetRPC(out TServerRPC? rpc)
        {
            rpc = _serverRPC;
            return _running;
        }

        private async Task ConnectionTask()
        {
            // The stream cannot be reattached once the connection completes, so the loop ends after
            // the connection ends or Dispose cancels _cts.
            while (!_cts.IsCancellationRequested)
            {
                _logger.LogDebug("Attaching to Server RPC!");
                try
                {
                    // The same duplex stream serves for sending and receiving, and _childRPC
                    // handles calls from the parent.
                    _rpc = new JsonRpc(_stream, _stream, _childRPC);
                    // Sends JsonRpc trace output to NLog.
                    _rpc.TraceSource.Listeners.Add(new NLog.NLogTraceListener());
                    _serverRPC = _rpc.Attach<TServerRPC>();
                    // With the constructor form, nothing is read from the stream until this call.
                    _rpc.StartListening();
                }
                catch (Exception ex)
                {
                    _logger.LogError("Failed to attach to the server process: {Message}", ex.Message);
                    _runningTcs.TrySetException(ex);
                    return;
                }
                _running = true;
                _runningTcs.TrySetResult(true);
                _logger.LogDebug("Awaiting connection end");
                try
                {
                    // Completes when the stream closes or the connection is disposed, and faults
                    // on a stream or protocol error, which is logged below.
                    await _rpc.Completion;
                }
                catch (Exception ex)
                {
                    _logger.LogError("Server RPC connection failed: {Message}", ex.Message);
                }
                finally
                {
                    // Cleared when the connection ends, so TryGetRPC returns false from then on.
                    _running = false;
                }
                _rpc.Dispose();
                break;
            }
        }
    }
}
