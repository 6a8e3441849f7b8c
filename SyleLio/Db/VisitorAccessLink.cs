/*
 * Stores a visitor link tied to one mobile credential and one reader, with optional start and
 * expiry times, a use count and a Guid identifier.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProtectorNet.Db
{
    public class VisitorAccessLink
    {
        [Key]
        public int Id { get; set; }
        public DateTime? StartedOn { get; set; }
        public DateTime? ExpiresOn { get; set; }
        public int NumOfUses { get; set; }
        public Guid Identifier { get; set; }


        [ForeignKey("MobileCredential")]
        public int MobileCredentialId { get; set; }
        public virtual MobileCredential MobileCredential { get; set; }
        /// <summary>
        /// There is no ForeignKey attribute here, so EF Core's naming convention pairs ReaderId
        /// with the Reader navigation.
        /// </summary>
        public int ReaderId { get; set; }
        public virtual Reader Reader { get; set; }

    }
}
