/*
 * Links one user to one partition through the User_Id and Partition_Id columns, and reports that
 * the link affects no panel changes.
 */
using ProtectorNet.PanelChangeTracker;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    [DataContract]
    public class UserPartitions : IAffectPanelChanges,IBelongToAPartition
    {

        [IgnoreDataMember]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.AffectsNothing;


        [DataMember]
        [Column("User_Id")]
        public int UserId { get; set; }
        [IgnoreDataMember]
        public virtual User User { get; set; }

        [DataMember]
        [Column("Partition_Id")]
        public int PartitionId { get; set; }
        /// <summary>
        /// The navigation objects are left out of serialization, so only the two ids are sent.
        /// </summary>
        [IgnoreDataMember]
        public virtual Partition Partition { get; set; }
        

    }
}
