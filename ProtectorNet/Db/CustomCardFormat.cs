/*
 * CustomCardFormat describes a card bit layout: the total bit count, and the start and length of
 * the site code and card number fields within the stream, or a fixed site code when the site code
 * has no field of its own. A format is attached to a site or to a panel. GetPartitionId finds its
 * partition the same way CardMapping does: through the site if SiteId is set, otherwise through
 * the panel. The class only holds these positions and does no bit extraction itself.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

using Microsoft.EntityFrameworkCore;

using ProtectorNet.PanelChangeTracker;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Custom card format describing where the site code and card number sit in the card bit stream
    /// </summary>
    [DataContract]
    public class CustomCardFormat : IAffectPanelChanges, IBelongToAPartitionIndirectly
    {
        /// <summary>
        /// Primary Key
        /// </summary>
        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Number of Bits in the card
        /// </summary>
        [DataMember]
        public int NumOfBits { get; set; }

        /// <summary>
        /// Fixed site code - Send for for this format (or 0)
        /// </summary>
        [DataMember]
        public int FixedSiteCode { get; set; }

        /// <summary>
        /// Start position of the Site Code
        /// </summary>
        [DataMember]
        public int SiteCodeStart { get; set; }

        /// <summary>
        /// Length of the Site Code (0 for fixed site code)
        /// </summary>
        [DataMember]
        public int SiteCodeLength { get; set; }

        /// <summary>
        /// Start position of the Card Number in the bit stream
        /// </summary>
        [DataMember]
        public int CardNumberStart { get; set; }

        /// <summary>
        /// Length of the Card number in the bit stream
        /// </summary>
        [DataMember]
        public int CardNumberLength { get; set; }

        /// <summary>
        /// Foreign key for the site that this format applies for
        /// </summary>
        [DataMember]
        [ForeignKey("Site")]
        public int? SiteId { get; set; }

        /// <summary>
        /// Site that this credential applies for (optional)
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Site Site { get; set; }

        /// <summary>
        /// Foreign key for the panel that this format applies for
        /// </summary>
        [DataMember]
        [ForeignKey("Panel")]
        public int? PanelId { get; set; }

        /// <summary>
        /// Panel that this credential applies for (optional)
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual HardwarePanel Panel { get; set; }

        /// <inheritdoc />
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.Both;

        /// <inheritdoc />
        public async Task<int> GetPartitionId(MainDatabaseContext db)
        {
            // The site wins over the panel when both keys are set, so the panel is then never
            // queried.
            if (SiteId != null)
                return await db.Sites.Where(e => e.Id == SiteId).Select(e => e.PartitionId).FirstOrDefaultAsync();
            // Returns 0 when no panel row matches, which covers a format with neither SiteId nor
            // PanelId set.
            return await db.Panels.Where(a => a.Id == PanelId).Select(a => a.PartitionId).FirstOrDefaultAsync();
        }
    }
}
