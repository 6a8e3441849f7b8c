/*
 * Maps each server's install, config, log and upload locations to fixed Linux paths under /opt/
 * and /data/. Install folders derive from InstallPath. The web server's and system manager's
 * settings files live in the shared config folder, while the Schlage server's file sits in its own
 * install folder.
 */
using ProtectorNet.Config.Abstract;
using System;
using System.IO;

namespace ProtectorNet.Config.Common
{
    public class LinuxPathLocator : IPathLocator
    {
        public string InstallPath { get; private set; }

        public LinuxPathLocator()
        {
            InstallPath = "/opt/";
        }

        public string WebServerPath => Path.Combine(InstallPath, "webserver");
        public string WebServerAppSettingsPath => Path.Combine(ConfigPath, "webserver.json");
        /// <summary>
        /// This is a relative path, so it resolves against the process's working directory rather
        /// than InstallPath.
        /// </summary>
        public string WebServerLogPath => Path.Combine("data", "logs");

        public string SystemManagerPath => Path.Combine(InstallPath, "sysmanager");
        public string SchlageServerPath => Path.Combine(InstallPath, "App.SchlageServer");
        public string SystemManagerAppSettingsPath => Path.Combine(ConfigPath, "sysmanager.json");
        public string SchlageServerAppSettingsPath => Path.Combine(SchlageServerPath, "schlageserver.json");
        public string SysManagerLogPath => Path.Combine("data", "logs");


        public string ConfigPath => "/data/config/";
        public string SysManagerConfigPath => ConfigPath;
        public string UploadPath => "/data/uploads/";
        public string CertificatePath => Path.Combine(ConfigPath, "certificate.pfx");
        public string CACertificatePath => Path.Combine(ConfigPath, "ca.pfx");
        public string RENBELIXServicePath => Path.Combine(WebServerPath, "App.RENBELIXService");

        /// <summary>
        /// Hardware and Schlage uploads go under the web server's install folder and other types
        /// under UploadPath; the folder name is the type name plus "s". Example: Hardware with a
        /// tenant gives /opt/webserver/Uploads/Hardwares/&lt;tenant&gt;.
        /// </summary>
        public string GetUploadPath(Guid? tenantId, UploadType uploadType)
        {
            if (uploadType == UploadType.Hardware || uploadType == UploadType.Schlage)
            {
                return Path.Combine(WebServerPath, "Uploads", uploadType.ToString() + "s", tenantId.ToString());
            }
            else
            {
                // A null or empty tenant id adds no tenant folder, so the path stops at the type
                // folder.
                return Path.Combine(UploadPath, uploadType.ToString() + "s", tenantId.HasValue && tenantId != Guid.Empty ? tenantId.ToString() : "");
            }
        }
    }
}
