/*
 * Runs Windows commands for system management. Reboot schedules a restart through the shutdown
 * command, and ResetToFactory completes without doing anything. ExecuteProcess runs any given
 * program, collects its output lines, and awaits its exit before returning them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ProtectorNet.Native.Abstract;
using ProtectorNet.Lang;
using System.Diagnostics;

namespace ProtectorNet.Native.Windows
{
    public class WindowsSystemManager : ISystemManager
    {
        private readonly ILogger<WindowsSystemManager> _logger;
        public WindowsSystemManager(ILogger<WindowsSystemManager> logger)
        {
            _logger = logger;
        }
        public Task Reboot(int? timeout = null)
        {
            using Process shutdownProcess = new Process();
            shutdownProcess.StartInfo = new ProcessStartInfo
            {
                FileName = "shutdown",
                Arguments = $"/r /t {timeout.GetValueOrDefault()}"
            };
            shutdownProcess.Start();
            // This waits for the shutdown command itself, not for the restart it schedules.
            shutdownProcess.WaitForExit();
            return Task.CompletedTask;
        }

        public Task ResetToFactory(bool resetOSSettings = false)
        {
            return Task.CompletedTask;
        }

        public async Task<List<string>> ExecuteProcess(string file, params string[] arguments)
        {
            var taskSource = new TaskCompletionSource<bool>();
            List<string> output = new List<string>();
            bool hasError = false;
            _logger.LogInformation("Executing {0} {1}", file, string.Join(" ", arguments));
            using (Process proc = new Process
            {
                StartInfo = new()
                {
                    FileName = file,
                    Arguments = string.Join(" ", arguments),
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                },
                EnableRaisingEvents = true
            })
            {
                proc.OutputDataReceived += (sender, e) => { lock (output) output.Add(e.Data); };
                proc.ErrorDataReceived += (sender, e) =>
                {
                    // A null line marks end of the error stream and is skipped. Any other stderr
                    // line sets hasError, even when the exit code is zero.
                    if (e.Data == null) return;
                    hasError = true;
                    lock (output) output.Add(e.Data);
                };

                proc.Exited += (sender, e) => taskSource.SetResult(hasError);

                proc.Start();
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();

                await taskSource.Task;
                // Exited can fire before the last output lines arrive; the parameterless
                // WaitForExit waits for both streams to drain, so output and hasError are final.
                proc.WaitForExit();
                if (hasError) throw new Exception("Failed to execute " + file + ": " + string.Join("\n", output));

                // Returns stdout and stderr lines mixed together in arrival order.
                return output;
            }
        }
    }
}
