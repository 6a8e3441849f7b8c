/*
 * Controls one systemd unit by running the systemctl command with the unit's Id as its argument.
 * GetStatus reads the command's output and maps it to a status, while Start, Stop and Restart only
 * launch the matching systemctl verb. Each of the four operations catches its own exceptions, logs
 * them with the Category and returns a completed task instead of throwing.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Native.Abstract.Services;
using System.Diagnostics;

namespace ProtectorNet.Native.Linux.Services
{
    public class SystemdServiceController : IServiceController
    {
        private readonly ILogger<SystemdServiceController> _logger;
        public ServiceCategory Category { get; private set; }
        /// <summary>
        /// Id is the only value passed to systemctl, and Category is what appears in log messages.
        /// </summary>
        public string Id { get; private set; }
        public string Name { get; private set; }

        public SystemdServiceController(ILogger<SystemdServiceController> logger,
            ServiceCategory category, string id, string name)
        {
            _logger = logger;
            Id = id;
            Category = category;
            Name = name;
        }

        /// <summary>
        /// The returned task is already complete, because the work runs on the calling thread and
        /// blocks until systemctl closes its output.
        /// </summary>
        public Task<ServiceStatus> GetStatus()
        {
            try
            {
                using Process process = new()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "systemctl",
                        ArgumentList = { "is-failed", Id },
                        WorkingDirectory = "/bin",
                        RedirectStandardOutput = true
                    }
                };
                process.Start();
                using var reader = process.StandardOutput;
                // Removing newlines turns output such as "failed\n" into "failed", so the exact
                // matches below can hit; any other word, such as "inactive", falls through to
                // Stopped.
                string output = reader.ReadToEnd().Replace("\n", "");
                // The exit code of systemctl is not read, so only the printed state decides the
                // result.
                return output switch
                {
                    "active" => Task.FromResult(ServiceStatus.Running),
                    "failed" => Task.FromResult(ServiceStatus.Failed),
                    _ => Task.FromResult(ServiceStatus.Stopped)
                };
            } catch (Exception ex)
            {
                // This is reached when systemctl cannot be launched or read, and the caller then
                // gets Unknown rather than an exception.
                _logger.LogError("Failed to lookup status of {Type}: {Message}", Category, ex.Message);
                return Task.FromResult(ServiceStatus.Unknown);
            }
        }

        /// <summary>
        /// Launches systemctl start and returns at once without waiting, so the unit may not be
        /// running yet when the task completes.
        /// </summary>
        public Task Start()
        {
            try
            {
                using Process process = new()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "systemctl",
                        ArgumentList = { "start", Id },
                        WorkingDirectory = "/bin"
                    }
                };
                process.Start();
            } catch (Exception ex)
            {
                _logger.LogError("Failed to start {Type}: {Message}", Category, ex.Message);
            }
            return Task.CompletedTask;
        }

        public Task Stop()
        {
            try
            {
                using Process process = new()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "systemctl",
                        ArgumentList = { "stop", Id },
                        WorkingDirectory = "/bin"
                    }
                };
                process.Start();
                // Waited for, so the unit is stopped before the caller goes on to use its files
                // or to start it again.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to stop {Type}: {Message}", Category, ex.Message);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Like Start, this does not wait for systemctl to finish.
        /// </summary>
        public Task Restart()
        {
            try
            {
                using Process process = new()
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = "systemctl",
                        ArgumentList = { "restart", Id },
                        WorkingDirectory = "/bin"
                    }
                };
                process.Start();
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to restart {Type}: {Message}", Category, ex.Message);
            }
            return Task.CompletedTask;
        }
    }
}
