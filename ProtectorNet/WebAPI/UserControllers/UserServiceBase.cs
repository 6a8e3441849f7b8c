using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE.Server;
using ProtectorNet.AdminActivity;
using ProtectorNet.Auth;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.UserControllers;

public class UserServiceBase : SydeRo
{
    public UserServiceBase(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IAdminActivityFactory adminActivityFactory) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory, null)
    {
    }


    protected async Task<Card> GetUserCard(MainDatabaseContext db)
    {
        var isRefresh = User?.GetClaimBool("refresh");
        var cardId = User?.GetClaimInt("cid");

        var tokenId = User?.GetClaimString("tkid");

        // With no User the claims are null, and a null cardId is not 0, so only a missing tokenId
        // stops it here.
        if (cardId == 0 || string.IsNullOrEmpty(tokenId)) return null;

        var card = await db.Cards.Include(e => e.MobileCredential).Include(e => e.User).ThenInclude(e => e.Partitions).FilterSoftDeleted().FirstOrDefaultAsync(e => !e.Disabled && e.Id == cardId);

        if (card == null) return null;

        // A refresh token must match RefreshTokenId and any other token AccessTokenId, so an
        // outdated token of either kind is rejected.
        if (isRefresh != null && isRefresh.Value)
        {
            // MobileCredential is assumed loaded and not null for every card that gets this far.
            if (card.MobileCredential.RefreshTokenId != tokenId) return null;
        }
        else
        {
            if (card.MobileCredential.AccessTokenId != tokenId) return null;
        }

        return card;
    }
}
