using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Models;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Lock stored as a door, keyed to Engage by DeviceReference and SiteReference.
    /// </summary>
    [DataContract]
    public class SchlageLock : Door
    {
        //doesn't change, used to treat the latch as a device rather than door
        [DataMember]
        public string DeviceReference { get; set; }

        //type of device returned from api ex. Lever or Latch
        [DataMember]
        public string DeviceType { get; set; }

        //shortened serial number displayed on gateway, 2EE5-601.  will only be displayed if that is the given serial number from the api
        [DataMember]
        public string SerialNumberShort { get; set; }

        //16 character serial number
        [DataMember]
        public string SerialNumberLong { get; set; }

        //used for engage API calls
        [DataMember]
        public string SiteReference { get; set; }

        //edge gateway that lock is linked to
        [DataMember]
        public string GatewaySerialNumber { get; set; }

        //edge gateway name that lock is linked to
        [DataMember]
        public string GatewayName { get; set; }

        /// <summary>
        /// Copied unchanged from the SchlageDevice LinkId.
        /// </summary>
        [DataMember]
        public string LinkId { get; set; }

        /// <summary>
        /// Parameterless constructor kept for the ORM and serializers; it still applies the
        /// defaults.
        /// </summary>
        public SchlageLock()
        {
            SetDefaults();
        }

        /// <summary>
        /// SetDefaults must run before the copy, or the defaults would overwrite the copied values.
        /// devRecord must not be null.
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
            // ParentPanel ties the lock to its gateway; Description is always set to the fixed
            // Engage label.
            ParentPanel = gateway;
            Description = "Engage Schlage Lock";
        }
    }
}
