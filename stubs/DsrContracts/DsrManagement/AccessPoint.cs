// Stands in for the svcutil-generated data contract AccessPoint of the DSR ManagementInterface (http://xml.assaabloy.com/dsr/2.0),
// whose service description is not in the first commit: only the members the project's code uses.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrManagement {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.assaabloy.com/dsr/2.0")]
    public partial class AccessPoint : Entity {
        [System.Xml.Serialization.XmlElementAttribute("accessPointAttributes", Order=0)]
        public AccessPointAttributeValue[] accessPointAttributes { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public AccessPointType accessPointType { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool confirmed { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public System.DateTime lastSeen { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool online { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string serialNumber { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public AccessPointSynchronizationStatus syncStatus { get; set; }
    }
}
