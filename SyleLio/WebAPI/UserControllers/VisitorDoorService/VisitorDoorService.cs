/*
 * Serves a visitor pass identified by a Guid through two endpoints: the GET reports whether the
 * pass is usable now, and the POST spends one use and pushes the pass's mobile credential to the
 * reader's panel. Both load the pass with its reader, card and user while skipping soft-deleted
 * rows, then reject a disabled card or user, a panel that cannot be found, a pass outside its time
 * window, or a pass with no uses left. The POST lowers the use count in the database before it
 * contacts the panel.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.ACE;
using ProtectorNet.AdminActivity;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database.SQL.Abstract;
using ProtectorNet.Db;
using ProtectorNet.DateHelpers;
using ProtectorNet.MultiTenant.Abstract;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.WebServices;
using ProtectorNet.Config.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.ACE.Server;

namespace ProtectorNet.WebAPI.UserControllers.VisitorDoorService
{
    public class VisitorDoorService : SydeRo
    {
        /// <summary>
        /// Only the POST endpoint uses this link, to send the credential to the panel.
        /// </summary>
        private readonly IWebServerLink _webLink;

        public VisitorDoorService(IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ILinkingManager linkingManager, IWebServerLink webServerLink, IAdminActivityFactory adminActivityFactory) : base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory)
        {
            _webLink = webServerLink;
        }

        [HttpGet("/api/Mobile/VisitorPass/{identifier}")]
        public async Task<ActionResult> GetVisitorDetails([FromRoute] Guid identifier)
        {
            var db = await GetDb();
            var tenant = await GetTenant();
            // Eager-loads reader, card and user so the checks below can read them; if no row
            // matches, FirstOrDefaultAsync yields null.
            var link = await db.VisitorAccessLink
                .Include(e => e.Reader)
                .Include(e => e.MobileCredential)
                .ThenInclude(e => e.Card)
                .ThenInclude(e => e.User)
                .Where(e => e.Identifier == identifier
                    && e.Reader.DeletedOn == null
                    && e.MobileCredential.Card.DeletedOn == null
                    && e.MobileCredential.Card.User.DeletedOn == null)
                .FirstOrDefaultAsync();
            if (link == null || link.MobileCredential.Card.Disabled || link.MobileCredential.Card.User.Disabled)
                return Ok(new VisitorDetails
                {
                    Valid = false
                });

            // Walks partitions, then sites, then panels, filtering soft-deleted rows at each
            // level, so a live panel under a deleted site or partition is treated as missing.
            var panel = await db.Partitions.FilterSoftDeleted()
                .SelectMany(e => e.Sites)
                .FilterSoftDeleted()
                .SelectMany(e => e.Panels)
                .FilterSoftDeleted()
                .Where(e => e.Id == link.Reader.ParentPanelId)
                .FirstOrDefaultAsync();

            if (panel == null)
                return Ok(new VisitorDetails
                {
                    Valid = false,
                });

            // Because && binds tighter than ||, each date bound applies only when it is set; a
            // null StartedOn or ExpiresOn leaves that side open. For example, with NumOfUses 0 the
            // pass is invalid whatever its dates are.
            if (link.NumOfUses <= 0 || link.StartedOn != null && link.StartedOn > DateTime.Now || link.ExpiresOn != null && link.ExpiresOn < DateTime.Now)
                return Ok(new VisitorDetails
                {
                    Valid = false
                });

            return Ok(new VisitorDetails
            {
                Valid = true,
                Reader = link.Reader.Name,
                User = link.MobileCredential.Card.User.DisplayName,
                ExpiresOn = link.ExpiresOn,
                Uses = link.NumOfUses,
            });
        }

        [HttpPost("/api/Mobile/VisitorPass/{identifier}")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult> SendVisitorPassToPanel([FromRoute] Guid identifier)
        {
            var db = await GetDb();
            var tenant = await GetTenant();
            var link = await db.VisitorAccessLink
                .Include(e => e.Reader)
                .Include(e => e.MobileCredential)
                .ThenInclude(e => e.Card)
                .ThenInclude(e => e.User)
                .Where(e => e.Identifier == identifier
                    && e.Reader.DeletedOn == null
                    && e.MobileCredential.Card.DeletedOn == null
                    && e.MobileCredential.Card.User.DeletedOn == null)
                .FirstOrDefaultAsync();
            if (link == null || link.MobileCredential.Card.Disabled || link.MobileCredential.Card.User.Disabled)
                return NotFound();

            var panel = await db.Partitions.FilterSoftDeleted()
                .SelectMany(e => e.Sites)
                .FilterSoftDeleted()
                .SelectMany(e => e.Panels)
                .FilterSoftDeleted()
                .Where(e => e.Id == link.Reader.ParentPanelId)
                .FirstOrDefaultAsync();

            if (panel == null)
                return NotFound();

            // This is the same time-window check as the GET, evaluated against local DateTime.Now.
            if (link.StartedOn != null && link.StartedOn > DateTime.Now || link.ExpiresOn != null && link.ExpiresOn < DateTime.Now)
                return NotFound();
            if (link.NumOfUses <= 0)
                return NotFound();
            // A single UPDATE whose WHERE clause requires NumOfUses > 0, so if two requests race
            // for the last use, only one gets spent 1 and the other gets 0. The tracked link keeps
            // its old NumOfUses value.
            var spent = await db.VisitorAccessLink
                .Where(e => e.Identifier == identifier && e.NumOfUses > 0)
                .ExecuteUpdateAsync(s => s.SetProperty(e => e.NumOfUses, e => e.NumOfUses - 1));
            if (spent == 0)
                return NotFound();
            // associate mobile credential with door
            _webLink.SendMobileCredential(tenant.Id, 1, panel.PanelMacAddress, link.Reader.IndexOnPanel, panel.Id, panel.SiteId, link.MobileCredential.Card.SiteCode, link.MobileCredential.Card.UnsignedCardNumber);
            // The response is an empty 200, sent once the credential has been handed to the web
            // link.
            return new OkResult();
        }
    }
}
