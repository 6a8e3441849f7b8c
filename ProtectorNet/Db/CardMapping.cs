/*
 * CardMapping is a stored rule that relates an incoming site code and card number to outgoing
 * values, scoped to a site or to an output panel. MappingFlag says whether the rule covers the
 * site code, the card number or both, and NumOfBits and SortOrder are stored alongside for the
 * code that evaluates the rules. GetPartitionId resolves the owning partition through the site
 * when SiteId is set, and otherwise through the panel. SiteCodeIn is a uint while SiteCodeOut is a
 * ushort, so outgoing site codes are limited to 0–65535.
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
    /// Mapping Between One Card Number and Another.
    /// Usually used in scenario where we receive a different card number from external system and we need to map that card number to one on the system
    /// </summary>
    [DataContract]
    public class CardMapping : IAffectPanelChanges, IBelongToAPartitionIndirectly
    {
        /// <summary>
        /// Primary Key
        /// </summary>
        [Key]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// flags indicating whether the mapping applies to site code or to card number or both
        /// </summary>
        [DataMember]
        [Required] public CardMappingFlag MappingFlag { get; set; }

        /// <summary>
        /// numbers of bits to extract from input card number
        /// </summary>
        [DataMember]
        public int NumOfBits { get; set; }

        /// <summary>
        /// numeric site code for incoming card
        /// </summary>
        [DataMember]
        public uint SiteCodeIn { get; set; }

        /// <summary>
        /// numeric site code for outgoing card
        /// </summary>
        [DataMember]
        public ushort SiteCodeOut { get; set; }

        /// <summary>
        /// numeric card number for incoming card
        /// </summary>
        [DataMember]
        public uint CardNumberIn { get; set; }

        /// <summary>
        /// numeric card number for outgoing card
        /// </summary>
        [DataMember]
        public uint CardNumberOut { get; set; }

        /// <summary>
        /// order in which this mapping should occur
        /// </summary>
        [DataMember]
        public int SortOrder { get; set; }

        /// <summary>
        /// foreign key for the remote site for this mapping
        /// </summary>
        [DataMember]
        [ForeignKey("Site")]
        public int? SiteId { get; set; }

        /// <summary>
        /// remote site for this mapping
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Site Site { get; set; }

        /// <summary>
        /// foreign key for the output panel for this mapping
        /// </summary>
        [DataMember]
        [ForeignKey("Panel")]
        public int? PanelId { get; set; }

        /// <summary>
        /// output sink for cards that match this mapping
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual HardwarePanel Panel { get; set; }

        /// <inheritdoc />
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.Both;

        /// <inheritdoc />
        public async Task<int> GetPartitionId(MainDatabaseContext db)
        {
            // SiteId takes precedence: when both SiteId and PanelId are set, the panel is never
            // consulted.
            if (SiteId != null)
                return await db.Sites.Where(e => e.Id == SiteId).Select(e => e.PartitionId).FirstOrDefaultAsync();
            // FirstOrDefaultAsync yields 0 when no panel row matches, including when PanelId is
            // null, so a mapping tied to neither a site nor a panel reports partition 0.
            return await db.Panels.Where(a => a.Id == PanelId).Select(a => a.PartitionId).FirstOrDefaultAsync();
        }
    }
}
