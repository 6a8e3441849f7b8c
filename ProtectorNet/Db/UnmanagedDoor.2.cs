using Newtonsoft.Json;
using ProtectorNet.CommonActors;
using ProtectorNet.PanelChangeTracker;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary> Shows which HardwarePanel has a door connected and none managed </summary>
    [DataContract]
    [Serializable]
    public sealed class UnmanagedDoor : DoorBase, ISupportDefaultValues
    {
        /// <summary>
        /// Initializes an instance of <see cref="UnmanagedDoor" />.
        /// </summary>
        public UnmanagedDoor()
        {
            // This constructor starts Associations as an empty list; the other constructor does
            // not set it here.
            Associations = new List<CameraAssociation>();
            SetDefaults();
        }

        /// <summary>
        /// Initializes an instance of <see cref="UnmanagedDoor" />.
        /// </summary>
        public UnmanagedDoor(Customer customer, IOPanel parentPanel, string name, string description, int indexOnPanel) : base(customer, name, description)
        {
            ParentPanel = parentPanel;
            IndexOnPanel = indexOnPanel;
            // Defaults run last, after the parent panel and index are assigned, so any property
            // the defaults manager also sets ends up with its default, not the constructor
            // argument.
            SetDefaults();
        }

        #region ISupportDefaultValues
        /// <summary>
        /// Sets all properties to their default values.
        /// </summary>
        public void SetDefaults()
        {
            // Both constructors call this, so it runs for every new instance.
            DefaultsModelManager.SetToDefaults(this);
        }
        #endregion
    }
}
