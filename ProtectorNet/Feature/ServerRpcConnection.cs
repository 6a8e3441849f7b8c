/*
 * Runs the helper's end of the link by splicing this process's own standard input and output into
 * one duplex stream. JSON-RPC runs over that stream on a background task, serving the given local
 * handler and exposing a typed proxy to the parent. WaitForConnectAsync completes once that proxy
 * is ready. When the RPC connection completes, the host application is told to stop, so the helper
 * exits once the parent goes away.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Nerdbank.Streams;
using StreamJsonRpc;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Metadata;

namespace ProtectorNet.Feature
{
    public abstract class ServerRpcConnection<TChildRPC, TServerRPC> : IDisposable
        where TServerRPC: class
    {
        #region Private Fields
        private readonly ILogger _logger;

        private readonly IHostApplicationLifetime _applicationLifetime;

        private CancellationTokenSource _cts;

        private Stream _stream;

        private bool _running;

        private JsonRpc? _rpc;

        private TServerRPC? _serverRPC;

        private TChildRPC? _childRPC;

        /// <summary>
        /// Completed once by ConnectionTask, signalling that the proxy is attached.
        /// </summary>
        private TaskCompletionSource<bool> _runningTcs = new TaskCompletionSource<bool>();
        #endregion

        #region Constructor

        public ServerRpcConnection
        (
            ILogger logger,
            IHostApplicationLifetime lifeTime,
            TChildRPC childRPC
        )
        {
            _logger = logger;
            _applicationLifetime = lifeTime;
            _cts = new CancellationTokenSource();
            _childRPC = childRPC;
        }
        #endregion

        public void Dispose()
        {
            _cts?.Cancel();
            _stream?.Dispose();
            _rpc?.Dispose();
        }

        public Task WaitForConnectAsync() => _runningTcs.Task;

        #region Public Methods

        public bool Start()
        {
            if (_running)
                return true;

            try
            {
                // Stdin is the read side and stdout the write side, mirroring the parent's splice
                // of the helper's pipes.
                _stream = FullDuplexStream.Splice(Console.OpenStandardInput(), Console.OpenStandardOutput());
                _logger.LogInformation("Starting server connection task");
                // Start returns at once; _running is set later by ConnectionTask, not here.
                Task.Run(ConnectionTask, _cts.Token);
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to attach to the server process: {Message}", ex.Message);
                _running = false;
                return false;
            }

            return true;
        }

        public bool TryGetRPC([NotNullWhen(true)] out TServerRPC? rpc)
        {
            rpc = _serverRPC;
            // False until ConnectionTask has attached the proxy, and again after the connection
            // ends.
            return _running;
        }
        #endregion

        #region Private Methods

        private async Task ConnectionTask()
        {
            _logger.LogDebug("Attaching to Server RPC!");
            try
            {
                _rpc = new JsonRpc(_stream, _stream, _childRPC);
                _rpc.TraceSource.Listeners.Add(new NLog.NLogTraceListener());
                _serverRPC = _rpc.Attach<TServerRPC>();
                // Handler and proxy are in place before listening starts, so the first incoming call
                // finds them.
                _rpc.StartListening();
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to attach to the server process: {Message}", ex.Message);
                _runningTcs.TrySetException(ex);
                return;
            }

            _running = true;
            _runningTcs.SetResult(true);
            _logger.LogDebug("Awaiting connection end");
            // Completes when the connection ends, for example when the parent closes the pipes or
            // is killed.
            try
            {
                await _rpc.Completion;
            }
            catch (Exception ex)
            {
                _logger.LogError("Server connection ended with an error: {Message}", ex.Message);
            }
            finally
            {
                _running = false;
                _applicationLifetime.StopApplication();
            }
        }

        #endregion
    }
}
