/*
 * Maps the services' folders and files onto the installed layout, where every service lives in its
 * own folder under one install root. The constructor fixes InstallPath from the location of the
 * entry assembly. Whichever service starts the process, the same root is found as long as its
 * assembly sits directly in its service folder. Every other path is derived from that root on each
 * read, and GetUploadPath places uploads in folders per type and per tenant.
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
        public string WWWRootPath => Path.Combine(WebServerPath, "wwwroot");
        public string SystemManagerPath => Path.Combine(InstallPath, "SystemManager");
        public string SchlageServerPath => Path.Combine(InstallPath, "SchlageServer");
        public string SystemManagerAppSettingsPath => Path.Combine(SystemManagerPath, "appsettings.json");
        public string SchlageServerAppSettingsPath => Path.Combine(SchlageServerPath, "appsettings.json");
        public string ConfigPath => InstallPath;
        /// <summary>
        /// Unlike the debug layout, the system manager reads its config from its own folder, while
        /// ConfigPath stays the install root.
        /// </summary>
        public string SysManagerConfigPath => SystemManagerPath;
        public string SysManagerLogPath => Path.Combine(SystemManagerPath, "logs");
        public string UploadPath => Path.Combine(WebServerPath, "Content", "uploads");
        public string CertificatePath => Path.Combine(WebServerPath, "certificate.pfx");
        public string CACertificatePath => Path.Combine(WebServerPath, "ca.pfx");
        public string RENBELIXServicePath => Path.Combine(InstallPath, "RENBELIXServer");
        public string RENBELIXServerAppSettingsPath => Path.Combine(InstallPath, "RENBELIXServer", "appsettings.json");
        public string SnapshotsPath => Path.Combine(WebServerPath, "Uploads", "Snapshots");
        public string HcKeyEmailAssetPath => Path.Combine(WebServerPath, "Content", "email");
        public string PDFAssetPath => Path.Combine(WebServerPath, "Content", "PDF");
        public string CameraSnapshotsPath => Path.Combine(WebServerPath, "Uploads", "Cameras");
        public string RecordingServerPath => Path.Combine(InstallPath, "RecordingServer");

        /// <summary>
        /// The type folder is the enum name plus "s".
        /// </summary>
        public string GetUploadPath(Guid? tenantId, UploadType uploadType)
        {
            // For Hc key types a missing tenant falls back to the text of Guid.Empty, so these
            // files always land in a tenant-named folder.
            if (uploadType == UploadType.HcKeys || uploadType == UploadType.ReferenceHcKeys)
            {
                // Hc keys have been saved under tenant directory before
                return Path.Combine(WebServerPath, "Uploads", uploadType.ToString() + "s", tenantId == null ? Guid.Empty.ToString() : tenantId.ToString());
            }
            else
            {
                // For other types a null or empty tenant gives an empty segment, which
                // Path.Combine skips, leaving files directly in the type folder.
                return Path.Combine(UploadPath, uploadType.ToString() + "s", tenantId.HasValue && tenantId != Guid.Empty ? tenantId.ToString() : "");
            }
        }

        /// <summary>
        /// Two levels up from the entry assembly file: /opt/pn/WebServer/App.WebServer.dll gives
        /// /opt/pn.
        /// </summary>
        public DeployedPathLocator()
        {
            // Deployed Solution Path
            InstallPath = Directory.GetParent(Directory.GetParent(Assembly.GetEntryAssembly().Location).FullName).FullName;
        }
    }
}
