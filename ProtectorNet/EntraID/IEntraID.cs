/*
 * The Entra ID (Microsoft Graph) link of the web server: the tenant's linked directory groups and
 * their members, the sync timer and the credentials check. EntraIDServer implements it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ProtectorNet.Db.EntraID;
using ProtectorNet.EntraID.DTO;

namespace ProtectorNet.EntraID
{
    public interface IEntraID
    {
        Task Start();
        Task StartTenantTimer(Guid tenantId);
        Task<EntraResponse<bool>> DoSync(Guid tenantId, string trigger = "Manual");
        Task<EntraResponse<bool>> ForceRefresh(Guid tenantId);
        Task<EntraResponse<bool>> DeleteEntraConfig(Guid tenantId);
        Task<bool> ValidateEntraIDCredentials(string tenantId, string clientId, string clientSecret, EntraIDCloud cloud);
        Task<EntraResponse<EntraIdGroup>> GetGroup(Guid tenantId, string groupId);
        Task<EntraResponse<List<EntraIdGroup>>> GetGroups(Guid tenantId, string name);
        Task<EntraResponse<List<EntraIdDelta>>> GetDeltaGroup(Guid tenantId, string id);
        Task<EntraResponse<AddGroupResponse>> AddGroup(Guid tenantId, string groupId, ProtectorNet.Db.AccessPrivilegeGroup newApg);
        Task<EntraResponse<List<EntraIdUser>>> GetUsersForGroup(Guid tenantId, string groupId);
        Task<EntraResponse<List<EntraIdUser>>> GetDeltaUsers(Guid tenantId);
        ICollection<string> GetUserAttributes();
        Task RemoveAccessPrivilegeGroup(Guid tenantId, int apgId);
    }
}
