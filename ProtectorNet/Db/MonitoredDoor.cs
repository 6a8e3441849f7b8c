/*
 * Models a door watched by a sensor wired to a panel input: it extends DoorBase with the required
 * input that the sensor sits on. Both constructors end by calling SetDefaults, which passes the
 * whole object to DefaultsModelManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Lang;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Derives from DoorBase, which is the type MapObject.Door refers to, so map objects of type
    /// Door and MonitoredDoor both reach their door through DoorId.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MonitoredDoor : DoorBase, ISupportDefaultValues
    {
        #region Misc properties (navigational, references)

        /// <summary>
        ///     Gets the <see cref="PanelInputConfiguration" /> where the sensor of this door resides.
        /// </summary>
        /// <value>
        ///     The <see cref="PanelInputConfiguration" /> of the sensor.
        /// </value>
        [Bindable(false)]
        [PanelChangeTracker.IgnorePanelChange]
        public virtual PanelInputConfiguration Input { get; set; }

        /// <summary>
        ///     Gets or sets the id of the <see cref="PanelInputConfiguration" /> associated with this door.
        /// </summary>
        /// <value>
        ///     The <see cref="PanelInputConfiguration" /> of the sensor.
        /// </value>
        [Required(ErrorMessageResourceName = "AttributeRequired", ErrorMessageResourceType = typeof(Validation))]
        [DisplayName("Input")]
        [ForeignKey("Input")]
        [DataMember]
        [Bindable(false)]
        [PanelChangeTracker.IgnorePanelChange]
        [ModelBinder.SupportsModelBinding]
        public Int32? InputId { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitoredDoor" /> class.
        /// </summary>
        public MonitoredDoor()
        {
            // Doors built with this constructor start with an empty, non-null camera association
            // list.
            Associations = new List<CameraAssociation>();

            SetDefaults();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="MonitoredDoor" /> class.
        /// </summary>
        /// <param name="customer">The customer.</param>
        /// <param name="panel">The controlling panel.</param>
        /// <param name="input">The input where the sensor is wires.</param>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        public MonitoredDoor(Customer customer, IOPanel panel, PanelInputConfiguration input, String name, String description) : base(
            customer, name, description)
        {
            // Only the Input navigation is assigned here. InputId is not set by this code; Entity
            // Framework fills it from Input when it fixes up the relationship, for example when
            // the door is added to a context.
            Input = input;
            ParentPanel = panel;

            // SetDefaults runs after the assignments above, so nothing later in the constructor
            // overwrites what it sets.
            SetDefaults();
        }

        #endregion

        #region ISupportDefaultValues implementation

        /// <inheritdoc />
        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }

        #endregion
    }
}
