/*
 * Stores one video encoder configuration read from a camera: codec and profile, resolution,
 * quality, frame-rate, GOV-length and bitrate limits, plus a raw options string. It links to its
 * camera and to the profiles that use it, and those navigations and the camera key are hidden from
 * JSON. Update copies a newly read configuration into the stored row in place.
 */
namespace ProtectorNet.Db.VMS
{
    using ProtectorNet.CommonActors;
    using ProtectorNet.ModelBinder;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    public class CameraVideoEncoderConfiguration : IActor
    {
        public int Id { get; set; }

        [SupportsModelBinding]
        public string Name { get; set; }

        public string Token { get; set; }

        /// <summary>
        /// Options string copied verbatim on Update and not parsed here.
        /// </summary>
        public string VideoEncoderOptions { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime LastUpdated { get; set; }

        [DataMember]
        [JsonIgnore]
        public int CameraId { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual LocalCamera Camera { get; set; }

        [IgnoreDataMember]
        [JsonIgnore]
        public virtual List<CameraProfile> Profiles { get; set; }

        [SupportsModelBinding]
        public string Codec { get; set; }

        [SupportsModelBinding]
        public string Profile { get; set; }

        /// <summary>
        /// Width and height are independent integers, and nothing here checks that they are
        /// positive or form a supported pair.
        /// </summary>
        [SupportsModelBinding]
        public int ResolutionWidth { get; set; }

        [SupportsModelBinding]
        public int ResolutionHeight { get; set; }

        [SupportsModelBinding]
        public float Quality { get; set; }

        [SupportsModelBinding]
        public bool GuaranteedFrameRate { get; set; }

        [SupportsModelBinding]
        public bool ConstantBitRate { get; set; }

        [SupportsModelBinding]
        public int FrameRateLimit { get; set; }

        [SupportsModelBinding]
        public int GovLength { get; set; }

        [SupportsModelBinding]
        public int BitrateLimit { get; set; }

        /// <summary>
        /// Copies every setting marked for model binding plus VideoEncoderOptions and LastUpdated.
        /// Id, Token, CreatedOn and CameraId are left unchanged, so the row keeps its identity and
        /// its camera link.
        /// </summary>
        public void Update(CameraVideoEncoderConfiguration videoEncoderCfg)
        {
            this.Name = videoEncoderCfg.Name;
            this.VideoEncoderOptions = videoEncoderCfg.VideoEncoderOptions;
            this.Codec = videoEncoderCfg.Codec;
            this.Profile = videoEncoderCfg.Profile;
            this.ResolutionWidth = videoEncoderCfg.ResolutionWidth;
            this.ResolutionHeight = videoEncoderCfg.ResolutionHeight;
            this.Quality = videoEncoderCfg.Quality;
            this.GuaranteedFrameRate = videoEncoderCfg.GuaranteedFrameRate;
            this.ConstantBitRate = videoEncoderCfg.ConstantBitRate;
            this.FrameRateLimit = videoEncoderCfg.FrameRateLimit;
            this.GovLength = videoEncoderCfg.GovLength;
            this.BitrateLimit = videoEncoderCfg.BitrateLimit;
            this.LastUpdated = videoEncoderCfg.LastUpdated;
        }
    }
}
