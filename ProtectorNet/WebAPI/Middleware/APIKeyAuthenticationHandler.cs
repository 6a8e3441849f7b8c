/*
 * Authenticates API callers by a key taken from the query string or a header and, on success,
 * issues a ticket with a claims identity for the matching administrator. HandleAuthenticateAsync
 * picks the tenant, opens its database, and runs the checks in a fixed order: admin id, service
 * account, IP allow-list, expiry, key match, then directory login for LDAP admins. Any failed
 * check logs a warning and fails authentication. BuildAdminSession then loads groups, privileges
 * and partitions through the same database context, refreshes the privilege cache and packs
 * everything into claims.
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
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;

namespace ProtectorNet.WebAPI.Middleware;

public class APIKeyAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    /// <summary>
    /// Scheme name used both for the issued ticket and for the claims identity built in
    /// BuildAdminSession.
    /// </summary>
    public const string AuthenticationScheme = "apikey";
    private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
    private readonly ITenantDatabaseLocator _dbLocator;
    private readonly ITimeProvider _timeProvider;
    private readonly IADManager _adManager;
    private readonly IPrivilegeCache _privilegeCache;

    public APIKeyAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, ISystemClock clock
        , IMultiTenantConfigurationManager mtfConfigManager
        , ITenantDatabaseLocator dbLocator
        , ITimeProvider timeProvider
        , IADManager adManager
        , IPrivilegeCache privilegeCache)
        : base(options, logger, encoder, clock)
    {
        _multiTenantConfigurationManager = mtfConfigManager;
        _dbLocator = dbLocator;
        _timeProvider = timeProvider;
        _adManager = adManager;
        _privilegeCache = privilegeCache;
    }
    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        string? authToken = null;
        // When the key is in both the query and the header, the header value wins because it is
        // read second.
        if (Context.Request.Query.ContainsKey(Vendor.APITokenName))
            authToken = (string)Context.Request.Query[Vendor.APITokenName];
        if (Context.Request.Headers.ContainsKey(Vendor.APITokenName))
            authToken = (string)Context.Request.Headers[Vendor.APITokenName];

        // No key means this handler makes no decision, so the request is not failed here.
        if (string.IsNullOrEmpty(authToken))
            return AuthenticateResult.NoResult();

        TenantConfig tenant;
        if (_multiTenantConfigurationManager.MultiTenantMode)
        {
            // A subdomain already stored in Context.Items takes precedence; otherwise the host
            // text before the first dot is used, so "acme.example.com" gives "acme".
            var dotIndex = Context.Request.Host.Host.IndexOf('.');
            if (!Context.Items.ContainsKey("Subdomain") && dotIndex < 0)
                return AuthenticateResult.Fail("Invalid host");
            var subdomain = Context.Items.ContainsKey("Subdomain") ? Context.Items["Subdomain"].ToString() : Context.Request.Host.Host.Substring(0, dotIndex);
            tenant = _multiTenantConfigurationManager.GetTenantConfigByEndpoint(subdomain);
        }
        else
        {
            // In single-tenant mode the first enabled tenant is used.
            tenant = _multiTenantConfigurationManager.GetEnabledTenants().FirstOrDefault();
        }

        if (tenant == null) throw new InvalidTenantException("Default tenant not found", null);

        APIKeyHelper keyHelper = new APIKeyHelper();
        // The administrator id is read from the token itself, before any database access; zero or
        // negative ids are rejected.
        int adminId = keyHelper.ExtractAdminId(authToken);

        if (adminId <= 0)
        {
            Logger.LogWarning("Attempt to use API Key from IP {RemoteIp} failed with invalid Admin Id", Context.Connection.RemoteIpAddress);
            return AuthenticateResult.Fail("Invalid Administrator Id");
        }

        // The context is disposed when this method returns, so BuildAdminSession must finish its
        // queries before then.
        using var db = await _dbLocator.LocateDatabase(tenant.Id);
        // Soft-deleted administrators are filtered out, and Credentials is loaded eagerly for the
        // username checks below.
        var admin = await db.Administrators.Include(e => e.Credentials).FilterSoftDeleted()
            .Where(a => a.Id == adminId).FirstOrDefaultAsync();
        if (admin == null || !admin.HasServiceAccount)
        {
            Logger.LogWarning("Attempt to use API Key from IP {0} failed with invalid Administrator", Context.Connection.RemoteIpAddress);
            return AuthenticateResult.Fail("Invalid Administrator Id");
        }

        // An IPv4-mapped IPv6 remote address is mapped to IPv4 text before the check, so it
        // compares as plain IPv4; a native IPv6 address is checked as it is.
        var remoteIp = Context.Connection.RemoteIpAddress;
        if (!admin.CheckIPWhitelist((remoteIp.IsIPv4MappedToIPv6 ? remoteIp.MapToIPv4() : remoteIp).ToString()))
        {
            Logger.LogWarning("Attempt to use API Key {0} from IP {1} but IP is not on whitelist", admin.EmailAddress, Context.Connection.RemoteIpAddress);
            return AuthenticateResult.Fail("IP not in whitelist");
        }

        // Two expiries apply: the one carried in the token and the account's
        // ServiceAccountValidTo. Because the test is >=, a key is already rejected at the exact
        // ValidTo instant.
        if (keyHelper.IsExpired(_timeProvider, authToken) || _timeProvider.UtcNow() >= admin.ServiceAccountValidTo)
        {
            Logger.LogWarning("Attempt to use API Key {0} from IP {1} but API Key has expired", admin.EmailAddress, Context.Connection.RemoteIpAddress);
            return AuthenticateResult.Fail("API Key expired");
        }

        // The public part of the token is checked against the stored key, decoded as ASCII,
        // together with the stored verifier.
        var valid = keyHelper.CompareEncryptedContent(keyHelper.ExtractPublicKey(authToken), Encoding.ASCII.GetString(admin.ServiceAccountKey), admin.ServiceAccountVerifier);
        if (!valid)
        {
            Logger.LogWarning("Attempt to use API Key {0} from IP {1} but API Key is not valid", admin.EmailAddress, Context.Connection.RemoteIpAddress);
            return AuthenticateResult.Fail("Invalid API Key");
        }

        // LDAP administrators also need a directory configuration that allows LDAP, has an FQDN
        // set and still reports their account as valid.
        if (admin.AuthenticationMethod == AuthenticationMethod.Ldap)
        {
            var config = await _adManager.GetConfigurationAsync(tenant.Id);
            if (config == null || !config.AllowLDAPAuthentication || string.IsNullOrEmpty(config.LDAPFQDN) || !config.IsLDAPAccountValid(Logger, admin.Credentials.Username))
            {
                Logger.LogWarning("Attempt to use API Key {0} from IP {1} but LDAP Administrator disabled", admin.EmailAddress, Context.Connection.RemoteIpAddress);
                return AuthenticateResult.Fail("LDAP Admin disabled");
            }
        }

        var claimsIdentity = await BuildAdminSession(db, tenant.Id, admin);
        var user = new ClaimsPrincipal(claimsIdentity);
        var ticket = new AuthenticationTicket(user, AuthenticationScheme);

        return AuthenticateResult.Success(ticket);
    }

    /// <summary>
    /// Builds the identity from the admin's non-deleted security groups and from privileges granted
    /// either directly or through those groups. It also stores them in the privilege cache on every
    /// successful authentication.
    /// </summary>
    internal async Task<ClaimsIdentity> BuildAdminSession(MainDatabaseContext db, Guid tenantId, Administrator admin)
    {
        var groups = await db.Administrators.Where(e => e.Id == admin.Id)
            .SelectMany(e => e.SecurityGroups)
            .Select(e => e.SecurityGroup)
            .FilterSoftDeleted()
            .Select(e => e.Id)
            .ToListAsync();

        var privileges = await db.Privileges
            .Where(e => e.AdministratorId != null && e.AdministratorId == admin.Id || e.SecurityGroupId != null && groups.Contains(e.SecurityGroupId.Value))
            .ToListAsync();
        // The cache receives the full privilege list, deny entries included, while the partition
        // list below keeps only allowed ones.
        _privilegeCache.AddOrUpdatePrivileges(tenantId, admin.Id, admin.SystemAdmin, groups, privileges);

        List<PartitionInfo> partInfo = new List<PartitionInfo>();
        // Only partitions with an allowing privilege count. For example, allow on P1 perm 3
        // (direct), allow on P1 perm 3 (group) and deny on P2 give {P1}, and P1 gets Permissions
        // [3].
        var partitionIds = privileges.Where(e => e.PartitionId != null && e.Allow).Select(e => e.PartitionId.Value).Distinct();
        // A partition that is soft-deleted is dropped even when privileges still reference it.
        var partitions = await db.Partitions.FilterSoftDeleted().Where(e => partitionIds.Contains(e.Id)).ToListAsync();
        foreach (var partition in partitions)
        {
            var part = new PartitionInfo
            {
                Id = partition.Id,
                Name = partition.Name,
                Permissions = privileges.Where(e => e.PartitionId == partition.Id && e.Allow).Select(e => e.PermissionId).Distinct().ToList()
            };
            partInfo.Add(part);
        }

        // Partitions, SecurityGroups and Privileges are stored as JSON strings, so readers must
        // deserialize these claims.
        var claims = new List<Claim>
            {
                new Claim(ClaimTypes.Name, admin.Credentials.Username),                
                new Claim("FullName", admin.Name),
                new Claim(ClaimTypes.Role, admin.SystemAdmin ? "sysadmin" : "regular"),
                new Claim(ClaimTypes.Sid, admin.Id.ToString()),
                new Claim("CustomerId", admin.CustomerId.ToString()),
                new Claim("TenantId", tenantId.ToString()),
                new Claim("FirstName", admin.FirstName),
                new Claim("LastName", admin.LastName),
                new Claim("AdministratorId", admin.Id.ToString()),
                new Claim("Partitions",JsonConvert.SerializeObject(partInfo)),
                new Claim("Email",admin.EmailAddress),
                new Claim("Language",admin.Language),
                new Claim("SecurityGroups",JsonConvert.SerializeObject(groups)),
                new Claim("Privileges", JsonConvert.SerializeObject(privileges))
            };

        return new ClaimsIdentity(claims, AuthenticationScheme);
    }
}
