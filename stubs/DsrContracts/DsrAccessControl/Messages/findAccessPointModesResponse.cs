// Stands in for the svcutil-generated message contract of the DSR AccessControlInterface operation findAccessPointModes (reply),
// whose service description is not in the first commit: written from 043's AccessControlInterfaceClient.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.ServiceModel.MessageContractAttribute(WrapperName="findAccessPointModesResponse", WrapperNamespace="http://xml.assaabloy.com/dsr/2.0", IsWrapped=true)]
    public partial class findAccessPointModesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("accessPointModes", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public AccessPointMode[] accessPointModes;
    }
}
