// Stands in for the svcutil-generated message contract of the DSR AccessControlInterface operation findSchedules (request),
// whose service description is not in the first commit: written from 043's AccessControlInterfaceClient.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.ServiceModel.MessageContractAttribute(WrapperName="findSchedules", WrapperNamespace="http://xml.assaabloy.com/dsr/2.0", IsWrapped=true)]
    public partial class findSchedules {
        [System.ServiceModel.MessageBodyMemberAttribute(Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("scheduleIds", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] scheduleIds;
    }
}
