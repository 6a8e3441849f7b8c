/*
 * Enables starting the service only while its monitor is initialized and reports Stopped. The
 * answer is cached in a flag that a false argument recomputes, a true argument forces off, and
 * null merely reads.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace AppSystemMonitor
{
    public class StartServiceCommand : ICommand
    {

        bool canExecute = false;
        private ServiceStatusViewModel parent;

        public bool CanExecute(object parameter)
        {

            // True is used by Execute to disable the command at once, before the service is
            // started.
            if (parameter is bool && (bool)parameter==true)
            {
                canExecute = false;
                CanExecuteChanged?.Invoke(this, new EventArgs());

                return canExecute;
            }

            var monitor = parent.Monitor;

            if (monitor.IsInitialized && (monitor.Status == System.ServiceProcess.ServiceControllerStatus.Stopped) )
            {
                // A null argument returns the cached flag unchanged, and only false recomputes it;
                // any other non-bool value fails the cast.
                if (!canExecute && (parameter != null && (bool)parameter == false))
                {
                    canExecute=true;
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
            // The returned task is not awaited, so Execute returns while sc.exe may still be
            // running.
            parent.Monitor.StartService();

            // Null leaves the flag false; it turns true again only when a view-model handler calls
            // CanExecute(false) after a status change.
            this.CanExecute(null);
        }

        public StartServiceCommand(ServiceStatusViewModel parent)
        {
            this.parent = parent;
        }
    }
}
