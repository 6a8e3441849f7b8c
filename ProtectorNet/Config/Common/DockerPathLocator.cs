/*
 * Maps the services' folders and files onto a container layout rooted at a fixed /app/ folder. The
 * web server, system manager and recording server all share that root. Settings, the certificate
 * and the CA file come from /app/config/, with per-service file names in place of
 * appsettings.json. Upload paths follow the same per-type and per-tenant scheme as the other
 * locators.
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
        /// Relative path "app/logs", so it resolves against the process working directory.
        /// </summary>
        public string WebServerLogPath => Path.Combine("app", "logs");
        public string WWWRootPath => Path.Combine(WebServerPath, "wwwroot");
        public string SystemManagerPath => InstallPath;
        public string SchlageServerPath => Path.Combine(InstallPath, "App.SchlageServer");
        public string SystemManagerAppSettingsPath => Path.Combine(ConfigPath, "sysmanager.json");
        public string SchlageServerAppSettingsPath => Path.Combine(SchlageServerPath, "schlageserver.json");
        public string SysManagerLogPath => Path.Combine("app", "logs");
        public string ConfigPath => @"/app/config/";
        public string SysManagerConfigPath => ConfigPath;
        public string UploadPath => Path.Combine(WebServerPath, "Content", "Uploads");
        public string CertificatePath => Path.Combine(ConfigPath, "certificate.pfx");
        public string CACertificatePath => Path.Combine(ConfigPath, "ca.pfx");
        public string RENBELIXServicePath => Path.Combine(InstallPath, "RENBELIXServer", "App.RENBELIXServer");
        public string SnapshotsPath => Path.Combine(WebServerPath, "Uploads", "Snapshots");
        public string HcKeyEmailAssetPath => Path.Combine(WebServerPath, "Content", "email");
        public string PDFAssetPath => Path.Combine(WebServerPath, "Content", "PDF");
        public string CameraSnapshotsPath => Path.Combine(WebServerPath, "Uploads", "Cameras");
        public string RecordingServerPath => InstallPath;
        public string RENBELIXServerAppSettingsPath => Path.Combine(InstallPath, "RENBELIXServer", "appsettings.json");

        /// <summary>
        /// For Hc key types a null tenant gives an empty segment that Path.Combine drops, so files
        /// land in the type folder itself. For other types Guid.Empty is treated the same as null.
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

        public DockerPathLocator()
        {
            // Fixed root: nothing is read from the environment or the assembly location.
            InstallPath = @"/app/";
        }
    }
}
