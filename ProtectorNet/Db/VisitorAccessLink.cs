/*
 * Records a visitor link tying one mobile credential to one reader, with an optional start and
 * expiry time, a use count, a Guid identifier and a disabled flag.
 */
using System;
using System.ComponentModel;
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
        public DateTime? CreatedOn { get; set; }
        [DefaultValue(false)]
        public bool Disabled { get; set; }


        [ForeignKey("MobileCredential")]
        public int MobileCredentialId { get; set; }

        public virtual MobileCredential MobileCredential { get; set; }


        /// <summary>
        /// Mapped as the Reader foreign key by EF Core naming convention.
        /// </summary>
        public int ReaderId { get; set; }
        public virtual Reader Reader { get; set; }
    }
}
