/*
 * Runs two kinds of per-tenant System.Timers timers against each tenant's database and the
 * credential provider behind TenantSTidServer. Every enabled tenant, or the default tenant outside
 * multi-tenant mode, gets a ten-minute visitor timer. That timer revokes expired ActiveVisitorPass
 * cards and stops itself once none remain. Tenants with pending OrangePass cards get a timer that
 * copies provider-assigned numbers onto those cards and enables them. Visitor timers are tracked
 * per tenant in a dictionary, and orange timers are tracked per tenant in another.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.Db;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using ProtectorNet.STID.Server.DTO;
using System.Globalization;
using Microsoft.Extensions.Options;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.CommonActors;
using Newtonsoft.Json;

namespace ProtectorNet.STID.Server
{
    public class StidTimerServer : IStidTimerServer
    {
        private readonly IMultiTenantConfigurationManager _multiTenantConfigurationManager;
        private readonly ITenantDatabaseLocator _databaseLocator;

        /// <summary>
        /// Tells, per tenant, whether a visitor timer is live. A missing key reads as false, and
        /// CheckAndRevokeVisitorPass sets the value back to false when it disposes its timer, so
        /// SetVisitorTimer may create another.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, bool> _visitorTimerStatus;

        private readonly TenantSTidServer _stidServer;
        private readonly ILogger<StidTimerServer> _logger;
        /// <summary>
        /// Per tenant, holds an entry while an orange timer is live. SetOrangeTimer creates a timer
        /// only when it adds the entry, and the timer removes it when it disposes itself.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, bool> _orangeTimerStatus = new ConcurrentDictionary<Guid, bool>();

        public StidTimerServer(ILogger<StidTimerServer> logger, ITenantDatabaseLocator databaseLocator, IMultiTenantConfigurationManager multiTenantConfigurationManager, TenantSTidServer stidServer)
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
            List<TenantConfig> enabledTenants = _multiTenantConfigurationManager.MultiTenantMode ? _multiTenantConfigurationManager.GetEnabledTenants().ToList() : new(new[] { _multiTenantConfigurationManager.GetDefaulTenant(null) });
            foreach (var tenant in enabledTenants)
            {
                // Order matters here. With no entry yet, SetVisitorTimer reads false and creates
                // the timer, while its TryUpdate finds no key and changes nothing.
                // AddVistorTimerStatus then stores true; adding first would leave the flag true
                // and start no timer.
                SetVisitorTimer(tenant.Id);
                AddVistorTimerStatus(tenant.Id);
            }
        }

        public void StartActivateOrangeCredentialsTimer()
        {
            _logger.LogInformation("Starting Orange Credentials Timer");
            List<TenantConfig> enabledTenants = _multiTenantConfigurationManager.MultiTenantMode ? _multiTenantConfigurationManager.GetEnabledTenants().ToList() : new(new[] { _multiTenantConfigurationManager.GetDefaulTenant(null) });
            foreach (var tenant in enabledTenants)
            {
                BeginOrangeTimer(tenant.Id);
            }
        }
                       
        public void SetVisitorTimer(Guid tenantId)
        {
            bool visitorTimerStatus = GetVistorTimerStatus(tenantId);
            if (!visitorTimerStatus)
            {
                System.Timers.Timer _timer = new System.Timers.Timer();
                _timer.Interval = 600000; //10 minutes in miliseconds
                // The event discards the handler's Task, so CheckAndRevokeVisitorPass must catch
                // and log its own exceptions. It also receives this timer so it can stop it.
                _timer.Elapsed += (sender, e) => CheckAndRevokeVisitorPass(sender, e, _timer, tenantId);
                _timer.AutoReset = true;
                _timer.Enabled = true;
                UpdateVistorTimerDictionary(tenantId, true);
            }
        }
        public void UpdateVistorTimerDictionary(Guid tenantId, bool newVal) 
        {
            // The current value is passed as the comparand, so TryUpdate succeeds whenever the key
            // exists; an absent key reads as false and nothing is added.
            var key = _visitorTimerStatus.FirstOrDefault(s => s.Key == tenantId).Value;
            _visitorTimerStatus.TryUpdate(tenantId, newVal, key);
        }
        public bool GetVistorTimerStatus(Guid tenantId)
        {
            // A tenant with no entry gets the default pair, whose Value is false.
            var val = _visitorTimerStatus.FirstOrDefault(s => s.Key == tenantId).Value;
            return val;
        }

        public void AddVistorTimerStatus(Guid tenantId)
        {
            _visitorTimerStatus.TryAdd(tenantId, true);
        }

        public void SetOrangeTimer(Guid tenantId)
        {
            if (_orangeTimerStatus.TryAdd(tenantId, true))
            {
                System.Timers.Timer _timer = new System.Timers.Timer();
                _timer.Interval = 60000; //1 minute in miliseconds
                _timer.Elapsed += (sender, e) => UpdateOrangeCardNumber(sender, e, _timer, tenantId);
                _timer.AutoReset = true;
                _timer.Enabled = true;
            }
        }

        public async Task BeginOrangeTimer(Guid TenantId)
        {
            try
            {
                if (_multiTenantConfigurationManager.FindTenant(TenantId) != null)
                {
                    using var tenantDb = await _databaseLocator.LocateDatabase(TenantId);
                    // Pending orange cards have CardNumber 1, are disabled and are not deleted.
                    // UpdateOrangeCardNumber uses the same filter, so a timer starts only when it
                    // will find work.
                    List<Card> orangeCards = await tenantDb.Cards.Include(e => e.User)
                   .Where(e => e.StidType == StidTypeEnum.Orange && e.CardNumber == 1 && e.Disabled == true && e.DeletedOn == null).ToListAsync();

                    Customer? Customer = await tenantDb.Customers.FirstOrDefaultAsync();

                    if (orangeCards.Any())
                    {
                        SetOrangeTimer(TenantId);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
            }
        }

        public async Task CheckAndRevokeVisitorPass(Object sender, System.Timers.ElapsedEventArgs e, System.Timers.Timer timer, Guid tenantId)
        {
            try
            {
                if (_multiTenantConfigurationManager.FindTenant(tenantId) != null)
                {
                    using var tenantDb = await _databaseLocator.LocateDatabase(tenantId);
                    // Every ActiveVisitorPass card is loaded; expiry is decided per card below
                    // from the user's ExpiresOn.
                    List<Card>?
                        orphanCards = await tenantDb.Cards.Include(e => e.User)
                        .Where(e => e.StidType == StidTypeEnum.Visitor).ToListAsync();
                    Customer? Customer = await tenantDb.Customers.FirstOrDefaultAsync();

                    // Without a Customer row nothing is revoked, and the timer keeps running.
                    if (Customer != null)
                    {
                        // An empty list disposes this timer and clears the tenant flag so a later
                        // SetVisitorTimer call can start a new one; the loop then does nothing.
                        if (orphanCards == null || orphanCards.Count == 0)
                        {
                            timer.Stop();
                            timer.Dispose();

                            UpdateVistorTimerDictionary(tenantId, false);
                        }

                        foreach (var card in orphanCards)
                        {
                            DateTime currentTime = DateTime.UtcNow;

                            // ExpiresOn is compared with UTC, so a pass expiring at 09:00 is
                            // revoked on the first tick after 09:00 UTC.
                            if (currentTime > card.User.ExpiresOn)
                            {
                                // Revokes one card per call at its own site. If the call throws,
                                // the catch logs it and the remaining expired cards wait for the
                                // next tick.
                                var response = await _stidServer.RevokeVirtualCard(tenantId, (long)card.StidSiteId!,
                                    new long[] { (long)card.StidCardId! });
                                card.StidType = StidTypeEnum.VisitorExpired;
                                // Saving after each card keeps earlier revocations recorded if a
                                // later one fails; the 220 ms pause spaces successive provider
                                // calls.
                                await tenantDb.SaveChangesAsync();
                                await Task.Delay(220);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
            }
        }

        public async Task UpdateOrangeCardNumber(Object sender, System.Timers.ElapsedEventArgs e, System.Timers.Timer timer, Guid tenantId)
        {
            // The per-tenant entry keeps SetOrangeTimer from creating another orange timer for this
            // tenant while this one lives.
            try
            {
                if (_multiTenantConfigurationManager.FindTenant(tenantId) != null)
                {
                    using var tenantDb = await _databaseLocator.LocateDatabase(tenantId);
                    List<Card> orphanCards = await tenantDb.Cards.Include(e => e.User)
                       .Where(e => e.StidType == StidTypeEnum.Orange && e.CardNumber == 1 && e.Disabled == true && e.DeletedOn == null).ToListAsync();

                    // Grouping by site means one GetVirtualCards request per distinct site, not
                    // per card.
                    List<long?> sites = orphanCards.Select(e => e.StidSiteId).Distinct().ToList();

                    Customer? Customer = await tenantDb.Customers.FirstOrDefaultAsync();

                    // With no pending cards, the timer is disposed and the tenant's entry removed
                    // before any provider call.
                    if (orphanCards.Count == 0)
                    {
                        timer.Stop();
                        timer.Dispose();
                        _orangeTimerStatus.TryRemove(tenantId, out _);
                        return;
                    }

                    foreach (var siteId in sites)
                    {
                        // Cards with no site are never looked up, so they stay pending and keep
                        // this timer alive.
                        if (siteId != null)
                        {
                            List<Card> siteCards = orphanCards.Where(e => e.StidSiteId == siteId).ToList();

                            List<VirtualCardResponse> virtualCards =
                            await _stidServer.GetVirtualCards(tenantId, siteId.Value);
                            _logger.LogInformation(JsonConvert.SerializeObject(virtualCards));

                            // Keeps only provider cards whose VirtualCardId matches a pending card
                            // of this site.
                            List<VirtualCardResponse> activatedSiteCards = virtualCards
                                .Where(e => siteCards.Any(f => f.StidCardId == e.VirtualCardId)).ToList();
                            foreach (var res in activatedSiteCards)
                            {
                                var dbCard = siteCards.Where(e => e.StidCardId == res.VirtualCardId).FirstOrDefault();
                                if (dbCard == null)
                                {
                                    continue;
                                }
                                // An empty PrivateorStidId leaves the card pending for a later
                                // tick.
                                if (!string.IsNullOrEmpty(res.PrivateorStidId) && int.TryParse(res.PrivateorStidId, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int cardNumber))
                                {
                                    // The id is read as hexadecimal, so "1A2B" becomes 6699.
                                    // Text that cannot be read leaves the card pending.
                                    dbCard.CardNumber = cardNumber;
                                    dbCard.Disabled = false;
                                }
                            }
                        }
                    }

                    // Saving before re-querying makes the cards enabled above drop out of the
                    // pending filter.
                    await tenantDb.SaveChangesAsync();

                    orphanCards = await tenantDb.Cards.Include(e => e.User)
                      .Where(e => e.StidType == StidTypeEnum.Orange && e.CardNumber == 1 && e.Disabled == true && e.DeletedOn == null).ToListAsync();

                    if (orphanCards.Count == 0)
                    {
                        timer.Stop();
                        timer.Dispose();
                        _orangeTimerStatus.TryRemove(tenantId, out _);
                    }
                    else
                    {
                        // The interval grows by one minute per distinct remaining site, a null
                        // site counting as one: three sites give 60000 * 3 = 180000 ms. Setting
                        // Interval on an enabled timer restarts its countdown.
                        List<long?> sitesToUpdateInterval = orphanCards.Select(e => e.StidSiteId).Distinct().ToList();
                        if (sitesToUpdateInterval.Any()) 
                        timer.Interval = 60000 * sitesToUpdateInterval.Count; // if there are orphan cards left, update the timer interval to check again multiple orange cards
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
