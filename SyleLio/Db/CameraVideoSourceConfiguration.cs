/*
 * Describes one video source configuration of a camera: a crop window given by X, Y, Width and
 * Height, plus rotation, tied to a CameraVideoSource and LocalCamera and used by any number of
 * CameraProfile rows. Update copies only the geometry, rotation and LastUpdated from another
 * instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ProtectorNet.CommonActors;
using ProtectorNet.Db.VMS;
using ProtectorNet.ModelBinder;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace ProtectorNet.Db
{
    [DataContract]
    public class CameraVideoSourceConfiguration : IActor
    {
        [DataMember]
        [Key]
        public int Id { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string Name { get; set; }

        [DataMember]
        public string Token { get; set; }

        [DataMember]
        public string SourceToken { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public DateTime LastUpdated { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int X { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int Y { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int Width { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int Height { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public CameraRotateMode RotateMode { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int RotateDegrees { get; set; }

        /// <summary>
        /// Held as an opaque string; nothing here parses or validates it.
        /// </summary>
        [DataMember]
        public string VideoSourceConfigOptions { get; set; }

        [DataMember]
        [ForeignKey("VideoSource")]
        public int VideoSourceId { get; set; }

        [IgnoreDataMember]
        public virtual CameraVideoSource VideoSource { get; set; }

        /// <summary>
        /// Present for DataContract serialization but skipped by Newtonsoft JSON output.
        /// </summary>
        [DataMember]
        [JsonIgnore]
        public int CameraId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual LocalCamera Camera { get; set; }

        /// <summary>
        /// Profiles whose VideoSourceConfigurationId points at this row; hidden from both
        /// serializers.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<CameraProfile> Profiles { get; set; }

        /// <summary>
        /// Name, Token, SourceToken, VideoSourceConfigOptions and all keys keep their current
        /// values, so a source reassignment must be done separately.
        /// </summary>
        public void Update(CameraVideoSourceConfiguration videoSourceConfig)
        {
            X = videoSourceConfig.X;
            Y = videoSourceConfig.Y;
            Width = videoSourceConfig.Width;
            Height = videoSourceConfig.Height;
            RotateMode = videoSourceConfig.RotateMode; 
            RotateDegrees = videoSourceConfig.RotateDegrees;
            LastUpdated = videoSourceConfig.LastUpdated;
        }
    }
}
