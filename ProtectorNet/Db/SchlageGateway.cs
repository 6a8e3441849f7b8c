/*
 * Models a lock gateway as a HardwarePanel with reference, serial-number and timestamp fields and
 * the locks linked to it. Its edge settings are given initial values when an instance is
 * constructed.
 */
using ProtectorNet.CommonActors;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
  [DataContract]
  public class SchlageGateway : HardwarePanel
  {
    [DataMember]
    public string DeviceReference { get; set; }
    [DataMember]
    public string SerialNumberShort { get; set; }
    [DataMember]
    public string SerialNumberLong { get; set; }
    [DataMember]
    public string SiteReference { get; set; }
    [DataMember]
    public string EngageTimestamp { get; set; }
    
    [DataMember]
    public List<SchlageLock> LinkedLocks { get; set; }

    /// <summary>
    /// The DefaultValue attributes only record values. Initial values are applied by the
    /// constructor's SetDefaults call, which hands this object to
    /// DefaultsModelManager.SetToDefaults.
    /// </summary>
    [DefaultValue("strm")]
    [DataMember]
    public string EdgeDeviceType { get; set; }
    [DefaultValue(3)]
    [DataMember]
    public int RelockDelay { get; set; }
    [DefaultValue(10)]
    [DataMember]
    public int DoorPropDelay { get; set; }
    [DefaultValue(10)]
    [DataMember]
    public int ADADelay { get; set; }
    [DefaultValue(true)]
    [DataMember]
    public bool DPSAuditEnable { get; set; }

    /// <summary>
    /// Sealed, so classes derived from this one cannot change how defaults are applied.
    /// </summary>
    public sealed override void SetDefaults()
    {
      DefaultsModelManager.SetToDefaults<SchlageGateway>(this);
    }

    /// <summary>
    /// SetDefaults runs first, then both panel configuration lists are set to new empty lists. They
    /// are empty, not null, right after construction, while LinkedLocks stays null.
    /// </summary>
    public SchlageGateway()
    {
      SetDefaults();
      InputConfigurationItems = new List<PanelInputConfiguration>();
      RelayConfigurationItems = new List<PanelRelayConfiguration>();
    }
  }
}
