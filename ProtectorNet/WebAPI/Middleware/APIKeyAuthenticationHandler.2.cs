/*
 * Authenticates API requests using an API key taken from a request header or query parameter. It
 * resolves the tenant, loads the matching service-account administrator from that tenant's
 * database and runs a chain of checks before issuing a ticket. The checks run in a fixed order:
 * admin id extracted from the key, administrator lookup, IP whitelist, key expiry, key comparison
 * against the stored key and verifier, and, for LDAP administrators, the tenant's directory
 * configuration. Each failed check logs a warning and returns a failed result, while a missing key
 * returns no result. On success BuildAdminSession turns the administrator's groups, privileges and
 * partitions into the claims carried by the ticket.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using ProtectorNet.AD;
using ProtectorNet.APIKeyHelpers;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI.Middleware
{
    public class APIKeyAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        /// <summary>
        /// Scheme name used both as the ticket's scheme and as the identity's authentication type
        /// in BuildAdminSession.
        /// </summary>
        public const string AuthenticationScheme = "apikey";
        /// <summary>
        /// Reports whether multi-tenant mode is on and supplies the tenant lookups used to pick the
        /// tenant for each request.
        /// </summary>
        readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager = null;
        /// <summary>
        /// Resolves a tenant id to that tenant's database context, from which the administrator,
        /// groups, privileges and partitions are read.
        /// </summary>
        readonly ITenantDatabaseLocator _dbLocator = null;
        /// <summary>
        /// Clock handed to the key expiry check.
        /// </summary>
        readonly ITimeProvider _timeProvider = null;
        /// <summary>
        /// Source of the tenant's LDAP configuration, consulted only for administrators whose
        /// authentication method is LDAP.
        /// </summary>
        readonly IADManager _adManager = null;

        public APIKeyAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISystemClock clock,
            IMultiTenantConfigurationManager mtfConfigManager,
            ITenantDatabaseLocator dbLocator,
            ITimeProvider timeProvider,
            IADManager adManager)
            : base(options, logger, encoder, clock)
        {
            _multiTenantConfigurationManager = mtfConfigManager;
            _dbLocator = dbLocator;
            _timeProvider = timeProvider;
            _adManager = adManager;
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string authToken = null;

            if (Context.Request.Query.ContainsKey(Vendor.APITokenName)) authToken = Context.Request.Query[Vendor.APITokenName];
            // The header is read after the query string, so when both carry the key the header
            // value wins.
            if (Context.Request.Headers.ContainsKey(Vendor.APITokenName)) authToken = Context.Request.Headers[Vendor.APITokenName];

            // No key means this scheme does not apply; NoResult rather than Fail leaves other
            // configured schemes free to authenticate the request.
            if (string.IsNullOrEmpty(authToken))
                return AuthenticateResult.NoResult();

            // find tenant
            TenantConfig tenant = null;
            if (_multiTenantConfigurationManager.MultiTenantMode)
            {
                // Takes the text before the first dot as the tenant endpoint; for
                // "site1.example.com" that is "site1". A host with no dot fails authentication.
                var dotIndex = Context.Request.Host.Host.IndexOf('.');
                if (dotIndex < 0)
                    return AuthenticateResult.Fail("Invalid tenant");
                var subdomain = Context.Request.Host.Host.Substring(0, dotIndex);
                tenant = _multiTenantConfigurationManager.GetTenantConfigByEndpoint(subdomain);
            }
            else
                tenant = _multiTenantConfigurationManager.GetEnabledTenants().FirstOrDefault();

            // A missing tenant throws instead of returning a failed result, so the exception
            // propagates out of the handler.
            if (tenant == null) // No tenant was Found
                throw new InvalidTenantException("Default tenant not found");

            var keyHelper = new APIKeyHelper();
            var adminId = keyHelper.ExtractAdminId(authToken);
            // An id of zero or below is rejected before any database access.
            if (adminId <= 0)
            {
                Logger.LogWarning("Attempt to use API Key from IP {RemoteIp} failed with invalid Admin Id", Context.Connection.RemoteIpAddress);
                return AuthenticateResult.Fail("Invalid Administrator Id");
            }

            var db = await _dbLocator.LocateDatabase(tenant.Id);
            // Credentials are loaded eagerly because both the LDAP check and the Name claim read
            // admin.Credentials.Username.
            var admin = await db.Administrators
                .Include(e => e.Credentials)
                .FilterSoftDeleted()
                .Where(a => a.Id == adminId)
                .FirstOrDefaultAsync();
            // Only an administrator that passes FilterSoftDeleted and has a service account may
            // use a key; both failures return the same message.
            if (admin == null || !admin.HasServiceAccount)
            {
                Logger.LogWarning("Attempt to use API Key from IP {0} failed with invalid Administrator", Context.Connection.RemoteIpAddress);
                return AuthenticateResult.Fail("Invalid Administrator Id");
            }

            // An IPv4-mapped remote address is mapped to IPv4 before the whitelist check, so an
            // IPv4-mapped IPv6 peer compares as plain IPv4.
            var remoteIp = Context.Connection.RemoteIpAddress;
            if (remoteIp.IsIPv4MappedToIPv6) remoteIp = remoteIp.MapToIPv4();
            if (!admin.CheckIPWhitelist(remoteIp.ToString()))
            {
                Logger.LogWarning("Attempt to use API Key {0} from IP {1} but IP is not on whitelist",
                    admin.EmailAddress, Context.Connection.RemoteIpAddress);
                return AuthenticateResult.Fail("IP not in whitelist");
            }

            // Expiry is judged from the key itself against _timeProvider's time; no value stored
            // on the administrator takes part.
            if (keyHelper.IsExpired(_timeProvider, authToken))
            {
                Logger.LogWarning("Attempt to use API Key {0} from IP {1} but API Key has expired",
                    admin.EmailAddress, Context.Connection.RemoteIpAddress);
                return AuthenticateResult.Fail("API Key expired");
            }

            // check if API Key is valid using admin's public key and encrypted verifier
            var valid = keyHelper.CompareEncryptedContent(keyHelper.ExtractPublicKey(authToken), Encoding.ASCII.GetString(admin.ServiceAccountKey), admin.ServiceAccountVerifier);
            if (!valid)
            {
                Logger.LogWarning("Attempt to use API Key {0} from IP {1} but API Key is not valid",
                    admin.EmailAddress, Context.Connection.RemoteIpAddress);
                return AuthenticateResult.Fail("Invalid API Key");
            }

            if (admin.AuthenticationMethod == AuthenticationMethod.Ldap)
            {
                var config = await _adManager.GetConfigurationAsync(tenant.Id);
                // The conditions short-circuit in order, so IsLDAPAccountValid runs only when a
                // configuration exists, allows LDAP and names a non-empty LDAPFQDN.
                if (config == null || !config.AllowLDAPAuthentication || string.IsNullOrEmpty(config.LDAPFQDN) || !config.IsLDAPAccountValid(Logger, admin.Credentials.Username))
                {
                    Logger.LogWarning("Attempt to use API Key {0} from IP {1} but LDAP Administrator disabled",
                        admin.EmailAddress, Context.Connection.RemoteIpAddress);
                    return AuthenticateResult.Fail("LDAP Admin disabled");
                }
            }

            // Build User Session
            var claimsIdentity = await BuildAdminSession(db, tenant.Id, admin);
            var user = new ClaimsPrincipal(claimsIdentity);
            var ticket = new AuthenticationTicket(user, APIKeyAuthenticationHandler.AuthenticationScheme);
            return AuthenticateResult.Success(ticket);
        }

        /// <summary>
        /// Builds the identity from three queries: the ids of the administrator's security groups
        /// that pass FilterSoftDeleted, every privilege assigned directly to the administrator or
        /// to one of those groups, and the partitions named by allowed privileges. Every claim
        /// value must be non-null, since the Claim constructor throws on null, so the username,
        /// name, email and language fields must be set.
        /// </summary>
        internal async Task<ClaimsIdentity> BuildAdminSession(MainDatabaseContext db, Guid tenantId, Administrator admin)
        {
            // get security group privileges
            var groups = await db.Administrators
                .Where(e => e.Id == admin.Id)
                .SelectMany(e => e.SecurityGroups)
                .Select(e => e.SecurityGroup)
                .FilterSoftDeleted()
                .Select(e => e.Id)
                .ToListAsync();
            // get all privileges
            var privileges = await db.Privileges
                .Where(e => (e.AdministratorId.HasValue && e.AdministratorId == admin.Id)
                || (e.SecurityGroupId.HasValue && groups.Contains(e.SecurityGroupId.Value)))
                .ToListAsync();

            var partInfo = new List<PartitionInfo>();
            // Only privileges with a partition and Allow true count; for example, privileges
            // (partition 3, permission 7, allowed), (partition 3, permission 7, allowed through a
            // group) and (partition 5, permission 2, denied) give partition ids {3}.
            var partitionIds = privileges.Where(e => e.PartitionId != null && e.Allow == true).Select(e => e.PartitionId.Value).Distinct();
            // Partitions removed by FilterSoftDeleted get no PartitionInfo even when privileges
            // name them.
            var partitions = await db.Partitions
                .FilterSoftDeleted()
                .Where(e => (partitionIds.Contains(e.Id)))
                .ToListAsync();

            foreach (var partition in partitions)
            {
                PartitionInfo part = new PartitionInfo()
                {
                    Id = partition.Id,
                    Name = partition.Name,
                    //add permissions to the partitions as well
                    Permissions = privileges.Where(e => e.PartitionId == partition.Id && e.Allow == true).Select(e => e.PermissionId).Distinct().ToList()
                };
                partInfo.Add(part);
            }

            // Build User Session
            var claims = new List<Claim> {
                    new Claim(ClaimTypes.Name, admin.Credentials.Username),
                    new Claim("FullName", admin.Name),
                    new Claim(ClaimTypes.Role, admin.SystemAdmin ? "sysadmin" : "regular"),
                    new Claim(ClaimTypes.Sid, admin.Id.ToString()),
                    new Claim("CustomerId", admin.CustomerId.ToString()),
                    new Claim("TenantId", tenantId.ToString()),
                    new Claim("FirstName", admin.FirstName),
                    new Claim("LastName", admin.LastName),
                    new Claim("AdministratorId", admin.Id.ToString()),
                    new Claim("Partitions", JsonConvert.SerializeObject(partInfo)),
                    new Claim("Email", admin.EmailAddress),
                    new Claim("Language", admin.Language),
                    new Claim("SecurityGroups", JsonConvert.SerializeObject(groups)),
                    new Claim("Privileges", JsonConvert.SerializeObject(privileges))
                };
            // The claims above set Role to sysadmin or regular from SystemAdmin and store
            // Partitions, SecurityGroups and Privileges as JSON; the Privileges claim holds the
            // full list, denied entries included, while Partitions keeps only allowed ones.
            var claimsIdentity = new ClaimsIdentity(
                claims, APIKeyAuthenticationHandler.AuthenticationScheme);
            return claimsIdentity;
        }
    }
}
