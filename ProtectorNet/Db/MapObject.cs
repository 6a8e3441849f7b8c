/*
 * Places one device or area on a map at X, Y and Z, and records what it stands for as a
 * MapObjectType plus nullable foreign keys, one per kind of thing that can be placed. Type decides
 * which of those keys is meant, and DeviceId reads that one key back, so Type and the matching key
 * have to be set together. MapId is required and ties the object to its Map, whose Objects
 * collection is the inverse side of the same relationship. The Door navigation is typed DoorBase,
 * so plain doors and monitored doors share one key. Data is a free-form string serialized with the
 * object and not interpreted here.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.Db.Intercoms;
using ProtectorNet.Lang;

namespace ProtectorNet.Db
{

    /// <summary>
    ///     database class that represents an object on the map.
    /// </summary>
    [DataContract]
    public class MapObject : IActor
    {
        #region misc properties (reified, concrete)

        /// <inheritdoc />
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ModelBinder.SupportsModelBinding]
        public Int32 X { get; set; }

        /// <inheritdoc />
        [DataMember]
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [ModelBinder.SupportsModelBinding]
        public Int32 Y { get; set; }

        /// <inheritdoc />
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public Int32 Z { get; set; }

        /// <inheritdoc />
        [DataMember]
        public MapObjectType Type { get; set; }

        /// <inheritdoc />
        [DataMember]
        [ModelBinder.SupportsModelBinding]
        public String Data { get; set; }

        /// <inheritdoc />
        public Int32 DeviceId
        {
            // DeviceId is computed and not stored: it returns the id held in whichever foreign key
            // Type selects, ignoring the others. For example, with Type Camera, CameraId 12 and
            // DoorId 5, the result is 12. Having no setter, it is never written back, so changing
            // the device means changing Type and the matching key.
            get
            {
                // Every case reads .Value on its nullable key, so when the key matching Type is
                // null the getter throws InvalidOperationException instead of returning. For
                // example, Type Area with AreaId null throws, even if CameraId holds a value.
                switch (Type)
                {
                    // Door and MonitoredDoor both read DoorId, because the Door navigation is
                    // typed DoorBase, the base class of MonitoredDoor. One key and one
                    // relationship therefore serve both kinds of door, and only Type tells them
                    // apart.
                    case MapObjectType.Door:
                        return DoorId.Value;
                    case MapObjectType.MonitoredDoor:
                        return DoorId.Value;
                    case MapObjectType.Floor:
                        return FloorId.Value;
                    case MapObjectType.Camera:
                        return CameraId.Value;
                    case MapObjectType.Input:
                        return InputId.Value;
                    case MapObjectType.Output:
                        return OutputId.Value;
                    case MapObjectType.Area:
                        return AreaId.Value;
                    case MapObjectType.Intercom:
                        return IntercomId.Value;
                }

                // Reached only when Type matches none of the cases above. No key is consulted, and
                // 0 is returned, which callers cannot tell apart from a real id of 0 except by
                // checking Type.
                return 0;
            }
        }

        /// <inheritdoc />
        [Key]
        public Int32 Id { get; set; }

        /// <inheritdoc />

        [IgnoreDataMember]
        [JsonIgnore]
        public String Name
        {
            // Name always returns an empty string and is excluded from both DataContract and Json
            // serialization, so it never appears in serialized output and never reaches the
            // database.
            get { return ""; }
        }

        #endregion

        #region Map Related Properties (Reference, Navigational)

        /// <summary>
        ///     Gets or sets the Id of the <see cref="Map" /> this object is located on.
        /// </summary>
        /// <value>
        ///     The map Id.
        /// </value>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DataMember]
        [ForeignKey("Map")]
        public Int32 MapId { get; set; }

        /// <summary>
        ///     gets the map this object is located on.
        /// </summary>
        public virtual Map Map { get; set; }

        #endregion

        #region Door Related Properties (Reference, Concrete)

        /// <summary>
        ///     gets or sets the Id of the <see cref="MonitoredDoor" /> is this <see cref="MapObject" /> represents one.
        /// </summary>
        [DataMember]
        [ForeignKey("Door")]
        public Int32? DoorId { get; set; }

        /// <summary>
        ///     gets the concrete door related to this <see cref="MapObject" />, if and only if <see cref="Type" /> is a
        ///     <see cref="MapObjectType.Door" />.
        /// </summary>
        public virtual DoorBase Door { get; set; }

        #endregion

        #region Floor Related Properties (Reference, Concrete)

        /// <summary>
        ///     gets or sets the Id of the <see cref="Floor" /> is this <see cref="MapObject" /> represents one.
        /// </summary>
        [DataMember]
        [ForeignKey("Floor")]
        public Int32? FloorId { get; set; }

        /// <summary>
        ///     gets the concrete floor related to this <see cref="MapObject" />, if and only if <see cref="Type" /> is a
        ///     <see cref="MapObjectType.Floor" />.
        /// </summary>
        public virtual Floor Floor { get; set; }

        #endregion

        #region Camera related properties (reference, concrete)

        /// <summary>
        ///     gets or sets the Id of the <see cref="Camera" /> is this <see cref="MapObject" /> represents one.
        /// </summary>
        [DataMember]
        [ForeignKey("Camera")]
        public Int32? CameraId { get; set; }

        /// <summary>
        ///     gets the concrete camera related to this <see cref="MapObject" />, if and only if <see cref="Type" /> is a
        ///     <see cref="MapObjectType.Camera" />.
        /// </summary>
        public virtual Camera Camera { get; set; }

        #endregion

        #region Input related properties (reference, concrete)

        /// <summary>
        ///     gets or sets the Id of the <see cref="PanelInputConfiguration" /> is this <see cref="MapObject" /> represents
        ///     one.
        /// </summary>
        [DataMember]
        [ForeignKey("Input")]
        public Int32? InputId { get; set; }

        /// <summary>
        ///     gets the concrete input related to this <see cref="MapObject" />, if and only if <see cref="Type" /> is a
        ///     <see cref="MapObjectType.Input" />.
        /// </summary>
        public virtual PanelInputConfiguration Input { get; set; }

        #endregion

        #region Output related properties (reference, concrete)

        /// <summary>
        ///     gets or sets the Id of the <see cref="PanelRelayConfiguration" /> is this <see cref="MapObject" /> represents
        ///     one.
        /// </summary>
        [DataMember]
        [ForeignKey("Output")]
        public Int32? OutputId { get; set; }

        /// <summary>
        ///     gets the concrete output related to this <see cref="MapObject" />, if and only if <see cref="Type" /> is a
        ///     <see cref="MapObjectType.Output" />.
        /// </summary>
        public virtual PanelRelayConfiguration Output { get; set; }

        #endregion

        #region Area related properties (reference, concrete)

        /// <summary>
        ///     gets or sets the Id of the <see cref="Area" /> is this <see cref="MapObject" /> represents one.
        /// </summary>
        [DataMember]
        [ForeignKey("Area")]
        public Int32? AreaId { get; set; }

        /// <summary>
        ///     gets the concrete <see cref="Area" /> related to this <see cref="MapObject" />, if and only if
        ///     <see cref="Type" /> is a <see cref="MapObjectType.Area" />.
        /// </summary>
        public virtual Area Area { get; set; }

        #endregion
        #region Intercom related properties (reference, concrete)

        /// <summary>
        ///     gets or sets the Id of the <see cref="Intercom" /> is this <see cref="MapObject" /> represents one.
        /// </summary>
        [DataMember]
        [ForeignKey("Intercom")]
        public Int32? IntercomId { get; set; }

        /// <summary>
        ///     gets the concrete <see cref="Intercom" /> related to this <see cref="MapObject" />, if and only if
        ///     <see cref="Type" /> is a <see cref="MapObjectType.Intercom" />.
        /// </summary>
        public virtual Intercom Intercom { get; set; }

        #endregion
    }
}
