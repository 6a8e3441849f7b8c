/*
 * Describes a numbered area within a site that anti-passback user positions can be linked to,
 * owned by a partition and soft-deleted through a timestamp. Validate adds no checks, so input
 * rules come only from the attributes: Name is required and character-restricted, and AreaNumber
 * must lie in 0–254. AffectsChanges reports Panel and Related, while name, description and the
 * derived Deleted flag are marked IgnorePanelChange. Both constructors create an empty
 * APBUserPositions list. Neither sets SiteId or PartitionId, so the caller must assign both before
 * the entity validates.
 */
#nullable enable 

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using CommonValidators;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using ProtectorNet.PanelChangeTracker;

namespace ProtectorNet.Db
{
    [DataContract]
    public class Area : IValidatableObject, ISoftDeletable, IActor, IBelongToAPartition, IAffectPanelChanges
    {
        /// <summary>
        /// Always returns an empty list, so the data annotations on the properties are the only
        /// validation this entity gets.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            /*
             *  Purpose : Validate fields for given Model/Entity
             *  Context : This is called when a user is adding or editing an instance of the model or entity that implements IValidatableObject
             */

            var results = new List<ValidationResult>();

            // Return results
            return results;
        }

        #region Control Properties

        /// <summary>
        /// Computed on every read and neither stored nor serialized; the two flags are OR-ed into
        /// one value.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [NotMapped]
        public PanelChangeAffectsMethod AffectsChanges => PanelChangeAffectsMethod.Panel | PanelChangeAffectsMethod.Related;

        #endregion
        
        #region Database Fields

        [DataMember]
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// The blocked set includes the comma, so "Lobby, East" is rejected while "Lobby East"
        /// passes.
        /// </summary>
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',')]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string Name { get; set; } = null!;
        
        /// <summary>
        /// Same blocked set as Name minus the comma, so commas are allowed here, and a null
        /// description is accepted.
        /// </summary>
        [DataMember]
        [MayNotContainValidator('?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~')]
        [SupportsModelBinding]
        [IgnorePanelChange]
        public string? Description { get; set; }

        /// <summary>
        /// Range is inclusive: 0 and 254 pass, 255 fails. Required on a non-nullable int never
        /// fails, so only the range check can reject the value.
        /// </summary>
        [DataMember]
        [Range(0, 254)]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        public int AreaNumber { get; set; }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// True exactly when DeletedOn holds a timestamp; soft deletion is done by setting
        /// DeletedOn, since this property has no setter and is not bindable.
        /// </summary>
        [NotMapped]
        [Bindable(false)]
        [IgnorePanelChange]
        public bool Deleted
        {
            get
            {
                return DeletedOn.HasValue ? true : false;
            }
        }

        // A/P/B - User Positions that are LOCALLY (inside of site) linked to this Area if you set up
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual ICollection<APBUserPosition>? APBUserPositions { get; set; }

        // A/P/B - Link this Area to a specifc Site
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ForeignKey("Site")]
        public int SiteId { get; set; }
        /// <summary>
        /// Excluded from both serializers, so serialized output carries only SiteId and not the
        /// related Site.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Site Site { get; set; } = null!;

        // This is sometimes needed for places that need the Partition of a parent element (e.g. DoorFaces)
        [IgnoreDataMember]
        [JsonIgnore]
        public virtual Partition Partition { get; set; } = null!;

        // Link this element to its Partition
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Partition")]
        [ForeignKey("Partition")]
        [DataMember]
        public int PartitionId { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Name is left null for model binding or EF Core to fill.
        /// </summary>
        public Area()
        {
            // Assign defaults
            APBUserPositions = new List<APBUserPosition>();
        }

        /// <summary>
        /// Area number range and name characters are not checked here; they apply only when
        /// validation runs.
        /// </summary>
        public Area(string name, int areaNumber, string? description = null)
        {
            // Assign defaults
            Name = name;
            AreaNumber = areaNumber;
            Description = description;
            APBUserPositions = new List<APBUserPosition>();
        }

        #endregion
    }
}
