// Stands in for the svcutil-generated message contract of the DSR AccessControlInterface operation addAccessPointMode (reply),
// whose service description is not in the first commit: written from 043's AccessControlInterfaceClient.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.ServiceModel.MessageContractAttribute(WrapperName="addAccessPointModeResponse", WrapperNamespace="http://xml.assaabloy.com/dsr/2.0", IsWrapped=true)]
    public partial class addAccessPointModeResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
    }
}
