/*
 * Models a physical camera with its network address, driver credentials, PTZ flag and the sources,
 * configurations, profiles and analytics it reports, plus nominated primary and secondary
 * profiles. A dependent camera points to its parent through ParentCameraId. Merge folds a
 * dependent camera's collections into its parent, checking that relation first; it only rewrites
 * this object's collection properties and leaves the dependent camera untouched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.Db.VMS;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Reflects a physical (not virtual) camera on a recording server. Some Cameras are dependent on other cameras.
    /// These is usually ONVIF devices that have multiple video sources.
    /// </summary>
    public class LocalCamera : Camera
    {
        /// <summary>
        /// IPv4 address for network visisble devices
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public string IpAddress { get; set; }

        /// <summary>
        /// Username provided by the driver (i.e ONVIF) for authentication
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public string Username { get; set; }

        /// <summary>
        /// Password provided by the driver (i.e ONVIF) for authentication
        /// </summary>
        [IgnoreDataMember]
        [SupportsModelBinding]
        public string Password { get; set; }

        /// <summary>
        /// JSON structure of device capabilities converted to plain text
        /// </summary>
        [DataMember]
        public string Capabilities { get; set; }

        #region PTZ

        /// <summary>
        /// A stored flag, unlike cameras whose PTZ support is computed from their abilities.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        public bool SupportPTZ { get; set; }

        #endregion PTZ

        /// <summary>
        /// This is used to hard delete the camera and associated. This work differently on EDGE deployments
        /// </summary>
        public bool HardDelete { get; set; } = false;

        #region Relationship


        /// <summary>
        /// ParentCameraId on dependent cameras
        /// </summary>
        [DataMember]
        public int? ParentCameraId { get; set; }

        /// <summary>
        /// Parent Camera Skeleton class
        /// </summary>
        public LocalCamera ParentCamera { get; set; }

        /// <summary>
        /// Video Sources supplied by the physical device. i.e ONVIF device might supply 4 sources.
        /// </summary>
        [DataMember]
        public virtual ICollection<CameraVideoSource> VideoSources { get; set; }


        /// <summary>
        /// Available configurations that can be used for this camera.
        /// </summary>
        [DataMember]
        public virtual ICollection<CameraVideoSourceConfiguration> VideoSourceConfigs { get; set; }

        /// <summary>
        /// Additional encoder configuration.
        /// </summary>
        [DataMember]
        public virtual ICollection<CameraVideoEncoderConfiguration> VideoEncoderConfigs { get; set; }

        /// <summary>
        /// Additional encoder configuration for Audio
        /// </summary>
        [DataMember]
        public virtual ICollection<CameraAudioEncoderConfiguration> AudioEncoderConfigs { get; set; }

        /// <summary>
        /// Profiles
        /// </summary>
        [DataMember]
        public virtual ICollection<CameraProfile> Profiles { get; set; }

        /// <summary>
        /// Analytics entries; each CameraProfile may reference one of them through AnalyticsId.
        /// </summary>
        [DataMember]
        public virtual ICollection<CameraAnalytics> Analytics { get; set; }

        /// <summary>
        /// Nominated profile id for main feed
        /// </summary>
        [DataMember]
        [ForeignKey("PrimaryProfile")]
        [SupportsModelBinding]
        public int? PrimaryProfileId { get; set; }

        /// <summary>
        /// Nominated profile for main feed
        /// </summary>
        public virtual CameraProfile PrimaryProfile { get; set; }

        /// <summary>
        /// Nominated profile id for secondary feed
        /// </summary>
        [DataMember]
        [ForeignKey("SecondaryProfile")]
        [SupportsModelBinding]
        public int? SecondaryProfileId { get; set; }

        /// <summary>
        /// Nominated profile for secondary feed
        /// </summary>
        public virtual CameraProfile SecondaryProfile { get; set; }

        #endregion Relationship

        /// <summary>
        /// Merge this camera with another incorporating all referenced entities.
        /// </summary>
        public void Merge(LocalCamera camera)
        {
            // A camera with a null ParentCameraId, or one belonging to another parent, is rejected
            // with an exception before anything changes.
            if (camera.ParentCameraId != Id)
                throw new ArgumentOutOfRangeException("Camera must be dependent");

            // Union keeps this camera's items first, appends the dependent's items in order and
            // drops duplicates by the element type's equality; every collection on both sides must
            // be non-null. Example: Profiles P1,P2 merged with P3 gives P1,P2,P3. Each property is
            // replaced by a new List, and merged items keep their own CameraId values.
            VideoSources = VideoSources.Union(camera.VideoSources).ToList();
            VideoSourceConfigs = VideoSourceConfigs.Union(camera.VideoSourceConfigs).ToList();
            VideoEncoderConfigs = VideoEncoderConfigs.Union(camera.VideoEncoderConfigs).ToList();
            AudioEncoderConfigs = AudioEncoderConfigs.Union(camera.AudioEncoderConfigs).ToList();
            Profiles = Profiles.Union(camera.Profiles).ToList();
            Analytics = Analytics.Union(camera.Analytics).ToList();
        }
    }
}
