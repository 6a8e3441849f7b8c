// Stands in for the svcutil-generated message contract of the DSR AccessControlInterface operation addOrUpdateCardholder (request),
// whose service description is not in the first commit: written from 043's AccessControlInterfaceClient.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.ServiceModel.MessageContractAttribute(WrapperName="addOrUpdateCardholder", WrapperNamespace="http://xml.assaabloy.com/dsr/2.0", IsWrapped=true)]
    public partial class addOrUpdateCardholder {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public Cardholder cardholder;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public DsrEntityEventType cardholderEvent;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public DsrUUID requestId;
    }
}
