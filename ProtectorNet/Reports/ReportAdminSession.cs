/*
 * Supplies an IAdminSession for generating reports under an administrator's rights. Identity and
 * display preferences are set once in the constructor. Partitions, privileges and security groups
 * are looked up on every call through the privilege cache, keyed by TenantId and AdministratorId.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Reports
{
    public class ReportAdminSession : IAdminSession
    {
        /// <summary>
        /// Assigned only in the constructor, and every rights lookup goes through it.
        /// </summary>
        private readonly IPrivilegeCache _privilegeCache;

        public int AdministratorId { get; set; }
        public int CustomerId { get; set; }
        public bool IsSysAdmin { get; set; }
        public string FullName { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string UserName { get; set; }
        public string Language { get; set; }

        public IEnumerable<int> PartitionScope { get; set; }
        public string Email { get; set; }
        public Guid TenantId { get; set; }
        public string DateFormat { get; set; }

        public bool MilitaryTime { get; set; }

        /// <summary>
        /// Each lookup reads the current TenantId and AdministratorId, so changing those properties
        /// after construction changes whose rights are returned.
        /// </summary>
        public Task<IEnumerable<int>> GetPartitions()
        {
            return _privilegeCache.GetPartitions(TenantId, AdministratorId);
        }
#nullable enable
        public Task<IEnumerable<int>> GetPartitionsWithPermission(Permissions permission)
        {
            return _privilegeCache.GetPartitionsWithPermission(TenantId, AdministratorId, permission);
        }
#nullable restore
        public IEnumerable<IPrivilege> GetPrivileges()
        {
            return _privilegeCache.GetPrivileges(TenantId, AdministratorId);
        }

        public IEnumerable<int> GetSecurityGroups()
        {
            return _privilegeCache.GetSecurityGroups(TenantId, AdministratorId);
        }

        /// <summary>
        /// PartitionScope starts as an empty list rather than null. FullName is built once here as
        /// "First Last" and does not follow later changes to FirstName or LastName.
        /// </summary>
        public ReportAdminSession(IPrivilegeCache privilegeCache, int administratorId, Guid tenantId, bool isSysAdmin, int customerId, string lastName, string firstName, string language, string email, string dateFormat, bool militaryTime)
        {
            _privilegeCache = privilegeCache;
            AdministratorId = administratorId;
            TenantId = tenantId;
            PartitionScope = new List<int>();
            MilitaryTime = militaryTime;
            DateFormat = dateFormat;
            Email = email;
            // UserName is set to a single space rather than left null.
            UserName = " ";
            FirstName = firstName;
            LastName = lastName;
            IsSysAdmin = isSysAdmin;
            CustomerId = customerId;
            FullName = firstName + " " + lastName;
            Language = language;

        }

    }
}
