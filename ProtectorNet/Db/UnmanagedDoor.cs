/*
 * A door record placed on an IOPanel at a given index. Both constructors finish by calling
 * SetDefaults, which passes the object to DefaultsModelManager.SetToDefaults.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Utilities;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Non-managed door entity.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class UnmanagedDoor : DoorBase, ISupportDefaultValues
    {
        public UnmanagedDoor()
        {
            // Associations is set before SetDefaults, so the list already exists when
            // SetToDefaults receives the object.
            Associations = new List<CameraAssociation>();
            SetDefaults();
        }

        public UnmanagedDoor(Customer customer, IOPanel parentPanel, string name, string description, int indexOnPanel) : base(customer, name, description)
        {
            ParentPanel = parentPanel;
            IndexOnPanel = indexOnPanel;
            SetDefaults();
        }

        #region ISupportDefaultValues Implementation

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }

        #endregion
    }
}
