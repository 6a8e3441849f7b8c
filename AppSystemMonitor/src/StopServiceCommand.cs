/*
 * Enables stopping the service only while its monitor is initialized and reports Running, using
 * the same cached flag as the start command. Before stopping a named SQL Server instance whose
 * name contains neither of two expected instance names, it asks the user to confirm.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace AppSystemMonitor
{
    public class StopServiceCommand : ICommand
    {
        bool canExecute = false;
        private ServiceStatusViewModel parent;

        public bool CanExecute(object parameter)
        {

            // Execute passes true to disable the command while a stop is being requested.
            if (parameter is bool && (bool)parameter == true)
            {
                canExecute = false;
                CanExecuteChanged?.Invoke(this, new EventArgs());

                return canExecute;
            }
            var monitor = parent.Monitor;

            if (monitor.IsInitialized && (monitor.Status == System.ServiceProcess.ServiceControllerStatus.Running) )
            {
                // Only a false argument recomputes the flag; null returns the cached value.
                if (!canExecute && (parameter != null && (bool)parameter == false))
                {
                    canExecute = true;
                    CanExecuteChanged?.Invoke(this, new EventArgs());
                } 
            }
            else
            {
                if (canExecute && (parameter != null && (bool)parameter == false))
                {
                    canExecute = false;
                    CanExecuteChanged?.Invoke(this, new EventArgs());
                }    
            }

            return canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            this.CanExecute(true);

            // "MSSQL$" prefixes the service names of named SQL Server instances, so only those go
            // through the confirmation check.
            if (parent.Monitor.ServiceName.StartsWith("MSSQL$"))
            {
                string[] standardSQLInstances = new string[] { "PROTECTORNET", "VAX" };

                // Contains is a substring test, so any service name that includes either word
                // skips the prompt.
                if (!parent.Monitor.ServiceName.Contains("PROTECTORNET") && !parent.Monitor.ServiceName.Contains("VAX"))
                {
                    var result = MessageBox.Show("This SQL service is not the default instance name. It may have other services depending on it. " +
                        "Are you sure you wish to stop this service?", "System Monitor", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);

                    if (result != MessageBoxResult.Yes)
                    {
                        // On a declined prompt, the command is re-evaluated, and since the status
                        // is still Running it turns back on.
                        this.CanExecute(false);
                        return;
                    }
                }

            }
             // StopService only starts a background task, so the line after this runs before
             // sc.exe has finished.
             parent.Monitor.StopService();

            // The monitor still reports the last polled Running status here, so recomputing
            // re-enables the command until the next poll sees the change.
            this.CanExecute(false);
        }

        public StopServiceCommand(ServiceStatusViewModel parent)
        {
            this.parent = parent;
        }
    }
}
