/*
 * Polls one Windows service's status on a thread-pool timer after Start, raising StatusChanged
 * whenever the value read differs from the stored one. MonitoringStarted and MonitoringStopped are
 * raised on the thread that calls Start or Stop. Stop is also reached from the timer thread when
 * the service cannot be found. StartService and StopService run sc.exe with the "runas" verb on a
 * background task and do not touch Status; any change shows up only on a later poll.
 */
using Microsoft.Extensions.Logging;

using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace AppSystemMonitor
{
    public class SystemServiceMonitor : DependencyObject
    {
        private readonly ILogger _logger;
        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// Null until the first poll, and again after an error reading the service.
        /// </summary>
        public ServiceControllerStatus? Status { get; protected set; }

        public string ServiceName { get; protected set; }

        public string DisplayName { get; protected set; }

        public DateTime? LastUpdate { get; protected set; }

        /// <summary>
        /// Milliseconds, used both as the timer's first delay and as its period.
        /// </summary>
        public int UpdateFrequency { get; protected set; }

        public event EventHandler<StatusChangedEventArgs> StatusChanged;

        public event EventHandler<EventArgs> MonitoringStarted;

        public event EventHandler<EventArgs> MonitoringStopped;

        Timer updateTimer = null;

        public SystemServiceMonitor(ILogger logger, string serviceName, string displayName, int updateFrequency = 5000)
        {
            this._logger = logger;

            Status = null;
            ServiceName = serviceName;
            DisplayName = displayName;
            LastUpdate = null;
            UpdateFrequency = updateFrequency;
        }

        private void RaiseStatusChanged(ServiceControllerStatus? status)
        {
            if (StatusChanged != null)
                StatusChanged(this, new StatusChangedEventArgs(status));
        }

        private void RaiseMonitoringStart()
        {
            if (MonitoringStarted != null)
                MonitoringStarted(this, new EventArgs());
        }

        private void RaiseMonitoringStop()
        {
            if (MonitoringStopped != null)
                MonitoringStopped(this, new EventArgs());
        }

        /// <summary>
        /// Initializes the detail monitor to the specified service and starts the update timer
        /// </summary>
        public void Start()
        {
            // A second Start while monitoring is running returns at once and does not create
            // another timer.
            if (IsInitialized)
                return;
             
            try
            {
                var service = new ServiceController(ServiceName);
                Console.Write(service.ServiceName);
                // The timer's due time equals its period: with 5000, the first check runs 5 s
                // after Start and then every 5 s, so Status stays null for the first interval.
                updateTimer = new Timer(UpdateTimerElapsed, this, UpdateFrequency, UpdateFrequency);

                IsInitialized = true;

                _logger.LogInformation("Service Monitor Started");
                RaiseMonitoringStart();
            }
            catch (InvalidOperationException ex)
            {
                _logger.LogError("Service {0} Does not exist", ServiceName, ex);
                // An InvalidOperationException leaves the monitor with no timer, and
                // MonitoringStarted is not raised.
                IsInitialized = false;
            }
        }

        /// <summary>
        /// Stops monitoring the process and empties out the details
        /// </summary>
        public void Stop()
        {
            // Stop also runs when no timer exists, and it raises MonitoringStopped every time,
            // even if monitoring was already off.
            if (updateTimer != null)
            {
                updateTimer.Dispose();
                updateTimer = null;
            }

            IsInitialized = false;

            _logger.LogInformation("Service Monitor Stopped");
            RaiseMonitoringStop();
        }

        public Task StartService()
        {
            return Task.Factory.StartNew(() =>
            {
                var proc = new Process();
                // Stripping double quotes from the name keeps it inside a single quoted sc.exe
                // argument; a null name becomes an empty one.
                proc.StartInfo = new ProcessStartInfo("sc.exe", string.Format("start \"{0}\"", (this.ServiceName ?? string.Empty).Replace("\"", string.Empty)));
                proc.StartInfo.Verb = "runas";
                // The runas verb only takes effect through the shell, which is why UseShellExecute
                // is true.
                proc.StartInfo.UseShellExecute = true;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                proc.Start();
                // Waits for sc.exe to exit, but its exit code is not read, so a failed start is
                // not reported.
                proc.WaitForExit();
                proc.Dispose();
            });
        }

        public Task StopService()
        {
            return Task.Factory.StartNew(() =>
            {
                var proc = new Process();
                // Built the same way as StartService, with the stop subcommand in place of start.
                proc.StartInfo = new ProcessStartInfo("sc.exe", string.Format("stop \"{0}\"", (this.ServiceName ?? string.Empty).Replace("\"", string.Empty)));
                proc.StartInfo.Verb = "runas";
                proc.StartInfo.UseShellExecute = true;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                proc.Start();
                proc.WaitForExit();
                proc.Dispose();
            });
        }

        private void UpdateTimerElapsed(object state)
        {
            this._logger.LogDebug("Update Timer Elapsed");

            CheckServiceState();
        }

        /// <summary>
        /// Runs on the timer's thread-pool thread, so StatusChanged handlers run there too.
        /// </summary>
        private void CheckServiceState()
        {
            _logger.LogDebug("Checking State of {0} Service", ServiceName);

            try
            {
                try
                {
                    using (var service = new ServiceController(ServiceName))
                    {
                        // Starting from null, the first successful read always counts as a change
                        // and raises StatusChanged.
                        if (Status != service.Status)
                        {
                            Status = service.Status;
                            RaiseStatusChanged(Status);
                        }
                    }

                    _logger.LogInformation("Finished Checking Service State.  State of Service {0} is {1}", ServiceName, Status);


                }
                catch (InvalidOperationException ex)
                {
                    _logger.LogError("Service {0} not found", ServiceName, ex);

                    // A missing service ends monitoring: the timer is disposed from inside its own
                    // callback and MonitoringStopped is raised.
                    this.Stop();
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error Checking Status of Service {0}", ServiceName, ex);
                    // Any other failure resets Status to null and raises StatusChanged even if it
                    // was already null.
                    Status = null;
                    RaiseStatusChanged(Status);
                }
            }
            finally
            {
                // Records the local time of every check, whether or not it succeeded.
                LastUpdate = DateTime.Now;
            }

        }


    }


}
