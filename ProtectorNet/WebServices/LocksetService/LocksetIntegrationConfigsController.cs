/*
 * Exposes the HTTP API for lockset integration site configurations and the background jobs that
 * push settings to locksets. Read actions join stored config rows with the tenant's local Sites
 * and Partitions. Write actions rename a site, merge new connection settings, or run provisioning
 * and deletion recipes through the workflow orchestrator and wait for them to finish. Job actions
 * read LocksetIntegrationJobs and their JobItems to report progress, queue per-lockset settings
 * jobs through the configure starter, and mark active items as skipped. Stored config JSON is
 * decrypted before it is parsed and encrypted again on save. The "****" secret placeholder that
 * GetById returns is treated by UpdateConnectionInfo as "keep the stored value".
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Abstract.Configuration;
using ProtectorNet.Lockset.Abstract.Models;
using ProtectorNet.Lockset.Abstract.Recipes;
using ProtectorNet.Lockset.Abstract.Repositories;
using ProtectorNet.Lockset.IntegrationEngine.Abstractions.Repositories;
using ProtectorNet.Lockset.IntegrationEngine.Registry;
using ProtectorNet.Lockset.IntegrationEngine.Workflow;
using ProtectorNet.Lockset.IntegrationEngine.Workflow.Recipes;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebServices.LocksetService;

/// <summary>
/// Callers must authenticate with one of these three schemes, and every action in the class sits
/// behind the EPlex vendor feature flag.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
[FeatureGate(VendorFeatureFlags.EPlex)]
public class LocksetIntegrationConfigsController : SydeRo
{
    /// <summary>
    /// Maps an integration key to its registration. UpdateConnectionInfo reads that registration's
    /// optional OnConfigUpdated callback.
    /// </summary>
    private readonly LocksetIntegrationResolver _resolver;
    /// <summary>
    /// The provisioning recipe that InitConfig runs to create or update a site config.
    /// </summary>
    private readonly DefaultProvisioningRecipe _recipe;
    /// <summary>
    /// Vendor-specific delete recipes. DeleteSite takes the first one whose IntegrationKey matches
    /// and falls back to the generic DeleteSiteRecipe when none matches.
    /// </summary>
    private readonly IEnumerable<IDeleteSiteRecipe> _vendorDeleteSiteRecipes;
    /// <summary>
    /// Runs workflow recipes against a context. Both callers here pass wait: true, so the request
    /// stays open until the recipe ends.
    /// </summary>
    private readonly LocksetWorkflowOrchestrator _orchestrator;
    /// <summary>
    /// Creates the DI scopes handed to the context factory and to the OnConfigUpdated callback.
    /// Each scope lives until its action returns.
    /// </summary>
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILocksetIntegrationContextFactory _locksetIntegrationContextFactory;
    private readonly IIntegrationConfigRepository _configrepo;
    /// <summary>
    /// Queues gateway-configure and per-lockset settings jobs and returns their ids.
    /// </summary>
    private readonly ILocksetConfigureStarter _configureStarter;
    private readonly ILogger<LocksetIntegrationConfigsController> _logger;
    private readonly ILocksetConfigureStarter _starter;
    /// <summary>
    /// Decides whether stored config JSON is encrypted and converts it in both directions. Every
    /// action that parses or saves ConfigJson goes through it.
    /// </summary>
    private readonly LocksetConfigJsonCrypto _crypto;
    /// <summary>
    /// Used in UpdateConnectionInfo to obtain the lockset session manager.
    /// </summary>
    private readonly IServiceProvider _rootSp;

    /// <summary>
    /// The first five dependencies are passed to the base class. The rest are stored as given, with
    /// no null checks.
    /// </summary>
    public LocksetIntegrationConfigsController(
        IMultiTenantConfigurationManager multiTenantConfigurationManager,
        ITenantDatabaseLocator dbLocator,
        ILinkingManager linkingManager,
        IAdminActivityFactory adminActivityFactory,
        IPrivilegeCache privilegeCache,
        IServiceScopeFactory scopeFactory,
        ILocksetIntegrationContextFactory locksetIntegrationContextFactory,
        IIntegrationConfigRepository configrepo,
        LocksetIntegrationResolver resolver,
        DefaultProvisioningRecipe recipe,
        IEnumerable<IDeleteSiteRecipe> vendorDeleteSiteRecipes,
        LocksetWorkflowOrchestrator orchestrator,
        ILocksetConfigureStarter configureStarter
        , ILogger<LocksetIntegrationConfigsController> logger,
        ILocksetConfigureStarter starter,
        LocksetConfigJsonCrypto crypto,
        IServiceProvider rootSp)
        : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _resolver = resolver;
        _recipe = recipe;
        _vendorDeleteSiteRecipes = vendorDeleteSiteRecipes;
        _orchestrator = orchestrator;
        _scopeFactory = scopeFactory;
        _locksetIntegrationContextFactory = locksetIntegrationContextFactory;
        _configrepo = configrepo;
        _configureStarter = configureStarter;
        _logger = logger;
        _starter = starter;
        _crypto = crypto;
        _rootSp = rootSp;
    }

    /// <summary>
    /// Returns one tenant site config, found by integration key and external site reference. Local
    /// site and partition are attached by id, and ConfigJson is decrypted with the client secret
    /// masked.
    /// </summary>
    [HttpGet("api/LocksetIntegrationConfig/{integrationKey}/{siteReference}")]
    public async Task<IActionResult> GetById(string integrationKey, string siteReference, CancellationToken ct)
    {

        await using var db = await GetDb();
        var session = await GetAdminSession();
        // The tenant id comes from the admin session, so a reference that belongs to another
        // tenant's config yields not found.
        var siteConfig = await _configrepo.GetBySiteIdAsync(session.TenantId, integrationKey, siteReference,
            ct);
        if (siteConfig is null)
            return ReturnNotFoundError(nameof(siteReference), siteReference);

        // AssociatedSite and AssociatedPartition are null when no row has the stored id, and
        // IsEngageManaged is always false here.
        var temp = new SitesResponse
        {
            SiteReference = siteConfig.ExternalSiteId,
            Name = siteConfig.Name,
            IsEngageManaged = false,
            AssociatedSite = await db.Sites.Where(e => e.Id == siteConfig.SiteId).FirstOrDefaultAsync(ct),
            AssociatedPartition = await db.Partitions.Where(e => e.Id == siteConfig.PartitionId).FirstOrDefaultAsync(ct),
            ConfigJson = MaskConfigJson(siteConfig.ConfigJson)
        };

        return new OkObjectResult(new GenericFindResponse<SitesResponse>(temp));
    }
    // 2) List Config by filtered by IntegrationKey Identifier
    [HttpGet("api/lockset-integrations/by-integration-key/{integrationKey}")]
    public async Task<IActionResult> List(string integrationKey, [FromQuery] GenericPagedRequest<SitesResponse> request, CancellationToken ct)
    {
        // Lists a tenant's configs for one integration key, shaped like GetById but with no
        // ConfigJson.
        await using var db = await GetDb();
        var session = await GetAdminSession();
        var integrationList = await _configrepo.ListAsync(session.TenantId, integrationKey);

        // Add Partition and Site details - Fetch all partitions and sites referenced
        var sites = await db.Sites.FilterSoftDeleted().ToListAsync(ct);
        // Both lookup tables are loaded whole, with soft-deleted rows removed, and matched in
        // memory. A config that points at a deleted site or partition gets null for that field.
        var partitions = await db.Partitions.FilterSoftDeleted().ToListAsync(ct);

        // Id is set here but not in GetById, and ConfigJson is left out, so the list never carries
        // connection settings.
        var jsonResponse = integrationList
            .Select(item => new SitesResponse
            {
                Id = item.Id,
                SiteReference = item.ExternalSiteId,
                Name = item.Name,
                IsEngageManaged = false,
                AssociatedPartition = partitions.FirstOrDefault(e => e.Id == item.PartitionId),
                AssociatedSite = sites.FirstOrDefault(e => e.Id == item.SiteId),
            })
            .ToList();

        // Paging and sorting run in memory over the already built list through AsQueryable, always
        // ascending by Name.
        return new OkObjectResult(
            await DefaultPagedResponse(jsonResponse.AsQueryable(), request, ct,
                new OrderByDefinition(OrderByDirection.Ascending, nameof(SitesResponse.Name)) //always OrderBy Name
            ));
    }

    // GetSettingsJobStatus — lockset settings update status check (one-to-one)
    [HttpGet("/api/LocksetIntegration/{integrationKey}/{integrationId}/Jobs/SettingsStatus")]
    public async Task<IActionResult> GetSettingsJobStatus(
        [FromRoute] string integrationKey,
        [FromRoute] int integrationId,
        [FromQuery] string jobIds,
        CancellationToken ct = default)
    {
        // Reports progress for a comma-separated list of settings job ids, with one result entry
        // per job found.
        await using var db = await GetDb();

        // A missing or blank jobIds query value is rejected before any query runs.
        if (string.IsNullOrWhiteSpace(jobIds))
            return BadRequest(new { message = "jobIds is required." });

        // Entries that fail to parse become -1 and are dropped with zeros and negatives. For
        // example, "12, x,0,7" yields [12, 7].
        var ids = jobIds
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(s => int.TryParse(s.Trim(), out var n) ? n : -1)
            .Where(n => n > 0)
            .ToList();

        if (!ids.Any())
            return BadRequest(new { message = "No valid job IDs provided." });

        // Jobs are matched by id alone. Ids with no row simply do not appear in results.
        var jobs = await db.LocksetIntegrationJobs
            .Where(j => ids.Contains(j.Id))
            .ToListAsync(ct);

        // A job whose status is in this set will not change again. allDone is computed against it.
        var terminalStatuses = new[] { "Done", "Failed", "Superseded" };
        var results = new List<object>();

        foreach (var job in jobs)
        {
            // Resolve name: DB only — no call to provider
            var locksetName = await ResolveLockNameAsync(db, job.LocksetExternalId, ct) ?? job.LocksetExternalId ?? "Unknown";

            // Single item for this job
            var item = await db.LocksetIntegrationJobItems
                .Where(i => i.LocksetJobId == job.Id)
                .OrderBy(i => i.Id)
                .FirstOrDefaultAsync(ct);

            // Only the lowest-id item of each job is reported. A job with no items shows its own
            // status as the item status and has no error detail.
            var itemStatus = item?.Status ?? job.Status;
            var errorDetail = item?.ErrorDetail;

            results.Add(new
            {
                jobId = job.Id,
                locksetId = job.LocksetExternalId,
                locksetName,
                jobStatus = job.Status,
                itemStatus,
                errorDetail
            });
        }

        // allDone is false when no requested id matched a job. Otherwise it is true only when
        // every found job is terminal, e.g. Done plus Superseded gives true and Done plus Running
        // gives false.
        var allDone = jobs.Count > 0 &&
                      jobs.All(j => terminalStatuses.Contains(j.Status));

        return Ok(new
        {
            allDone,
            results
        });
    }

    // 6) Update NAME - Site Settings/Details
    [HttpPut("api/lockset-integrations/{integrationKey}/configs/{integrationConfigId}/name")]
    public async Task<IActionResult> UpdateSiteName(
        [FromRoute] string integrationKey,
        [FromRoute] int integrationConfigId,
        [FromBody] UpdateSiteNameRequest req,
        CancellationToken ct)
    {
        // Renames a site config within the caller's tenant.
        await using var db = await GetDb();
        var session = await GetAdminSession();

        // Whitespace-only names are rejected with a plain string body, before the config is looked
        // up.
        if (string.IsNullOrWhiteSpace(req.Name))
            return BadRequest("Name is required.");

        // The lookup is scoped by tenant, integration key and config id, and it uses the database
        // context opened above.
        var config = await _configrepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationConfigId, ct);
        if (config is null)
            return ReturnNotFoundError(nameof(integrationConfigId), integrationConfigId);

        // Only the save is guarded. A failure is logged with the config id and new name and
        // returned as a 500 that includes the exception message.
        try
        {
            // The name is changed on the loaded entity, then handed to the repository's upsert
            // with the tenant id.
            config.Name = req.Name;
            await _configrepo.UpsertAsync(session.TenantId, config);
            return Ok(new { Message = "Site name updated.", Name = config.Name });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to update site name. ConfigId={ConfigId} NewName={Name}",
                integrationConfigId, req.Name);

            return StatusCode(500, new { Message = "Failed to update site name.", Detail = ex.Message });
        }
    }

    // 6.1) Update CLIENT ID, CLIENT SECRET and BASE URL - Connection Popout
    [HttpPut("api/lockset-integrations/{integrationKey}/configs/{integrationConfigId}/connection")]
    public async Task<IActionResult> UpdateConnectionInfo(
    [FromRoute] string integrationKey,
    [FromRoute] int integrationConfigId,
    [FromBody] UpdateConnectionRequest req,
    CancellationToken ct)
    {
        // Merges new connection settings into the stored config, saves them encrypted, notifies
        // the integration and restarts its session.
        await using var db = await GetDb();
        var session = await GetAdminSession();

        // A config outside the tenant or integration key returns not found before any decryption
        // happens.
        var config = await _configrepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationConfigId, ct);
        if (config is null)
            return ReturnNotFoundError(nameof(integrationConfigId), integrationConfigId);

        // Use crypto service to safely decrypt before parsing
        var existingJson = _crypto.IsEncrypted(config.ConfigJson)
            ? _crypto.Decrypt(config.ConfigJson)
            : config.ConfigJson;

        // Untyped values deserialize as JsonElement and serialize back unchanged. A literal JSON
        // null becomes an empty dictionary, while malformed JSON throws.
        var existing = System.Text.Json.JsonSerializer
            .Deserialize<Dictionary<string, object>>(existingJson)
            ?? new();

        // A field is overwritten only when it is non-blank and not the "****" mask. A client that
        // sends back GetById's masked secret with a new baseUrl changes only baseUrl.
        if (!string.IsNullOrWhiteSpace(req.BaseUrl) && req.BaseUrl != "****")
            existing["baseUrl"] = req.BaseUrl;
        if (!string.IsNullOrWhiteSpace(req.ClientId) && req.ClientId != "****")
            existing["clientId"] = req.ClientId;
        if (!string.IsNullOrWhiteSpace(req.ClientSecret) && req.ClientSecret != "****")
            existing["clientSecret"] = req.ClientSecret;
        if (!string.IsNullOrWhiteSpace(req.MqttPort) && req.MqttPort != "****")
            existing["mqttPort"] = req.MqttPort;

        // Keys the request does not touch survive the merge, because the existing dictionary is
        // reserialized as a whole.
        var newConfigJson = System.Text.Json.JsonSerializer.Serialize(existing);

        // Encrypt before saving
        config.ConfigJson = _crypto.Encrypt(newConfigJson);
        // The encrypted JSON is saved before the callback and the session restart, so both run
        // against the persisted config.
        await db.SaveChangesAsync(ct);

        // Notify the integration so it can react to the config change
        var key = IntegrationKey.From(integrationKey);
        // The registration is resolved from the route key after the save, so a key the resolver
        // rejects fails after the change has been stored.
        var reg = _resolver.Resolve(key);
        // This scope lives until the method returns. It supplies services to the OnConfigUpdated
        // callback.
        using var scope = _scopeFactory.CreateScope();
        // The callback is optional. When the descriptor defines none, the notification is skipped.
        reg.Descriptor.OnConfigUpdated?.Invoke(scope.ServiceProvider, integrationConfigId);

        // Restart the session so it immediately uses the new connection settings.
        // Resolved from the root provider rather than the request scope.
        var sessionManager = _rootSp.GetRequiredService<ILocksetSessionManager>();
        if (sessionManager is not null)
        {
            // The old session is stopped before the new one starts, and the new session receives
            // the plaintext merged JSON, not the encrypted stored form.
            await sessionManager.StopSessionAsync(session.TenantId, integrationConfigId, ct);
            await sessionManager.StartSessionAsync(session.TenantId, integrationConfigId, newConfigJson, ct);
        }

        // The response carries no connection values, only a message.
        return Ok(new { message = "Connection info updated." });
    }

    // 7) INIT CONFIG (workflow-driven) — creates/updates local LocksetIntegrationConfig row
    [HttpPost("api/lockset-integration/configs/init-config")]
    public async Task<ActionResult<InitConfigResponse>> InitConfig(
    [FromBody] InitConfigRequest req,
    CancellationToken ct)
    {
        // Runs the provisioning recipe synchronously and returns the identifiers the recipe fills
        // into the workflow context.
        using var scope = _scopeFactory.CreateScope();
        var sp = scope.ServiceProvider;
        await using var db = await GetDb();
        var session = await GetAdminSession();

        if (string.IsNullOrWhiteSpace(req.IntegrationKey))
            return BadRequest("IntegrationKey is required.");

        if (string.IsNullOrWhiteSpace(req.ConfigJson))
            return BadRequest("ConfigJson is required.");

        // ConfigJson may arrive encrypted or plain. The context always receives the plaintext
        // form.
        if (_crypto.IsEncrypted(req.ConfigJson))
            req.ConfigJson = _crypto.Decrypt(req.ConfigJson);

        var integrationKey = IntegrationKey.From(req.IntegrationKey);

        // The context is built in the scope created above, so scoped services used by the recipe
        // share that scope.
        var ctx = _locksetIntegrationContextFactory.CreateForInitConfig(sp, integrationKey);

        ctx.CustomerId = req.CustomerId;
        ctx.SiteId = req.SiteId;
        ctx.PartitionId = req.PartitionId;
        ctx.ConfigJson = req.ConfigJson;
        ctx.SiteName = req.ExternalSiteName;
        // The tenant comes from the session and not from the request body, so the body cannot
        // choose another tenant.
        ctx.TenantId = session.TenantId;

        _logger.LogInformation("InitConfig starting. Key={Key} SiteId={SiteId}",
            integrationKey, req.SiteId);

        // With wait: true the call returns only after the recipe completes. The ids in the
        // response are read back from ctx, where the recipe left them.
        await _orchestrator.StartAsync(_recipe, ctx, ct, wait: true);

        _logger.LogInformation("InitConfig completed. ExternalSiteId={ExternalSiteId}",
            ctx.ExternalSiteId);

        // CorrelationId, ExternalSiteId and IntegrationConfigId are whatever the recipe set on the
        // context. They keep their defaults when a step did not set them.
        return Ok(new InitConfigResponse
        {
            CorrelationId = ctx.CorrelationId,
            ExternalSiteId = ctx.ExternalSiteId,
            IntegrationConfigId = ctx.IntegrationConfigId
        });
    }

    // 7.1) TEST GATEWAY CONFIGURE (CONFIG)
    [HttpPost("api/lockset-integrations/{integrationKey}/gateways/{gatewayExternalId}/configure")]
    public async Task<IActionResult> ConfigureGateway(
    [FromRoute] string integrationKey,
    [FromRoute] string gatewayExternalId,
    [FromBody] ConfigureGatewayRequest req,
    CancellationToken ct)
    {
        // Starts a configure operation for one gateway and returns its id without waiting for it
        // to run.
        var session = await GetAdminSession();
        if (string.IsNullOrWhiteSpace(integrationKey)) return BadRequest("integrationKey is required.");
        if (string.IsNullOrWhiteSpace(gatewayExternalId)) return BadRequest("gatewayExternalId is required.");
        // Zero or negative config ids are rejected. The starter is called only with a positive id.
        if (req.IntegrationConfigId <= 0) return BadRequest("IntegrationConfigId is required.");

        // The session's user name is passed along with the tenant, config id and gateway external
        // id.
        var operationId = await _configureStarter.StartConfigureGatewayAsync(
            session.TenantId,
            IntegrationKey.From(integrationKey),
            req.IntegrationConfigId,
            gatewayExternalId,
            session?.UserName,
            ct);

        return Ok(new
        {
            externalRequestId = operationId
        });
    }

    // 8) DELETE a Site — runs the vendor DeleteSiteRecipe
    [HttpDelete("api/lockset-integrations/{integrationKey}/configs/{integrationConfigId}")]
    public async Task<IActionResult> DeleteSite(
    [FromRoute] string integrationKey,
    [FromRoute] int integrationConfigId,
    CancellationToken ct)
    {
        // Deletes a site at the vendor by running the matching delete recipe with a context filled
        // from the stored config.
        using var scope = _scopeFactory.CreateScope();
        var sp = scope.ServiceProvider;
        var session = await GetAdminSession();
        await using var db = await GetDb();

        if (string.IsNullOrWhiteSpace(integrationKey))
            return BadRequest("integrationKey is required.");

        if (integrationConfigId <= 0)
            return BadRequest("integrationConfigId is required.");

        // Resolve the tenant-scoped config to get the external site ID
        var config = await _configrepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationConfigId, ct);
        // The config must belong to the caller's tenant and integration key, and its
        // ExternalSiteId must be non-blank, before any recipe runs.
        if (config is null)
            return ReturnNotFoundError(nameof(integrationConfigId), integrationConfigId);

        if (string.IsNullOrWhiteSpace(config.ExternalSiteId))
            return BadRequest("This config has no ExternalSiteId — cannot delete from vendor.");

        // The same key value selects the delete recipe and builds the context.
        var key = IntegrationKey.From(integrationKey);

        // The init-config context factory is reused, and every site field is then copied from the
        // stored config and route values.
        var ctx = _locksetIntegrationContextFactory.CreateForInitConfig(sp, key);
        ctx.TenantId = session.TenantId;
        ctx.CustomerId = config.CustomerId;
        ctx.SiteId = config.SiteId;
        ctx.PartitionId = config.PartitionId;
        ctx.ConfigJson = config.ConfigJson;
        ctx.ExternalSiteId = config.ExternalSiteId;
        ctx.IntegrationConfigId = integrationConfigId;
        ctx.SiteName = config.Name;

        // Find the vendor recipe registered for this integration key; fall back to generic if none
        var recipe = _vendorDeleteSiteRecipes.FirstOrDefault(r => r.IntegrationKey == key) as ILocksetWorkflowRecipe
                     ?? new DeleteSiteRecipe();

        // The log records which recipe type was chosen, making a fallback to the generic
        // DeleteSiteRecipe visible.
        _logger.LogInformation("DeleteSite starting. Key={Key} ExternalSiteId={SiteId} ConfigId={ConfigId} Recipe={Recipe}",
            integrationKey, config.ExternalSiteId, integrationConfigId, recipe.GetType().Name);

        // The request waits for the recipe to finish. The success message is returned only after
        // StartAsync completes without throwing.
        await _orchestrator.StartAsync(recipe, ctx, ct, wait: true);

        _logger.LogInformation("DeleteSite completed. ExternalSiteId={ExternalSiteId}", config.ExternalSiteId);

        return Ok(new { Message = $"Site '{config.ExternalSiteId}' successfully deleted.", IntegrationConfigId = integrationConfigId });
    }

    // 9) Get All Sites of the IntegrationKey (Indifferent of Scoping Detail)
    [HttpGet("api/LocksetIntegrationConfig/{integrationKey}/Sites")]
    public async Task<IActionResult> GetAllSites(string integrationKey, string? siteReference, CancellationToken ct)
    {
        // Lists enabled configs for an integration key, limited to partitions the session may view
        // sites in.
        await using var db = await GetDb();
        var session = await GetAdminSession();

        // This stays a query and is composed into the Any below, so the permission filter runs in
        // the database as part of one query.
        var permittedPartitions = db.Partitions.FilterPartitionByPermission(session, Permissions.View_Sites);

        // Rows are read without change tracking. Only enabled configs whose PartitionId is in a
        // permitted partition are returned, and the siteReference parameter is not applied.
        var rows = await db.LocksetIntegrationConfigs
            .AsNoTracking()
            .Where(d => d.IsEnabled && d.IntegrationKey == integrationKey &&
                        // partition must be permitted
                        permittedPartitions.Any(p => p.Id == d.PartitionId))
            .Select(d => new LocksetIntegrationSiteResponse
            {
                Id = d.Id,
                Name = d.Name,
                IntegrationKey = d.IntegrationKey,
                ExternalSiteId = d.ExternalSiteId,
                SiteId = d.SiteId,
                PartitionId = d.PartitionId,
                IsEnabled = d.IsEnabled
            })
            .ToListAsync(ct);

        // The list is returned whole, with no paging or ordering applied.
        return new OkObjectResult(new GenericFindResponse<List<LocksetIntegrationSiteResponse>>(rows));
    }

    // GetDatabaseStatus — full DB view: current running job + all queued jobs (one-to-many)
    [HttpGet("/api/LocksetIntegrationGateway/{externalId}/DatabaseStatus")]
    public async Task<ActionResult<GatewayDatabaseStatusResponse>> GetDatabaseStatus(
        [FromRoute] string externalId,
        CancellationToken ct)
    {
        // Builds a gateway's database view in three parts: the current running job with
        // per-lockset progress, the pending queue, and the latest finished result per lockset.
        await using var db = await GetDb();
        var session = await GetAdminSession();

        // ── 1. Current Running Job ───────────────────────────────────────────
        var runningJob = await db.LocksetIntegrationJobs
            .Where(j => (j.GatewayExternalId == externalId
                     || db.LocksetIntegrationDevices.Any(d => d.ExternalEntityId == j.LocksetExternalId && d.ParentExternalEntityId == externalId))
                        && j.Status == "Running")
            .OrderByDescending(j => j.StartedAt)
            .FirstOrDefaultAsync(ct);

        // Stays null when no running job is found for the gateway.
        GatewayDbStatusDto? dbStatus = null;

        // A running job counts for this gateway when it names the gateway directly or names a
        // lockset device whose parent is the gateway. The one started most recently is used.
        if (runningJob is not null)
        {
            // All items for this running job (one-to-many) — descriptive only
            var runningItems = await db.LocksetIntegrationJobItems
                .Where(i => i.LocksetJobId == runningJob.Id)
                .OrderBy(i => i.Id)
                .ToListAsync(ct);

            var totalCount = runningItems.Count;
            var successCount = runningItems.Count(i => i.Status == "Success");
            var skippedCount = runningItems.Count(i => i.Status == "Skip");
            var failedCount = runningItems.Count(i => i.Status == "Failed");
            var doneCount = successCount + skippedCount + failedCount;
            // Running, Pending and WaitingCompletionResult items are not counted as done. For
            // example, 10 items with 3 Success, 1 Skip and 2 Failed give doneCount 6 and percent
            // 60. Integer division rounds down, so 2 of 3 gives 66.
            var percent = totalCount > 0 ? (doneCount * 100) / totalCount : 0;

            // Group by lockset — descriptive only
            var groups = runningItems
                .GroupBy(i => i.LocksetExternalId ?? "")
                .OrderBy(g => g.Min(i => i.Id));

            // Items with no lockset id are grouped under the empty string, and groups are ordered
            // by their lowest item id.
            var runningLocksets = new List<GatewayDbLocksetProgressDto>();
            foreach (var g in groups)
            {
                var items = g.ToList();
                var lTotal = items.Count;
                var lSuccess = items.Count(i => i.Status == "Success");
                var lSkipped = items.Count(i => i.Status == "Skip");
                var lFailed = items.Count(i => i.Status == "Failed");
                var lDone = lSuccess + lSkipped + lFailed;
                // Same counting rules as the whole-job totals, applied to one lockset's items.
                var lPercent = lTotal > 0 ? (lDone * 100) / lTotal : 0;

                var hasActive = items.Any(i => i.Status == "Running" || i.Status == "WaitingCompletionResult");
                var hasPending = items.Any(i => i.Status == "Pending");
                // Precedence: any active item gives Running. Failed needs every item done with at
                // least one failure, and Done needs every item done with none. For example, 2
                // Success, 1 Failed and 1 Pending gives Pending.
                var overallStatus = hasActive ? "Running"
        : (lFailed > 0 && lDone == lTotal) ? "Failed"
        : (lDone == lTotal && lFailed == 0) ? "Done"
        : "Pending";

                // NotificationKey joins the lockset id and job id with a colon, e.g. "L1:42". The
                // empty-string group resolves to a null Name.
                runningLocksets.Add(new GatewayDbLocksetProgressDto
                {
                    LocksetId = g.Key,
                    Name = await ResolveLockNameAsync(db, g.Key, ct),
                    OverallStatus = overallStatus,
                    TotalItems = lTotal,
                    DoneItems = lDone,
                    SuccessItems = lSuccess,
                    SkipItems = lSkipped,
                    FailedItems = lFailed,
                    Percent = lPercent,
                    NotificationKey = $"{g.Key}:{runningJob.Id}",
                    Items = items.Select(i => new GatewayDbItemDetailDto
                    {
                        RecordType = i.RecordType ?? "",
                        Operation = i.Operation ?? "",
                        Status = i.Status ?? "",
                        ErrorDetail = i.ErrorDetail
                    }).ToList()
                });
            }

            // The job's own lockset id is preferred. Otherwise the first item's lockset id is
            // used, and it may still be null.
            var name = runningJob.LocksetExternalId ??
                       runningItems.Select(i => i.LocksetExternalId).FirstOrDefault();

            // The message comes from the whole-job percent and failure count, not from any single
            // lockset.
            dbStatus = new GatewayDbStatusDto
            {
                OperationId = runningJob.Id,
                LockName = await ResolveLockNameAsync(db, name, ct),
                LocksetId = name,
                StartedOn = runningJob.StartedAt,
                Percent = percent,
                TotalCount = totalCount,
                DoneCount = doneCount,
                SuccessCount = successCount,
                SkippedCount = skippedCount,
                FailedCount = failedCount,
                Message = BuildStatusMessage(percent, failedCount),
                Locksets = runningLocksets
            };
        }

        // ── 2. DB Queue — all pending jobs (one-to-many) ─────────────────────
        var pendingJobs = await db.LocksetIntegrationJobs
            .Where(j => j.GatewayExternalId == externalId && j.Status == "Pending")
            .OrderBy(j => j.TriggeredAt)
            .ToListAsync(ct);

        // Pending jobs are matched by GatewayExternalId only, in oldest-triggered order, and each
        // one triggers its own items query.
        var dbQueue = new List<GatewayDbQueueItemDto>();
        foreach (var job in pendingJobs)
        {
            var opItems = await db.LocksetIntegrationJobItems
                .Where(i => i.LocksetJobId == job.Id)
                .ToListAsync(ct);

            var qName = job.LocksetExternalId ?? opItems.Select(i => i.LocksetExternalId).FirstOrDefault();
            // CredentialCount counts only items whose RecordType is exactly "Credential".
            // TotalCount counts all items of the job.
            dbQueue.Add(new GatewayDbQueueItemDto
            {
                JobId = job.Id,
                LocksetEntityId = qName,
                Name = await ResolveLockNameAsync(db, qName, ct),
                CreatedOn = job.TriggeredAt,
                TotalCount = opItems.Count,
                CredentialCount = opItems.Count(i => i.RecordType == "Credential")
            });
        }

        // Holds at most the 100 most recently finished jobs on this gateway whose status is Done
        // or Failed.
        var runningJobs = await db.LocksetIntegrationJobs
            .Where(j => j.GatewayExternalId == externalId &&
                        (j.Status == "Done" || j.Status == "Failed"))
            .OrderByDescending(j => j.FinishedAt)
            .Take(100)
            .ToListAsync(ct);

        var runningResult = new List<GatewayDbHistoryItemDto>();

        foreach (var job in runningJobs)
        {
            var allItems = await db.LocksetIntegrationJobItems
                .Where(i => i.LocksetJobId == job.Id)
                .ToListAsync(ct);

            var allGroups = allItems
                .GroupBy(i => i.LocksetExternalId ?? "")
                .ToList();

            // Each finished job produces one history row per lockset among its items.
            foreach (var lockset in allGroups)
            {
                var items = lockset.ToList();
                var success = items.Count(i => i.Status == "Success");
                var skipped = items.Count(i => i.Status == "Skip");
                var failed = items.Count(i => i.Status == "Failed");

                // A lockset is up to date only when nothing failed and every item is Success or
                // Skip. A leftover Pending item makes it false.
                var isUpToDate = failed == 0 && (success + skipped == items.Count);

                runningResult.Add(new GatewayDbHistoryItemDto
                {
                    JobId = job.Id,
                    LocksetEntityId = lockset.Key,
                    Name = await ResolveLockNameAsync(db, lockset.Key, ct),
                    FinishedOn = job.FinishedAt,
                    JobStatus = failed > 0 ? "Failed" : "Done",
                    TotalCount = items.Count,
                    SuccessCount = success,
                    SkippedCount = skipped,
                    FailedCount = failed,
                    IsUpToDate = isUpToDate
                });
            }
        }

        // Keeps one row per lockset, the one with the latest FinishedOn. On ties, the row that
        // came first from the finished-job order wins.
        var history = runningResult
            .GroupBy(h => h.LocksetEntityId)
            .Select(g => g
                .OrderByDescending(h => h.FinishedOn)
                .First())
            .ToList();

        return Ok(new GatewayDatabaseStatusResponse
        {
            DbStatus = dbStatus,
            DbQueue = dbQueue,
            History = history
        });
    }

    // UpdateAllLockSettings — queues settings update for all child Locksets on a gateway
    [HttpPut("/api/LocksetIntegration/{integrationKey}/{integrationId}/Gateway/{externalGatewayId}/Settings")]
    public async Task<IActionResult> UpdateAllLockSettings(
        [FromRoute] string integrationKey,
        [FromRoute] int integrationId,
        [FromRoute] string externalGatewayId,
        [FromBody] UpdateLockSettingsRequest request,
        CancellationToken ct = default)
    {
        // Queues a settings job for each eligible lockset under a gateway and returns the ids of
        // the jobs that were queued.
        await using var db = await GetDb();
        var session = await GetAdminSession();

        var integrationConfig = await _configrepo.GetByIdAsync(session.TenantId, db, integrationKey, integrationId, ct);
        if (integrationConfig is null)
            return ReturnNotFoundError(nameof(integrationId), integrationId);

        // Eligible means not soft-deleted, parented to this gateway within this config, of type
        // Lockset, with VendorSyncStatus 0, and referenced by at least one non-deleted door.
        var locksets = await db.LocksetIntegrationDevices
            .FilterSoftDeleted()
            .Where(d => d.IntegrationConfigId == integrationId
                     && d.ParentExternalEntityId == externalGatewayId
                     && d.EntityType == "Lockset"
                     && d.VendorSyncStatus == 0
                     && db.LocksetIntegrationDoors.Any(door => door.ExternalDeviceId == d.ExternalEntityId && door.DeletedOn == null))
            .ToListAsync(ct);

        // This returns 404 when no lockset passes the filter, even when the gateway itself exists.
        if (!locksets.Any())
            return NotFound(new { message = "No locksets found under this gateway." });

        var queuedJobs = new List<int>();
        foreach (var lockset in locksets)
        {
            // One starter call per lockset. ExternalEntityId is asserted non-null, and each call
            // receives the same request body.
            var jobId = await _configureStarter.StartConfigureSettingsAsync(
                session.TenantId,
                integrationId,
                lockset.ExternalEntityId!,
                request,
                session.UserName,
                ct);
            // An id of zero or less is not collected. When every call returns such an id, the
            // response says the settings were unchanged and jobIds is empty.
            if (jobId > 0) queuedJobs.Add(jobId);
        }

        return Ok(new
        {
            message = queuedJobs.Any()
                ? $"Settings update queued for {queuedJobs.Count} lockset(s)."
                : "Settings unchanged — no updates needed.",
            jobIds = queuedJobs
        });
    }

    // CancelLocksetUpdate — cancels all pending/running job items for a specific lockset
    [HttpPost("/api/LocksetIntegrationGateway/{gatewaySerialNumber}/CancelLocksetUpdate/{locksetEntityId}")]
    public async Task<IActionResult> CancelLocksetUpdate(
        [FromRoute] string gatewaySerialNumber,
        [FromRoute] string locksetEntityId,
        CancellationToken ct)
    {
        // Marks every active item of a lockset's Pending or Running jobs as Skip, then finalizes
        // each job left with no active items.
        await using var db = await GetDb();
        var session = await GetAdminSession();

        // One timestamp is taken up front and shared by every job finalized in this request.
        var now = DateTime.UtcNow;

        // The lockset is found by external id among non-deleted devices, taking the first match.
        // The gatewaySerialNumber route value does not filter any query.
        var device = await db.LocksetIntegrationDevices
            .Where(d => d.ExternalEntityId == locksetEntityId && d.DeletedOn == null)
            .FirstOrDefaultAsync(ct);

        if (device is null) return NotFound(new { message = "Lockset not found." });

        // Jobs are limited to the device's integration config and this lockset id.
        var activeJobs = await db.LocksetIntegrationJobs
            .Where(j => j.IntegrationConfigId == device.IntegrationConfigId
                     && j.LocksetExternalId == locksetEntityId
                     && (j.Status == "Pending" || j.Status == "Running"))
            .ToListAsync(ct);

        if (!activeJobs.Any()) return Ok(new { message = "No active jobs to cancel.", cancelled = 0 });

        var cancelledCount = 0;

        foreach (var job in activeJobs)
        {
            // The item statuses treated as active here match the ones the stillActive check below
            // tests.
            var pendingItems = await db.LocksetIntegrationJobItems
                .Where(i => i.LocksetJobId == job.Id &&
                           (i.Status == "Running" ||
                            i.Status == "Pending" ||
                            i.Status == "WaitingCompletionResult"))
                .ToListAsync(ct);

            foreach (var item in pendingItems)
            {
                // Skip counts as done in GetDatabaseStatus progress and as up to date in its
                // history, so cancelled items do not appear as failures.
                item.Status = "Skip";
                item.ErrorDetail = "Cancelled by user.";
                cancelledCount++;
            }

            // The skips are saved first so the database query below sees them. AnyAsync queries
            // the database, not the tracked entities.
            await db.SaveChangesAsync(ct);

            // Try to complete the job if no more active items remain
            var stillActive = await db.LocksetIntegrationJobItems
                .AnyAsync(i => i.LocksetJobId == job.Id &&
                              (i.Status == "Pending" ||
                               i.Status == "Running" ||
                               i.Status == "WaitingCompletionResult"), ct);

            // A job is finalized only when none of its items remain active.
            if (!stillActive)
            {
                await LocksetJobRepository.FinalizeJobAsync(db, job.Id, now, ct);
            }
            // Saves any changes the finalize step made on this context, before the next job is
            // processed.
            await db.SaveChangesAsync(ct);
        }

        _logger.LogInformation("CancelLocksetUpdate: {Count} item(s) cancelled. Lockset={Id}",
            cancelledCount, locksetEntityId);

        return Ok(new { message = $"{cancelledCount} item(s) cancelled.", cancelled = cancelledCount });
    }

    // Helper: resolve a lockset name from DB only — no vendor call, no blocking delay
    private static async Task<string?> ResolveLockNameAsync(MainDatabaseContext db, string? locksetExternalId, CancellationToken ct)
    {
        // Null or blank ids return null without a query, and callers supply their own fallback.
        if (string.IsNullOrWhiteSpace(locksetExternalId)) return null;
        // Returns the first non-deleted device's DisplayName, or its external id when DisplayName
        // is null. It returns null when no such device exists.
        return await db.LocksetIntegrationDevices
            .Where(d => d.ExternalEntityId == locksetExternalId && d.DeletedOn == null)
            .Select(d => d.DisplayName ?? d.ExternalEntityId)
            .FirstOrDefaultAsync(ct);
    }

    // Helper: decrypt the stored config and replace the client secret with the placeholder
    private string MaskConfigJson(string configJson)
    {
        // The stored value may be encrypted or plain. Either way the result is plaintext.
        var json = _crypto.IsEncrypted(configJson) ? _crypto.Decrypt(configJson) : configJson;
        if (string.IsNullOrWhiteSpace(json)) return json;
        // Non-object JSON and objects without clientSecret are returned decrypted but otherwise
        // unchanged. Malformed JSON makes Parse throw.
        if (System.Text.Json.Nodes.JsonNode.Parse(json) is not System.Text.Json.Nodes.JsonObject obj
            || !obj.ContainsKey("clientSecret"))
            return json;
        // This placeholder is the value UpdateConnectionInfo ignores, so a masked secret sent back
        // never overwrites the stored one.
        obj["clientSecret"] = "****";
        // The object is written back as compact JSON, so whitespace in the stored form is not
        // kept.
        return obj.ToJsonString();
    }

    // helper method that builds descriptive status message from counts only
    private static string? BuildStatusMessage(int percent, int failedCount)
    {
        // Failures are mentioned only at 100 percent. For example, percent 60 with 2 failures
        // gives "Processing... 60%", and percent 100 with 2 failures gives the completed message
        // with the count.
        if (percent >= 100 && failedCount == 0) return "Completed successfully.";
        if (percent >= 100 && failedCount > 0) return $"Completed — {failedCount} item(s) failed.";
        if (percent == 0) return "Starting...";
        return $"Processing... {percent}%";
    }

    /// <summary>
    /// Serializes the six settings fields in a fixed order, hashes the UTF-8 bytes with SHA-256 and
    /// returns 64 lowercase hex characters. Requests with equal values in these fields give the
    /// same hash, and any other request fields do not affect it.
    /// </summary>
    private static string ComputeSettingsHash(UpdateLockSettingsRequest r)
    {
        var json = System.Text.Json.JsonSerializer.Serialize(new
        {
            r.FunctionType,
            r.UnlockTime,
            r.TamperCount,
            r.ShuntTimer,
            r.ManualPassageDuration,
            r.DoorHeldOpenTime
        });
        var hash = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(json));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    /// <summary>
    /// Body for UpdateSiteName. Name has no default value, so a missing or blank name is rejected
    /// by the action.
    /// </summary>
    public class UpdateSiteNameRequest
    {
        public string Name { get; set; } = null!;
    }
}
