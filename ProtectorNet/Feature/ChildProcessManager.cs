/*
 * Launches a helper executable with redirected standard input and output, joins the two pipes into
 * one duplex stream and attaches JSON-RPC to it. That link serves the local handler object and
 * exposes a typed proxy for calls into the helper. The _running flag records whether the helper is
 * still wanted: Start sets it, Stop and Dispose clear it, and the Exited handler restarts the
 * helper only while it is set. Callers reach the proxy through TryGetRPC.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Nerdbank.Streams;
using StreamJsonRpc;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace ProtectorNet.Feature
{
    public abstract class ChildProcessManager<TChildRPC, TServerRPC> : IDisposable
        where TChildRPC : class
    {
        #region Private fields

        private readonly ILogger<ChildProcessManager<TChildRPC, TServerRPC>> _logger;

        private Process? _process;

        private Stream? _stream;

        private bool _running;

        private JsonRpc? _rpc;

        private TServerRPC? _serverRPC;

        private TChildRPC? _childRPC;

        private readonly object _startLock = new object();

        #endregion

        #region Public properties

        public abstract string GetExecutablePath();

        /// <summary>
        /// True only when the helper is wanted, was created and has not exited, so Start can skip
        /// relaunching a live process.
        /// </summary>
        public bool Running => _running && _process != null && !_process.HasExited;

        #endregion

        #region Constructor

        public ChildProcessManager(ILogger<ChildProcessManager<TChildRPC, TServerRPC>> logger, TServerRPC serverRPC)
        {
            _logger = logger;
            _serverRPC = serverRPC;
        }
        #endregion

        #region Public Methods

        public virtual bool Start()
        {
            lock (_startLock)
            {
            if (Running)
                return true;

            try
            {
                var startInfo = new ProcessStartInfo(GetExecutablePath())
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                };
                // Events must be raised for Exited to fire, which is what drives the restart.
                _stream?.Dispose();
                _process?.Dispose();
                _process = new Process
                {
                    StartInfo = startInfo,
                    EnableRaisingEvents = true,
                };
                _process.Exited += _process_Exited;
                _logger.LogInformation("Starting child process {ProcessName}", _process.StartInfo.FileName);
                if (!_process.Start())
                    return false;
                // Set as soon as the process starts, so an exit during setup counts as unwanted
                // and leads to a restart.
                _running = true;

                _logger.LogInformation("Attaching to process");
                // The helper's stdout is the read side and its stdin the write side, giving one
                // bidirectional stream.
                _stream = FullDuplexStream.Splice(_process.StandardOutput.BaseStream, _process.StandardInput.BaseStream);
                var rpc = StreamJsonRpc.JsonRpc.Attach(_stream, _serverRPC);
                _childRPC = rpc.Attach<TChildRPC>();
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to start child process {ProcessName}: {Message}", _process.StartInfo.FileName, ex.Message);
                _running = false;
                try { _process?.Kill(); } catch (Exception) { }

                _process?.Dispose();
                return false;
            }

            return true;
            }
        }

        public bool Stop()
        {
            if (!_running)
                return false;

            // Cleared before the kill so the Exited handler treats this exit as wanted and does
            // not restart.
            _running = false;
            try { _process?.Kill(); } catch (Exception) { }

            _process?.Dispose();
            _stream?.Dispose();
            return true;
        }

        public bool TryGetRPC([NotNullWhen(true)] out TChildRPC? rpc)
        {
            // The proxy may be left over from an earlier launch, so only the return value says
            // whether it is usable.
            lock (_startLock)
            {
                rpc = _childRPC;
                return Running;
            }
        }

        #endregion

        #region Private Methods

        private void _process_Exited(object? sender, EventArgs e)
        {
            // Start sees Running as false for the exited process and builds a new process and RPC
            // link.
            if (_running)
            {
                _logger.LogError("Child process {0} has exited with error code {1}", _process.StartInfo.FileName, _process.ExitCode);
                Start();
            }
        }


        public void Dispose()
        {
            _running = false;
            try { _process?.Kill(); } catch (Exception) { }
            _stream?.Dispose();
            _process?.Dispose();
        }
        #endregion

    }
}
