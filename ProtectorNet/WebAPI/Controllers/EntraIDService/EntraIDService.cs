/*
 * Exposes the HTTP endpoints an administrator uses to set up and run an Entra ID directory link
 * for the current tenant. Endpoints that read or change stored settings open a database context
 * and mostly work on the first EntraIDConfigs row, treating it as the single configuration.
 * Endpoints that talk to the directory pass the session's tenant id to the injected IEntraID and
 * turn an unsuccessful EntraResponse, or a thrown exception, into a validation error. Client
 * secrets are encrypted with the client id before they are stored and are masked before they are
 * returned. Changing credential fields or the user mapping clears the stored UserDeltaLink, and
 * changing the polling time restarts the tenant timer.
 */
#region

using System.Net;
using ProtectorNet.Db;
using ProtectorNet.Db.EntraID;
using ProtectorNet.Lang;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.WebAPI.Controllers.EntraIDService;
using ProtectorNet.EntraID;
using ProtectorNet.EntraID.DTO;
using Newtonsoft.Json;
using ProtectorNet.WebServices;
using ProtectorNet.WebServices.LDAPService;
using ProtectorNet.WebAPI.Common.DTOs;

#endregion

namespace ProtectorNet.WebAPI.Controllers.EntraIDService;

/// <summary>
/// Requests are accepted under any of the three listed authentication schemes, and every action
/// below also carries the Manage_EntraID partition check.
/// </summary>
[Authorize(AuthenticationSchemes = "Cookies,apikey,odysseykey")]
public class EntraIDService : SydeRo
{
    /// <summary>
    /// Every directory operation goes through this service, and each call except GetUserAttributes
    /// and credential validation passes the caller's session tenant id.
    /// </summary>
    private readonly IEntraID _entraID;
    /// <summary>
    /// Used only to encrypt client secrets, keyed by the configuration's client id, before they are
    /// written to EntraIDConfigs.
    /// </summary>
    private readonly ICredentialConverter _credentialConverter;
    /// <summary>
    /// The first five dependencies go unchanged to the base constructor; only the Entra ID service
    /// and the credential converter are kept by this controller.
    /// </summary>
    public EntraIDService(IMultiTenantConfigurationManager multiTenantConfigurationManager,
        MultiTenant.Database.ITenantDatabaseLocator dbLocator, ACE.Server.ILinkingManager linkingManager,
        AdminActivity.IAdminActivityFactory adminActivityFactory, Auth.Abstract.IPrivilegeCache privilegeCache, IEntraID entraID, ICredentialConverter credentialConverter) : base(
        multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, privilegeCache)
    {
        _entraID = entraID;
        _credentialConverter = credentialConverter;
    }

    /// <summary>
    /// Builds the settings view: the stored configuration, its deserialized user mappings, all
    /// credential field configurations and the Entra ID sync conflicts grouped by user.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpGet("api/EntraId")]
    public async Task<IActionResult> GetEntraId()
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        var entraConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
        // With no configuration row, the response holds only the credential configurations and a
        // null Config, and skips the time zone conversion, secret masking and conflict loading
        // below.
        if (entraConfig == null)
        {
            var _credentialConfigurations = await  db.EntraIDCredentialConfigurations.ToListAsync();
            return Ok(new EntraConfigResult { Config = entraConfig, CredentialConfigurations = _credentialConfigurations});
        }
            
        // The administrator record is looked up only to find the time zone used to display
        // LastSync.
        var administrator = await db.Administrators.Where(e => e.Id == session.AdministratorId).FirstOrDefaultAsync();
        if (administrator != null)
        {
            if (entraConfig != null)
            {
                // LastSync is read as UTC and shifted into the administrator's zone, so 12:00 UTC
                // shows as 07:00 for a zone five hours behind UTC. This method never calls
                // SaveChangesAsync, so the shifted value is only returned.
                if (entraConfig.LastSync != null)
                {
                    var timezone = administrator.Timezone;
                    TimeZoneInfo tzInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(timezone);
                    entraConfig.LastSync = TimeZoneInfo.ConvertTime((DateTime)entraConfig.LastSync, TimeZoneInfo.Utc, tzInfo);
                }
            }
        }

