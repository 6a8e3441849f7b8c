/*
 * Wraps one Windows service, addressed by its service Id, behind IServiceController: the status
 * query maps the platform's service states onto the abstract ServiceStatus, while start, stop and
 * restart act on the service directly. Each call opens and disposes its own ServiceController, so
 * no handle is held between calls. Every method runs synchronously and returns an already
 * completed task.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ProtectorNet.Native.Abstract.Services;

namespace ProtectorNet.Native.Windows.Services;

public class WindowsServiceController : IServiceController
{
    private readonly ILogger<WindowsServiceController> _logger;

    public ServiceCategory Category { get; private set; }
    public string Id { get; private set; }
    public string Name { get; private set; }

    public WindowsServiceController(ILogger<WindowsServiceController> logger, ServiceCategory type, string id, string name)
    {
        _logger = logger;
        Id = id;
        Category = type;
        Name = name;
    }

    /// <summary>
    /// Pending pause or continue states count as Paused. Any lookup failure, such as an Id with no
    /// matching service, is logged and reported as Unknown instead of being thrown.
    /// </summary>
    public Task<ServiceStatus> GetStatus()
    {
        try
        {
            using (var svc = new ServiceController(this.Id))
            {
                switch (svc.Status)
                {
                    case ServiceControllerStatus.Stopped:
                        return Task.FromResult(Abstract.Services.ServiceStatus.Stopped);
                    case ServiceControllerStatus.Running:
                        return Task.FromResult(Abstract.Services.ServiceStatus.Running);
                    case ServiceControllerStatus.ContinuePending:
                    case ServiceControllerStatus.PausePending:
                    case ServiceControllerStatus.Paused:
                        return Task.FromResult(Abstract.Services.ServiceStatus.Paused);
                    case ServiceControllerStatus.StartPending:
                        return Task.FromResult(Abstract.Services.ServiceStatus.Starting);
                    case ServiceControllerStatus.StopPending:
                        return Task.FromResult(Abstract.Services.ServiceStatus.Stopping);
                    default:
                        return Task.FromResult(Abstract.Services.ServiceStatus.Unknown);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed to lookup status of Windows Service {0}: {1}", this.Name, ex.Message);
            return Task.FromResult(Abstract.Services.ServiceStatus.Unknown);
        }
    }

    public Task Start()
    {
        using (var svc = new ServiceController(this.Id))
        {
            // Returns as soon as the start request is issued, without waiting for the Running
            // state; exceptions from Start reach the caller uncaught.
            svc.Start();
            return Task.CompletedTask;
        }
    }

    public Task Stop()
    {
        using (var svc = new ServiceController(this.Id))
        {
            svc.Stop();
            // Blocks with no timeout until the service reports Stopped.
            svc.WaitForStatus(ServiceControllerStatus.Stopped);
            return Task.CompletedTask;
        }
    }

    public Task Restart()
    {
        // Id is placed inside a quoted cmd command line below, so characters that cmd treats as
        // quotes, command chaining, redirection, escaping, variable expansion or line breaks are
        // rejected; a null or empty Id passes this check.
        if (!String.IsNullOrEmpty(this.Id) && this.Id.IndexOfAny(new[] { '"', '&', '|', '<', '>', '^', '%', '\r', '\n' }) >= 0)
            throw new InvalidOperationException("Service id contains characters that are not allowed");

        using var proc = new Process();
        proc.StartInfo.FileName = "cmd";
        // A single '&' makes cmd run net start even when net stop fails; the returned task
        // completes once cmd is launched, not when the restart finishes.
        proc.StartInfo.Arguments = $"/c net stop \"{this.Id}\" & net start \"{this.Id}\"";
        proc.Start();
        return Task.CompletedTask;
    }
}
