/*
 * Carries the status from one StatusChanged event; null is raised when the monitor could not read
 * the service status.
 */
using System;

namespace AppSystemMonitor
{
    public class StatusChangedEventArgs : EventArgs
    {
        public System.ServiceProcess.ServiceControllerStatus? NewStatus { get; private set; }

        public StatusChangedEventArgs(System.ServiceProcess.ServiceControllerStatus? newStatus)
        {
            NewStatus = newStatus;
        }
    }
}