        // The secret is replaced by asterisks of the same length as the stored, encrypted string,
        // so a 44-character stored value comes back as 44 asterisks.
        entraConfig.ClientSecret = new string('*', entraConfig.ClientSecret.Length);

        // A null UserMapping yields an empty list; otherwise the JSON written by UpdateMapping is
        // read back.
        List<EntraMapping> mappings = entraConfig.UserMapping == null ? new List<EntraMapping>() : JsonConvert.DeserializeObject<List<EntraMapping>>(entraConfig.UserMapping);
        List<EntraIDCredentialConfiguration> credentialConfigurations = await  db.EntraIDCredentialConfigurations.ToListAsync();
        // Conflict rows are loaded with their user and grouped by UserId in memory, and each group
        // takes its names from its first row. ConflictCount is the number of users, so three
        // conflict rows spread over two users give a count of 2.
        var entraConflicts = (await db.LDAPConflicts.Where(e => e.ConflictType == LDAPConflictType.EntraIdConflict)
            .Include(e => e.User).ToListAsync())
            .GroupBy(a => a.UserId)
            .Select(a => new LDAPUserConflictsResponse.LDAPConflictByUser()
            {
                Id = a.Key, FirstName = a.First().User.FirstName, LastName = a.First().User.LastName,
                Conflicts = a.Select(b => new LDAPUserConflictsResponse.LDAPConflict()
                {
                    LDAPConflictType = b.ConflictType, CardNumber = b.CardNumber, FloorId = b.FloorId,
                    FloorName = b.FloorName, ReaderId = b.ReaderId, ReaderName = b.ReaderName, SiteCode = b.SiteCode
                }).ToList()
            }).OrderBy(a => a.LastName).ThenBy(a => a.FirstName).ToList() ?? new List<LDAPUserConflictsResponse.LDAPConflictByUser>();
        return Ok(new EntraConfigResult { Config = entraConfig, Mappings = mappings, CredentialConfigurations = credentialConfigurations, ConflictCount = entraConflicts.Count, EntraConflicts = entraConflicts});
    }

    /// <summary>
    /// Returns the whole EntraResponse, not just its result list, when the lookup for the given
    /// group succeeds.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpGet("/api/EntraId/GetUsersForGroup/{groupId}")]
    public async Task<IActionResult> GetUsersForGroup([FromRoute] string groupId)
    {
        HCCustomSession session = await GetAdminSession();

        try
        {
            EntraResponse<List<EntraIdUser>> deltaUsers =
                await _entraID.GetUsersForGroup(session.TenantId, groupId);

            if (!deltaUsers.IsSuccessful) return await ReturnValidationError(deltaUsers.ErrorMessage);

            return Ok(deltaUsers);
        }
        catch (Exception ex)
        {
            // The full exception goes to the console, and only its message goes back to the
            // caller.
            Console.WriteLine(ex);
            return await ReturnValidationError(ex.Message);
        }
    }
    
    /// <summary>
    /// The two routes share one action. Without the filter segment, filter is null and an empty
    /// string is sent, and the full list is returned.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpGet("/api/EntraID/GetGroups")]
    [HttpGet("/api/EntraID/GetGroups/{filter}")] 
    public async Task<IActionResult> GetGroups([FromRoute] string? filter)
    {
        HCCustomSession session = await GetAdminSession();

        try
        {
            EntraResponse<List<EntraIdGroup>> res =
                await _entraID.GetGroups(session.TenantId, filter??"");

            if (!res.IsSuccessful) return await ReturnValidationError(res.ErrorMessage);

            // Only filtered searches are capped: 25 matching groups come back as the first 10.
            if (filter != null && res.Result.Count > 10)
                res.Result = res.Result.Take(10).ToList();
            return Ok(res);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            return await ReturnValidationError(ex.Message);
        }
    }

    /// <summary>
    /// No tenant is passed here, and the attribute list is returned as the service gives it.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpGet("/api/EntraID/GetUserAttributes")]
    public async Task<IActionResult> GetUserAttributes()
    {
        HCCustomSession session = await GetAdminSession();

        try
        {
            var res = _entraID.GetUserAttributes();
            return Ok(res);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            return await ReturnValidationError(ex.Message);
        }
    }

    /// <summary>
    /// Sends the access privilege group with the given id to the directory, identified by its
    /// stored EntraID.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpPost("/api/EntraID/AddGroup/{apgId}")]
    public async Task<IActionResult> AddGroup([FromRoute] int apgId)
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        try
        {
            // Soft-deleted groups and groups without an EntraID are both treated as not found, and
            // the response names apgId.
            AccessPrivilegeGroup? apg = await db.AccessPrivilegeGroups.FilterSoftDeleted()
                .Where(e => e.Id == apgId && e.EntraID != null).FirstOrDefaultAsync();
            if (apg == null)
                return ReturnNotFoundError(nameof(apgId), apgId);
            EntraResponse<AddGroupResponse> res = await _entraID.AddGroup(session.TenantId, apg.EntraID, apg);

            if (!res.IsSuccessful) return await ReturnValidationError(res.ErrorMessage);

            return Ok(res);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            return await ReturnValidationError(ex.Message);
        }
    }

    /// <summary>
    /// Creates the single Entra ID configuration after checking the submitted credentials against
    /// the directory.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpPost("api/EntraId/AddCredentials")]
    public async Task<IActionResult> AddEntraIdCredentials([FromBody] EntraIDConfigRequest request)
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        try
        {
            // The check runs before anything is read or stored; if it throws, the catch returns
            // the message and nothing is saved.
            var validation = await _entraID.ValidateEntraIDCredentials(request.TenantId, request.ClientId, request.ClientSecret, request.Cloud);
            
            var existingConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
            // Only one configuration may exist, so a second add is rejected, even after the
            // credentials pass the check.
            if (existingConfig != null)
            {
                return await ReturnValidationError(Validation.EntraConfigAlreadyExists);
            }

            // The client id is the second argument here and in UpdateClientSecret, so a stored
            // secret is always encrypted with the client id of its own row.
            string encryptedSecret = _credentialConverter.EncryptString(request.ClientSecret, request.ClientId);
            var newConfig = new ProtectorNet.Db.EntraID.EntraIDConfig
            {
                ClientId = request.ClientId,
                ClientSecret = encryptedSecret,
                TenantId = request.TenantId,
                PollingTime = request.PollingTime,
                ImportProfilePictures = request.ImportProfilePictures,
                Cloud = request.Cloud
            };

            db.EntraIDConfigs.Add(newConfig);
            await db.SaveChangesAsync();

            return Ok("Success");
        }
        catch (Exception ex)
        {
            return await ReturnValidationError(ex.Message);
        }
    }

    /// <summary>
    /// Replaces only the secret. The tenant, client id and cloud used to check it come from the
    /// stored row.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpPut("/api/EntraId/UpdateClientSecret")]
    public async Task<IActionResult> UpdateClientSecret([FromBody] EntraClientSeceret request)
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        try
        {
            var existingConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
            if (existingConfig == null)
            {
                return await ReturnValidationError(Validation.NoEntraConfigExists);
            }
            var validation = await _entraID.ValidateEntraIDCredentials(
                existingConfig.TenantId, 
                existingConfig.ClientId, 
                request.ClientSecret, 
                existingConfig.Cloud
            );
            // The new secret is encrypted and saved only if the credential check above did not
            // throw.
            string encryptedSecret = _credentialConverter.EncryptString(request.ClientSecret, existingConfig.ClientId);
            existingConfig.ClientSecret = encryptedSecret;
            await db.SaveChangesAsync();
            return Ok("Success");
        }
        catch (Exception ex)
        {
            return await ReturnValidationError(ex.Message);
        }
    }

    /// <summary>
    /// Adds one credential field configuration. Unlike the directory endpoints there is no try
    /// block, so exceptions are not turned into validation errors.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpPost("/api/EntraID/CredentialField")]
    public async Task<ActionResult<GenericAddResponse>> AddCredentialFields([FromBody] AddEntraCardFieldRequest request)
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        
        var entraConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
        if (entraConfig == null)
        {
            return await ReturnValidationError(Validation.NoEntraConfigExists);
        }
        
        EntraIDCredentialConfiguration record = new EntraIDCredentialConfiguration
        {
            CardField = request.CardField,
            CredentialMethod = request.CredentialMethod,
            CredentialType = request.CredentialType,
            FixedSiteCode = request.FixedSiteCode,
            PinField = request.PinField,
            SiteCodeField = request.SiteCodeField
        };

        db.EntraIDCredentialConfigurations.Add(record);
        // Clearing UserDeltaLink is saved in the same SaveChangesAsync call as the new record.
        entraConfig.UserDeltaLink = null;

        await db.SaveChangesAsync();

        // EF Core fills in the generated key during the save, so the returned Id belongs to the
        // new row.
        return new OkObjectResult(new GenericAddResponse { Id = record.Id});

    }

    /// <summary>
    /// Replaces the whole mapping list with its JSON form, which GetEntraId later deserializes.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpPut("api/EntraId/updateMapping")]
    public async Task<IActionResult> UpdateMapping([FromBody] EntraMappingRequest request)
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        
        var entraConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
        if (entraConfig == null)
        {
            return await ReturnValidationError(Validation.NoEntraConfigExists);
        }

        var mappings = JsonConvert.SerializeObject(request.Mappings);
        entraConfig.UserMapping = mappings;
        // As with new credential fields, a mapping change also clears the stored UserDeltaLink in
        // the same save.
        entraConfig.UserDeltaLink = null;
        await db.SaveChangesAsync();

        return Ok("Success");

    }

    /// <summary>
    /// Starts a directory sync straight away, labelled "Manual", once a configuration exists.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpPut("api/EntraId/ForceSync")]
    public async Task<IActionResult> ForceSync()
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        
        var entraConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
        if (entraConfig == null)
        {
            return await ReturnValidationError(Validation.NoEntraConfigExists);
        }

        var sync = await _entraID.DoSync(session.TenantId, "Manual");
        if (!sync.IsSuccessful) return await ReturnValidationError(sync.ErrorMessage);

        return Ok("Success");
    }
    
    /// <summary>
    /// Asks the service to refresh the tenant once a configuration exists, and reports only success
    /// or the service's error message.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpPut("api/EntraId/ForceRefresh")]
    public async Task<IActionResult> ForceRefresh()
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        
        var entraConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
        if (entraConfig == null)
        {
            return await ReturnValidationError(Validation.NoEntraConfigExists);
        }

        var refresh = await _entraID.ForceRefresh(session.TenantId);
        if (!refresh.IsSuccessful) return await ReturnValidationError(refresh.ErrorMessage);

        return Ok("Success");
    }

    /// <summary>
    /// Checks the submitted credentials without reading or writing the database. "Success" means
    /// the check did not throw.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpPut("api/EntraID/ValidateCredentials")]
    public async Task<IActionResult> ValidateCredentials([FromBody] EntraIdCredentials request)
    {
        HCCustomSession session = await GetAdminSession();

        try
        {
            var validation = await _entraID.ValidateEntraIDCredentials(request.TenantId, request.ClientId, request.ClientSecret, request.Cloud);
            return Ok("Success");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            return await ReturnValidationError(ex.Message);
        }
    }

    /// <summary>
    /// Returns the user delta for the session's tenant, wrapped in the service's response.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpPut("/api/EntraId/DeltaUsers")]
    public async Task<IActionResult> DeltaUsers()
    {
        HCCustomSession session = await GetAdminSession();

        try
        {
            EntraResponse<List<EntraIdUser>> deltaUsers =
                await _entraID.GetDeltaUsers(session.TenantId);

            if (!deltaUsers.IsSuccessful) return await ReturnValidationError(deltaUsers.ErrorMessage);

            return Ok(deltaUsers);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            return await ReturnValidationError(ex.Message);
        }
    }

    /// <summary>
    /// Returns the membership delta for the given group, wrapped in the service's response.
    /// </summary>
    [HttpPut("/api/EntraId/DeltaGroup/{groupId}")]
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    public async Task<IActionResult> DeltaGroup([FromRoute] string groupId)
    {
        HCCustomSession session = await GetAdminSession();

        try
        {
            EntraResponse<List<EntraIdDelta>> res =
                await _entraID.GetDeltaGroup(session.TenantId, groupId);
            
            if (!res.IsSuccessful) return await ReturnValidationError(res.ErrorMessage);

            return Ok(res);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            return await ReturnValidationError(ex.Message);
        }
    }

    /// <summary>
    /// The new polling time is saved before StartTenantTimer is called for the session's tenant.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpPut("/api/EntraId/UpdatePollingTime/{pollingTime}")]
    public async Task<IActionResult> UpdatePollingTime([FromRoute] int pollingTime) {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        
        var entraConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();
        
        if (entraConfig == null)
        {
            return await ReturnValidationError(Validation.NoEntraConfigExists);
        }
        
        entraConfig.PollingTime = pollingTime;
        await db.SaveChangesAsync();
        
        await _entraID.StartTenantTimer(session.TenantId);
        
        return Ok("Success");
        
        
    }
    
    /// <summary>
    /// Only the stored flag changes; no timer or sync is started here.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpPut("/api/EntraId/ImportProfilePictures/{enabled}")]
    public async Task<IActionResult> UpdateImportProfilePictures([FromRoute] bool enabled) {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        
        var entraConfig = await db.EntraIDConfigs.FirstOrDefaultAsync();

        if (entraConfig == null)
        {
            return await ReturnValidationError(Validation.NoEntraConfigExists);
        }
        
        entraConfig.ImportProfilePictures = enabled;
        await db.SaveChangesAsync();
        return Ok("Success");
        
        
    }

    /// <summary>
    /// Deletes one credential field configuration and soft-deletes the cards created from it.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpDelete("/api/EntraID/CredentialField/{id}")]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteCredentialConfig([FromRoute] int id)
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();
        var record = await db.EntraIDCredentialConfigurations.Where(a => a.Id == id).FirstOrDefaultAsync();

        if (record == null)
            return new NotFoundObjectResult(id);

        // Cards linked through EntraConfigId get DeletedOn set to the current UTC time instead of
        // being removed.
        var cards = await db.Cards.Where(e=> e.EntraConfigId == id).ToListAsync();

        if (cards != null)
        {
            foreach (var card in cards)
            {
                card.DeletedOn = DateTime.UtcNow;
            }
        }
        
        // The card updates and the configuration removal go to the database in one
        // SaveChangesAsync call.
        db.EntraIDCredentialConfigurations.Remove(record);
        await db.SaveChangesAsync();

        return new OkObjectResult(new GenericDeleteResponse { Id = id });
    }

    /// <summary>
    /// Deletion of the tenant's configuration is left entirely to the service, and the id argument
    /// is not read.
    /// </summary>
    [RequiresAccessToAnyPartition(Permissions.Manage_EntraID)]
    [HttpDelete("/api/EntraID")]
    public async Task<ActionResult<GenericDeleteResponse>> DeleteEntraConfig([FromRoute] int id)
    {
        using var db = await GetDb();
        HCCustomSession session = await GetAdminSession();

        EntraResponse<bool> res = await _entraID.DeleteEntraConfig(session.TenantId);
        
        if (!res.IsSuccessful) return await ReturnValidationError(res.ErrorMessage);

        return new OkObjectResult("Success");
    }
}
