/*
 * Runs external commands for the native layer and performs the factory reset. ExecuteProcess is
 * the shared runner that services such as LinuxDateTimeConfig call to get stdout and stderr lines
 * back. ResetToFactory runs its steps in a fixed order: it stops the web service, drops the
 * database, wipes uploads and logs, issues a new certificate and then schedules a reboot. It
 * relies on the injected IServiceManager, certificate generator and certificate manager.
 */
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using Npgsql;
using ProtectorNet.Native.Abstract;
using ProtectorNet.Native.Abstract.Services;
using ProtectorNet.SSLHelper;

namespace ProtectorNet.Native.Linux;

public class LinuxSystemManager : ISystemManager
{
    private readonly ILogger<LinuxSystemManager> _logger;
    private readonly IServiceManager _serviceManager;
    private readonly ICertificateGenerator _certificateGenerator;
    private readonly ICertificateManager _certificateManager;

    public LinuxSystemManager(ILogger<LinuxSystemManager> logger, IServiceManager serviceManager, ICertificateGenerator certificateGenerator, ICertificateManager certificateManager)
    {
        _logger = logger;
        _serviceManager = serviceManager;
        _certificateManager = certificateManager;
        _certificateGenerator = certificateGenerator;
    }
    
    public Task Reboot(int? timeout = null)
    {
        // Runs reboot and blocks until the command returns, so the returned task is already
        // complete.
        using var rebootProcess = new Process();
        rebootProcess.StartInfo = new ProcessStartInfo
        {
            FileName = "reboot",
            WorkingDirectory = "/sbin"
        };
        rebootProcess.Start();
        rebootProcess.WaitForExit();

        return Task.CompletedTask;
    }

    public async Task ResetToFactory(bool includeOSSettings = false)
    {
        // Any exception from a step below is logged and swallowed, so the later steps are skipped
        // and the caller sees no failure. Only the database drop has its own catch, which lets the
        // reset continue.
        try
        {
            // Stop Web Server
            _logger.LogInformation("Stopping Web Server service");
            var preWeb = _serviceManager.GetService(ServiceCategory.WebServer);
            // The web service is stopped first, so it drops its connections to SyleLio; DROP
            // DATABASE fails while sessions are open.
            await preWeb.Stop();

            // Drop Database
            _logger.LogInformation("Dropping database");
            // Connects through the Unix socket directory /tmp to the postgres database, because a
            // database can't be dropped while it is the connected one.
            using (var conn = new NpgsqlConnection("host=/tmp;port=5432;database=postgres"))
            {
                try
                {
                    conn.Open();
                    new NpgsqlCommand("DROP DATABASE SyleLio", conn).ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    _logger.LogInformation("Failed to delete database: {0}", ex.Message);
                }
            }

            // Delete Uploads
            _logger.LogInformation("Deleting Uploads");
            // Only the subdirectories of /data/uploads are removed, recursively, and files sitting
            // directly in it stay.
            var dir = Directory.GetDirectories("/data/uploads");
            foreach (var folder in dir)
            {
                Directory.Delete(folder, true);
            }

            // Delete logs
            _logger.LogInformation("Deleting logs");
            // Only the top-level files in /data/logs are deleted, and subdirectories are kept.
            var logs = Directory.GetFiles("/data/logs");
            foreach (var log in logs)
            {
                File.Delete(log);
            }

            // Regenerate Certificate
            _logger.LogInformation("Regenerating certificate");
            X509Certificate2 rootCertificate = null;
            // A new root certificate is returned through the out argument and passed on with the
            // leaf certificate. The new certificate is valid for 365 days.
            var newCert = _certificateGenerator.GenerateCertificate(Environment.MachineName, TimeSpan.FromDays(365), false, out rootCertificate);
            await _certificateManager.UpdateCertificate(newCert, false, rootCertificate);
            _logger.LogInformation("Restarting system");
            // Reboot Server
            Task.Factory.StartNew(async delegate
            {
                await Task.Delay(1000);
                await Reboot();
            });
        }
        catch (Exception err)
        {
            _logger.LogError("Failed to reset to factory: {0}", err.Message);
        }
    }

    public async Task<List<string>> ExecuteProcess(string file, params string[] arguments)
    {
        // The Exited handler completes this with the error flag, so the await below waits for exit
        // without blocking a thread.
        TaskCompletionSource<bool> taskSource = new TaskCompletionSource<bool>();

        var output = new List<string>();
        var hasError = false;

        _logger.LogInformation("Executing {0} {1}", file, String.Join(' ', arguments));
        using var proc = new Process();
        proc.StartInfo = new()
        {
            FileName = file,
            Arguments = string.Join(' ', arguments),
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };

        // Exited is raised only when this is true.
        proc.EnableRaisingEvents = true;
        proc.OutputDataReceived += delegate(object sender, DataReceivedEventArgs args)
        {
            // The handlers run on thread-pool threads, possibly at the same time for stdout and
            // stderr, so the shared list is locked.
            lock (output) output.Add(args.Data);
        };
        proc.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs args)
        {
            // Empty stderr lines, and the null that ends the stream, don't count as errors.
            if (string.IsNullOrEmpty(args.Data)) return;
            hasError = true;
            lock (output) output.Add(args.Data);
        };
        // Exited can fire before the async readers flush, so the wait below lets them finish.
        proc.Exited += (sender, args) => taskSource.SetResult(hasError);

        proc.Start();
        proc.BeginOutputReadLine();
        proc.BeginErrorReadLine();

        await taskSource.Task;
        proc.WaitForExit();

        // Failure is judged by stderr alone: any non-empty stderr line throws, whatever the exit
        // code. The exception message holds the stdout and stderr lines in arrival order.
        if (hasError)
            throw new Exception($"Failed to execute {file}: {string.Join("\n", output)}");
        return output;
    }
}
