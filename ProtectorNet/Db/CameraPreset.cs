/*
 * Records one named preset of a camera, with a SourceId, an optional camera profile and creation
 * and update times.
 */
using ProtectorNet.Cameras.Abstract;
using System;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class CameraPreset : ICameraPreset
    {
        /// <summary>
        /// Taken as the key by EF Core's Id naming convention, since no Key attribute is set.
        /// </summary>
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string SourceId { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int CameraId { get; set; }

        [IgnoreDataMember]
        public virtual Camera Camera { get; set; }
        /// <summary>
        /// Nullable, so a preset need not belong to a profile.
        /// </summary>
        [DataMember]
        public int? CameraProfileId { get; set; }
        [IgnoreDataMember]
        public virtual CameraProfile CameraProfile { get; set; }
        [DataMember]
        public DateTime CreatedOn { get; set; }
        [DataMember]
        public DateTime LastUpdated { get; set; }
    }
}
