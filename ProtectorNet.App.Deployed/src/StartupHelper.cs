/*
 * Prepares the host before the web server starts. It waits for the TLS certificate to appear in
 * the config directory and, in a container, makes sure only one settings file is served.
 */
using System;
using System.IO;
using System.Threading;
using NLog;
using ProtectorNet.Config.Abstract;

namespace ProtectorNet.App.Deployed
{
    public class StartupHelper
    {
        private readonly Logger _logger;
        private readonly IPathLocator _pathLocator;
        private string _certPath => Path.Combine(_pathLocator.ConfigPath, "certificate.pfx");

        public StartupHelper(Logger logger, IPathLocator pathLocator)
        {
            _logger = logger;
            _pathLocator = pathLocator;
        }

        /// <summary>
        /// Returns at once if the certificate exists. Otherwise it checks once a second for up to
        /// 10 minutes, about 600 checks. On timeout it only logs an error and returns.
        /// </summary>
        public void WaitForCertificate()
        {
            if (File.Exists(_certPath))
                return;

            _logger.Info("Waiting for certificate generation");
            var start = DateTime.UtcNow;
            while (!File.Exists(_certPath) && DateTime.UtcNow - start < TimeSpan.FromMinutes(10))
                Thread.Sleep(1000);
            if (!File.Exists(_certPath))
            {
                _logger.Error("Timed out waiting for certificate generation");
            }
        }

        public void SetupDocker()
        {
            // can't serve 2 different appsettings.jsons
            if (File.Exists("/app/appsettings.json"))
                File.Delete("/app/appsettings.json");

            // Moves the Docker defaults only when no webserver.json exists, so a configuration
            // kept from an earlier start is not overwritten.
            if (!File.Exists("/app/config/webserver.json"))
                File.Move("/app/appsettings.Docker.json", "/app/config/webserver.json");
        }

        public void SetupEmbedded()
        {
        }
    }
}
