/*
 * Records one device reported by a wireless lock site. It holds the device's reference, type,
 * serial numbers, site and gateway fields, and link id, plus the door time zone and holiday group
 * assigned to it. Soft deletion goes through DeletedOn.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Security.AccessControl;

namespace ProtectorNet.Db
{
  [DataContract]
  public class SchlageDevice : ISoftDeletable
  {
    [DataMember]
    public DateTime? DeletedOn { get; set; }
    [NotMapped]
    [IgnoreDataMember]
    public bool Deleted => DeletedOn.HasValue;

    /// <summary>
    /// Id has no DataMember, so it is left out of data-contract serialization.
    /// </summary>
    public int Id { get; set; }

    [DataMember]
    public string Name { get; set; }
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
    /// <summary>
    /// Timestamp is held as a string and is not parsed into a date here.
    /// </summary>
    [DataMember]
    public string Timestamp { get; set; }
    [DataMember]
    public string LinkId { get; set; }
    [DataMember]
    public int DoorTimeZoneId { get; set; }
    [DataMember]
    public int HolidayGroupId { get; set; }

    /// <summary>
    /// IsGateway is computed, not stored or serialized. It compares DeviceType with "gwe" and
    /// "gwe2", ignoring case, so "GWE2" gives true, while "gwe3" or a null DeviceType gives false.
    /// </summary>
    [NotMapped]
    [IgnoreDataMember]
    public bool IsGateway
    {
      get { return string.Equals(DeviceType, "gwe", StringComparison.OrdinalIgnoreCase) || string.Equals(DeviceType, "gwe2", StringComparison.OrdinalIgnoreCase); }
    }
  }
}
