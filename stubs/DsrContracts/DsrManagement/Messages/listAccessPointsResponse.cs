// Stands in for the svcutil-generated message contract of the DSR ManagementInterface operation listAccessPoints (reply),
// whose service description is not in the first commit: written from 043's ManagementInterfaceClient.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrManagement {
    [System.ServiceModel.MessageContractAttribute(WrapperName="listAccessPointsResponse", WrapperNamespace="http://xml.assaabloy.com/dsr/2.0", IsWrapped=true)]
    public partial class listAccessPointsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("accessPoints", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AccessPoint[] accessPoints;
    }
}
