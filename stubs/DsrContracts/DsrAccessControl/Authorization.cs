// Stands in for the svcutil-generated data contract Authorization of the DSR AccessControlInterface (http://xml.assaabloy.com/dsr/2.0),
// whose service description is not in the first commit: only the members the project's code uses.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.assaabloy.com/dsr/2.0")]
    public partial class Authorization : Entity {
        [System.Xml.Serialization.XmlElementAttribute("userId", Order=0)]
        public string[] userId { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("accessPointId", Order=1)]
        public string[] accessPointId { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string scheduleId { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("authorizationType", Order=3)]
        public AuthorizationType[] authorizationType { get; set; }
    }
}
