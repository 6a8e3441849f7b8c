using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.Cameras.Abstract;
using ProtectorNet.Cameras.Abstract.Enums;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Reflects a proprietory camera interface (act as a source into a recording server and
    /// fed via web socket
    /// </summary>
    [DataContract]
    public class ThirdPartyCamera : Camera, IThirdPartyCamera
    {
        /// <summary>
        /// Session Id
        /// </summary>
        [DataMember]
        public string SourceId { get; set; }
        /// <summary>
        /// Source IP 
        /// </summary>
        [DataMember]
        public string SourceAddr { get; set; }

        /// <summary>
        /// Camera Data from source is ansynchronous form
        /// </summary>
        [DataMember]
        public string Data { get; set; }

        /// <summary>
        /// RecordingServer hostname cached
        /// </summary>
        [DataMember]
        public string ServerName { get; set; }

        /// <summary>
        /// Sync Id from source (i.e to verify that we theres a 1-1 relation)
        /// </summary>
        [DataMember]
        public string LastSyncId { get; set; }

        /// <summary>
        /// Caches the state of the last sync
        /// </summary>
        [DataMember]
        public bool SyncFailed { get; set; }

        /// <summary>
        /// Timestamp of the sync
        /// </summary>
        [DataMember]
        public DateTime? LastSynced { get; set; }

        /// <summary>
        /// State of the camera
        /// </summary>
        [DataMember]
        public CameraStates CameraState { get; set; }

        /// <summary>
        /// Is PTZ supported
        /// </summary>
        [DataMember]
        [NotMapped]
        public bool SupportPTZ => Abilities.HasFlag(CameraAbilities.PanTilt) || Abilities.HasFlag(CameraAbilities.PanTilt);
    }
}
