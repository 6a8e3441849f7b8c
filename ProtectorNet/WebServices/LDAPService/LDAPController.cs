/*
 * Exposes the admin HTTP endpoints for the directory integration: reading and saving customer
 * settings, mapping directory fields to credentials, listing attributes, groups and conflicts, and
 * managing one or more directory domains. Each action opens its own database context, reads the
 * admin session, and scopes rows by the session's CustomerId. Calls into the AD manager use the
 * session's TenantId. Writes that change how the directory is bound are saved first, and only then
 * does the action call UpdateConfiguration on the AD manager, and sometimes Synchronize or
 * CleanupDomain, so the manager sees committed rows. The private helpers at the end shape domain
 * rows into response items.
 */
namespace ProtectorNet.WebServices.LDAPService;

using AD;

using CommonActors;

using DateHelpers;

using Db;

using Lang;

using Microsoft.AspNetCore.Authorization;

using Microsoft.AspNetCore.Http;

using Microsoft.AspNetCore.Mvc;

using Microsoft.EntityFrameworkCore;

using MultiTenant.Database;

using System.ComponentModel.DataAnnotations;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.Mvc;

/// <summary>
/// Service used for managing the LDAP / Active Directory integration
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[FeatureGate(VendorFeatureFlags.LDAP)]
public class LDAPController(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ACE.Server.ILinkingManager linkingManager, AD.IADManager adManager, ITimeProvider timeProvider, AdminActivity.IAdminActivityFactory adminActivityFactory, Auth.Abstract.IPrivilegeCache privilegeCache) : SydeRo(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
    /// <summary>
    /// Gets the LDAP configuration
    /// </summary>
    /// <response code="200">Returns a configuration object corresponding to the user's LDAP settings</response>
    [HttpGet("/api/LDAP")]
    public async Task<ActionResult<LDAPConfigurationResponse>> GetLDAPConfig(CancellationToken ct = default)
        {
        using MainDatabaseContext db = await GetDb();
        // The session supplies CustomerId, which picks the customer row here, and TenantId, which
        // the other actions pass to the AD manager.
        HCCustomSession session = await GetAdminSession();
        // Both collections are eagerly loaded so the ADConfiguration built below has the
        // credential mappings and the domain list. FirstAsync throws rather than returning null if
        // the session's customer row is missing.
        Customer customer = await db.Customers.Include(e => e.LDAPCredentialConfigurationItems).Include(e => e.LDAPDomainConfigurations).FirstAsync(a => a.Id == session.CustomerId, ct);
        // The response wraps a configuration object built from the customer row, not the raw
        // entity.
        return new OkObjectResult(new LDAPConfigurationResponse { Configuration = new AD.ADConfiguration(customer) });
        }
        
    /// <summary>
    /// Returns all possible attributes that can be sync'd from AD
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [HttpGet("/api/LDAP/Attributes")]
    public async Task<ActionResult<LDAPAttributeResponse>> QueryLDAPAttributes()
        {
        // load the data
        TenantConfig tenant = await GetTenant();

        // Any failure in the attribute lookup, such as an unreachable directory, is swallowed, and
        // the caller gets a 200 with an empty list instead of an error.
        try
            {
            // The attribute names are sorted with the default string comparer before they are
            // returned.
            List<string> attributes = (await _adManager.FindPossibleAttributesForUser(tenant.Id)).OrderBy(a => a).ToList();
            return new OkObjectResult(new LDAPAttributeResponse(attributes));
            }
        catch
            {
            // The empty result has the same shape as a successful one, so clients cannot tell "no
            // attributes" from "lookup failed".
            return new OkObjectResult(new LDAPAttributeResponse(Array.Empty<string>()));
            }
        }

    /// <summary>
    /// Returns the list of groups that match the given filter
    /// </summary>
    /// <response code="200">Returns the list of groups with the given filter in the AD/LDAP server</response>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [HttpGet("/api/LDAP/Groups")]
    public async Task<ActionResult<LDAPGroupsResponse>> QueryLDAPGroups([FromQuery] LDAPGroupsRequest request)
        {
        // load the data
        TenantConfig tenant = await GetTenant();
        // The filter text and optional DomainId from the query string go unchanged to the AD
        // manager. Sorting by Name happens in memory after the lookup returns.
        List<ADGroupInfo> groups = await _adManager.FindGroups(tenant.Id, request.Filter, request.DomainId);
        return new OkObjectResult(new LDAPGroupsResponse(groups.OrderBy(a => a.Name)));
        }

    /// <summary>
    /// Forces a LDAP synchnronization
    /// </summary>
    /// <response code="200">When the synchronization request succeeded</response>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [HttpPost("/api/LDAP/ForceSync")]
    public async Task<ActionResult<LDAPForceRefreshResponse>> ForceLDAPSync()
        {
        // Only TenantId is needed here, because the sync runs for the whole tenant and not for a
        // single customer row.
        HCCustomSession session = await GetAdminSession();

        // The request waits for the full synchronization call to return, so the response is sent
        // only after Synchronize completes or throws.
        await _adManager.Synchronize(session.TenantId, ADSyncMode.FullSync);

        // The response object carries no data. Reaching it means the sync call did not throw.
        return new OkObjectResult(new LDAPForceRefreshResponse());
        }

    /// <summary>
    /// Forces a LDAP configuration refresh
    /// </summary>
    /// <response code="200">When the refresh request succeeded</response>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [HttpPost("/api/LDAP/ForceRefresh")]
    public async Task<ActionResult<LDAPForceRefreshResponse>> ForceLDAPRefresh()
        {
        // Both the tenant and the customer id are passed on, because the cache clear takes both.
        HCCustomSession session = await GetAdminSession();

        // The cache is cleared before the configuration update, so the reload triggered next does
        // not reuse cached directory data. Passing true to UpdateConfiguration here differs from
        // every other caller in this controller, which all pass false.
        await _adManager.ClearCache(session.TenantId, session.CustomerId);

        // invalidate
        await _adManager.UpdateConfiguration(session.TenantId, true);
        // The response is empty and signals only that both manager calls finished.
        return new OkObjectResult(new LDAPForceRefreshResponse());
        }

    /// <summary>
    /// Returns the number of conflicts in the AD configuration
    /// </summary>
    [ServiceReturnType(typeof(LDAPConflictsCountResponse))]
    [HttpGet("/api/LDAP/Conflicts/Count")]
    public async Task<ActionResult<LDAPConflictsCountResponse>> GetConflictCount()
        {
        using MainDatabaseContext db = await GetDb();

        // The count excludes UnknownGroup conflicts, the same filter GetLDAPConflicts uses, so the
        // badge count matches the listed conflicts.
        return new OkObjectResult(new LDAPConflictsCountResponse { Result = await db.LDAPConflicts.Where(e => e.ConflictType != LDAPConflictType.UnknownGroup).CountAsync() });
        }

    /// <summary>
    /// Returns the conflicts in the AD configuration, grouped by user
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [HttpGet("/api/LDAP/Conflicts")]
    public async Task<ActionResult<LDAPUserConflictsResponse>> GetLDAPConflicts()
        {
        using MainDatabaseContext db = await GetDb();
        // The session is fetched although the conflict query below does not use it.
        HCCustomSession session = await GetAdminSession();

        // load data
        List<LDAPUserConflictsResponse.LDAPConflictByUser> results = (await db.LDAPConflicts
                        .Where(e => e.ConflictType != LDAPConflictType.UnknownGroup)
                        .Include(e => e.User)
                        .ToListAsync()
        ).GroupBy(a => a.UserId)
        .Select(a => new LDAPUserConflictsResponse.LDAPConflictByUser
            {
            Id = a.Key,
            FirstName = a.First().User.FirstName,
            LastName = a.First().User.LastName,
            Conflicts = a.Select(b => new LDAPUserConflictsResponse.LDAPConflict
            {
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

        // Filtering and the User join run in the database. Grouping by UserId, picking names from
        // the first conflict's User, and sorting by last name then first name all run in memory on
        // the loaded list.
        return new OkObjectResult(new LDAPUserConflictsResponse(results));
        }

    /// <summary>
    /// Adds an LDAP credential configuration item
    /// </summary>
    /// <param name="request">LDAP Card Field Add Request</param>
    /// <response code="200">With the ID of the added record</response>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [HttpPost("/api/LDAP/Cards")]
    public async Task<ActionResult<WebAPI.Common.DTOs.GenericAddResponse>> Post([FromBody] AddLDAPCardFieldRequest request)
        {
        using MainDatabaseContext db = await GetDb();
        // CustomerId comes from the session, never from the request body, so a mapping is always
        // created under the caller's own customer.
        HCCustomSession session = await GetAdminSession();
        // The request's field names and fixed site code are copied as given, with no checks in
        // this method.
        LDAPCredentialConfigurationItem record = new LDAPCredentialConfigurationItem
            {
            CardField = request.CardField,
            CredentialMethod = request.CredentialMethod,
            CredentialType = request.CredentialType,
            FixedSiteCode = request.FixedSiteCode,
            PinField = request.PinField,
            SiteCodeField = request.SiteCodeField,
            CustomerId = session.CustomerId
            };

        // The new item is attached through the customer's collection and also carries CustomerId,
        // so both sides of the relation point at the same customer.
        Customer customer = await db.Customers.Where(a => a.Id == session.CustomerId).FirstAsync();
        customer.LDAPCredentialConfigurationItems.Add(record);
        // After SaveChangesAsync the database-generated key is filled in on record, which is why
        // record.Id can be returned below.
        await db.SaveChangesAsync();

        // The returned Id is the new mapping's key.
        return new OkObjectResult(new WebAPI.Common.DTOs.GenericAddResponse { Id = record.Id });
        }

    /// <summary>
    /// Deletes an LDAP credential configuration item
    /// </summary>
    /// <param name="id">ID of the item to be deleted</param>
    /// <response code="200">With the ID of the LDAP Credential Configuration Item deleted that was associated with the ID parameter in the request passed in as part of the URI</response>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [HttpDelete("/api/LDAP/Cards/{id}")]
    public async Task<ActionResult<WebAPI.Common.DTOs.GenericDeleteResponse>> Delete([FromRoute] int id)
        {
        using MainDatabaseContext db = await GetDb();
        // The session scopes the lookup below to the caller's customer.
        HCCustomSession session = await GetAdminSession();

        // The query goes through the session customer's collection, so an id that belongs to
        // another customer finds nothing and gets a 404, the same as an unknown id.
        // AssociatedCards is included because the loop below changes each card.
        LDAPCredentialConfigurationItem? record = await db.Customers.Where(a => a.Id == session.CustomerId).SelectMany(a => a.LDAPCredentialConfigurationItems).Include(a => a.AssociatedCards).Where(a => a.Id == id).FirstOrDefaultAsync();
        if (record == null)
            return new NotFoundObjectResult(id);

        // The cards are copied to a separate list first, because the loop removes items from
        // record.AssociatedCards and changing a collection while enumerating it throws.
        List<Card> cards = record.AssociatedCards.ToList();
        // Each linked card is soft-deleted by stamping DeletedOn, then unlinked from the mapping,
        // so the cards stay in the database but are no longer tied to the mapping being removed.
        foreach(Card card in cards)
            {
            // UtcNow is read once per card, so cards in the same request can get slightly
            // different timestamps.
            card.DeletedOn = _timeProvider.UtcNow();
            // Each card is unlinked from the mapping before the mapping itself is removed, in the
            // same save.
            record.AssociatedCards.Remove(card);
            }

        // The mapping row itself is hard-deleted, and the single save below commits the card
        // updates and the removal together.
        db.LDAPCredentialConfigurationItems.Remove(record);
        await db.SaveChangesAsync();

        // The response echoes the route id, which matches the deleted record.
        return new OkObjectResult(new WebAPI.Common.DTOs.GenericDeleteResponse { Id = id });
        }

    /// <summary>
    /// Manages the customer's LDAP settings
    /// </summary>
    /// <param name="request">Contains the updates to the LDAP settings</param>
    /// <response code="200">With the result of the update attempt</response>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [IgnoreLicenseRequestFilter]
    [HttpPut("/api/LDAP")]
    public async Task<ActionResult<WebAPI.Common.DTOs.GenericUpdateResponse>> Put([FromBody] UpdateLDAPSettingsRequest request)
        {
        using MainDatabaseContext db = await GetDb();
        // The customer row is looked up through the session, so an admin can only change their own
        // customer's settings.
        HCCustomSession session = await GetAdminSession();
        // A missing customer row produces a validation error response instead of an exception.
        Customer? record = await db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefaultAsync();
        if (record == null)
            return await ReturnValidationError(request, new ValidationResult(Validation.RecordNotFound));

        // Only a change in polling time tells the AD manager to reload. The other flags are saved
        // but cause no reload from here.
        bool needsRefresh = false;

        // These four values are always overwritten from the request, even when they are unchanged.
        record.LDAPAutoGeneratedPinSize = request.LDAPAutoGeneratedPinSize;
        record.AllowLDAPAuthentication = request.AllowLDAPAuthentication;
        record.AllowLDAPCustomFieldSync = request.AllowLDAPCustomFieldSync;
        record.AllowLDAPGroupSync = request.AllowLDAPGroupSync;
        // Comparing before assigning lets an unchanged polling time skip the reload. For example,
        // 15 saved and 15 sent leaves needsRefresh false.
        if (record.LDAPPollingTime != request.LDAPPollingTime)
            {
            // The new polling time is stored and the reload is flagged in the same branch.
            record.LDAPPollingTime = request.LDAPPollingTime;
            // The reload is recorded here but runs only after the save below, so the manager reads
            // the stored polling time.
            needsRefresh = true;
            }

        // changes is the number of rows EF Core wrote. When every field already matched it can be
        // 0, and the call still succeeds.
        int changes = await db.SaveChangesAsync();

        // UpdateConfiguration runs only when the polling time changed, and only after the save.
        if (needsRefresh)
            await _adManager.UpdateConfiguration(session.TenantId, false);

        // Changes is the row count reported by SaveChangesAsync, and Id is the customer's key.
        return new OkObjectResult(new WebAPI.Common.DTOs.GenericUpdateResponse { Changes = changes, Id = record.Id });
        }

    /// <summary>
    /// Returns all LDAP domains configured for the current customer
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [HttpGet("/api/LDAP/Domains")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<ActionResult<LDAPDomainsResponse>> GetDomains(CancellationToken cancellationToken)
        {
        using MainDatabaseContext db = await GetDb();
        // The session's CustomerId limits the domain list to the caller's own domains.
        HCCustomSession session = await GetAdminSession();

        // Only the caller's domains are loaded. Ordering happens in memory in the loop below.
        List<LDAPDomainConfiguration> domains = await db.LDAPDomainConfigurations
            .Where(d => d.CustomerId == session.CustomerId)
            .ToListAsync(cancellationToken);

        // The result list is filled in the order the loop visits the domains.
        var results = new List<LDAPDomainItem>();
        // Sorting descending on IsPrimary puts the primary domain first, because true sorts after
        // false. The rest follow alphabetically by FQDN.
        foreach (var d in domains.OrderByDescending(a => a.IsPrimary).ThenBy(a => a.DomainFQDN))
            {
            // The DN suffix is used to attribute users and groups to this domain by the end of
            // their stored LDAPPath. For example, "emea.corp.local" becomes
            // "dc=emea,dc=corp,dc=local".
            string domainDn = BuildDomainDn(d.DomainFQDN);
            // Only live LDAP-sourced users with a path count. The path is lowercased so that a
            // stored "DC=EMEA,DC=Corp,DC=Local" matches the lowercased suffix.
            int users = await db.Users.CountAsync(u => u.UserSource == ObjectSource.LDAP && u.DeletedOn == null && u.LDAPPath != null && u.LDAPPath.ToLower().EndsWith(domainDn), cancellationToken);
            // Groups are matched with the same rules as users, limited to live Active
            // Directory-sourced groups with a path. Each domain costs two count queries.
            int groups = await db.AccessPrivilegeGroups.CountAsync(a => a.GroupSource == ObjectSource.LDAP && a.DeletedOn == null && a.LDAPPath != null && a.LDAPPath.ToLower().EndsWith(domainDn), cancellationToken);
            results.Add(ToDomainItem(d, users, groups));
            }

        // The results keep the primary-first, then alphabetical, order set by the loop.
        return new OkObjectResult(new LDAPDomainsResponse { Results = results });
        }

    /// <summary>
    /// Lists the available AD domains, each flagged with whether the customer
    /// already has it configured.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [HttpGet("/api/LDAP/AvailableDomains")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<ActionResult<LDAPAvailableDomainsResponse>> GetAvailableDomains(CancellationToken cancellationToken)
        {
        using MainDatabaseContext db = await GetDb();
        // The session scopes the configured-domain lookup below to the caller's customer.
        HCCustomSession session = await GetAdminSession();

        // The customer's configured FQDNs are lowercased into a set, with nulls dropped, so the
        // match below ignores case. For example, "Corp.Local" configured marks "corp.local" as
        // already configured.
        var configured = (await db.LDAPDomainConfigurations.Where(d => d.CustomerId == session.CustomerId).Select(d => d.DomainFQDN).ToListAsync(cancellationToken))
            .Where(f => f != null)
            .Select(f => f!.ToLower())
            .ToHashSet();

        // The domain list comes from the AD manager and not from the database, so it can include
        // domains the customer has not added.
        var available = await _adManager.FindAvailableDomains();
        // Each returned item is changed in place. An item with a null FQDN is always marked not
        // configured.
        foreach (var a in available)
            a.AlreadyConfigured = a.DomainFQDN != null && configured.Contains(a.DomainFQDN.ToLower());

        // The response returns the same list objects the AD manager produced, with the flag now
        // set.
        return new OkObjectResult(new LDAPAvailableDomainsResponse { Results = available });
        }

    /// <summary>
    /// Adds a new LDAP domain configuration for the current customer
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [HttpPost("/api/LDAP/Domains")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<WebAPI.Common.DTOs.GenericAddResponse>> AddDomain([FromBody] LDAPDomainRequest request)
        {

        using MainDatabaseContext db = await GetDb();
        // The session fixes which customer the new domain belongs to.
        HCCustomSession session = await GetAdminSession();
        
        // The existence check runs before the insert, so the customer's first domain becomes
        // primary and every later one is added as non-primary.
        bool hasExisting = await db.LDAPDomainConfigurations.AnyAsync(d => d.CustomerId == session.CustomerId);
        // Only DomainFQDN is trimmed. The other fields are stored as sent.
        var record = new LDAPDomainConfiguration
            {
            CustomerId = session.CustomerId,
            DomainFQDN = request.DomainFQDN.Trim(),
            ServerFQDN = request.ServerFQDN,
            ForestFQDN = request.ForestFQDN,
            GroupRootOU = request.GroupRootOU,
            NetBiosName = request.NetBiosName,
            UpnSuffixes = request.UpnSuffixes,
            Enabled = request.Enabled,
            IsPrimary = !hasExisting
            };

        // The row is saved before the AD manager is told to reload and run a full sync, so both
        // steps see the new domain.
        db.LDAPDomainConfigurations.Add(record);
        // After the save, the new domain's database key is available on record.Id.
        await db.SaveChangesAsync();

        // The configuration reload comes before the full sync, so the sync runs against the
        // configuration that includes the new domain.
        await _adManager.UpdateConfiguration(session.TenantId, false);
        // Adding a domain always triggers a full sync, which this request waits for before it
        // responds.
        await _adManager.Synchronize(session.TenantId, ADSyncMode.FullSync);

        // The returned Id is the new domain configuration's key.
        return new OkObjectResult(new WebAPI.Common.DTOs.GenericAddResponse { Id = record.Id });
        }

    /// <summary>
    /// Updates an LDAP domain configuration
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [HttpPut("/api/LDAP/Domains/{id}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WebAPI.Common.DTOs.GenericUpdateResponse>> UpdateDomain([FromRoute] int id, [FromBody] LDAPDomainRequest request)
        {
        using MainDatabaseContext db = await GetDb();
        // The session limits the lookup below to the caller's customer.
        HCCustomSession session = await GetAdminSession();

        // Filtering on both id and CustomerId means another customer's domain id returns 404.
        LDAPDomainConfiguration? record = await db.LDAPDomainConfigurations.FirstOrDefaultAsync(d => d.Id == id && d.CustomerId == session.CustomerId);
        // An unknown id, or one owned by another customer, returns 404 with the id echoed.
        if (record == null)
            return new NotFoundObjectResult(id);

        // The comparison runs before any field is overwritten, because it needs the old values.
        // Names are compared ignoring case, and a null server or OU counts as empty, so
        // "Corp.Local" against "corp.local" or null against "" is no change.
        bool rebind = !string.Equals(record.DomainFQDN, request.DomainFQDN?.Trim(), StringComparison.OrdinalIgnoreCase) ||
                      !string.Equals(record.ServerFQDN ?? string.Empty, request.ServerFQDN ?? string.Empty, StringComparison.OrdinalIgnoreCase) ||
                      !string.Equals(record.GroupRootOU ?? string.Empty, request.GroupRootOU ?? string.Empty, StringComparison.OrdinalIgnoreCase) ||
                      record.Enabled != request.Enabled;

        // ForestFQDN, NetBiosName and UpnSuffixes are saved too, but changing only those leaves
        // rebind false and skips the reload.
        record.DomainFQDN = request.DomainFQDN.Trim();
        // The remaining fields are copied as sent, without trimming.
        record.ServerFQDN = request.ServerFQDN;
        record.ForestFQDN = request.ForestFQDN;
        record.GroupRootOU = request.GroupRootOU;
        record.NetBiosName = request.NetBiosName;
        record.UpnSuffixes = request.UpnSuffixes;
        record.Enabled = request.Enabled;

        // The update is saved before any reload, so the AD manager sees the new values.
        int changes = await db.SaveChangesAsync();

        // The AD manager reloads only when rebind is true, after the save.
        if (rebind)
            await _adManager.UpdateConfiguration(session.TenantId, false);

        // Changes can be 0 when the request matched the stored values.
        return new OkObjectResult(new WebAPI.Common.DTOs.GenericUpdateResponse { Changes = changes, Id = record.Id });
        }

    /// <summary>
    /// Promotes an LDAP domain configuration to primary
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [HttpPost("/api/LDAP/Domains/{id}/SetPrimary")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WebAPI.Common.DTOs.GenericUpdateResponse>> SetPrimaryDomain([FromRoute] int id)
        {
        using MainDatabaseContext db = await GetDb();
        // The session scopes the domain load below to the caller's customer.
        HCCustomSession session = await GetAdminSession();

        // All of the customer's domains are loaded, not only the target, because every row's
        // IsPrimary flag is rewritten below.
        List<LDAPDomainConfiguration> domains = await db.LDAPDomainConfigurations
            .Where(d => d.CustomerId == session.CustomerId)
            .ToListAsync();

        // The target is looked up in the customer's own list, so an id from another customer gives
        // 404.
        LDAPDomainConfiguration? target = domains.FirstOrDefault(d => d.Id == id);
        // An id not found among the customer's domains returns 404.
        if (target == null)
            return new NotFoundObjectResult(id);

        // A disabled domain cannot become primary. It gets a 400 and nothing is changed.
        if (!target.Enabled)
            return new BadRequestObjectResult(new WebAPI.Common.DTOs.GenericUpdateResponse { Id = id });

        // Setting every row from one comparison leaves exactly one primary among the customer's
        // domains, whatever the flags were before.
        foreach (var d in domains)
            d.IsPrimary = d.Id == id;

        // Promoting the domain that is already primary writes no rows, so changes is 0, but the
        // reload below still runs.
        int changes = await db.SaveChangesAsync();

        // The reload runs after every successful promotion, even when no rows changed.
        await _adManager.UpdateConfiguration(session.TenantId, false);

        // Id is the promoted domain's key, and Changes is the row count from the save.
        return new OkObjectResult(new WebAPI.Common.DTOs.GenericUpdateResponse { Changes = changes, Id = id });
        }

    /// <summary>
    /// Deletes an LDAP domain configuration. The primary domain cannot be deleted.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [HttpDelete("/api/LDAP/Domains/{id}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WebAPI.Common.DTOs.GenericDeleteResponse>> DeleteDomain([FromRoute] int id)
        {
        using MainDatabaseContext db = await GetDb();
        // The session scopes the lookup below to the caller's customer.
        HCCustomSession session = await GetAdminSession();

        // Filtering on CustomerId keeps one customer from deleting another's domain.
        LDAPDomainConfiguration? record = await db.LDAPDomainConfigurations.FirstOrDefaultAsync(d => d.Id == id && d.CustomerId == session.CustomerId);
        // An unknown id, or one owned by another customer, returns 404.
        if (record == null)
            return new NotFoundObjectResult(id);

        // The primary domain is refused with 400. Another domain has to be made primary first.
        if (record.IsPrimary)
            return new BadRequestObjectResult(new WebAPI.Common.DTOs.GenericDeleteResponse { Id = id });

        // disable the domain, then clean up its AD data
        record.Enabled = false;
        // The row is not removed. It is saved as disabled before cleanup, so it stays in the table
        // and can be re-enabled through UpdateDomain.
        await db.SaveChangesAsync();
        // CleanupDomain runs after the save and before the reload. The reload then sees the domain
        // already disabled.
        await _adManager.CleanupDomain(session.TenantId, record.Id);
        // The configuration reload comes last, after both the save and the cleanup.
        await _adManager.UpdateConfiguration(session.TenantId, false);

        // The response echoes the route id of the disabled domain.
        return new OkObjectResult(new WebAPI.Common.DTOs.GenericDeleteResponse { Id = id });
        }

    /// <summary>
    /// Tests connectivity to an LDAP domain configuration
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_LDAP)]
    [HttpPost("/api/LDAP/Domains/Test")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<ActionResult<LDAPDomainTestResponse>> TestDomainConnection([FromBody] LDAPDomainTestRequest request)
        {
        // The test uses only the three FQDNs from the request. Nothing is read from or written to
        // the database, so domains can be tested before they are saved.
        var result = await _adManager.TestDomain(new AD.ADDomainInfo
            {
            DomainFQDN = request.DomainFQDN,
            ServerFQDN = request.ServerFQDN,
            ForestFQDN = request.ForestFQDN
            });

        // The manager's result is copied field by field. A failed test still returns 200, with
        // Success set to false.
        return new OkObjectResult(new LDAPDomainTestResponse
            {
            Success = result.Success,
            Message = result.Message,
            ServerUsed = result.ServerUsed
            });
        }

    /// <summary>
    /// Each dot-separated label becomes a DC component and the result is lowercased. For example,
    /// "emea.corp.local" becomes "dc=emea,dc=corp,dc=local". An empty label, as in a trailing dot,
    /// yields an empty "DC=" part.
    /// </summary>
    private static string BuildDomainDn(string fqdn)
        => string.Join(",", fqdn.Split('.').Select(p => "DC=" + p)).ToLower();

    /// <summary>
    /// The kind is computed from the stored names and is not persisted. An empty ForestFQDN falls
    /// back to the domain itself, so such a domain is always "forest-root".
    /// </summary>
    private static string DeriveKind(LDAPDomainConfiguration d)
        {
        // A null or empty ForestFQDN makes forest equal to DomainFQDN, which the check below
        // reports as "forest-root".
        string forest = string.IsNullOrEmpty(d.ForestFQDN) ? d.DomainFQDN : d.ForestFQDN!;
        // A domain equal to its forest, ignoring case, is the root. For example, "corp.local" with
        // forest "corp.local" is "forest-root".
        if (string.Equals(d.DomainFQDN, forest, StringComparison.OrdinalIgnoreCase))
            return "forest-root";
        // The leading dot requires a whole-label suffix. "emea.corp.local" under "corp.local" is
        // "child", but "xcorp.local" under "corp.local" falls through to "trust".
        if (d.DomainFQDN.EndsWith("." + forest, StringComparison.OrdinalIgnoreCase))
            return "child";
        // Any domain that is neither the forest nor under it, such as "partner.local" with forest
        // "corp.local", is labelled "trust".
        return "trust";
        }

    /// <summary>
    /// The stored fields are copied as is. Kind is derived, and the two counts come from
    /// GetDomains.
    /// </summary>
    private static LDAPDomainItem ToDomainItem(LDAPDomainConfiguration d, int users, int groups) => new()
        {
        Id = d.Id,
        DomainFQDN = d.DomainFQDN,
        ServerFQDN = d.ServerFQDN,
        ForestFQDN = d.ForestFQDN,
        GroupRootOU = d.GroupRootOU,
        NetBiosName = d.NetBiosName,
        UpnSuffixes = d.UpnSuffixes,
        Enabled = d.Enabled,
        IsPrimary = d.IsPrimary,
        LastSync = d.LastSync,
        Kind = DeriveKind(d),
        Users = users,
        Groups = groups
        };

    /// <summary>
    /// The injected AD manager is kept in a field and used by every action that talks to the
    /// directory.
    /// </summary>
    private readonly AD.IADManager _adManager = adManager;
    /// <summary>
    /// The injected time provider is used only to stamp DeletedOn on cards in Delete.
    /// </summary>
    private readonly ITimeProvider _timeProvider = timeProvider;
    }
