/*
 * Exposes one SystemServiceMonitor to WPF bindings as dependency properties, plus start and stop
 * commands created on first access. The constructor subscribes to the monitor's three events and
 * copies its name, status and display name. Monitor events can arrive on a timer thread, so each
 * handler switches to the dispatcher before touching dependency properties. Each handler then
 * calls CanExecute(false) on both commands, which makes them recompute their cached flag, and asks
 * the CommandManager to requery bound controls.
 */
using AppSystemMonitor;

using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Input;

namespace AppSystemMonitor
{
    /// <summary>
    /// ViewModel for the control displaying a service's state.
    /// </summary>
    public class ServiceStatusViewModel : DependencyObject
    {
        /// <summary>
        /// Null is the unknown state; both converters map it to their unknown output.
        /// </summary>
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register("Status",
            typeof(ServiceControllerStatus?), typeof(ServiceStatusViewModel),
                new UIPropertyMetadata(null));

        
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName",
            typeof(string), typeof(ServiceStatusViewModel),
                  new UIPropertyMetadata(null));

        /// <summary>
        /// Follows the monitor's own IsInitialized and flips only through the MonitoringStarted and
        /// MonitoringStopped handlers.
        /// </summary>
        public static readonly DependencyProperty IsInitializedProperty = DependencyProperty.Register("IsInitialized",
            typeof(bool), typeof(ServiceStatusViewModel),
                  new UIPropertyMetadata(false));


        private SystemServiceMonitor monitor;
        private StartServiceCommand startCommand;
        private StopServiceCommand stopCommand;

        public SystemServiceMonitor Monitor
        {
            get
            {
                return this.monitor;
            }
        }

        public ICommand StartCommand
        {
            get
            {
                // Created once and reused, so the instance that bindings subscribe to is the same
                // one the handlers below call CanExecute on.
                if (startCommand == null)
                    startCommand = new StartServiceCommand(this);

                return startCommand;
            }
        }

        public ICommand StopCommand
        {
            get
            {
                if (stopCommand == null)
                    stopCommand = new StopServiceCommand(this);

                return stopCommand;
            }
        }

        public ServiceControllerStatus? Status
        {
            get { return (ServiceControllerStatus?)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public bool IsInitialized
        {
            get { return (bool)GetValue(IsInitializedProperty); }
            set { SetValue(IsInitializedProperty, value); }
        }

        public string ServiceName { get; set; }

        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        public ServiceStatusViewModel(SystemServiceMonitor monitor)
        {
            this.monitor = monitor;

            this.monitor.MonitoringStarted += Monitor_MonitoringStarted;
            this.monitor.MonitoringStopped += Monitor_MonitoringStopped;
            this.monitor.StatusChanged += Monitor_StatusChanged;

            ServiceName = monitor.ServiceName;
            // GetString returns null when UIResources has no entry keyed by the service name, so
            // the monitor's own display name is the fallback.
            DisplayName = UIResources.ResourceManager.GetString(monitor.ServiceName) ?? monitor.DisplayName;
            Status = monitor.Status;
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DisplayName = UIResources.ResourceManager.GetString(monitor.ServiceName) ?? monitor.DisplayName;

            // Clearing Status first makes the next assignment a real change, so bindings refresh
            // even when the monitor reports the same status.
            Status = null;
            Status = monitor.Status;
        }

        private void Monitor_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            // StatusChanged is raised from the monitor's timer callback, and a DependencyObject
            // may only be set on its owning thread, hence BeginInvoke.
            Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    // Skips the update and command requery when the new status matches the one
                    // already shown.
                    if (Status != e.NewStatus)
                    {
                        Status = e.NewStatus;
                        // Passing false is the command's cue to re-evaluate and raise
                        // CanExecuteChanged if its flag flips.
                        StartCommand.CanExecute(false);
                        StopCommand.CanExecute(false);
                        CommandManager.InvalidateRequerySuggested();
                    }
                }));
        }

        private void Monitor_MonitoringStopped(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    IsInitialized = false;
                    StartCommand.CanExecute(false);
                    StopCommand.CanExecute(false);
                    CommandManager.InvalidateRequerySuggested();
                }));
        }

        private void Monitor_MonitoringStarted(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    // Marks the view initialized, then re-evaluates both commands, since each one
                    // enables only once the monitor is initialized.
                    IsInitialized = true;
                    StartCommand.CanExecute(false);
                    StopCommand.CanExecute(false);
                    CommandManager.InvalidateRequerySuggested();
                }));
        }
    }
}
