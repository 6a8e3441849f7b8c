/*
 * Runs per-tenant background jobs on System.Timers.Timer against each tenant's database and the
 * STID service. One job revokes expired visitor passes every ten minutes. The other polls STID
 * each minute for the numbers of pending orange credentials: virtual cards still disabled, with
 * card number 1 and not deleted. The start methods pick the tenants and create the timers. Each
 * timer handler stops and disposes its own timer once nothing is left to do. It then clears that
 * tenant's entry in a concurrent status dictionary, so a later start can create a new timer.
 */
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.STID.Server;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection.Metadata.Ecma335;
using System.Threading.Tasks;
using System.Timers;
using ProtectorNet.CommonActors;
using ProtectorNet.Database;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ProtectorNet.STID.Server
{
    public class StidTimerServer : IStidTimerServer
    {
        private readonly ITenantDatabaseLocator _databaseLocator;
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        /// <summary>
        /// Per tenant, true while a visitor pass timer is running; a tenant with no entry reads as
        /// false. Entries are added only by AddVistorTimerStatus, changed only by
        /// UpdateVistorTimerDictionary, and never removed.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, bool> _visitorTimerStatus;
        private readonly IStidServer _stidServer;
        private readonly ILogger<StidTimerServer> _logger;
        /// <summary>
        /// Only the keys matter: a tenant is present while its orange credentials timer exists, and
        /// the stored value is never read.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, bool> _orangeTimerStatus = new ConcurrentDictionary<Guid, bool>();

        public StidTimerServer(ILogger<StidTimerServer> logger, ITenantDatabaseLocator databaseLocator,
            IMultiTenantConfigurationManager multiTenantConfigurationManager, IStidServer stidServer)
        {
            _databaseLocator = databaseLocator;
            _multiTenantConfigurationManager = multiTenantConfigurationManager;
            _visitorTimerStatus = new ConcurrentDictionary<Guid, bool>();
            _stidServer = stidServer;
            _logger = logger;
        }

        public void StartVisitorPassTimer()
        {
            _logger.LogInformation("Starting Visitor Pass Timer");
            // In multi-tenant mode every enabled tenant is processed; otherwise only the default
            // tenant, looked up with a null argument.
            var tenants = _multiTenantConfigurationManager.MultiTenantMode ? _multiTenantConfigurationManager.GetEnabledTenants().ToList() :
                new List<TenantConfig>() { _multiTenantConfigurationManager.GetDefaulTenant(null) };
            foreach (var tenant in tenants)
            {
                // SetVisitorTimer must run before AddVistorTimerStatus. If the true entry were
                // added first, the status check would report a running timer and no timer would be
                // created. For a new tenant the update inside SetVisitorTimer finds no entry and
                // does nothing, so the add here is what records the running timer.
                SetVisitorTimer(tenant.Id);
                AddVistorTimerStatus(tenant.Id);
            }
        }

        public void StartActivateOrangeCredentialsTimer()
        {
            _logger.LogInformation("Starting Orange Credentials Timer");
            var tenants = _multiTenantConfigurationManager.MultiTenantMode ? _multiTenantConfigurationManager.GetEnabledTenants().ToList() :
                new List<TenantConfig>() { _multiTenantConfigurationManager.GetDefaulTenant(null) };
            foreach (var tenant in tenants)
            {
                // The returned task is not awaited, so the tenants are checked concurrently and
                // each call logs its own errors.
                BeginOrangeTimer(tenant.Id);
            }
        }

        /// <summary>
        /// Creates the orange timer only when the tenant has at least one pending card, using the
        /// same filter the timer handler polls with.
        /// </summary>
        public async Task BeginOrangeTimer(Guid TenantId)
        {
            try
            {
                var dbCtx = await _databaseLocator.LocateDatabase(TenantId);
                var cards = await dbCtx.Cards.Include(e => e.User)
               .Where(e => e.StidType == StidTypeEnum.VirtualCard && e.CardNumber == 1 && e.Disabled == true && e.DeletedOn == null)
               .ToListAsync();

                var customer = await dbCtx.Customers.SingleOrDefaultAsync();
                if (cards.Any())
                {
                    SetOrangeTimer(TenantId);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
            }
        }

        public void SetVisitorTimer(Guid tenantId)
        {
            // GetVistorTimerStatus returns false for a tenant with no entry, so a new tenant
            // passes this check.
            if (GetVistorTimerStatus(tenantId) == false)
            {
                var _timer = new System.Timers.Timer();
                // 600000 ms is ten minutes, and AutoReset keeps the timer firing until the handler
                // stops it.
                _timer.Interval = 600000;
                // The event discards the handler's task. CheckAndRevokeVisitorPass catches and
                // logs its own exceptions, so a failing tick leaves the timer running.
                _timer.Elapsed += (sender, e) => CheckAndRevokeVisitorPass(sender, e, _timer, tenantId);
                _timer.AutoReset = true;
                _timer.Enabled = true;
                UpdateVistorTimerDictionary(tenantId, true);
            }
        }

        public async Task CheckAndRevokeVisitorPass(object sender, ElapsedEventArgs e, System.Timers.Timer timer, Guid tenantId)
        {
            try
            {
                var dbCtx = await _databaseLocator.LocateDatabase(tenantId);
                var cards = await dbCtx.Cards.Include(e => e.User)
               .Where(e => e.StidType == StidTypeEnum.VisitorPass)
               .ToListAsync();

                // SingleOrDefaultAsync throws when there is more than one customer row, which ends
                // in the catch below. With no customer row the tick does nothing and the timer
                // keeps running.
                var customer = await dbCtx.Customers.SingleOrDefaultAsync();
                if (customer != null)
                {
                    // An empty visitor pass list ends the job: the timer is disposed and the
                    // status set back to false, so SetVisitorTimer can start a new one later.
                    if (cards == null || cards.Count == 0)
                    {
                        timer.Stop();
                        timer.Dispose();
                        UpdateVistorTimerDictionary(tenantId, false);
                    }
                    foreach (var card in cards)
                    {
                        // A pass expires once the current UTC time is past its user's ExpiresOn.
                        // After STID revokes it, its type becomes VirtualCardExpired, which drops
                        // it from the query above, so each pass is revoked once and the timer ends
                        // when none remain. Each card is saved on its own, so a failure partway
                        // keeps the earlier revocations.
                        if (DateTime.UtcNow > card.User.ExpiresOn)
                        {
                            await _stidServer.RevokeVirtualCard(customer.StidAccessToken, card.StidSiteId.Value, card.StidCardId.Value);
                            card.StidType = StidTypeEnum.VirtualCardExpired;
                            await dbCtx.SaveChangesAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
            }
        }

        public void UpdateVistorTimerDictionary(Guid tenantId, bool newVal)
        {
            // FirstOrDefault yields false for a missing key, and TryUpdate only replaces an
            // existing entry, so this never adds a tenant; adding is left to AddVistorTimerStatus.
            var val = _visitorTimerStatus.FirstOrDefault(s => s.Key == tenantId).Value;
            _visitorTimerStatus.TryUpdate(tenantId, newVal, val);
        }

        public bool GetVistorTimerStatus(Guid tenantId)
        {
            return _visitorTimerStatus.FirstOrDefault(s => s.Key == tenantId).Value;
        }

        public void AddVistorTimerStatus(Guid tenantId)
        {
            // TryAdd leaves an existing entry unchanged, so a repeated start keeps whatever status
            // is stored.
            _visitorTimerStatus.TryAdd(tenantId, true);
        }

        public void SetOrangeTimer(Guid tenantId)
        {
            // Only the call that adds the tenant's entry creates a timer; the timer removes it when
            // it disposes itself.
            if (_orangeTimerStatus.TryAdd(tenantId, true))
            {
                var _timer = new System.Timers.Timer();
                // 60000 ms is one minute for the first tick; later ticks rescale the interval by
                // the number of pending sites.
                _timer.Interval = 60000;
                _timer.Elapsed += (sender, e) => UpdateOrangeCardNumber(sender, e, _timer, tenantId);
                _timer.AutoReset = true;
                _timer.Enabled = true;
            }
        }

        public async Task UpdateOrangeCardNumber(object sender, ElapsedEventArgs e, System.Timers.Timer timer, Guid tenantId)
        {
            try
            {
                var dbCtx = await _databaseLocator.LocateDatabase(tenantId);
                var cards = await dbCtx.Cards.Include(e => e.User)
               .Where(e => e.StidType == StidTypeEnum.VirtualCard && e.CardNumber == 1 && e.Disabled == true && e.DeletedOn == null)
               .ToListAsync();
                // Distinct site ids let STID be queried once per site instead of once per card; a
                // null site id is kept as its own entry.
                var siteIds = cards.Select(e => e.StidSiteId).Distinct().ToList();

                var customer = await dbCtx.Customers.FirstOrDefaultAsync();

                // Without a customer row there is no access token to poll with, so the timer stops.
                if (cards.Count == 0 || customer == null)
                {
                    timer.Stop();
                    timer.Dispose();
                    _orangeTimerStatus.TryRemove(tenantId, out _);
                }
                else
                {
                    foreach (var siteId in siteIds)
                    {
                        var siteCards = cards.Where(e => e.StidSiteId == siteId).ToList();
                        // Cards without a site id are never looked up here, so they stay pending.
                        if (siteId.HasValue)
                        {
                            var virtualCards = await _stidServer.GetVirtualCardList(customer.StidAccessToken, siteId.Value);
                            _logger.LogInformation(JsonConvert.SerializeObject(virtualCards));
                            // Only list entries whose VirtualCardId matches a pending card of this
                            // site are applied.
                            var res = virtualCards.Where(e => siteCards.Any(f => f.StidCardId == e.VirtualCardId)).ToList();
                            foreach (var result in res)
                            {
                                var card = siteCards.FirstOrDefault(e => e.StidCardId == result.VirtualCardId);
                                if (card != null)
                                {
                                    if (!string.IsNullOrEmpty(result.PrivateorStidId) && Int32.TryParse(result.PrivateorStidId, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out int cardNumber))
                                    {
                                        // The issued number is read as hexadecimal, so "1A2B" is
                                        // stored as 6699; text that cannot be read leaves the card
                                        // pending.
                                        card.CardNumber = cardNumber;
                                        card.Disabled = false;
                                    }
                                }
                            }
                        }
                    }
                    // All card number updates from this tick are saved together.
                    await dbCtx.SaveChangesAsync();

                    // Querying again after the save shows which cards still have no number.
                    var updated_cards = await dbCtx.Cards.Include(e => e.User)
                   .Where(e => e.StidType == StidTypeEnum.VirtualCard && e.CardNumber == 1 && e.Disabled == true && e.DeletedOn == null)
                   .ToListAsync();
                    if(updated_cards.Count == 0)
                    {
                        timer.Stop();
                        timer.Dispose();
                        _orangeTimerStatus.TryRemove(tenantId, out _);
                    }
                    else
                    {
                        // The interval grows with the number of distinct sites still pending, a
                        // null site id included. For example, three sites give 60000 * 3 = 180000
                        // ms, three minutes between polls.
                        var next_siteIds = updated_cards.Select(e => e.StidSiteId).Distinct().ToList();
                        if(next_siteIds.Any())
                            timer.Interval = 60000 * next_siteIds.Count;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Handles one card given by its id, with its STID ids and access token passed in, and
        /// polls it with GetVirtualCard. It stops its timer when the card is deleted or a number
        /// arrives, and leaves _orangeTimerStatus untouched. Being async void, it cannot be
        /// awaited. All errors are caught and logged, including hex text that Int32.Parse rejects.
        /// </summary>
        public async void UpdateOrangeCardNumberOld(object sender, ElapsedEventArgs e, int id, string accessToken, long cardId, long siteId, System.Timers.Timer timer, Guid tenantId)
        {
            try
            {
                var dbCtx = await _databaseLocator.LocateDatabase(tenantId);
                var card = await dbCtx.Cards.FirstOrDefaultAsync(e => e.Id == id);

                if (card.DeletedOn != null)
                {
                    timer.Stop();
                    timer.Dispose();
                }
                else
                {
                    var result = await _stidServer.GetVirtualCard(accessToken, cardId, siteId);
                    if (result != null && result.PrivateorStidId != "")
                    {
                        timer.Stop();
                        timer.Dispose();
                        card.CardNumber = Int32.Parse(result.PrivateorStidId, System.Globalization.NumberStyles.HexNumber);
                        card.Disabled = false;
                        await dbCtx.SaveChangesAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
            }
        }
    }
}
