/*
 * Authenticates a request by a sign-in key sent in a request header. The handler finds the tenant
 * and takes the administrator id from the key. It compares the whole key with the one the key
 * store holds for that tenant and administrator, then loads the administrator from the tenant's
 * database. BuildAdminSession collects the administrator's group ids and privileges, refreshes the
 * privilege cache, and builds partition summaries from allowing privileges. It packs all of this
 * into claims on a ClaimsIdentity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.WebAPI.Middleware
{
    public class OpenAIKeyAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {

       
        /// <summary>
        /// Used both as the ticket's scheme and as the identity's authentication type, so both
        /// carry the same name.
        /// </summary>
        public const string AuthenticationScheme= "odysseykey";
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly IOpenAISignInKeyStore _openAISignInKeyStore;
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly IPrivilegeCache _privilegeCache;

        public OpenAIKeyAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, ISystemClock clock,
                                               IOpenAISignInKeyStore openAiSigningKeyStore, ITenantDatabaseLocator dbLocator,
                                             IMultiTenantConfigurationManager multiTenantConfigurationManager,IPrivilegeCache privilegeCache) : base(options, logger, encoder, clock)
        {
            _openAISignInKeyStore = openAiSigningKeyStore;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _dbLocator = dbLocator;
            _privilegeCache = privilegeCache;
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            try
            {
                string openAiSignInKey = null;
                if (Context.Request.Headers.ContainsKey("OpenAI-SignInKey"))
                    openAiSignInKey =Context.Request.Headers["OpenAI-SignInKey"];
                // A missing or empty header yields NoResult rather than Fail, so requests that do
                // not use this key are left to other handlers.
                if (string.IsNullOrEmpty(openAiSignInKey))
                    return AuthenticateResult.NoResult();
               
                TenantConfig tenant;
                if (_multiTenantConfigurationManager.MultiTenantMode)
                {
                // A subdomain already placed in Context.Items takes precedence; otherwise the
                // first label of the host is used, e.g. "acme.example.com" gives "acme".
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

                if (tenant is null)
                    throw new InvalidTenantException("Default tenant not found");
                
                // The administrator id is the second "--" segment, e.g. "abc--12--xyz" gives "12";
                // a key without "--" splits into one part, leaves adminId null and fails below.
                var keyParts = openAiSignInKey.Split("--");
                var adminId = keyParts.Length > 1 ? keyParts[1] : null;

                if (string.IsNullOrEmpty(adminId))
                    return AuthenticateResult.Fail("No Administrator associated with the given signinkey ");

                
                
                // The store is queried by tenant id and administrator id, so a key with no stored
                // counterpart fails before any database is opened.
                var cachedKey = _openAISignInKeyStore.GetOpenAISigningKey(tenant.Id,short.Parse(adminId));
                if (string.IsNullOrEmpty(cachedKey))
                    return AuthenticateResult.Fail("Key not found for Administrator");
                

                using (var db = await _dbLocator.LocateDatabase(tenant.Id))
                {
                    // Credentials are included because BuildAdminSession reads the username from
                    // them; soft-deleted administrators are filtered out and are treated as
                    // unknown.
                    var admin = await db.Administrators.Include(e => e.Credentials).FilterSoftDeleted().Where(a => a.Id==short.Parse(adminId)).FirstOrDefaultAsync();

                    if (admin is null)
                    {
                        Logger.LogWarning("Attempt to use OpenAI Signin Key failed",Context.Connection.RemoteIpAddress);
                        return AuthenticateResult.Fail("Invalid Administrator Id");
                    }
                      
                   
                    // The full header value, id segment included, must equal the stored key
                    // exactly; string.Equals on strings compares ordinally and is case-sensitive.
                    var validKey= openAiSignInKey.Equals(cachedKey);
                    if (!validKey)
                        return AuthenticateResult.Fail("Provided key does not match with the key stored in cache.");
                    
                    var claimsIdentity = await BuildAdminSession(db,tenant.Id, admin);
              
                    var user = new ClaimsPrincipal(claimsIdentity);
                    var ticket = new AuthenticationTicket(user, AuthenticationScheme);
                

                    return AuthenticateResult.Success(ticket);
                }
            }
            catch (Exception)
            {
                // The exception is logged and rethrown, so it propagates to the caller instead of
                // becoming a Fail result.
                Logger.LogError("Exception occurred while trying to authenticate OpenAISigninKey");
                throw;
            }
        }


        internal async Task<ClaimsIdentity> BuildAdminSession(MainDatabaseContext db,Guid tenantId, Administrator admin)
        {
            
            // Group ids come through the administrator's group links, with soft-deleted groups
            // excluded.
            var groups = await db.Administrators.Where(e => e.Id==admin.Id)
                .SelectMany(e => e.SecurityGroups)
                .Select(e => e.SecurityGroup).FilterSoftDeleted()
                .Select(e=>e.Id)
                .ToListAsync();

            // Privileges granted directly to the administrator or to any of its groups are loaded,
            // both allowing and non-allowing rows; the full list is cached and serialized below.
            var claims = await db.Privileges.Where(e =>
                                                     (e.AdministratorId.HasValue && e.AdministratorId == admin.Id) ||
                                                     (e.SecurityGroupId.HasValue && groups.Contains(e.SecurityGroupId.Value)))
                                             .ToListAsync();
            
            // The cache is refreshed on every successful key check, before any claims are built.
            _privilegeCache.AddOrUpdatePrivileges(tenantId, admin.Id, admin.SystemAdmin,groups, claims);

            var partInfo = new List<PartitionInfo>();
            
            // Only partitions named by at least one allowing privilege are kept, each id once;
            // soft-deleted partitions are dropped by the next query.
            var partitionIds = claims.Where(e => e.PartitionId != null && e.Allow).Select(e => e.PartitionId.Value).Distinct();
            var partitions = await db.Partitions.FilterSoftDeleted().Where(e => partitionIds.Contains(e.Id)).ToListAsync();

            foreach (var partition in partitions)
            {
                // Each partition lists the distinct permission ids allowed in it, e.g. two
                // allowing rows for permission 5 and one for permission 7 give [5, 7].
                var part=new PartitionInfo()
                             {
                                 Id=partition.Id,
                                 Name=partition.Name,
                                 Permissions = claims.Where(e => e.PartitionId == partition.Id && e.Allow).Select(e => e.PermissionId).Distinct().ToList()
                             };
                partInfo.Add(part);
            }

        
            // Partitions, SecurityGroups and Privileges are JSON strings, so consumers must
            // deserialize them; the role claim is "sysadmin" or "regular", following SystemAdmin.
            var claimsArray = new List<Claim>
            {
                new Claim(ClaimTypes.Name, admin.Credentials.Username),
                new Claim("FullName", admin.Name),
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", admin.SystemAdmin?"sysadmin":"regular"),
                new Claim(ClaimTypes.Sid, admin.Id.ToString()),
                new Claim("CustomerId", admin.CustomerId.ToString()),
                new Claim("TenantId", tenantId.ToString()),
                new Claim("FirstName", admin.FirstName),
                new Claim("LastName", admin.LastName),
                new Claim("AdministratorId", admin.Id.ToString()),
                new Claim("Partitions",Newtonsoft.Json.JsonConvert.SerializeObject(partInfo)),
                new Claim("Email",admin.EmailAddress),
                new Claim("Language",admin.Language),
                new Claim("SecurityGroups",Newtonsoft.Json.JsonConvert.SerializeObject(groups)),
                new Claim("Privileges", Newtonsoft.Json.JsonConvert.SerializeObject(claims))


            };

            // Giving an authentication type makes the identity report itself as authenticated.
            var claimsIdentity =
                new ClaimsIdentity(claimsArray, AuthenticationScheme);
            
            return claimsIdentity;
        }
    }
}
