/*
 * Holds the signed-in administrator's identity and preferences for one request, built from claims
 * by FromClaims. Partition, privilege and security-group lookups go to the privilege cache, keyed
 * by TenantId and AdministratorId.
 */
using ProtectorNet.Auth;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ProtectorNet.WebServices
{
    public class HCCustomSession : IAdminSession
    {
        /// <summary>
        /// This is null in sessions made with the parameterless constructor, such as
        /// NotAuthenticated, so the lookup methods need a session built with a cache.
        /// </summary>
        private readonly IPrivilegeCache _privilegeCache;

        public HCCustomSession()
        {
            PartitionScope = new List<int>();
        }

        /// <summary>
        /// PartitionScope is not set here and stays null until assigned; FromClaims always assigns
        /// it.
        /// </summary>
        public HCCustomSession(IPrivilegeCache privilegeCache)
        {
            _privilegeCache = privilegeCache;
        }

        public bool IsAuthenticated { get; set; }
        public int AdministratorId { get; set; }
        public int CustomerId { get; set; }
        public bool IsSysAdmin { get; set; }
        public IEnumerable<int> PartitionScope { get; set; } 
        public string FullName { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public Guid TenantId { get; set; }
        public string Language { get; set; }
        public string DateFormat { get; set; }
        public bool MilitaryTime { get; set; }
        public int? DefaultDashboardId { get; set; }

        /// <summary>
        /// TenantId and AdministratorId must be set before calling, as they are the cache keys.
        /// </summary>
        public Task<IEnumerable<int>> GetPartitions() => _privilegeCache.GetPartitions(TenantId, AdministratorId);

        public Task<IEnumerable<int>> GetPartitionsWithPermission(Permissions permission) => _privilegeCache.GetPartitionsWithPermission(TenantId, AdministratorId, permission);

        public IEnumerable<IPrivilege> GetPrivileges() => _privilegeCache.GetPrivileges(TenantId, AdministratorId);

        public IEnumerable<int> GetSecurityGroups() => _privilegeCache.GetSecurityGroups(TenantId,AdministratorId);

        /// <summary>
        /// Apart from IsAuthenticated being false, only PartitionScope is set, to an empty list,
        /// and every other property keeps its default.
        /// </summary>
        public static HCCustomSession NotAuthenticated()
        {
            return new HCCustomSession
            {
                IsAuthenticated = false
            };
        }

        /// <summary>
        /// Guid.Parse throws if the TenantId claim is missing or is not a valid Guid, while other
        /// missing claims just yield null, 0 or false.
        /// </summary>
        public static HCCustomSession FromClaims(ClaimsPrincipal claimsPrincipal, HttpRequest request, IPrivilegeCache privilegeCache)
        {
            // IsSysAdmin compares only the first Role claim, case-sensitively, and MilitaryTime is
            // true only for a TimeFormat of exactly "24". DefaultDashboardId becomes 0, not null,
            // when its claim is missing, and a null request gives an empty PartitionScope.
            HCCustomSession session = new HCCustomSession(privilegeCache)
            {
                IsAuthenticated = claimsPrincipal.Identity.IsAuthenticated,
                AdministratorId = claimsPrincipal.GetClaimInt("AdministratorId"),
                CustomerId = claimsPrincipal.GetClaimInt("CustomerId"),
                Email = claimsPrincipal.GetClaimString("Email"),
                FirstName = claimsPrincipal.GetClaimString("FirstName"),
                LastName = claimsPrincipal.GetClaimString("LastName"),
                TenantId = Guid.Parse(claimsPrincipal.GetClaimString("TenantId")),
                FullName = claimsPrincipal.GetClaimString("FullName"),
                IsSysAdmin = claimsPrincipal.GetClaimString(ClaimTypes.Role) == "sysadmin",
                UserName = claimsPrincipal.GetClaimString(ClaimTypes.Name),
                Language = claimsPrincipal.GetClaimString("Language"),
                PartitionScope = request?.GetPartitionsScoped() ?? new List<int>(),
                DateFormat = claimsPrincipal.GetClaimString("DateFormat"),
                MilitaryTime = claimsPrincipal.GetClaimString("TimeFormat") == "24",
                DefaultDashboardId = claimsPrincipal.GetClaimInt("DefaultDashboardId")
            };
            return session;
        }
    }
}
