/*
 * Stores one audio encoder configuration read from a camera (codec, bitrate and sample rate) and
 * ties it to its camera and the profiles that use it. The camera key and both navigation
 * properties are hidden from JSON output, and the navigations are also kept out of data-contract
 * serialization.
 */
namespace ProtectorNet.Db.VMS
{
    using ProtectorNet.CommonActors;
    using ProtectorNet.ModelBinder;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    public class CameraAudioEncoderConfiguration : IActor
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string Name { get; set; }

        [DataMember]
        public string Token { get; set; }

        [DataMember]
        public string AudioEncoderConfigOptions { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string Codec { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int Bitrate { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public int SampleRate { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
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

        /// <summary>
        /// Overwrites only the properties marked for model binding plus LastUpdated. Id, Token,
        /// CreatedOn, CameraId and AudioEncoderConfigOptions keep their stored values.
        /// </summary>
        public void Update(CameraAudioEncoderConfiguration audioEncoderCfg)
        {
            this.Name = audioEncoderCfg.Name;
            this.SampleRate = audioEncoderCfg.SampleRate;
            this.Bitrate = audioEncoderCfg.Bitrate;
            this.Codec = audioEncoderCfg.Codec;
            this.LastUpdated = audioEncoderCfg.LastUpdated;
        }
    }
}
