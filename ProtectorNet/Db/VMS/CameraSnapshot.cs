/*
 * Records a captured snapshot's size, capture time and optional expiry, links it through nullable
 * keys to a camera or an intercom, and lists the objects detected in it. Each metadata entry
 * carries a type, a label, a confidence and a box given by left, top, width and height, and points
 * back to its snapshot through a nullable key.
 */
namespace ProtectorNet.Db.VMS
{
    using ProtectorNet.Db.Intercoms;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    public class CameraSnapshot
    {
        public int Id { get; set; }

        public int Size { get; set; }

        public DateTime Time { get; set; }

        /// <summary>
        /// A null value leaves the expiry unset.
        /// </summary>
        public DateTime? ExpiresOn { get; set; }

        public Guid? NotificationId { get; set; }

        public int? CameraId { get; set; }

        public virtual Camera Camera { get; set; }

        /// <summary>
        /// Unlike CameraId and IntercomId, this key has no navigation property.
        /// </summary>
        public int? CameraProfileId { get; set; }

        public int? IntercomId { get; set; }

        public virtual Intercom Intercom { get; set; }

        public List<CameraSnapshotMetadata> Metadata { get; set; }
    }

    [DataContract]
    public class CameraSnapshotMetadata
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public CameraMetadataType Type { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public double Left { get; set; }

        [DataMember]
        public double Top { get; set; }

        [DataMember]
        public double Width { get; set; }

        [DataMember]
        public double Height { get; set; }

        [DataMember]
        public double Confidence { get; set; }

        [DataMember]
        public int? SnapshotId { get; set; }

        [IgnoreDataMember]
        public virtual CameraSnapshot Snapshot { get; set; }
    }
}
