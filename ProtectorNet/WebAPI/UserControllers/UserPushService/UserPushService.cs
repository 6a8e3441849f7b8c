/*
 * Lets an authenticated user set or clear the push tokens on their card's mobile credential
 * through /api/Mobile/Push. Both actions open a database context, find the card through
 * GetUserCard, answer Unauthorized if there is none, then change the credential and save.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebAPI.Common.DTOs;

namespace ProtectorNet.WebAPI.UserControllers.UserPushService;

[Route("[controller]")]
[Authorize(AuthenticationSchemes = "user-access")]
public class UserPushService : UserServiceBase
{
  public UserPushService(
    IMultiTenantConfigurationManager multiTenantConfigurationManager,
    ITenantDatabaseLocator dbLocator,
    ILinkingManager linkingManager,
    IAdminActivityFactory adminActivityFactory) :
    base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory)
  {
  }


  [HttpPost($"/api/Mobile/Push")]
  public async Task<IActionResult> RegisterPushToken([FromBody] RegisterPush? request)
  {
    using var db = await GetDb();

    var card = await GetUserCard(db);
    if (card == null) return Unauthorized();
    // The card check runs first, so a caller with no card gets Unauthorized even when the body is
    // missing; a null body or a null or empty Token is rejected, while VoipToken may be null.
    if (request == null || string.IsNullOrEmpty(request.Token)) return await ReturnValidationError("No Token Provided");
    
    card.MobileCredential.PushToken = request.Token;
    // VoipToken is written even when null, replacing any value stored before.
    card.MobileCredential.VoipToken = request.VoipToken;
    await db.SaveChangesAsync();

    return Ok(new ValueResponse<bool>(true));
  }
  
  [HttpDelete($"/api/Mobile/Push")]
  public async Task<IActionResult> DeletePushToken()
  {
    using var db = await GetDb();

    var card = await GetUserCard(db);
    if (card == null) return Unauthorized();

    card.MobileCredential.PushToken = null;
    card.MobileCredential.VoipToken = null;
    await db.SaveChangesAsync();

    return Ok(new ValueResponse<bool>(true));
  }
}

public class RegisterPush
{
  public string? Token { get; set; }
  public string? VoipToken { get; set; }
}
