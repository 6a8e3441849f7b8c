/*
 * Builds application paths for a container from fixed roots rather than from the process location.
 * /app/ serves as the install, web server and system manager folder, and /app/config/ holds the
 * web server and system manager settings and the certificates. Settings files have per-service
 * names instead of appsettings.json.
 */
using ProtectorNet.Config.Abstract;
using System;
using System.IO;

namespace ProtectorNet.Config.Common
{
    public class DockerPathLocator : IPathLocator
    {
        public string InstallPath { get; private set; }

        public string WebServerPath => InstallPath;
        public string WebServerAppSettingsPath => Path.Combine(ConfigPath, "webserver.json");
        /// <summary>
        /// Combining "app" and "logs" gives the relative path app/logs, which resolves against the
        /// working directory, unlike the absolute /app/ roots.
        /// </summary>
        public string WebServerLogPath => Path.Combine("app", "logs");

        public string SystemManagerPath => InstallPath;
        public string SchlageServerPath => Path.Combine(InstallPath, "App.SchlageServer");
        public string SystemManagerAppSettingsPath => Path.Combine(ConfigPath, "sysmanager.json");
        public string SchlageServerAppSettingsPath => Path.Combine(SchlageServerPath, "schlageserver.json");
        public string SysManagerLogPath => Path.Combine("app", "logs");

        public string ConfigPath => "/app/config/";
        public string SysManagerConfigPath => ConfigPath;

        /// <summary>
        /// The folder here is spelled Uploads with a capital U. Icons and logos take the other
        /// branch of GetUploadPath, for example /app/Uploads/icons/&lt;tenant&gt;.
        /// </summary>
        public string UploadPath => Path.Combine(WebServerPath, "Content", "Uploads");
        public string CertificatePath => Path.Combine(ConfigPath, "certificate.pfx");
        public string CACertificatePath => Path.Combine(ConfigPath, "ca.pfx");

        public string RENBELIXServicePath => Path.Combine(WebServerPath, "App.RENBELIXServer");
        public string GetUploadPath(Guid? tenantId, UploadType uploadType)
        {
            if (uploadType == UploadType.icon || uploadType == UploadType.logo)
                return Path.Combine(WebServerPath, "Uploads", uploadType + "s", tenantId.ToString());

            return Path.Combine(UploadPath, uploadType + "s", tenantId == null || tenantId == Guid.Empty ? "" : tenantId.ToString());
        }

        public DockerPathLocator()
        {  
            InstallPath = "/app/";
        }


    }
}
