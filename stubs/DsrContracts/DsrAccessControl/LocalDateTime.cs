// Stands in for the svcutil-generated data contract LocalDateTime of the DSR AccessControlInterface (http://xml.assaabloy.com/dsr/2.0),
// whose service description is not in the first commit: only the members the project's code uses.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.assaabloy.com/dsr/2.0")]
    public partial class LocalDateTime {
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public LocalDate localDate { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public LocalTime localTime { get; set; }
    }
}
