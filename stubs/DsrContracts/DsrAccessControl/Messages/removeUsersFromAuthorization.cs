// Stands in for the svcutil-generated message contract of the DSR AccessControlInterface operation removeUsersFromAuthorization (request),
// whose service description is not in the first commit: written from 043's AccessControlInterfaceClient.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.ServiceModel.MessageContractAttribute(WrapperName="removeUsersFromAuthorization", WrapperNamespace="http://xml.assaabloy.com/dsr/2.0", IsWrapped=true)]
    public partial class removeUsersFromAuthorization {
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("userId", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] userId;
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string authorizationId;
        [System.ServiceModel.MessageBodyMemberAttribute(Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DsrUUID requestId;
    }
}
