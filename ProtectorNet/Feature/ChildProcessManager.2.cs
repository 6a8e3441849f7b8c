/*
 * Launches an executable chosen by a subclass with its standard input and output redirected,
 * splices those two pipes into one duplex stream, and runs a JSON-RPC connection over it. The
 * connection serves the given server object to the child and creates a TChildRPC proxy for calling
 * the child. The Exited handler calls Start again whenever the process ends while the running flag
 * is still set, which is why Stop clears that flag before killing the process. Dispose stops the
 * process and then releases the connection, stream and process.
 */
using Microsoft.Extensions.Logging;
using StreamJsonRpc;
using System.Diagnostics;

namespace ProtectorNet.Feature
{
    /// <summary>
    /// Manages a child process, starting and stopping it, and providing a StreamJsonRpc channel to it
    /// </summary>
    public abstract class ChildProcessManager<TChildRPC, TServerRPC> : IDisposable
        where TChildRPC : class
    {
        private readonly ILogger<ChildProcessManager<TChildRPC, TServerRPC>> _logger;
        private Stream? _stream;
        private bool _running;
        private Process? _process;
        private JsonRpc? _rpc;
        private TServerRPC? _serverRPC;
        private TChildRPC? _childRPC;

        public abstract string GetExecutablePath();

        /// <summary>
        /// All three checks must pass, so an unexpected exit reads as not running even before the
        /// Exited handler has run.
        /// </summary>
        public bool Running => _running && _process != null && !_process.HasExited;

        public ChildProcessManager(ILogger<ChildProcessManager<TChildRPC, TServerRPC>> logger, TServerRPC? serverRPC)
        {
            _logger = logger;
            _serverRPC = serverRPC;
        }

        public virtual bool Start()
        {
            if (Running) return true;
            try
            {
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = GetExecutablePath(),
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                // Objects left from an earlier run are released before new ones replace them, as
                // happens when the Exited handler restarts the process.
                _rpc?.Dispose();
                _stream?.Dispose();
                _process?.Dispose();
                // EnableRaisingEvents must be true for the Exited event to fire at all.
                _process = new Process
                {
                    StartInfo = processStartInfo,
                    EnableRaisingEvents = true
                };
                _process.Exited += _process_Exited;
                _logger.LogInformation("Starting child process {ProcessName}", _process.StartInfo.FileName);
                if (!_process.Start()) { return false; }
                _logger.LogInformation("Attaching to process");
                // The child's stdout becomes the readable side and its stdin the writable side, so
                // both directions share one stream.
                _stream = Nerdbank.Streams.FullDuplexStream.Splice(_process.StandardOutput.BaseStream, _process.StandardInput.BaseStream);
                // Attach starts listening at once, with _serverRPC as the target for calls
                // arriving from the child.
                _rpc = JsonRpc.Attach(_stream, _serverRPC);
                _childRPC = _rpc.Attach<TChildRPC>();
                _running = true;
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to start child process {ProcessName}: {Message}", _process.StartInfo.FileName, ex.Message);
                _running = false;
                try { _process?.Kill(); } catch (InvalidOperationException) { }
                _process?.Dispose();
                return false;
            }
            return true;
        }

        public bool Stop()
        {
            if (!Running) return true;
            // Cleared before Kill so the Exited handler sees false and does not restart the
            // process.
            _running = false;
            _process.Kill();
            _process?.Dispose();
            _stream?.Dispose();
            return true;
        }

        public bool TryGetRPC(out TChildRPC rpc)
        {
            rpc = _childRPC;
            // The proxy is assigned even when the result is false, so callers must check the
            // return value before using it.
            return Running;
        }

        private void _process_Exited(object sender, EventArgs e)
        {
            // Only an exit while still marked running leads to a restart.
            if (_running == true)
            {
                _logger.LogError("Child process {0} has exited with error code {1}", _process.StartInfo.FileName, _process.ExitCode);
                this.Start();
            }
        }

        public void Dispose()
        {
            Stop();
            _rpc?.Dispose();
            _stream?.Dispose();
            _process?.Dispose();
        }
    }
}
