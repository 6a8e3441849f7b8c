// Stands in for the svcutil-generated message contract of the DSR AccessControlInterface operation uploadBulkProvisioningDataFile (request),
// whose service description is not in the first commit: written from 043's AccessControlInterfaceClient.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.ServiceModel.MessageContractAttribute(WrapperName="uploadBulkProvisioningDataFile", WrapperNamespace="http://xml.assaabloy.com/dsr/2.0", IsWrapped=true)]
    public partial class uploadBulkProvisioningDataFile {
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("arg0", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte[] arg0;
        [System.ServiceModel.MessageBodyMemberAttribute(Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bulkImportType bulkImportType;
    }
}
