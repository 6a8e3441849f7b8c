// Stands in for the svcutil-generated message contract of the DSR ManagementInterface operation addReaderDescription (request),
// whose service description is not in the first commit: written from 043's ManagementInterfaceClient.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrManagement {
    [System.ServiceModel.MessageContractAttribute(WrapperName="addReaderDescription", WrapperNamespace="http://xml.assaabloy.com/dsr/2.0", IsWrapped=true)]
    public partial class addReaderDescription {
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string accessPointId;
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string readerName;
    }
}
