/*
 * Builds tray-based status monitoring for four Windows services (web server, system manager,
 * Schlage server and a SQL Server instance) and offers menu shortcuts to their sites, folders,
 * documentation and configuration. The constructor creates one SystemServiceMonitor per service,
 * derives the SQL instance name from the web server connection string, attaches a StatusChanged
 * handler to each monitor, binds each monitor to a ServiceStatusViewModel for on-screen display,
 * and only then starts all four. Each handler ignores its monitor's first event and raises tray
 * balloon tips for later Stopped or Running changes. OnClosing stops every monitor before
 * disposing the tray icon.
 */
using Hardcodet.Wpf.TaskbarNotification;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.ComponentModel;
using System.ServiceProcess;
using Microsoft.Extensions.Logging;
using ProtectorNet.Config.Abstract;

namespace AppSystemMonitor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly ILogger<MainWindow> _logger;
        private readonly IPathLocator _pathLocator;
        private readonly WebServerOptions _webServerOptions;
        private readonly SystemManagerOptions _sysManagerOptions;
        private readonly SchlageServerOptions _schlageServerOptions;
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Public static, so each new MainWindow replaces these instances; they are assigned in the
        /// constructor and stopped in OnClosing.
        /// </summary>
        public static SystemServiceMonitor WebMonitor;
        public static SystemServiceMonitor SqlMonitor;
        public static SystemServiceMonitor ManagerMonitor;
        public static SystemServiceMonitor SchlageMonitor;

        /// <summary>
        /// One flag per monitor: the first StatusChanged event from each monitor only clears its
        /// flag, so the state found at startup does not raise a balloon tip.
        /// </summary>
        private bool isFirstWebStatus = true;
        public bool isFirstSysMgrStatus = true;
        private bool isFirstSQLStatus = true;
        private bool isSchlageServerStatus = true;

        public MainWindow(ILogger<MainWindow> logger,
            IPathLocator pathLocator,
            WebServerOptions webServerOptions,
            SystemManagerOptions sysManagerOptions,
            IServiceProvider serviceProvider,
            SchlageServerOptions schlageServerOptions)
        {
            _logger = logger;
            _pathLocator = pathLocator;
            _webServerOptions = webServerOptions;
            _sysManagerOptions = sysManagerOptions;
            _schlageServerOptions = schlageServerOptions;
            _serviceProvider = serviceProvider;

            // These three are created before InitializeComponent, while SqlMonitor waits until the
            // instance name is known; none is started until every handler and view model is
            // attached.
            WebMonitor = new SystemServiceMonitor(logger, Vendor.WebServerService, UIResources.WebServer, 5000);
            ManagerMonitor = new SystemServiceMonitor(logger, Vendor.SysManagerService, UIResources.SysManager, 5000);
            SchlageMonitor = new SystemServiceMonitor(logger, Vendor.SchlageServerService, UIResources.SchlageServer, 5000);

            InitializeComponent();

            MainPopup.ToolTipText = string.Format(UIResources.SystemMonitor, Vendor.ProductName);

            Website.Header = string.Format(UIResources.Website, Vendor.CompanyName);

            // Default instance name, kept when there is no connection string or its first segment
            // names no instance.
            var instance = Vendor.SQLInstance;

            if (!string.IsNullOrEmpty(_webServerOptions.ConnectionString))
            {
                // Only the first segment is examined, so a connection string that does not begin
                // with Data Source keeps the default instance.
                var parts = _webServerOptions.ConnectionString.Split(';');

                // Example: "Data Source=HOST\SQLEXPRESS;Initial Catalog=X" gives parts[0] "Data
                // Source=HOST\SQLEXPRESS", and the text after the first backslash, "SQLEXPRESS",
                // becomes the instance.
                if (parts[0].Contains("Data Source=") && parts[0].Contains(@"\"))
                    instance = parts[0].Substring(parts[0].IndexOf(@"\") + 1);
            }

            // A named SQL Server instance runs as the Windows service MSSQL$<instance>, e.g.
            // MSSQL$SQLEXPRESS; the instance name also serves as the display label.
            SqlMonitor = new SystemServiceMonitor(logger, $"MSSQL${instance}", instance, 5000);
            SqlMonitor.StatusChanged += SqlMonitor_StatusChanged;
            ManagerMonitor.StatusChanged += ManagerMonitor_StatusChanged;
            WebMonitor.StatusChanged += WebMonitor_StatusChanged;
            SchlageMonitor.StatusChanged += SchlageServer_StatusChanged;

            // Each display control binds to its own view model over the matching monitor.
            WebServiceStatusDisplay.DataContext = new ServiceStatusViewModel(WebMonitor);
            ManagerServiceStatusDisplay.DataContext = new ServiceStatusViewModel(ManagerMonitor);
            SqlServiceStatusDisplay.DataContext = new ServiceStatusViewModel(SqlMonitor);
            SchlageServiceStatusDisplay.DataContext = new ServiceStatusViewModel(SchlageMonitor);

            // Shows the executing assembly's version number in the window.
            lblVersion.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Started last so that no status change can arrive before its handler and view model
            // are in place.
            WebMonitor.Start();
            ManagerMonitor.Start();
            SqlMonitor.Start();
            SchlageMonitor.Start();
        }

        /// <summary>
        /// The balloon calls and the flag reset go through Dispatcher.BeginInvoke, so tray and
        /// field updates run on the UI thread whichever thread raised the event. Statuses other
        /// than Stopped and Running, such as pending states, show nothing.
        /// </summary>
        void WebMonitor_StatusChanged(object? sender, StatusChangedEventArgs e)
        {
            if (!isFirstWebStatus)
            {
                if (e.NewStatus == ServiceControllerStatus.Stopped)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowBalloonTip(string.Format(UIResources.WebServerStoppedTitle, Vendor.ProductName), string.Format(UIResources.WebServerStoppedMessage, Vendor.ProductName), BalloonIcon.Warning);
                    });
                }
                else if (e.NewStatus == ServiceControllerStatus.Running)
                {
                        Dispatcher.BeginInvoke(() =>
                        {
                            MainPopup.ShowBalloonTip(string.Format(UIResources.WebServerStartedTitle, Vendor.ProductName), UIResources.WebServerStartedMessage, BalloonIcon.Info);
                        });
                }
            }
            else
                Dispatcher.BeginInvoke(() => isFirstWebStatus = false);
        }

        /// <summary>
        /// Same first-event rule and balloon logic as the web handler, applied to the SQL Server
        /// instance monitor.
        /// </summary>
        void SqlMonitor_StatusChanged(object? sender, StatusChangedEventArgs e)
        {
            if (!isFirstSQLStatus)
            {
                if (e.NewStatus == ServiceControllerStatus.Stopped)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowBalloonTip(string.Format(UIResources.SQLStoppedTitle, Vendor.ProductName), string.Format(UIResources.SQLStoppedMessage, Vendor.ProductName), BalloonIcon.Warning);
                    });
                }
                else if (e.NewStatus == ServiceControllerStatus.Running)
                {
                        Dispatcher.BeginInvoke(() =>
                        {
                            MainPopup.ShowBalloonTip(string.Format(UIResources.SQLStartedTitle, Vendor.ProductName), string.Format(UIResources.SQLStartedMessage, Vendor.ProductName), BalloonIcon.Info);
                        });
                }
            }
            else
                Dispatcher.BeginInvoke(() => isFirstSQLStatus = false);
        }
        /// <summary>
        /// Same pattern for the system manager monitor; its flag is the only public one.
        /// </summary>
        void ManagerMonitor_StatusChanged(object? sender, StatusChangedEventArgs e)
        {
            if (!isFirstSysMgrStatus)
            {
                if (e.NewStatus == ServiceControllerStatus.Stopped)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowBalloonTip(string.Format(UIResources.SysManagerStoppedTitle, Vendor.ProductName), UIResources.SysManagerStoppedMessage, BalloonIcon.Warning);
                    });
                }
                else if (e.NewStatus == ServiceControllerStatus.Running)
                {
                        Dispatcher.BeginInvoke(() =>
                        {
                            MainPopup.ShowBalloonTip(string.Format(UIResources.SysManagerStartedTitle, Vendor.ProductName), string.Format(UIResources.SysManagerStartedMessage, Vendor.ProductName), BalloonIcon.Info);
                        });
                }
            }
            else
                Dispatcher.BeginInvoke(() => isFirstSysMgrStatus = false);
        }

        /// <summary>
        /// Same pattern for the Schlage server monitor, using the isSchlageServerStatus flag as its
        /// first-event marker.
        /// </summary>
        void SchlageServer_StatusChanged(object? sender, StatusChangedEventArgs e)
        {
            if (!isSchlageServerStatus)
            {
                if (e.NewStatus == ServiceControllerStatus.Stopped)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowBalloonTip(string.Format(UIResources.SchlageServerStoppedTitle, Vendor.ProductName), UIResources.SchlageServerStoppedMessage, BalloonIcon.Warning);
                    });
                }
                else if (e.NewStatus == ServiceControllerStatus.Running)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowBalloonTip(string.Format(UIResources.SchlageServerStartedTitle, Vendor.ProductName), string.Format(UIResources.SchlageServerStartedMessage, Vendor.ProductName), BalloonIcon.Info);
                    });
                }
            }
            else
                Dispatcher.BeginInvoke(() => isSchlageServerStatus = false);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Monitors are stopped before the tray icon is disposed.
            WebMonitor.Stop();
            ManagerMonitor.Stop();
            SqlMonitor.Stop();
            SchlageMonitor.Stop();

            MainPopup.Dispose();

            base.OnClosing(e);
        }

        private void ExitMenuButton_Click(object sender, RoutedEventArgs e)
        {
            // Shutting the application down closes the window, which runs OnClosing and its
            // cleanup.
            Application.Current.Shutdown();
        }

        private void WebServerButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens Explorer at the web server's install folder.
            Process.Start("explorer.exe", _pathLocator.WebServerPath);
        }

        private void SystemManager_Click(object sender, RoutedEventArgs e)
        {
            OpenURL($"https://{Environment.MachineName}:{_sysManagerOptions.Port}");
        }

        private void SchlageServer_Click(object sender, RoutedEventArgs e)
        {
            OpenURL($"https://{Environment.MachineName}:{_schlageServerOptions.Port}");
        }

        private void ProtectorNet_Click(object sender, RoutedEventArgs e)
        {
            OpenURL($"https://{Environment.MachineName}:{_webServerOptions.Port}");
        }

        private void LaunchSite_Click(object sender, RoutedEventArgs e)
        {
            OpenURL(Vendor.Website);
        }

        private void LaunchDocs_Click(object sender, RoutedEventArgs e)
        {
            // The manual is opened through OpenURL, so the shell passes the PDF path to the
            // default handler for that file type.
            OpenURL(Path.Combine(_pathLocator.WebServerPath, "wwwroot", "UserManual.pdf"));
        }

        private void ConfigButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The configuration file edited is the web server's appsettings.json in its
                // install folder.
                string myConfig = Path.Combine(_pathLocator.WebServerPath, "appsettings.json");

                // When either Notepad or the config file is missing, nothing opens and no message
                // is shown.
                if (File.Exists("C:\\Windows\\system32\\notepad.exe") && File.Exists(myConfig))
                {
                    // The runas verb asks Windows for elevation and takes effect only with
                    // UseShellExecute set to true. If the user declines the prompt, Process.Start
                    // throws, and the catch below logs the error.
                    ProcessStartInfo notepadPros = new ProcessStartInfo("C:\\Windows\\system32\\notepad.exe")
                    {
                        UseShellExecute = true,
                        Arguments = myConfig,
                        Verb = "runas",
                    };

                    Process.Start(notepadPros);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to open appsettings.json in elevated Notepad: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Shell execution hands the string to its default handler, so URLs open in the default
        /// browser and file paths in their associated program; any failure is shown to the user in
        /// a message box instead of being thrown.
        /// </summary>
        private void OpenURL(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to open URL " + url + ": " + ex.Message, Vendor.ProductName);
            }
        }
    }
}
