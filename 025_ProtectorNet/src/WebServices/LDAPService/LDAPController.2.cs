using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.Lang;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using ProtectorNet.AD;
using ProtectorNet.WebAPI.Common.DTOs;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.DateHelpers;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using ProtectorNet.AdminActivity;
using Microsoft.AspNetCore.Authorization;
using ProtectorNet.Auth.Abstract;

namespace ProtectorNet.WebServices.LDAPService {
    [Authorize(AuthenticationSchemes = "Cookies,apikey")]
    [FeatureGate(VendorFeatureFlags.LDAP)]
    public class LDAPController : SydeRo {
        private readonly IADManager _adManager;
        private readonly ITimeProvider _timeProvider;
        public LDAPController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IADManager adManager, ITimeProvider timeProvider, IAdminActivityFactory adminActivityFactory, IPrivilegeCache privilegeCache) :
            base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache) {
            _adManager = adManager;
            _timeProvider = timeProvider;
        }
        [HttpGet("/api/LDAP/")]
        public async Task<ActionResult<LDAPConfigurationResponse>> GetLDAPConfig(CancellationToken ct = default) {
            var db = await GetDb();

            var session = await GetAdminSession();

            var customer = await db.Customers
                .Include(e => e.LDAPCredentialConfigurationItems)
                .Where(a => a.Id == session.CustomerId)
                .FirstAsync(ct);

            return new OkObjectResult(new LDAPConfigurationResponse {
                Configuration = new ADConfiguration(customer)
            });
        }

        [HttpGet("/api/LDAP/Attributes")]
        [RequiresAccessToAnyPartition(Permissions.AddCard | Permissions.EditCard | Permissions.ViewCards)]
        public async Task<ActionResult<LDAPAttributeResponse>> QueryLDAPAttributes() {
            var tenant = await GetTenant();
            
            try {
                // Attribute names are sorted for display. Any failure from the directory lookup,
                // such as an unreachable server, gives an empty list with 200 instead of an error.
                var attributes = (await _adManager.FindPossibleAttributesForUser(tenant.Id)).OrderBy(a => a).ToList();
                return new OkObjectResult(new LDAPAttributeResponse(attributes));
            } catch (Exception) {
                return new OkObjectResult(new LDAPAttributeResponse([]));
            }            
        }

        [HttpGet("/api/LDAP/Groups")]
        [RequiresAccessToAnyPartition(Permissions.AddCard | Permissions.EditCard | Permissions.ViewCards)]
        public async Task<ActionResult<LDAPGroupsResponse>> QueryLDAPGroups([FromQuery] LDAPGroupsRequest request) {
            var tenant = await GetTenant();
            // Unlike the attribute lookup, errors from FindGroups are not caught here. Filter is
            // required, and MaxResults is not passed on.
            var groups = await _adManager.FindGroups(tenant.Id, request.Filter);
            return new OkObjectResult(new LDAPGroupsResponse(groups.OrderBy(a => a.Name)));
        }
        
        [RequiresAccessToAnyPartition(Permissions.AddCard | Permissions.EditCard | Permissions.ViewCards)]
        [HttpPost("/api/LDAP/ForceSync")]
        public async Task<ActionResult<LDAPForceRefreshResponse>> ForceLDAPSync() {
            var session = await GetAdminSession();
            // Starts a manual sync for the caller's tenant. The endpoint returns only after
            // Synchronize completes.
            await _adManager.Synchronize(session.TenantId, ADSyncMode.Manual);
            return new OkObjectResult(new LDAPForceRefreshResponse());
        }

        [RequiresAccessToAnyPartition(Permissions.AddCard | Permissions.EditCard | Permissions.ViewCards)]
        [HttpPost("/api/LDAP/ForceRefresh")]
        public async Task<ActionResult<LDAPForceRefreshResponse>> ForceLDAPRefresh() {
            var session = await GetAdminSession();
            await _adManager.ClearCache(session.TenantId, session.CustomerId);
            // The cache is cleared first, then the configuration is reloaded with true. With true
            // the reload is forced even though settings may not have changed, unlike the false
            // passed after a settings update.
            await _adManager.UpdateConfiguration(session.TenantId, true);
            return new OkObjectResult(new LDAPForceRefreshResponse());
        }

        [ServiceReturnType(typeof(LDAPConflictsCountResponse))]
        [HttpGet("/api/LDAP/Conflicts/Count")]
        public async Task<ActionResult<LDAPConflictsCountResponse>> GetConflictCount() {
            var db = await GetDb();

            var c = new LDAPConflictsCountResponse {
                Result = await db.LDAPConflicts.CountAsync()
            };

            return new OkObjectResult(c);
        }

        [RequiresAccessToAnyPartition(Permissions.AddCard | Permissions.EditCard | Permissions.ViewCards)]
        [HttpGet("/api/LDAP/Conflicts")]
        public async Task<ActionResult<LDAPUserConflictsResponse>> GetLDAPConflicts() {
            var db = await GetDb();

            var session = await GetAdminSession();

            // Loads every conflict row the context exposes, with its user, and then groups them in
            // memory.
            var res = await db.LDAPConflicts.Include(e => e.User).ToListAsync();
            
            // One entry per user, holding all that user's conflicts. Name fields come from the
            // first row of each group, since all rows in a group share the same User. Entries are
            // sorted by last name, then first name.
            var results = res
                .GroupBy(a => a.UserId)
                .Select(a => new LDAPUserConflictsResponse.LDAPConflictByUser {
                    Id = a.Key,
                    FirstName = a.First().User.FirstName,
                    LastName = a.First().User.LastName,
                    Conflicts = a.Select(b => new LDAPUserConflictsResponse.LDAPConflict {
                        LDAPConflictType = b.ConflictType,
                        CardNumber = b.CardNumber,
                        FloorId = b.FloorId,
                        FloorName = b.FloorName,
                        ReaderId = b.ReaderId,
                        ReaderName = b.ReaderName,
                        SiteCode = b.SiteCode
                    }).ToList()
                })
                .OrderBy(a => a.LastName)
                .ThenBy(a => a.FirstName)
                .ToList();

            return new OkObjectResult(new LDAPUserConflictsResponse(results));
        }

        [RequiresAccessToAnyPartition(Permissions.AddCard | Permissions.EditCard | Permissions.ViewCards)]
        [HttpPost("/api/LDAP/Cards")]
        public async Task<ActionResult<GenericAddResponse>> Post([FromBody] AddLDAPCardFieldRequest request) {
            var db = await GetDb();

            var session = await GetAdminSession();

            var res = new LDAPCredentialConfigurationItem {
                CardField = request.CardField!,
                CredentialMethod = request.CredentialMethod,
                CredentialType = request.CredentialType,
                FixedSiteCode = request.FixedSiteCode,
                PinField = request.PinField,
                SiteCodeField = request.SiteCodeField,
                CustomerId = session.CustomerId
            };

            var customer = await db.Customers
                .Where(a => a.Id == session.CustomerId)
                .FirstAsync();

            // The new mapping is attached to the caller's customer, so its Id is filled in by
            // SaveChangesAsync and returned below.
            customer.LDAPCredentialConfigurationItems!.Add(res);

            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericAddResponse {
                Id = res.Id
            });
        }

        [RequiresAccessToAnyPartition(Permissions.AddCard | Permissions.EditCard | Permissions.ViewCards)]
        [HttpDelete("/api/LDAP/Cards/{Id}")]
        public async Task<ActionResult<GenericDeleteResponse>> Delete([FromRoute] int id) {
            var db = await GetDb();
            var session = await GetAdminSession();

            // The lookup starts from the caller's own customer, so an id belonging to another
            // customer gives 404 rather than a delete.
            var record = await db.Customers
                .Where(a => a.Id == session.CustomerId)
                .SelectMany(a => a.LDAPCredentialConfigurationItems!)
                .Include(nameof(LDAPCredentialConfigurationItem.AssociatedCards))
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync();

            if (record == null) {
                return new NotFoundObjectResult(id);
            }

            // Copy the cards to a list first, because the loop removes items from AssociatedCards
            // and a collection must not change while it is being enumerated.
            var cards = record.AssociatedCards!.ToList();

            foreach (var card in cards) {
                card.DeletedOn = _timeProvider.UtcNow();
                // Mark each linked card as deleted (stamped with the current UTC time) and detach
                // it from the mapping before the mapping is removed. This stops the mapping's
                // removal from taking live cards with it. All changes go to the database in the
                // single SaveChangesAsync below.
                record.AssociatedCards!.Remove(card);
            }

            db.LDAPCredentialConfigurationItems.Remove(record);

            await db.SaveChangesAsync();

            return new OkObjectResult(new GenericDeleteResponse {
                Id = id
            });
        }

        [RequiresAccessToAnyPartition(Permissions.AddCard | Permissions.EditCard | Permissions.ViewCards)]
        [IgnoreLicenseRequestFilter]
        [HttpPut("/api/LDAP")]
        public async Task<ActionResult<GenericUpdateResponse>> Put([FromBody] UpdateLDAPSettingsRequest request) {
            var db = await GetDb();

            var session = await GetAdminSession();

            bool needsRefresh = false;

            var record = await db.Customers
                .Where(a => a.Id == session.CustomerId)
                .FirstOrDefaultAsync();

            if (record == null) {
                return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));
            }

            // PIN size must be 4 to 9 and polling time 1 to 120, enforced by the Range attributes
            // on the request. LDAPCredentialMethod on the request is validated but not stored
            // here.
            record.LDAPAutoGeneratedPinSize = request.LDAPAutoGeneratedPinSize;
            record.AllowLDAPAuthentication = request.AllowLDAPAuthentication;
            record.AllowLDAPCustomFieldSync = request.AllowLDAPCustomFieldSync;
            record.AllowLDAPGroupSync = request.AllowLDAPGroupSync;

            // Only a changed FQDN or polling time sets needsRefresh. The other fields are saved
            // but do not reload the directory configuration.
            if (record.LDAPFQDN != request.LDAPFQDN) {
                record.LDAPFQDN = request.LDAPFQDN;
                needsRefresh = true;
            }

            record.LDAPGroupRootOU = request.LDAPGroupRootOU;
            record.LDAPForestFQDN = request.LDAPForestFQDN;

            if (record.LDAPPollingTime != request.LDAPPollingTime) {
                record.LDAPPollingTime = request.LDAPPollingTime;
                needsRefresh = true;
            }

            // Changes is the number of rows EF wrote. It is 0 when every submitted value already
            // matched what was stored.
            var changes = await db.SaveChangesAsync();

            // The refresh runs only after SaveChangesAsync succeeds, so the directory manager
            // reloads settings that are already stored. If the save throws, no refresh happens.
            if (needsRefresh)
                await _adManager.UpdateConfiguration(session.TenantId, false);

            return new OkObjectResult(new GenericUpdateResponse {
                Changes = changes,
                Id = record.Id
            });
        }
    }

    /// <summary>
    /// Settings sent by PUT /api/LDAP. Attribute ranges and the OU format check in Validate apply
    /// before the action runs.
    /// </summary>
    public class UpdateLDAPSettingsRequest : IValidatableObject {
        public string? LDAPFQDN { get; set; }
        public string? LDAPForestFQDN { get; set; }
        [Range(4, 9, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        public int LDAPAutoGeneratedPinSize { get; set; }
        [Range(1, 120, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        public int LDAPPollingTime { get; set; }
        public string? LDAPGroupRootOU { get; set; }
        [EnumDataType(typeof(LDAPCredentialMethod))]
        public LDAPCredentialMethod LDAPCredentialMethod { get; set; }
        public bool AllowLDAPCustomFieldSync { get; set; }
        public bool AllowLDAPGroupSync { get; set; }
        public bool AllowLDAPAuthentication { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext) {
            var v = new List<ValidationResult>
            {
                ValidateLdapRootGroupOU(LDAPGroupRootOU)
            };
            return v;
        }

        private static ValidationResult ValidateLdapRootGroupOU(string? val) {
            // Null or empty means no group root is set, and that is accepted.
            if (string.IsNullOrEmpty(val)) {
                return ValidationResult.Success!;
            } else {
                foreach (var v in val.Split(',')) {
                    // Each comma-separated part must look like "OU=name", allowing at most one
                    // whitespace character on each side of '='. For example, "OU=Staff, OU=Corp"
                    // passes, while "CN=Staff,OU=Corp" fails on its first part. A name that itself
                    // contains a comma is split here and fails.
                    if (!Regex.IsMatch(v.Trim(), @"^OU[\s]{0,1}=[\s]{0,1}[\S\s]{1,}$")) {
                        return new ValidationResult(Validation.LDAPInvalidOU, new[] { nameof(LDAPGroupRootOU) });
                    }
                }
                return ValidationResult.Success!;
            }
        }
    }

    public class LDAPUserConflictsResponse {
        public List<LDAPConflictByUser> Results { get; } = [];

        public LDAPUserConflictsResponse(List<LDAPConflictByUser> results) {
            Results = results;
        }

        public ResponseStatus? ResponseStatus { get; set; }

        public class LDAPConflict {
            public LDAPConflictType LDAPConflictType { get; set; }
            public int? ReaderId { get; set; }
            public string? ReaderName { get; set; }
            public int? FloorId { get; set; }
            public string? FloorName { get; set; }
            public int? SiteCode { get; set; }
            public int? CardNumber { get; set; }
        }

        public class LDAPConflictByUser {
            public LDAPConflictByUser() {
                Conflicts = [];
            }

            public List<LDAPConflict> Conflicts { get; set; }
            public string? FirstName { get; set; }
            public string? LastName { get; set; }
            public int Id { get; set; }
        }
    }

    /// <summary>
    /// Request to add a card or PIN field mapping. Attribute rules check lengths and ranges, and
    /// Validate adds the rules that depend on type and method.
    /// </summary>
    public class AddLDAPCardFieldRequest : IValidatableObject {

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public LDAPCredentialMethod CredentialMethod { get; set; }

        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public LDAPCredentialType CredentialType { get; set; }

        [Range(1, 65535, ErrorMessageResourceName = nameof(Validation.AttributeRange), ErrorMessageResourceType = typeof(Validation))]
        public int? FixedSiteCode { get; set; }

        [StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        public string? SiteCodeField { get; set; }

        [StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        public string? CardField { get; set; }

        [StringLength(255, ErrorMessageResourceName = nameof(Validation.AttributeStringLength), ErrorMessageResourceType = typeof(Validation))]
        public string? PinField { get; set; }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext) {
            var c = new List<ValidationResult>();

            // Field rules depend on credential type. PIN needs PinField. CARD needs CardField,
            // plus a site code source that depends on the method.
            if (CredentialType == LDAPCredentialType.PIN) {
                if (string.IsNullOrEmpty(PinField)) {
                    c.Add(new ValidationResult(Validation.PINRequired, new[] { nameof(PinField) }));
                }
            } else if (CredentialType == LDAPCredentialType.CARD) {
                if (string.IsNullOrEmpty(CardField)) {
                    c.Add(new ValidationResult(Validation.CardRequired, new[] { nameof(CardField) }));
                    // Stop early when the card field is missing, so only that one error is
                    // reported and site code checks are skipped.
                    return c;
                }

                if (CredentialMethod == LDAPCredentialMethod.SiteCodePlusValue) {
                    if (!FixedSiteCode.HasValue) {
                        c.Add(new ValidationResult(Validation.SiteCodeRequired, new[] { nameof(FixedSiteCode) }));
                    } else if (FixedSiteCode == 0) {
                        c.Add(new ValidationResult(Validation.SiteCodeInvalid, new[] { nameof(FixedSiteCode) }));
                    }
                } else if (CredentialMethod == LDAPCredentialMethod.SplitLDAPAttribute) {
                    if (string.IsNullOrEmpty(SiteCodeField)) {
                        c.Add(new ValidationResult(Validation.SiteCodeRequired, new[] { nameof(SiteCodeField) }));
                    }
                }
            }

            return c;
        }
    }

    public class LDAPConflictsCountResponse {
        public int? Result { get; set; }
        public ResponseStatus? ResponseStatus { get; set; }
    }

    public class LDAPConfigurationResponse {
        public ADConfiguration? Configuration { get; set; }
        public ResponseStatus? ResponseStatus { get; set; }
    }

    

    public class LDAPAttributeResponse {
        public ResponseStatus? ResponseStatus { get; set; }
        public IEnumerable<string> Results { get; } = [];

        public LDAPAttributeResponse(IEnumerable<string> results) {
            Results = results;
        }
    }

    public class LDAPGroupsRequest {
        [Required(ErrorMessageResourceName = nameof(Validation.AttributeRequired), ErrorMessageResourceType = typeof(Validation))]
        public string? Filter { get; set; }
        public int MaxResults { get; set; }
    }

    public class LDAPGroupsResponse {
        public ResponseStatus? ResponseStatus { get; set; }
        public IEnumerable<ADGroupInfo> Results { get; } = [];

        public LDAPGroupsResponse(IEnumerable<ADGroupInfo> results) {
            Results = results;
        }
    }

    public class LDAPForceRefreshResponse {
        public ResponseStatus? ResponseStatus { get; set; }
    }
}
