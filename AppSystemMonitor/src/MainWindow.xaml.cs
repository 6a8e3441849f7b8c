/*
 * Runs the tray icon for the server's Windows services: the constructor builds one
 * SystemServiceMonitor per service, deriving the SQL Server service name from the web server's
 * connection string, binds each monitor to its status row in the tray popup, then starts them all.
 * Monitors raise StatusChanged, and each handler ignores the first report as the startup reading.
 * After that, only Stopped and Running produce a balloon tip, which is queued onto the window's
 * dispatcher. Context-menu clicks open HTTPS addresses built from the machine name and configured
 * ports, the server folder, the PDF manual, or appsettings.json in an elevated Notepad.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Extensions.Logging;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Config.Common;

namespace AppSystemMonitor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Besides logging here, this same logger is passed to every monitor the constructor
        /// creates.
        /// </summary>
        private readonly ILogger<MainWindow> _logger;
        /// <summary>
        /// WebServerPath from this locator is the root for the server folder, the manual under
        /// wwwroot and appsettings.json.
        /// </summary>
        private readonly IPathLocator _pathLocator;
        private readonly WebServerOptions _webServerOptions;
        private readonly SystemManagerOptions _sysManagerOptions;
        private readonly SchlageServerOptions _schlageServerOptions;
        private readonly RENBELIXServerOptions _renbeLixServerOptions;

        /// <summary>
        /// Public and static, so the monitors are reachable without the window instance; each
        /// MainWindow construction replaces them.
        /// </summary>
        public static SystemServiceMonitor WebMonitor;
        public static SystemServiceMonitor SqlMonitor;
        public static SystemServiceMonitor ManagerMonitor;
        public static SystemServiceMonitor SchlageMonitor;
        public static SystemServiceMonitor RecordingMonitor;
        public static SystemServiceMonitor RENBELIXMonitor;

        /// <summary>
        /// Each flag stays true until its monitor's first StatusChanged arrives. That first event
        /// is the startup reading, so it clears the flag instead of raising a balloon.
        /// </summary>
        private bool isFirstWebStatus = true;
        public bool isFirstSysMgrStatus = true;
        private bool isFirstSQLStatus = true;
        private bool isSchlageServerStatus = true;
        private bool isFirstRecordingStatus = true;
        private bool isRENBELIXServiceStatus = true;
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// The step order matters: monitors exist before the controls are bound to them, handlers
        /// are attached before any monitor starts, and Start runs last, so no early status report
        /// is lost.
        /// </summary>
        public MainWindow(ILogger<MainWindow> logger, IPathLocator pathLocator, WebServerOptions webServerOptions, SystemManagerOptions sysManagerOptions, IServiceProvider serviceProvider, SchlageServerOptions schlageServerOptions, RENBELIXServerOptions renbeLixServerOptions)
        {
            _logger = logger;
            _pathLocator = pathLocator;
            _webServerOptions = webServerOptions;
            _sysManagerOptions = sysManagerOptions;
            _schlageServerOptions = schlageServerOptions;
            _serviceProvider = serviceProvider;
            _renbeLixServerOptions = renbeLixServerOptions;

            // instantiate service

            WebMonitor = new SystemServiceMonitor(logger, Vendor.WebServerService, UIResources.WebServer, 5000);
            
            // Each monitor takes the Windows service name to watch, a display label and the same
            // 5000 argument.
            ManagerMonitor = new SystemServiceMonitor(logger, Vendor.SysManagerService, UIResources.SysManager, 5000);

            SchlageMonitor = new SystemServiceMonitor(logger,Vendor.SchlageServerService, UIResources.SchlageServer, 5000);
            
            RecordingMonitor = new SystemServiceMonitor(logger, Vendor.RecordingService, UIResources.RecordingServer, 5000);
            
            RENBELIXMonitor = new SystemServiceMonitor(logger, Vendor.RENBELIXServerService, UIResources.RENBELIXServer, 5000);


            // The named elements used below, such as MainPopup, the status displays and
            // lblVersion, exist only after this call.
            InitializeComponent();

            MainPopup.ToolTipText = string.Format(UIResources.SystemMonitor, Vendor.ProductName);

            // Set the names in the System tray

            ((HeaderedItemsControl)Website).Header = string.Format(UIResources.Website, Vendor.CompanyName);

            // Only the first ';'-separated part is inspected, and it must hold "Data Source=" and
            // a backslash. For example "Data Source=SRV\INST;Initial Catalog=X" yields "INST", so
            // the service watched is "MSSQL$INST". An empty string, or a first part without a
            // backslash, falls back to Vendor.SQLInstance.
            string sqlInstance = Vendor.SQLInstance;
            if (string.IsNullOrEmpty(_webServerOptions.ConnectionString) == false)
            {
                var connectionStringElements = _webServerOptions.ConnectionString.Split(';');
                if (connectionStringElements[0].Contains("Data Source=") && connectionStringElements[0].Contains("\\"))
                    sqlInstance = connectionStringElements[0].Substring(connectionStringElements[0].IndexOf("\\")+1);
            }

            // Created only after the instance name is known, so unlike the others it is built
            // after InitializeComponent; the instance name doubles as its display label.
            SqlMonitor = new SystemServiceMonitor(logger, string.Format("MSSQL${0}",sqlInstance ), sqlInstance, 5000);
            // Subscribed before Start so the first status report, which the handler treats as the
            // startup reading, is received.
            SqlMonitor.StatusChanged += SqlMonitor_StatusChanged;
            ManagerMonitor.StatusChanged += ManagerMonitor_StatusChanged;
            WebMonitor.StatusChanged += WebMonitor_StatusChanged;
            SchlageMonitor.StatusChanged += SchlageServer_StatusChanged;
            RecordingMonitor.StatusChanged += RecordingMonitor_StatusChanged;
            RENBELIXMonitor.StatusChanged += RENBELIXMonitor_StatusChanged;

            // Each popup row gets its own view model wrapping one monitor, so rows update
            // independently.
            WebServiceStatusDisplay.DataContext = new ServiceStatusViewModel(WebMonitor);
            ManagerServiceStatusDisplay.DataContext = new ServiceStatusViewModel(ManagerMonitor);
            SqlServiceStatusDisplay.DataContext = new ServiceStatusViewModel(SqlMonitor);
            SchlageServiceStatusDisplay.DataContext= new ServiceStatusViewModel(SchlageMonitor);
            RecordingServiceStatusControl.DataContext= new ServiceStatusViewModel(RecordingMonitor);
            RENBELIXServiceStatusControl.DataContext = new ServiceStatusViewModel(RENBELIXMonitor);
            // Shows the executing assembly's version in the last popup row.
            lblVersion.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            WebMonitor.Start();
            ManagerMonitor.Start();
            SqlMonitor.Start();
            SchlageMonitor.Start();
            RecordingMonitor.Start();
            RENBELIXMonitor.Start();
        }

        /// <summary>
        /// Shows a web server balloon for later transitions only. A Stopped report gives an error
        /// balloon and a Running report gives an info balloon.
        /// </summary>
        private void WebMonitor_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (!isFirstWebStatus)
            {
                // Pending, paused and other intermediate states fall through both branches and
                // raise no balloon.
                if (e.NewStatus == System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    // BeginInvoke queues the call onto the window's dispatcher, so the balloon is
                    // shown on the thread that owns MainPopup, whichever thread raised
                    // StatusChanged.
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowNotification(string.Format(UIResources.WebServerStoppedTitle, Vendor.ProductName), string.Format(UIResources.WebServerStoppedMessage, Vendor.ProductName), H.NotifyIcon.Core.NotificationIcon.Error);
                    });
                }
                else if (e.NewStatus == System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowNotification(string.Format(UIResources.WebServerStartedTitle, Vendor.ProductName), UIResources.WebServerStartedMessage, H.NotifyIcon.Core.NotificationIcon.Info);
                    });
                }
            }
            else
            {
                // The flag is cleared through the dispatcher, so it stays true until the queued
                // call runs on the UI thread.
                Dispatcher.BeginInvoke(() =>
                {
                    isFirstWebStatus = false;
                });
            }
        }
        /// <summary>
        /// Same first-report and Stopped/Running rules as the web server handler, using the SQL
        /// Server texts.
        /// </summary>
        private void SqlMonitor_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (!isFirstSQLStatus)
            {
                if (e.NewStatus == System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowNotification(string.Format(UIResources.SQLStoppedTitle, Vendor.ProductName), string.Format(UIResources.SQLStoppedMessage, Vendor.ProductName), H.NotifyIcon.Core.NotificationIcon.Error);
                    });
                }
                else if (e.NewStatus == System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowNotification(string.Format(UIResources.SQLStartedTitle, Vendor.ProductName), string.Format(UIResources.SQLStartedMessage, Vendor.ProductName), H.NotifyIcon.Core.NotificationIcon.Info);
                    });
                }
            }
            else
            {
                Dispatcher.BeginInvoke(() =>
                {
                    isFirstSQLStatus = false;
                });
            }
        }
        /// <summary>
        /// Same pattern for the system manager service; its stopped message is shown as stored,
        /// without formatting.
        /// </summary>
        private void ManagerMonitor_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (!isFirstSysMgrStatus)
            {
                if (e.NewStatus == System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowNotification(string.Format(UIResources.SysManagerStoppedTitle, Vendor.ProductName), UIResources.SysManagerStoppedMessage, H.NotifyIcon.Core.NotificationIcon.Error);
                    });
                }
                else if (e.NewStatus == System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowNotification(string.Format(UIResources.SysManagerStartedTitle, Vendor.ProductName), string.Format(UIResources.SysManagerStartedMessage, Vendor.ProductName), H.NotifyIcon.Core.NotificationIcon.Info);
                    });
                }
            }
            else
            {
                Dispatcher.BeginInvoke(() =>
                {
                    isFirstSysMgrStatus = false;
                });
            }
        }

        /// <summary>
        /// Same pattern for the Schlage server service, keyed on isSchlageServerStatus.
        /// </summary>
        private void SchlageServer_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (!isSchlageServerStatus)
            {
                if (e.NewStatus == System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowNotification(string.Format(UIResources.SchlageServerStoppedTitle, Vendor.ProductName), UIResources.SchlageServerStoppedMessage, H.NotifyIcon.Core.NotificationIcon.Error);
                    });
                }
                else if (e.NewStatus == System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowNotification(string.Format(UIResources.SchlageServerStartedTitle, Vendor.ProductName), string.Format(UIResources.SchlageServerStartedMessage, Vendor.ProductName), H.NotifyIcon.Core.NotificationIcon.Info);
                    });
                }
            }
            else
            {
                Dispatcher.BeginInvoke(() =>
                {
                    isSchlageServerStatus = false;
                });
            }
        }

        private void RecordingMonitor_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (!isFirstRecordingStatus)
            {
                if (e.NewStatus == System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowNotification(string.Format(UIResources.RecordingServerStoppedTitle, Vendor.ProductName), UIResources.RecordingServerStoppedMessage, H.NotifyIcon.Core.NotificationIcon.Error);
                    });
                }
                else if (e.NewStatus == System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowNotification(string.Format(UIResources.RecordingServerStartedTitle, Vendor.ProductName), string.Format(UIResources.RecordingServerStartedMessage, Vendor.ProductName), H.NotifyIcon.Core.NotificationIcon.Info);
                    });
                }
            }
            else
            {
                Dispatcher.BeginInvoke(() =>
                {
                    isFirstRecordingStatus = false;
                });
            }
        }
        private void RENBELIXMonitor_StatusChanged(object sender, StatusChangedEventArgs e)
        {
            if (!isRENBELIXServiceStatus)
            {
                if (e.NewStatus == System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowNotification(string.Format(UIResources.RENBELIXServerStoppedTitle, Vendor.ProductName), UIResources.RENBELIXServerStoppedMessage, H.NotifyIcon.Core.NotificationIcon.Error);
                    });
                }
                else if (e.NewStatus == System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MainPopup.ShowNotification(string.Format(UIResources.RENBELIXServerStartedTitle, Vendor.ProductName), string.Format(UIResources.RENBELIXServerStartedMessage, Vendor.ProductName), H.NotifyIcon.Core.NotificationIcon.Info);
                    });
                }
            }
            else
            {
                Dispatcher.BeginInvoke(() =>
                {
                    isRENBELIXServiceStatus = false;
                });
            }
        }

        /// <summary>
        /// Stops every monitor and then disposes the tray icon, so the icon leaves the
        /// notification area before the window closes.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            WebMonitor.Stop();
            ManagerMonitor.Stop();
            SqlMonitor.Stop();
            SchlageMonitor.Stop();
            RecordingMonitor.Stop();
            RENBELIXMonitor.Stop();
            MainPopup.Dispose();
            base.OnClosing(e);
        }

        private void ExitMenuButton_Click(object sender, RoutedEventArgs e)
        {
            // Shutting down the application closes the window, which in turn runs OnClosing.
            Application.Current.Shutdown();
        }

        private void WebServerButton_Click(object sender, RoutedEventArgs e)
        {
            // Passing the folder path to explorer.exe opens it in a File Explorer window.
            Process.Start("explorer.exe", _pathLocator.WebServerPath);
        }

        private void SystemManager_Click(object sender, RoutedEventArgs e)
        {
            OpenURL(string.Format("https://{0}:{1}", System.Environment.MachineName, _sysManagerOptions.Port));
        }
        private void SchlageServer_Click(object sender, RoutedEventArgs e)
        {
            OpenURL(string.Format("https://{0}:{1}", System.Environment.MachineName, _schlageServerOptions.Port));
        }

        private void ProtectorNet_Click(object sender, RoutedEventArgs e)
        {
            OpenURL(string.Format("https://{0}:{1}", System.Environment.MachineName, _webServerOptions.Port));
        }

        private void LaunchSite_Click(object sender, RoutedEventArgs e)
        {
            // Vendor.Website goes straight to the default browser through OpenURL.
            OpenURL(Vendor.Website);
        }

        private void LaunchDocs_Click(object sender, RoutedEventArgs e)
        {
            // A local file path is also accepted by OpenURL, so shell execution opens the manual
            // with the program registered for PDF files.
            OpenURL(System.IO.Path.Combine(_pathLocator.WebServerPath, "wwwroot", "UserManual.pdf"));
        }

        private void ConfigButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var configFile = System.IO.Path.Combine(_pathLocator.WebServerPath, "appsettings.json");

                // If either Notepad or the config file is missing, the click does nothing and
                // shows no message.
                if (!System.IO.File.Exists("C:\\Windows\\system32\\notepad.exe") || !System.IO.File.Exists(configFile))
                    return;

                System.Diagnostics.ProcessStartInfo appInfo = new System.Diagnostics.ProcessStartInfo("C:\\Windows\\system32\\notepad.exe");
                appInfo.UseShellExecute = true;
                appInfo.Arguments = configFile;
                // The "runas" verb requests elevation through a UAC prompt, and it is honoured
                // only because UseShellExecute is true.
                appInfo.Verb = "runas";

                System.Diagnostics.Process.Start(appInfo);
            }
            catch (Exception ex)
            {
                // This catch also covers a declined UAC prompt, which makes Process.Start throw;
                // the failure is only logged.
                _logger.LogError("Failed to open appsettings.json in elevated Notepad: {0}", ex.Message);
            }
        }

        private void OpenURL(string url )
        {
            try
            {
                // UseShellExecute must be true here, because on .NET it defaults to false and a
                // URL or document path could not then be started directly.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Failures are shown to the user with the product name as the caption.
                MessageBox.Show("Failed to open URL " + url + ": " + ex.Message, Vendor.ProductName);
            }
        }
    }
}
