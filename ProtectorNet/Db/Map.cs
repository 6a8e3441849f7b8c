/*
 * Stores one map as an Entity Framework entity with its name, description, size, partition and
 * optional site, plus six nullable foreign keys that link it to neighbouring maps north, east,
 * south, west, above and below. These keys turn the maps into a graph whose edges are plain ids.
 * Each neighbour key is paired through ForeignKey with a self-referencing navigation that is left
 * out of DataContract and Json serialization, so a serialized map carries only the ids and never
 * walks the graph. Nothing here makes the links reciprocal: setting A's EastMapId to B leaves B's
 * WestMapId as it was. Name must be 2 to 100 characters and, unlike Description, may not contain a
 * comma. TimeStamp is a row version that Entity Framework checks on update, so saving a map that
 * changed since it was loaded fails with DbUpdateConcurrencyException.
 */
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

namespace ProtectorNet.Db
{
    /// <summary>
    /// Represents a system map, multiple maps can be pieced together as a graph to 
    /// define the places located under supervision.
    /// </summary>
    [DataContract]
    public class Map : IActor, IAmVersioned, ISoftDeletable, IBelongToAPartition
    {        
        /// <inheritdoc />
        [DataMember]
        [CommonValidators.MayNotContainValidator(new[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~'})]
        [ModelBinder.SupportsModelBinding]
        public String Description { get; set; }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public Int32 Width { get; set; }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public Int32 Height { get; set; }

        /// <summary>
        /// Gets or sets the Id of the <see cref="Map"/>.
        /// </summary>
        /// <value>
        /// The Id.
        /// </value>
        [DataMember]
        [Key]
        public Int32 Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [StringLength(100, MinimumLength = 2, ErrorMessageResourceName = "AttributeStringLength", ErrorMessageResourceType = typeof(Validation))]
        [CommonValidators.MayNotContainValidator(new char[] { '?', '#', '$', '%', '^', '&', '*', '@', '!', '<', '>', '+', '=', '\\', '/', ';', '"', '~', ',' })]
        [ModelBinder.SupportsModelBinding]
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>
        /// The timestamp.
        /// </value>
        [ConcurrencyCheck]
        [Timestamp]
        public Byte[] TimeStamp { get; set; }

        /// <inheritdoc />
        [NotMapped]
        [System.ComponentModel.Bindable(false)]
        public Boolean Deleted
        {
            // Deleted has no column of its own and no setter: a map counts as deleted exactly when
            // DeletedOn holds a value. To delete or restore a map, set or clear DeletedOn; the row
            // stays in the table either way. Code that lists maps has to test Deleted or DeletedOn
            // itself, because the row is still returned by plain queries.
            get { return DeletedOn.HasValue; }
        }

        /// <inheritdoc />
        [DataMember]
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Gets or sets the Id of the <see cref="Partition"/> associated with the <see cref="Map"/>.
        /// </summary>
        /// <value>
        /// The partition Id.
        /// </value>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [System.ComponentModel.Bindable(false)]
        [ForeignKey("Partition")]
        public Int32 PartitionId { get; set; }

        /// <summary>
        /// gets or sets the host partition for this partitioned entity.
        /// </summary>
        [System.ComponentModel.Bindable(false)]
        [DataMember]
        public Partition Partition { get; set; }

        /// <summary>
        /// SiteId is nullable, so a map need not belong to any site. It has no ForeignKey
        /// attribute; Entity Framework pairs it with the Site navigation below by its name,
        /// following the usual Id-suffix convention, while PartitionId is paired explicitly.
        /// </summary>
        [System.ComponentModel.Bindable(false)]
        [DataMember]
        public int? SiteId { get; set; }

        /// <summary>
        /// Unlike the six neighbour navigations, Site and Partition carry DataMember and no
        /// JsonIgnore. When they are loaded, their whole objects are written out with the map
        /// rather than just their ids. When they are not loaded they serialize as null, even though
        /// SiteId or PartitionId may hold a value.
        /// </summary>
        [System.ComponentModel.Bindable(false)]
        [DataMember]
        public Site Site { get; set; }


        /// <summary>
        /// Gets the Id of this map's north neighbor (if any).
        /// </summary>
        [ModelBinder.SupportsModelBinding]
        [ForeignKey("NorthMap")]
        [DataMember]
        public Int32? NorthMapId { get; set; }

        /// <summary>
        /// Gets the instance of  this <see cref="Map"/> s northern neighbor (if any).
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [System.ComponentModel.Bindable(false)]
        public Map NorthMap { get; set; }

        /// <summary>
        /// Gets the Id of this map's eastern neighbor (if any).
        /// </summary>
        [ModelBinder.SupportsModelBinding]
        [ForeignKey("EastMap")]
        [DataMember]
        public Int32? EastMapId { get; set; }

        /// <summary>
        /// Gets the instance of  this <see cref="Map"/> s eastern neighbor (if any).
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [System.ComponentModel.Bindable(false)]
        public Map EastMap { get; set; }

        /// <summary>
        /// Gets the Id of this map's southern neighbor (if any).
        /// </summary>
        [ModelBinder.SupportsModelBinding]
        [ForeignKey("SouthMap")]
        [DataMember]
        public Int32? SouthMapId { get; set; }

        /// <summary>
        /// Gets the instance of  this <see cref="Map"/> s southern neighbor (if any).
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [System.ComponentModel.Bindable(false)]
        public Map SouthMap { get; set; }

        /// <summary>
        /// Gets the Id of this map's western neighbor (if any).
        /// </summary>
        [ModelBinder.SupportsModelBinding]
        [ForeignKey("WestMap")]
        [DataMember]
        public Int32? WestMapId { get; set; }

        /// <summary>
        /// Gets the instance of  this <see cref="Map"/> s western neighbor (if any).
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [System.ComponentModel.Bindable(false)]
        public Map WestMap { get; set; }

        /// <summary>
        /// Gets the Id of this map's top neighbor (if any).
        /// </summary>
        [ModelBinder.SupportsModelBinding]
        [ForeignKey("AboveMap")]
        [DataMember]
        public Int32? AboveMapId { get; set; }

        /// <summary>
        /// Gets the instance of this <see cref="Map"/> s top neighbor (if any).
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [System.ComponentModel.Bindable(false)]
        public Map AboveMap { get; set; }

        /// <summary>
        /// Gets the Id of this map's bottom neigbhbor (if any).
        /// </summary>
        [ModelBinder.SupportsModelBinding]
        [ForeignKey("BelowMap")]
        [DataMember]
        public Int32? BelowMapId { get; set; }

        /// <summary>
        /// Gets the instance of this <see cref="Map"/> s bottom neighbor (if any).
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [System.ComponentModel.Bindable(false)]
        public Map BelowMap { get; set; }
        
        /// <summary>
        /// Gets thi list of objects currently placed on this <see cref="Map"/>.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [System.ComponentModel.Bindable(false)]
        [InverseProperty("Map")]
        public virtual ICollection<MapObject> Objects { get; set; } = new List<MapObject>();
    }
}
