/*
 * Settings for a recording server: its web server address, how cameras are discovered, the
 * credentials to try and the cameras to ignore, its secret and public key, and time
 * synchronization settings.
 */
using System;
using System.Collections.Generic;
using ProtectorNet.Cameras.Abstract.Enums;

namespace ProtectorNet.Cameras.Abstract.Recording
{
    public class ServerConfiguration
    {
        public int Id { get; set; }
        public DateTime LastUpdated { get; set; }
        public string WebServerAddress { get; set; }
        public CameraDiscoveryMode CameraDiscoveryMode { get; set; }
        public List<CameraCredential> CredentialList { get; set; }
        public List<string> IgnoredCameras { get; set; }
        public string ServerSecret { get; set; }
        public string ServerPublicKey { get; set; }
        public bool EnableServerTimeSync { get; set; }
        public int TimeSyncInterval { get; set; }
        public string Timezone { get; set; }
        /// <summary>
        /// Two timezone forms sit side by side: Timezone as given and a separate POSIX-format
        /// string.
        /// </summary>
        public string POSIXTimezone { get; set; }
    }

    public class CameraCredential
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
