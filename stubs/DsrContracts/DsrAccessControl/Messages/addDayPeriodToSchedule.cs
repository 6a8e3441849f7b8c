// Stands in for the svcutil-generated message contract of the DSR AccessControlInterface operation addDayPeriodToSchedule (request),
// whose service description is not in the first commit: written from 043's AccessControlInterfaceClient.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.ServiceModel.MessageContractAttribute(WrapperName="addDayPeriodToSchedule", WrapperNamespace="http://xml.assaabloy.com/dsr/2.0", IsWrapped=true)]
    public partial class addDayPeriodToSchedule {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string scheduleId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string dayPeriodId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public DsrUUID requestId;
    }
}
