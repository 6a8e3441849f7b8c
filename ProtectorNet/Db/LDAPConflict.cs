/*
 * Records one directory-sync conflict for a user, tagged with its conflict kind and with optional
 * reader, floor and card details, any of which a given conflict may leave null.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace ProtectorNet.Db {
    [DataContract]
    public class LDAPConflict
    {
        [System.ComponentModel.DataAnnotations.Key]
        public long Id { get; set; }

        public LDAPConflictType ConflictType { get; set; }

        [System.ComponentModel.DisplayName("User")]
        [DataMember]
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("User")]
        public int UserId { get; set; }

        /// <summary>
        /// Navigation loaded through UserId and kept out of both serializers.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual User User { get; set; }

        public int? ReaderId { get; set; }

        public string ReaderName { get; set; }

        public int? FloorId { get; set; }

        public string FloorName { get; set; }

        public int? SiteCode { get; set; }

        public int? CardNumber { get; set; }
    }
}
