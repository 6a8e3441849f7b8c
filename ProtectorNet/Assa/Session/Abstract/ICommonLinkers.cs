/*
 * Sets a door's name and its unlock, extended-unlock, door-ajar and REX-held times on one access
 * point of an AssaDSR, and each call returns a bool result. Unlike the same-named methods of
 * IDSRAccessPointLink, every method here takes the AccessControlInterfaceClient to use as its last
 * argument.
 */
using ProtectorNet.Db;
using System;
using System.Threading.Tasks;
using ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl;
using ProtectorNet.Locksets.SolriRex.Services.DsrManagement;

namespace ProtectorNet.Assa.Session.Abstract
{
    public interface ICommonLinkers
    {
        Task<bool> ChangeAccessPointDescription(Guid tenantId, AssaDSR assaDSR, string accessPointId, string name, AccessControlInterfaceClient dsrClientWS);

        Task<bool> SetUnlockTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds,
            AccessControlInterfaceClient dsrClientWS);

        Task<bool> SetExtendedUnlockTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds,
            AccessControlInterfaceClient dsrClientWS);

        Task<bool> SetDoorAjarTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds,
            AccessControlInterfaceClient dsrClientWS);

        Task<bool> SetRexHeldTime(Guid tenantId, AssaDSR assaDSR, string accessPointId, int seconds, AccessControlInterfaceClient dsrClientWS);
    }
}
