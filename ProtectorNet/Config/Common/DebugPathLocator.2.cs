/*
 * Builds application paths for running from build output. The install root is the parent of the
 * current working directory. Web server paths sit under App.ProtectorNet.Deployed, with the system
 * manager and Schlage server folders beside it. Both the shared config and the system manager
 * config resolve to the root itself.
 */
using ProtectorNet.Config.Abstract;
using System;
using System.IO;

namespace ProtectorNet.Config.Common
{
    public class DebugPathLocator : IPathLocator
    {
        public string InstallPath { get; private set; }

        public string WebServerPath => Path.Combine(InstallPath, "App.ProtectorNet.Deployed");
        public string WebServerAppSettingsPath => Path.Combine(WebServerPath, "appsettings.json");
        public string WebServerLogPath => Path.Combine(WebServerPath, "Logs");

        public string SystemManagerPath => Path.Combine(InstallPath, "App.SystemManager");
        public string SchlageServerPath => Path.Combine(InstallPath, "App.SchlageServer");
        public string SystemManagerAppSettingsPath => Path.Combine(SystemManagerPath, "appsettings.json");
        public string SchlageServerAppSettingsPath => Path.Combine(SchlageServerPath, "appsettings.json");
        public string SysManagerLogPath => Path.Combine(SystemManagerPath, "logs");

        public string ConfigPath => InstallPath;
        public string SysManagerConfigPath => ConfigPath;

        public string UploadPath => Path.Combine(WebServerPath, "Content", "uploads");
        public string CertificatePath => Path.Combine(WebServerPath, "certificate.pfx");
        public string CACertificatePath => Path.Combine(WebServerPath, "ca.pfx");

        /// <summary>
        /// Points at the Debug-Deployed-Cyvonix net6.0 build output, so a different build
        /// configuration or target framework will not be found here.
        /// </summary>
        public string RENBELIXServicePath => Path.Combine(InstallPath, "App.RENBELIXServer", "bin", "Debug-Deployed-Cyvonix", "net6.0", "App.RENBELIXServer.exe");
        /// <summary>
        /// Icons and logos go under WebServerPath/Uploads/&lt;type&gt;s/&lt;tenant&gt;. A null
        /// tenant turns into an empty string, which Path.Combine skips. Other types use
        /// UploadPath/&lt;type&gt;s and leave out the tenant for null or Guid.Empty. For example, a
        /// logo for tenant T gives &lt;WebServerPath&gt;/Uploads/logos/T.
        /// </summary>
        public string GetUploadPath(Guid? tenantId, UploadType uploadType)
        {
            if (uploadType == UploadType.icon || uploadType == UploadType.logo)
                return Path.Combine(WebServerPath, "Uploads", uploadType + "s", tenantId.ToString());

            return Path.Combine(UploadPath, uploadType + "s", tenantId == null || tenantId == Guid.Empty ? "" : tenantId.ToString());
        }

        public DebugPathLocator()
        {  
            // Every derived path follows the working directory. Starting the process from
            // /src/App.X makes /src the root.
            InstallPath = Directory.GetParent(Directory.GetCurrentDirectory()).FullName;
        }


    }
}
