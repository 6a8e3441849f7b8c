// Stands in for the svcutil-generated data contract User of the DSR AccessControlInterface (http://xml.assaabloy.com/dsr/2.0),
// whose service description is not in the first commit: only the members the project's code uses.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.assaabloy.com/dsr/2.0")]
    public partial class User {
    }
}
