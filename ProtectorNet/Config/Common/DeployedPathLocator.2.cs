/*
 * Builds application paths for an installed layout. The root is the parent of the folder that
 * holds the entry assembly, and WebServer, SystemManager and SchlageServer are subfolders of it.
 * The system manager reads its config from its own folder, while the shared config is the root.
 * The RENBELIX service executable is expected inside the web server folder.
 */
using ProtectorNet.Config.Abstract;
using System;
using System.IO;
using System.Reflection;

namespace ProtectorNet.Config.Common
{
    public class DeployedPathLocator : IPathLocator
    {
        public string InstallPath { get; private set; }

        public string WebServerPath => Path.Combine(InstallPath, "WebServer");
        public string WebServerAppSettingsPath => Path.Combine(WebServerPath, "appsettings.json");
        public string WebServerLogPath => Path.Combine(WebServerPath, "Logs");

        public string SystemManagerPath => Path.Combine(InstallPath, "SystemManager");
        public string SchlageServerPath => Path.Combine(InstallPath, "SchlageServer");
        public string SystemManagerAppSettingsPath => Path.Combine(SystemManagerPath, "appsettings.json");
        public string SchlageServerAppSettingsPath => Path.Combine(SchlageServerPath, "appsettings.json");

        public string ConfigPath => InstallPath;
        public string SysManagerConfigPath => SystemManagerPath;
        public string SysManagerLogPath => Path.Combine(SystemManagerPath, "logs");

        public string UploadPath => Path.Combine(WebServerPath, "Content", "uploads");
        public string CertificatePath => Path.Combine(WebServerPath, "certificate.pfx");
        public string CACertificatePath => Path.Combine(WebServerPath, "ca.pfx");

        public string RENBELIXServicePath => Path.Combine(WebServerPath, "App.RENBELIXServer.exe");
        /// <summary>
        /// The rules match the other locators. Icons and logos go to
        /// WebServerPath/Uploads/&lt;type&gt;s/&lt;tenant&gt;, and other types go to
        /// Content/uploads/&lt;type&gt;s, without a tenant folder for null or Guid.Empty.
        /// </summary>
        public string GetUploadPath(Guid? tenantId, UploadType uploadType)
        {
            if (uploadType == UploadType.icon || uploadType == UploadType.logo)
                return Path.Combine(WebServerPath, "Uploads", uploadType + "s", tenantId.ToString());

            return Path.Combine(UploadPath, uploadType + "s", tenantId == null || tenantId == Guid.Empty ? "" : tenantId.ToString());
        }

        public DeployedPathLocator()
        {
            // For example, an entry assembly at C:\P\WebServer\App.dll gives C:\P as the root, so
            // WebServerPath is C:\P\WebServer and SystemManagerPath is C:\P\SystemManager.
            InstallPath = Directory.GetParent(Directory.GetParent(Assembly.GetEntryAssembly().Location).FullName).FullName;
        }
    }
}
