/*
 * Builds a generic host, wires the app's services into it, then shows one dependency-injected main
 * window per running copy of the program. Registration order matters: the path locator feeds the
 * settings manager, and the settings manager feeds the four option registrations. After the host
 * is built, its service provider is kept on the application. Startup then exits with code 1 when
 * another process of the same name is already running, unless a debugger is attached or "/SSL" is
 * on the command line.
 */
using System.Configuration;
using System.Diagnostics;
using System.Windows;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

using ProtectorNet.Config.Abstract;
using ProtectorNet.Config.Common;

using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AppSystemMonitor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public IServiceProvider ServiceProvider { get; private set; }
        public IConfiguration Configuration { get; private set; }

        void OnStartup(object sender, StartupEventArgs e)
        {
            var builder = Host.CreateDefaultBuilder(e.Args)

                .ConfigureServices((hostContext, services) =>
                {
                    services.AddLogging();

                    // The returned locator is passed on, so it must be registered before the
                    // settings manager that depends on it.
                    var pathLocator = services.AddPathLocator();

                    var settingsManager = services.AddSettingsManager(pathLocator);

                    services.AddWebServerOptions(settingsManager);
                    services.AddSystemManagerOptions(settingsManager);
                    services.AddSchlageServerOptions(settingsManager);
                    services.AddRENBELIXServerOptions(settingsManager);

                    // MainWindow
                    services.AddTransient(typeof(MainWindow));

                    // Transient registrations give each resolve a fresh control instance, so no
                    // two windows share one.
                    services.AddTransient(typeof(ManagerServiceStatusControl));
                    services.AddTransient(typeof(SqlServiceStatusControl));
                    services.AddTransient(typeof(WebServiceStatusControl));
                    services.AddTransient(typeof(SchlageServiceStatusControl));
                });

            var host = builder.Build();

            ServiceProvider = host.Services;

            var currProc = Process.GetCurrentProcess().ProcessName;
            Process[] procByName = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            // GetProcessesByName includes this process, so a count above 1 means at least one
            // other copy is running.
            if (!Debugger.IsAttached && Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1 && !Environment.GetCommandLineArgs().Contains("/SSL"))
            {
                this.Shutdown(1);
                // Shutdown does not leave this method, so the return is what keeps the window from
                // being created and shown.
                return;
            }

            var _mainWindow = ServiceProvider.GetRequiredService<MainWindow>();
            _mainWindow.Show();
        }
    }
}
