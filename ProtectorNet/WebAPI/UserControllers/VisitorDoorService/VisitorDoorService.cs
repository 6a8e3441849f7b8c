/*
 * Serves two HTTP endpoints keyed by a visitor link's Guid: a GET that reports whether the pass is
 * usable and a POST that redeems one use of it. Both load the link together with its reader,
 * mobile credential, card and user, skipping soft-deleted rows. Both then confirm that the
 * reader's panel sits under a partition and site that are not soft-deleted. The POST decrements
 * the remaining uses in the tracked entity. For Evo-Saffire panels it checks the user's status and
 * access schedules, pulses the Kaba lock devices and raises granted or denied notifications. Other
 * panel models get the credential forwarded over the web server link instead. The decrement is
 * saved only on paths that reach the final SaveChangesAsync, so any earlier return leaves the
 * stored count unchanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.AdminActivity;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.Notifications;
using ProtectorNet.Obsidian.Kaba;
using ProtectorNet.WebServices;

namespace ProtectorNet.WebAPI.UserControllers.VisitorDoorService
{
    /// <summary>
    /// Database and tenant access come from GetDb and GetTenant, which are inherited from
    /// UserServiceBase; the remaining services are injected here.
    /// </summary>
    public class VisitorDoorService : UserServiceBase
    {
        /// <summary>
        /// Used only for panel models other than Evo-Saffire, to hand the visitor's card data to
        /// the panel.
        /// </summary>
        private readonly ProtectorNet.BiDirectionalLink.IWebServerLink _webLink;
        /// <summary>
        /// Pulses the Kaba Evo device ids linked to the reader when an Evo-Saffire grant succeeds.
        /// </summary>
        private readonly ProtectorNet.Obsidian.Kaba.IKabaEventServer _kabaEventServer;
        
        /// <summary>
        /// Records last card swiped and last access granted timestamps for the user's card.
        /// </summary>
        private readonly ProtectorNet.Controllers.IPanelDataManager _panelDataManager;
        /// <summary>
        /// Processes every granted or denied access notification built in the redeem path.
        /// </summary>
        private readonly ProtectorNet.NCE.INotificationProcessor _notificationProcessor; 
        private readonly ProtectorNet.VisitManagement.IVisitManager _visitMgr;
        private readonly IMobileCredentialHelper _mobileCredentialHelper;
        
        /// <summary>
        /// The tenant configuration, database locator, linking manager and admin activity factory
        /// are passed through to the base class.
        /// </summary>
        public VisitorDoorService(ProtectorNet.CommonActors.IMultiTenantConfigurationManager multiTenantConfigurationManager, ITenantDatabaseLocator dbLocator, ProtectorNet.VisitManagement.IVisitManager visitManager, ProtectorNet.ACE.Server.ILinkingManager linkingManager, ProtectorNet.BiDirectionalLink.IWebServerLink webServerLink, ProtectorNet.AdminActivity.IAdminActivityFactory adminActivityFactory, ProtectorNet.NCE.INotificationProcessor notificationProcessor, ProtectorNet.Controllers.IPanelDataManager panelDataManager, IMobileCredentialHelper mobileCredentialHelper, ProtectorNet.Obsidian.Kaba.IKabaEventServer kabaEventServer) :
            base(multiTenantConfigurationManager, dbLocator, linkingManager, adminActivityFactory)
        {
            _mobileCredentialHelper = mobileCredentialHelper;
            _webLink = webServerLink;
            _kabaEventServer = kabaEventServer;
            _panelDataManager = panelDataManager;
            _notificationProcessor = notificationProcessor;
            _visitMgr = visitManager;
        }
        
        /// <summary>
        /// Every failure returns 200 with Valid false, so the caller cannot tell an unknown link
        /// from a disabled or expired one.
        /// </summary>
        [HttpGet("/api/Mobile/VisitorPass/{identifier}")]
        public async Task<ActionResult> GetVisitorDetails([FromRoute] Guid identifier)
        {
            using var dbContext = await GetDb();
            var tenant = await GetTenant();
            
            // The filter drops links whose reader, card or user is soft-deleted, and
            // FirstOrDefaultAsync yields null for an unknown identifier.
            var visitorLink = await dbContext.VisitorAccessLink
                .Include(e => e.Reader)
                .Include(e => e.MobileCredential)
                .ThenInclude(e => e.Card).ThenInclude(e => e.User)
                .Where(e => e.Identifier == identifier && e.Reader.DeletedOn == null && e.MobileCredential.Card.DeletedOn == null && e.MobileCredential.Card.User.DeletedOn == null).FirstOrDefaultAsync();
            
            if (visitorLink == null || visitorLink.MobileCredential.Card.Disabled || visitorLink.MobileCredential.Card.User.Disabled || visitorLink.Disabled)
            {
                return Ok(new VisitorDetails
                {
                    Valid = false,
                });
            }
            
            // Walks partitions, then sites, then panels, filtering soft-deleted rows at each
            // level, so a live panel under a deleted site or partition still gives null.
            var worked = await dbContext.Partitions.FilterSoftDeleted().SelectMany(e => e.Sites).FilterSoftDeleted().SelectMany(e => e.Panels).FilterSoftDeleted().Where(e => e.Id == visitorLink.Reader.ParentPanelId).FirstOrDefaultAsync();

            if (worked == null)
            {
                return Ok(new VisitorDetails
                {
                    Valid = false,
                });
            }
            
            // Only a count of exactly 0 is rejected here, so -1 (unlimited in the POST) passes. If
            // ExpiresOn is null the lifted comparison is false and the pass never counts as
            // expired.
            if (visitorLink.NumOfUses == 0 || visitorLink.StartedOn > DateTime.UtcNow || visitorLink.ExpiresOn < DateTime.UtcNow)
            {
                return Ok(new VisitorDetails
                {
                    Valid = false,
                });
            }

            // ExpiresOn is converted to server local time for display. Uses is returned as stored,
            // so an unlimited pass shows -1.
            return Ok(new VisitorDetails
            {
                Valid = true,
                Reader = visitorLink.Reader.Name,
                User = visitorLink.MobileCredential.Card.User.DisplayName,
                ExpiresOn = visitorLink.ExpiresOn?.ToLocalTime(),
                Uses = visitorLink.NumOfUses
            });
        }
        /// <summary>
        /// Status codes tell failures apart: 404 for unknown, disabled, out-of-window or used-up
        /// links, 401 when remote unlock is blocked, 400 for an Evo-Saffire denial.
        /// </summary>
        [HttpPost("/api/Mobile/VisitorPass/{identifier}")]
        [IgnoreLicenseRequestFilter]
        public async Task<ActionResult> SendVisitorPassToPanel([FromRoute] Guid identifier)
        {
            using var dbContext = await GetDb();
            var tenant = await GetTenant();
            

            
            var visitorLink = await dbContext.VisitorAccessLink
                .Include(e => e.Reader)
                .Include(e => e.MobileCredential)
                .ThenInclude(e => e.Card).ThenInclude(e => e.User)
                .Where(e => e.Identifier == identifier && e.Reader.DeletedOn == null && e.MobileCredential.Card.DeletedOn == null && e.MobileCredential.Card.User.DeletedOn == null).FirstOrDefaultAsync();
            
            // Unlike the GET, this also requires the credential to have HasVisitorAccessLink set.
            if (visitorLink == null || visitorLink.MobileCredential.Card.Disabled || visitorLink.MobileCredential.Card.User.Disabled || visitorLink.Disabled || !visitorLink.MobileCredential.HasVisitorAccessLink)
            {
                return NotFound();
            }
            
            var panelInfo = await dbContext.Partitions.FilterSoftDeleted().SelectMany(e => e.Sites).FilterSoftDeleted().SelectMany(e => e.Panels).FilterSoftDeleted().Where(e => e.Id == visitorLink.Reader.ParentPanelId).FirstOrDefaultAsync();

            if (panelInfo == null)
            {
                return NotFound();
            }
            
            // DateTime.Now.ToUniversalTime() gives the same instant as the DateTime.UtcNow used in
            // the GET.
            if (visitorLink.StartedOn > DateTime.Now.ToUniversalTime() || visitorLink.ExpiresOn < DateTime.Now.ToUniversalTime())
            {
                return NotFound();
            }
            
            // A count of -1 means unlimited and is never decremented. Any other count below 1
            // means no uses are left.
            if (visitorLink.NumOfUses != -1)
            {
                if (visitorLink.NumOfUses <= 0)
                {
                    // no uses left
                    return NotFound();
                }
            }

            var userCard = visitorLink.MobileCredential.Card;
            // This returns before a use is taken, so no use is consumed.
            if (userCard.User.PreventRemoteUnlock)
            {
                return Unauthorized();
            }

            bool valid = false;
            
            // Every branch that processes a notification replaces this initial value first.
            var cm = NotificationHelpers.CreateNotification(userCard.CustomerId, visitorLink.Reader.ParentPanel.PartitionId, DateTime.UtcNow, DateTime.Now);

            // Exact, case-sensitive model match; any other model string takes the web link path.
            if (visitorLink.Reader.ParentPanel.PanelModel == "Evo-Saffire")
            {
                // kaba
                var user = userCard.User;

                // Each denial follows the same order: a READER_ACCESS_DENIED notification with a
                // state value, a last-swipe timestamp, then 400. Because this happens before
                // TakeVisitorUse, the use is not consumed.
                if (user.Disabled || userCard.Disabled)
                {
                    cm = NotificationHelpers.CreateNotification(userCard.CustomerId, visitorLink.Reader.ParentPanel.PartitionId, DateTime.UtcNow, DateTime.Now, "READER_ACCESS_DENIED")
                        .WithStateVal("NO_PRIVILEGE")
                        .AddUser(userCard.User, userCard)
                        .AddReader(visitorLink.Reader)
                        .AddDoor(visitorLink.Reader.InsideDoor);
                    await _notificationProcessor.Process<IProcessableNotification>(tenant.Id, cm.Finalize());
                    await _panelDataManager.LastCardSwiped(tenant.Id, userCard.Id, DateTime.UtcNow);
                    return BadRequest();
                }
                else if (user.ExpiresOn < DateTime.UtcNow)
                {
                    // The user's own ExpiresOn has already passed.
                    cm = NotificationHelpers.CreateNotification(userCard.CustomerId, visitorLink.Reader.ParentPanel.PartitionId, DateTime.UtcNow, DateTime.Now, "READER_ACCESS_DENIED")
                        .WithStateVal("INVALID_LAST_WORK_DATE")
                        .AddUser(userCard.User, userCard)
                        .AddReader(visitorLink.Reader)
                        .AddDoor(visitorLink.Reader.InsideDoor);
                    await _notificationProcessor.Process<IProcessableNotification>(tenant.Id, cm.Finalize());
                    await _panelDataManager.LastCardSwiped(tenant.Id, userCard.Id, DateTime.UtcNow);
                    return BadRequest();
                }
                else if (user.StartedOn > DateTime.UtcNow)
                {
                    // The user's own StartedOn is still in the future.
                    cm = NotificationHelpers.CreateNotification(userCard.CustomerId, visitorLink.Reader.ParentPanel.PartitionId, DateTime.UtcNow, DateTime.Now, "READER_ACCESS_DENIED")
                        .WithStateVal("INVALID_START_WORK_DATE")
                        .AddUser(userCard.User, userCard)
                        .AddReader(visitorLink.Reader)
                        .AddDoor(visitorLink.Reader.InsideDoor);
                    await _notificationProcessor.Process<IProcessableNotification>(tenant.Id, cm.Finalize());
                    await _panelDataManager.LastCardSwiped(tenant.Id, userCard.Id, DateTime.UtcNow);
                    return BadRequest();
                }
                else
                {
                    // Master users skip the schedule check entirely.
                    if (user.IsMaster)
                    {
                        valid = true;
                    }
                    else // check timezones
                    {
                        // Minutes since local midnight on the server clock; for example, 14:30
                        // gives 870.
                        var localTime = DateTime.Now.TimeOfDay.TotalMinutes;
                        var localDayOfWeek = DateTime.Now.DayOfWeek;
                        
                        // This stays an unexecuted IQueryable and is composed into the next two
                        // queries, so everything runs as one database query at ToListAsync.
                        var userApgs = dbContext.Users.FilterSoftDeleted().Where(e => e.Id == userCard.UserId).SelectMany(e => e.AccessPrivillegeGroups).Select(e => e.AccessPrivilegeGroup).Where(e => !e.Disabled);
                        
                        // Selects the time zones that the user's enabled access privilege groups
                        // assign to this reader.
                        var userTimeZone = dbContext.APGReaderAssignments.Include(e => e.UserTimeZone).ThenInclude(e => e.TimeSpans)
                            .Where(e => e.ReaderId == visitorLink.Reader.Id && userApgs.Contains(e.AccessPrivilegeGroup))
                            .Select(e => e.UserTimeZone);

                        var timeSpans = await dbContext.UserTimeSpans.FilterSoftDeleted().Where(e => userTimeZone.Contains(e.TimeZone)).ToListAsync();
                        
                        // Access is valid if any enabled span for today's weekday covers the
                        // current minute, with both bounds inclusive. For example, a Monday span
                        // of 480–1020 with the time at Monday 870 grants access.
                        valid = timeSpans.Where(e => e.StartMinFromMidnight <= localTime && e.StopMinFromMidnight >= localTime && e.TimeSpanState == UserTimeZoneMode.Allowed && e.DayOfWeek == localDayOfWeek).Any();
                    }
                    
                    if (valid)
                    {
                        if (!await TakeVisitorUse(dbContext, visitorLink))
                            return NotFound();
                        // first pulse
                        var evoSaffirePulse = await dbContext.EvoSaffireLocksets.Where(e =>
                            e.InsideReaderId == visitorLink.Reader.Id).Select(e => e.KabaEvoDeviceId).ToListAsync();
                        
                        // Awaited, so a failed pulse ends this request before the grant
                        // notification and the save.
                        await Task.Run(() =>
                            _kabaEventServer.PulseDoors(tenant.Id, evoSaffirePulse));
                        
                        await _panelDataManager.LastAccessGranted(tenant.Id, userCard.Id, DateTime.UtcNow);
                        // Grant notifications carry MASTER or ACCESS_GRANTED as the state and,
                        // unlike denials, add no door.
                        cm = NotificationHelpers.CreateNotification(userCard.CustomerId, visitorLink.Reader.ParentPanel.PartitionId, DateTime.UtcNow, DateTime.Now, "READER_ACCESS_GRANTED")
                            .AddReader(visitorLink.Reader).AddUser(userCard.User, userCard)
                            .WithStateVal(user.IsMaster ? "MASTER" : "ACCESS_GRANTED");
                        await _notificationProcessor.Process<IProcessableNotification>(tenant.Id, cm.Finalize());
                            
                    }
                    else
                    {
                        // WRONG_TZ covers both a missing assignment and a time outside every span.
                        cm = NotificationHelpers.CreateNotification(userCard.CustomerId, visitorLink.Reader.ParentPanel.PartitionId, DateTime.UtcNow, DateTime.Now, "READER_ACCESS_DENIED")
                            .WithStateVal("WRONG_TZ")
                            .AddUser(userCard.User, userCard)
                            .AddReader(visitorLink.Reader)
                            .AddDoor(visitorLink.Reader.InsideDoor);
                        await _notificationProcessor.Process<IProcessableNotification>(tenant.Id, cm.Finalize());
                        await _panelDataManager.LastCardSwiped(tenant.Id, userCard.Id, DateTime.UtcNow);
                        return BadRequest();
                    }
                }
            }
            else
            {
                // all other panels
                if (!await TakeVisitorUse(dbContext, visitorLink))
                    return NotFound();
                _webLink.SendMobileCredential(tenant.Id, visitorLink.MobileCredential.Card.CustomerId, panelInfo.PanelMacAddress,
                    visitorLink.Reader.IndexOnPanel, panelInfo.Id, panelInfo.SiteId, visitorLink.MobileCredential.Card.SiteCode,
                    visitorLink.MobileCredential.Card.UnsignedCardNumber);
            }
            
            // Reached only by an Evo-Saffire grant or the web link path, after TakeVisitorUse has
            // taken the use.
            await dbContext.SaveChangesAsync();
            // On the Evo-Saffire grant path LastAccessGranted has already been called once, so it
            // runs twice there.
            await _panelDataManager.LastAccessGranted(tenant.Id, userCard.Id, DateTime.UtcNow);
            await _panelDataManager.LastCardSwiped(tenant.Id, userCard.Id, DateTime.UtcNow);

            
            // On the web link path this means only that the credential was handed off; no result
            // from SendMobileCredential is inspected.
            return new OkResult();
        }

        /// <summary>
        /// Takes one use in a single conditional update just before the door opens, so two
        /// requests that read the same count cannot both spend the last use. -1 is unlimited.
        /// </summary>
        private static async Task<bool> TakeVisitorUse(MainDatabaseContext db, VisitorAccessLink link) =>
            link.NumOfUses == -1 || await db.VisitorAccessLink.Where(e => e.Id == link.Id && e.NumOfUses > 0)
                .ExecuteUpdateAsync(s => s.SetProperty(e => e.NumOfUses, e => e.NumOfUses - 1)) > 0;
    }
}
