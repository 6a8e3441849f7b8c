/*
 * Maps every folder and file the services need onto a source-tree layout where each app has its
 * own project folder beside the others. All paths hang off InstallPath, which is taken once from
 * the working directory's parent, and they are recomputed on each read. Web assets resolve inside
 * the web project's build output for the vendor-specific Debug configuration. GetUploadPath splits
 * uploads into a folder per type with an optional tenant subfolder.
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
        /// <summary>
        /// Build output folder, e.g.
        /// &lt;WebServerPath&gt;/bin/Debug-Deployed-Valnebex/net7.0/wwwroot.
        /// </summary>
        public string WWWRootPath => Path.Combine(WebServerPath, "bin", "Debug-Deployed-" + Vendor, "net7.0", "wwwroot");
        public string SystemManagerPath => Path.Combine(InstallPath, "App.SystemManager");
        public string SchlageServerPath => Path.Combine(InstallPath, "App.SchlageServer");
        public string SystemManagerAppSettingsPath => Path.Combine(SystemManagerPath, "appsettings.json");
        public string SchlageServerAppSettingsPath => Path.Combine(SchlageServerPath, "appsettings.json");
        public string SysManagerLogPath => Path.Combine(SystemManagerPath, "logs");
        /// <summary>
        /// In this layout the shared config and the system manager config both resolve to the
        /// install root.
        /// </summary>
        public string ConfigPath => InstallPath;
        public string SysManagerConfigPath => ConfigPath;
        public string UploadPath => Path.Combine(WebServerPath, "Content", "uploads");
        public string CertificatePath => Path.Combine(WebServerPath, "certificate.pfx");
        public string CACertificatePath => Path.Combine(WebServerPath, "ca.pfx");
        public string RENBELIXServicePath => Path.Combine(InstallPath, "App.RENBELIXServer", "bin", "Debug-Deployed-" + Vendor, "net7.0");
        public string RENBELIXServerAppSettingsPath => Path.Combine(InstallPath, "appsettings.json");
        public string SnapshotsPath => Path.Combine(WebServerPath, "Uploads", "Snapshots");
        public string CameraSnapshotsPath => Path.Combine(WebServerPath, "Uploads", "Cameras");
        public string HcKeyEmailAssetPath => Path.Combine(WebServerPath, "bin", "Debug-Deployed-" + Vendor, "net7.0", "Content", "email");
        public string PDFAssetPath => Path.Combine(WebServerPath, "bin", "Debug-Deployed-" + Vendor, "net7.0", "Content", "PDF");
        /// <summary>
        /// Climbs one level above InstallPath into a sibling VMS tree.
        /// </summary>
        public string RecordingServerPath => Path.Combine(InstallPath, "..", "VMS", "cmd", "nvr_service");
        string Vendor => "Valnebex";

        /// <summary>
        /// The folder name is the enum name plus "s". For the two Hc key types a null tenant
        /// becomes an empty segment, which Path.Combine skips, so the path ends at the type folder.
        /// Other types also drop the tenant folder when it is Guid.Empty.
        /// </summary>
        public string GetUploadPath(Guid? tenantId, UploadType uploadType)
        {
            if (uploadType == UploadType.HcKeys || uploadType == UploadType.ReferenceHcKeys)
            {
                return Path.Combine(WebServerPath, "Uploads", uploadType.ToString() + "s", tenantId.ToString());
            }
            else
            {
                return Path.Combine(UploadPath, uploadType.ToString() + "s", tenantId.HasValue && tenantId != Guid.Empty ? tenantId.ToString() : "");
            }
        }

        public DebugPathLocator()
        {
            // Assumes the process runs from inside one project folder: with working directory
            // /src/App.SystemManager, InstallPath becomes /src.
            InstallPath = Directory.GetParent(Directory.GetCurrentDirectory()).FullName;
        }
    }
}
