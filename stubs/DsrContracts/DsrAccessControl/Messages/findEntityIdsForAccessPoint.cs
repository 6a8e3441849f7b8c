// Stands in for the svcutil-generated message contract of the DSR AccessControlInterface operation findEntityIdsForAccessPoint (request),
// whose service description is not in the first commit: written from 043's AccessControlInterfaceClient.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.ServiceModel.MessageContractAttribute(WrapperName="findEntityIdsForAccessPoint", WrapperNamespace="http://xml.assaabloy.com/dsr/2.0", IsWrapped=true)]
    public partial class findEntityIdsForAccessPoint {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public EntityType entityType;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string accessPointId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public bool allowDuplicates;
    }
}
