/*
 * Describes a location where recordings are kept on a recording server: path, storage type,
 * reserved space, maximum age and disabled state. It is soft-deletable: deletion is recorded by
 * setting DeletedOn instead of removing the row, and Deleted reports that state without being
 * stored.
 */
namespace ProtectorNet.Db.VMS
{
    using ProtectorNet.CommonActors;
    using ProtectorNet.ModelBinder;
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Runtime.Serialization;

    [DataContract]
    public class RecordingStorage : IActor, ISoftDeletable
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public string Name { get; set; }

        [Required]
        [DataMember]
        public string Path { get; set; }

        [Required]
        [DataMember]
        public RecordingStorageType Type { get; set; }

        [DataMember]
        [SupportsModelBinding]
        public long ReservedSpace { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        [DataMember]
        public DateTime LastUpdated { get; set; }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        [DataMember]
        public bool Disabled { get; set; }

        /// <summary>
        /// DefaultValue only annotates the property; the zero comes from uint's own default.
        /// </summary>
        [DataMember]
        [SupportsModelBinding]
        [DefaultValue(0)]
        public uint MaxAge { get; set; }

        /// <summary>
        /// Computed from DeletedOn alone, so any timestamp, even a future one, counts as deleted.
        /// </summary>
        [NotMapped]
        public bool Deleted
        {
            get
            {
                if (DeletedOn == null)
                    return false;
                
                return true;
            }
        }

        [DataMember]
        [Required]
        [ForeignKey("RecordingServer")]
        public int RecordingServerId { get; set; }

        public virtual RecordingServer RecordingServer { get; set; }
    }
}
