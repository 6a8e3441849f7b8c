/*
 * Records a recording server that reported its address, public key, version and camera count, with
 * an out-of-date flag and an optional ExistingId. No navigation or foreign key attribute links it
 * to other entities.
 */
using System;

namespace ProtectorNet.Db
{
    public class UnknownRecordingServer
    {
        public int Id { get; set; }

        public string IpAddress { get; set; }

        public string PublicKey { get; set; }

        public string Version { get; set; }

        public bool OutOfDate { get; set; }

        public int CameraCount { get; set; }

        /// <summary>
        /// Nullable, so a row can exist without it; nothing here ties it to another table.
        /// </summary>
        public int? ExistingId { get; set; }

        /// <summary>
        /// Time the db object is created.
        /// </summary>
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Timestamp of last update
        /// </summary>
        public DateTime LastUpdated { get; set; }
    }
}
