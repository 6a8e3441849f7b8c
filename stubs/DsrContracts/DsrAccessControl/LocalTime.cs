// Stands in for the svcutil-generated data contract LocalTime of the DSR AccessControlInterface (http://xml.assaabloy.com/dsr/2.0),
// whose service description is not in the first commit: only the members the project's code uses.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.assaabloy.com/dsr/2.0")]
    public partial class LocalTime {
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int hour { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int minute { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int second { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public int millisecond { get; set; }
    }
}
