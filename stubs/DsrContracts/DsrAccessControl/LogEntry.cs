// Stands in for the svcutil-generated data contract LogEntry of the DSR AccessControlInterface (http://xml.assaabloy.com/dsr/2.0),
// whose service description is not in the first commit: only the members the project's code uses.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.assaabloy.com/dsr/2.0")]
    public partial class LogEntry {
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public LogCode code { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public LogFamily family { get; set; }
        [System.Xml.Serialization.XmlElementAttribute("logData", Order=2)]
        public LogData[] logData { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public LogOrigin origin { get; set; }
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public System.DateTime timeStamp { get; set; }
    }
}
