/*
 * Models a recording server as a camera integrator, adding login and connection tracking, camera
 * discovery mode and credentials, server time sync settings, storage, intercom integrations and a
 * SIP service. CameraDiscoveryCredential is a plain username and password pair kept in a list on
 * the server.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtectorNet.Cameras.Abstract.Enums;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Db.VMS;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    [DataContract]
    public class RecordingServer : CameraIntegrator
    {
        /// <summary>
        /// Secret and PublicKey are excluded from serialized output.
        /// </summary>
        [IgnoreDataMember]
        public string Secret { get; set; }

        [IgnoreDataMember]
        public string PublicKey { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public DateTime? LastConnection { get; set; }

        [DataMember]
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// Has no DataMember, so unlike LastFailedLogin it is not serialized.
        /// </summary>
        public DateTime? LastLogin { get; set; }

        [DataMember]
        public string LastConnectionIP { get; set; }

        [DataMember]
        public DateTime? LastFailedLogin { get; set; }

        #region Discovery Settings
        [DataMember]
        [SupportsModelBinding]
        public CameraDiscoveryMode DiscoveryMode { get; set; }
        #endregion

        [DataMember]
        [SupportsModelBinding]
        public bool EnableServerTimeSync { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int TimeSyncInterval { get; set; }

        /// <summary>
        /// DiscoveryCredentials, Storage and IntercomIntegrations have no DataMember and are left
        /// out of serialized output.
        /// </summary>
        public List<CameraDiscoveryCredential> DiscoveryCredentials { get; set; }

        public List<RecordingStorage> Storage { get; set; }

        public List<IntercomIntegration> IntercomIntegrations { get; set; }

        [DataMember]
        public SIPService SIPService { get; set; }
    }

    /// <summary>
    /// Has no DataContract, so it follows default serialization wherever it is serialized directly.
    /// </summary>
    public class CameraDiscoveryCredential
    {
        public int Id { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
