// Stands in for the svcutil-generated data contract User of the DSR AccessControlInterface (http://xml.assaabloy.com/dsr/2.0),
// whose service description is not in the first commit: only the members the project's code uses.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.assaabloy.com/dsr/2.0")]
    public partial class User : Entity {
        [System.Xml.Serialization.XmlElementAttribute("credentials", Order=0)]
        public Credential[] credentials { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public DateTimePeriod validity { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("userFlags", Order=2)]
        public UserFlag[] userFlags { get; set; }
    }
}
