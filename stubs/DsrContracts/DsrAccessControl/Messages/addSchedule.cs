// Stands in for the svcutil-generated message contract of the DSR AccessControlInterface operation addSchedule (request),
// whose service description is not in the first commit: written from 043's AccessControlInterfaceClient.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.ServiceModel.MessageContractAttribute(WrapperName="addSchedule", WrapperNamespace="http://xml.assaabloy.com/dsr/2.0", IsWrapped=true)]
    public partial class addSchedule {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public Schedule schedule;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public DsrUUID requestId;
    }
}
