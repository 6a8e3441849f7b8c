using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.ModelBinder;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Gateway stored as a hardware panel; the lock-side settings have DefaultValue attributes
    /// applied through SetDefaults.
    /// </summary>
    [DataContract]
    public class SchlageGateway : HardwarePanel
    {

        //serial number from device list
        [DataMember]
        public string DeviceReference { get; set; }

        //shortened serial number displayed on gateway, 2EE5-601.  will only be displayed if that is the given serial number from the api
        [DataMember]
        public string SerialNumberShort { get; set; }

        //16 character serial number
        [DataMember]
        public string SerialNumberLong { get; set; }

        [DataMember]
        public string SiteReference { get; set; }

        [DataMember]
        public string EngageTimestamp { get; set; }

        //list of shared locks for that gateway
        [DataMember]
        public List<SchlageLock> LinkedLocks { get; set; }

        //easy reference of how to display device
        [DefaultValue("strm")]
        [DataMember]
        public string EdgeDeviceType { get; set; }

        /// <summary>
        /// Default delays are relock 3, door prop 10 and ADA 10 when no other value is set.
        /// </summary>
        [DefaultValue(3)]
        [DataMember]
        public int RelockDelay { get; set; }

        [DefaultValue(10)]
        [DataMember]
        public int DoorPropDelay { get; set; }

        [DefaultValue(10)]
        [DataMember]
        public int ADADelay { get; set; }

        //Gateway reports the door state to the Access Control System
        [DefaultValue(true)]
        [DataMember]
        public bool DPSAuditEnable { get; set; }

        /// <summary>
        /// Sealed so the base constructor and this class always apply the same defaults from the
        /// DefaultValue attributes.
        /// </summary>
        public sealed override void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }

        /// <summary>
        /// SetDefaults runs first, and the lists are created afterwards so they start empty and not
        /// null.
        /// </summary>
        public SchlageGateway()
        {
            SetDefaults();

            InputConfigurationItems = new List<PanelInputConfiguration>();
            RelayConfigurationItems = new List<PanelRelayConfiguration>();
        }
    }
}
