/*
 * Represents a wireless lock as a Door. It carries device reference, type, serial, site and
 * gateway fields, a link id, and the pending updates queued for it. One constructor builds a lock
 * from a device record, a customer and a parent gateway.
 */
using ProtectorNet.CommonActors;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
  [DataContract]
  public class SchlageLock : Door
  {
    [DataMember]
    public string DeviceReference { get; set; }
    [DataMember]
    public string DeviceType { get; set; }
    [DataMember]
    public string SerialNumberShort { get; set; }
    [DataMember]
    public string SerialNumberLong { get; set; }
    [DataMember]
    public string SiteReference { get; set; }
    [DataMember]
    public string GatewaySerialNumber { get; set; }
    [DataMember]
    public string GatewayName { get; set; }
    [DataMember]
    public string LinkId { get; set; }

    /// <summary>
    /// DbUpdates is excluded from serialization, so a serialized lock never carries its pending
    /// update records.
    /// </summary>
    [IgnoreDataMember]
    public List<SchlageLockDbUpdate> DbUpdates { get; set; }

    public SchlageLock()
    {
      SetDefaults();
    }
    /// <summary>
    /// After SetDefaults, copies the device record's text fields and name, then sets Customer,
    /// ParentPanel to the gateway, and a fixed Description. Because defaults run first, these
    /// values override them. DoorTimeZoneId, HolidayGroupId and Timestamp are not copied, and a
    /// null devRecord throws at the first field read.
    /// </summary>
    public SchlageLock(SchlageDevice devRecord, Customer customer, SchlageGateway gateway)
    {
      SetDefaults();
      SiteReference = devRecord.SiteReference;
      DeviceReference = devRecord.DeviceReference;
      DeviceType = devRecord.DeviceType;
      SerialNumberLong = devRecord.SerialNumberLong;
      SerialNumberShort = devRecord.SerialNumberShort;
      GatewayName = devRecord.GatewayName;
      GatewaySerialNumber = devRecord.GatewaySerialNumber;
      LinkId = devRecord.LinkId;
      Name = devRecord.Name;
      Customer = customer;
      ParentPanel = gateway;
      Description = "Engage Schlage Lock";
    }
  }
}
