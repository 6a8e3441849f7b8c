/*
 * Describes an analytics engine with a name, type and address, soft deleted through DeletedOn,
 * which the unmapped Deleted flag reads.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Db.VMS
{
    /// <summary>
    /// Represents a camera analytics definition as reported by the camera
    /// </summary>
    public class AnalyticsEngine : CommonActors.IActor, CommonActors.ISoftDeletable
    {
        /// <summary>
        /// Db object Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Name of the AnalyticsEngine
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Defines the engine type
        /// </summary>
        public AnalyticsEngineType Type { get; set; }

        /// <summary>
        /// Plain string with no format or length rule applied.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Timestamp of deletetion for soft deletes
        /// </summary>
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Indicates that item was soft deleted.
        /// </summary>
        [NotMapped]
        public bool Deleted => DeletedOn.HasValue;

    }
}
