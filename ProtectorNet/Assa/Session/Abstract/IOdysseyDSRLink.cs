/*
 * Tenant-scoped operations that update and reload server locks, list connected servers, build APG
 * authorizations and register for callbacks. They also add, modify, enable, disable and remove
 * users and credentials on the servers. Holiday updates are returned as a task-manager action
 * instead of a Task.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using ProtectorNet.WebServices;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Assa.Session.Abstract
{
    public interface IOdysseyDSRLink
    {
        Task UpdateDSRLocks(Guid TenantId, int DsrId);
        /// <summary>
        /// Unlike the other calls, it also takes a Customer and an HCCustomSession and returns a
        /// string.
        /// </summary>
        Task<string> ReloadDSR(Guid tenantId, int DsrId, Customer customer, HCCustomSession session);

        /// <summary>
        /// to get connections in any other context other than tenant administration context
        /// like tenant partition console context, partition console context etc
        /// </summary>
        IDSRClientWS GetDSRConnection(Guid tenantId, string DSRAddress);

        /// <summary>
        /// partitionIds defaults to null and may be omitted.
        /// </summary>
        Task<List<string>> GetAllConnectedDSRs(Guid tenantId, IEnumerable<int> partitionIds = null);
        /// <summary>
        /// oldUserTimeZoneId is nullable, so a caller can pass the prior user time zone when there
        /// is one.
        /// </summary>
        Task<bool> AddDoorToDSRAuthorization(Guid tenantId, int apgId, int dsrId, int userTimeZoneId, int readerID, int? oldUserTimeZoneId = null);
        Task<bool> RemoveDoorFromDSRAuthorization(Guid tenantId, int apgId, int dsrId, int readerID);
        Task<bool> DeleteDSRAuthorization(Guid tenantId, int apgId, int dsrId);

        /// <summary>
        /// Takes both the server's address and port and a second address and port for this side.
        /// </summary>
        Task RegisterDSRForCallback(Guid tenantId, string dsrServer, int dsrPort, string odysseyServerAddress, int port);

        Task<bool> AddCredentialToDSR(Guid tenantId, Card card, int cardId);
        Task<bool> DeleteCredentialFromDSR(Guid tenantId, Card card, User user);


        Task<bool> AddUserToDSR(Guid tenantId, User user);
        Task<bool> AddUserToAuthorization(Guid tenantId, User user, int apgId, bool isSupervisor);
        Task<bool> AddUserToSuperAuthorization(Guid tenantId, User user, int apgId);
        Task<bool> DeleteUserFromAuthorization(Guid tenantId, User user, int apgId);
        Task<bool> DeleteUserFromDSR(Guid tenantId, User user);

        Task<bool> ModifyScheduleForAuthorization(Guid tenantId, int apgId, int holidayTimeZoneGroupId);
        Task<bool> ModifyUser(Guid tenantId, User user, bool modifySupervisor, bool modifyHandicapOpener, bool disableUser);
        /// <summary>
        /// Takes both the old and the new Card in a single call.
        /// </summary>
        Task<bool> ModifyUserCredential(Guid tenantId, User user, Card oldCard, Card newCard);

        /// <summary>
        /// Returns an Action over an ITaskManagerHandle, to be given to a task manager, rather than
        /// a Task to await.
        /// </summary>
        Action<TaskManager.ITaskManagerHandle> UpdateHolidaysToDSR(Guid tenantId);

        Task<bool> AddDoorTimeZoneToAccessPoint(Guid tenantId, int doorId, bool isDTZChanged = false);

        Task<bool> ToggleAccessPoint(Guid tenantId, AssaDSR dsr, string accessPointId, bool disabled);

        Task<bool> AddUserAsExtended(Guid tenantId, User user);

        Task<bool> EnableDisableDSRUser(Guid tenantId, User user);

        Task<bool> EnableDisableDSRUserCredential(Guid tenantId, Card card);
    }
}
