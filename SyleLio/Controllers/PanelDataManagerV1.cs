/*
 * Serves tenant-scoped access-control lookups for first-generation panel sessions through a
 * read-through cache, and writes a few panel and card fields back to the tenant database. Nearly
 * every method creates a fresh dependency-injection scope, resolves the tenant's database from it
 * and checks the tenant cache under a string key. On a miss it queries either IDatabaseOperations
 * over the context's raw connection or the Entity Framework sets directly, then stores the result
 * for ten minutes. Some lookups go through others: FindCard uses FindUser, FindPanelByMac uses
 * FindSite, and the licence methods use FindCustomer, each through its own cache entry. Entries
 * leave the cache only by expiry or when a caller passes an exact key or a key prefix to the clear
 * methods, so callers that clear entries must build keys in exactly the formats used here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.CacheTools;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Database.SQL;
using ProtectorNet.Licensing;
using ProtectorNet.Lockset.Abstract;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.Utilities;
using Site = ProtectorNet.Db.Site;

namespace ProtectorNet.Controllers
{
    /// <summary>
    /// Holds only readonly dependencies. Each call opens and disposes its own database context, so
    /// the only state shared between calls is the tenant cache behind _cacheClient.
    /// </summary>
    public class PanelDataManagerV1 : IPanelDataManager
    {
        private readonly IDatabaseOperations _dbOperations;
        /// <summary>
        /// Every Get, Set and Remove passes the tenant id alongside the key; none of the key
        /// strings built in this class contain the tenant id themselves.
        /// </summary>
        private readonly ITenantCacheClient _cacheClient;
        /// <summary>
        /// Used to create a new scope per call, so the ITenantDatabaseLocator and the context it
        /// returns are resolved within that call's scope and released when the scope is disposed at
        /// the end of the method.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ITimeProvider _timeProvider;
        private readonly IPanelModelManager _panelModelManager;
        private readonly ILicenseDirector _licenseDirector;
        /// <summary>
        /// Only LastAccessGranted and LastCardSwiped use this injected locator directly; every
        /// other method resolves a locator from a new scope.
        /// </summary>
        private readonly ITenantDatabaseLocator _databaseLocator;
    
        /// <summary>
        /// The lifetime given to every cache Set in this class, so any cached record can be up to
        /// ten minutes old unless its key is removed through ClearCacheEntry,
        /// ClearCacheStartingWith or InvalidateLocksetIntegrationDoor.
        /// </summary>
        private readonly TimeSpan EXPIRE_VALUES_IN = new TimeSpan(0, 10, 0); // 10 Min

        public PanelDataManagerV1(
            IDatabaseOperations dbOperations, ITimeProvider timeProvider, ITenantCacheClient cacheClient,
            ILicenseDirector licenseDirector, IServiceScopeFactory serviceScopeFactory,
            IPanelModelManager panelModelManager, ITenantDatabaseLocator databaseLocator)
        {
            _dbOperations = dbOperations;
            _cacheClient = cacheClient;
            _timeProvider = timeProvider;
            _licenseDirector = licenseDirector;
            _serviceScopeFactory = serviceScopeFactory;
            _panelModelManager = panelModelManager;
            _databaseLocator = databaseLocator;
        }

        /// <summary>
        /// Returns the camera linked to a door, cached under "Comm::CameraIntegration::Door::" plus
        /// the door id. Unlike most lookups here, the query result is stored without a null check.
        /// The tenant database is located before the cache is consulted, so even a cache hit goes
        /// through LocateDatabase.
        /// </summary>
        public async Task<ICameraDeviceReturn> HasCameraForDoor(Guid tenantId, int doorId)
        {
            // The using declaration on db ends at the close of this block, so the context is
            // disposed before the scope that produced its locator.
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::CameraIntegration::Door::" + doorId;
                var cachedResult = _cacheClient.Get<CameraDeviceReturn>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                // The query runs on the context's own DbConnection, so IDatabaseOperations works
                // against the same tenant database the locator picked.
                var result = await _dbOperations.QueryCameraForDoor(db.Database.GetDbConnection(), doorId);
                _cacheClient.Set(tenantId, uniqueKey, result, EXPIRE_VALUES_IN);
                return result;
            }
        }

        /// <summary>
        /// Same pattern as HasCameraForDoor with an elevator key. The four camera keys share the
        /// prefix "Comm::CameraIntegration::" and differ only in the device word and id.
        /// </summary>
        public async Task<ICameraDeviceReturn> HasCameraForElevator(Guid tenantId, int elevatorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::CameraIntegration::Elevator::" + elevatorId;
                var cachedResult = _cacheClient.Get<CameraDeviceReturn>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var result = await _dbOperations.QueryCameraForElevator(db.Database.GetDbConnection(), elevatorId);
                _cacheClient.Set(tenantId, uniqueKey, result, EXPIRE_VALUES_IN);
                return result;
            }
        }

        /// <summary>
        /// Floor variant of the camera lookup. On a miss, whatever QueryCameraForFloor returns is
        /// both cached and returned.
        /// </summary>
        public async Task<ICameraDeviceReturn> HasCameraForFloor(Guid tenantId, int floorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::CameraIntegration::Floor::" + floorId;
                var cachedResult = _cacheClient.Get<CameraDeviceReturn>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var result = await _dbOperations.QueryCameraForFloor(db.Database.GetDbConnection(), floorId);
                _cacheClient.Set(tenantId, uniqueKey, result, EXPIRE_VALUES_IN);
                return result;
            }
        }

        /// <summary>
        /// Reader variant. The cache is read as the concrete CameraDeviceReturn, while the method
        /// returns the ICameraDeviceReturn interface.
        /// </summary>
        public async Task<ICameraDeviceReturn> HasCameraForReader(Guid tenantId, int readerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::CameraIntegration::Reader::" + readerId;
                var cachedResult = _cacheClient.Get<CameraDeviceReturn>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var result = await _dbOperations.QueryCameraForReader(db.Database.GetDbConnection(), readerId);
                _cacheClient.Set(tenantId, uniqueKey, result, EXPIRE_VALUES_IN);
                return result;
            }
        }

        /// <summary>
        /// Finds a card by partition, site code and card number. For example, partition 1, site
        /// code 42 and number 1234 give the key "Comm::Card::1::42::1234".
        /// </summary>
        public async Task<Card> FindCard(Guid tenantId, int partitionId, int siteCode, uint cardNum,
            bool includeUser = false)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::Card::" + partitionId + "::" + siteCode + "::" + cardNum;
                var cachedResult = _cacheClient.Get<Card>(tenantId, uniqueKey);
                // A cached card is reused unless includeUser is true and its User is null. With
                // includeUser false any cached card is returned; with includeUser true, a cached
                // card whose User was never filled falls through to QueryCard again.
                if (cachedResult != null && (!includeUser || cachedResult.User != null)) return cachedResult;
                var card = await _dbOperations.QueryCard(db.Database.GetDbConnection(), siteCode, cardNum, partitionId,
                    includeUser);
                // When the site-code query finds nothing and the site code is 0, the number is
                // retried as a PIN through Entity Framework, with the user included. A PIN match
                // is then cached under the same site-code-0 key, so later calls with that number
                // skip both queries.
                if (card == null && siteCode == 0)
                {
                    card = await db.Cards.Include(e => e.User)
                        .FilterSoftDeleted()
                        .Where(e => e.PinNumber == cardNum).FirstOrDefaultAsync();
                }

                if (card != null)
                {
                    // The card is cached before the user is attached below. The user comes from
                    // FindUser, so it is served from, or added to, that user's own "Comm::User::"
                    // entry, and it replaces any User the query already loaded.
                    _cacheClient.Set(tenantId, uniqueKey, card, EXPIRE_VALUES_IN);
                    if (includeUser && card.UserId.HasValue)
                    {
                        card.User = await FindUser(tenantId, card.UserId.Value);
                    }
                }

                return card;
            }
        }

        /// <summary>
        /// Finds an area by site id and area number. The key has no separator before "Area", so
        /// site 3, area 2 gives "Comm::Site::3Area::2", which begins with the FindSite key
        /// "Comm::Site::3".
        /// </summary>
        public async Task<Area> FindArea(Guid tenantId, int siteId, int areaNum)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::Site::" + siteId + "Area::" + areaNum;
                var cachedResult = _cacheClient.Get<Area>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var area = await _dbOperations.QueryAreaBySite(db.Database.GetDbConnection(), siteId, areaNum);
                // Missing areas are not cached, so a lookup for an area that does not exist
                // queries the database on every call.
                if (area != null) _cacheClient.Set(tenantId, uniqueKey, area, EXPIRE_VALUES_IN);
                return area;
            }
        }

        /// <summary>
        /// skipCache only bypasses the read. The freshly queried site is still written back, so it
        /// also replaces the entry that later callers will see.
        /// </summary>
        public async Task<Site> FindSite(Guid tenantId, int siteId, bool skipCache = false)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::Site::" + siteId;
                var cachedResult = skipCache ? null : _cacheClient.Get<Site>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var site = await _dbOperations.QuerySite(db.Database.GetDbConnection(), siteId);
                if (site != null) _cacheClient.Set(tenantId, uniqueKey, site, EXPIRE_VALUES_IN);
                return site;
            }
        }

        /// <summary>
        /// Use this call instead of accessing the db directly to fetch the users associated cards.
        /// Uses Caching, and speeds up processing.
        /// </summary>
        /// <returns>the user's cards</returns>
        public async Task<IEnumerable<Card>> FindCardsForUser(Guid tenantId, int userId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                // Cached under "Comm::User::<id>::Cards", which begins with the FindUser key
                // "Comm::User::<id>". A null from QueryCards is not cached, but a non-null empty
                // result is.
                var uniqueKey = "Comm::User::" + userId + "::Cards";
                var cachedResult = _cacheClient.Get<List<Card>>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var cards = await _dbOperations.QueryCards(db.Database.GetDbConnection(), userId);
                if (cards != null) _cacheClient.Set(tenantId, uniqueKey, cards, EXPIRE_VALUES_IN);
                return cards;
            }
        }

        /// <summary>
        /// Use this call instead of accessing the db directly to fetch the user.
        /// Uses Caching, and speeds up processing.
        /// </summary>
        /// <returns>the user</returns>
        public async Task<User> FindUser(Guid tenantId, int userId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                // For example, user 17 gives "Comm::User::17". FindCard fills Card.User through
                // this method, so both paths share one cached user per id.
                var uniqueKey = "Comm::User::" + userId;
                var cachedResult = _cacheClient.Get<User>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var user = await _dbOperations.QueryUser(db.Database.GetDbConnection(), userId);
                if (user != null) _cacheClient.Set(tenantId, uniqueKey, user, EXPIRE_VALUES_IN);
                return user;
            }
        }

        /// <summary>
        /// Not cached: every call opens the tenant database and queries the crisis level name for
        /// this panel and level.
        /// </summary>
        public async Task<string> FindNameOfCrisisLevel(Guid tenantId, int panelId, int level)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                return await _dbOperations.QueryCrisisLevelName(db.Database.GetDbConnection(), panelId, level);
            }
        }

        /// <summary>
        /// Relay configurations are keyed by panel and relay index; for example, panel 5, relay 3
        /// gives "Comm::Relay::5::3". The index goes to QueryPanelOutput unchanged, unlike
        /// FindFloor and FindElevator, which split it into expander and relay numbers.
        /// </summary>
        public async Task<PanelRelayConfiguration> FindRelay(Guid tenantId, int panelId, int relayIndex)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::Relay::" + panelId + "::" + relayIndex;
                var cachedResult = _cacheClient.Get<PanelRelayConfiguration>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var relay =
                    await _dbOperations.QueryPanelOutput(db.Database.GetDbConnection(), panelId, relayIndex);
                if (relay != null) _cacheClient.Set(tenantId, uniqueKey, relay, EXPIRE_VALUES_IN);
                return relay;
            }
        }

        /// <summary>
        /// Keyed only by the input configuration's Id, so one input id maps to one cached door.
        /// inputConfig must not be null, because its Id is read to build the key before anything
        /// else.
        /// </summary>
        public async Task<DoorBase> FindMonitoredDoorForInput(Guid tenantId, PanelInputConfiguration inputConfig)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::MonitoredDoor::ForInput::" + inputConfig.Id;
                var cachedResult = _cacheClient.Get<DoorBase>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var door = await _dbOperations.QueryMonitoredDoorForInput(db.Database.GetDbConnection(), inputConfig.Id);
                if (door != null) _cacheClient.Set(tenantId, uniqueKey, door, EXPIRE_VALUES_IN);
                return door;
            }
        }

        /// <summary>
        /// Inputs are keyed "Comm::Input::&lt;panel&gt;::&lt;index&gt;" and the index is passed
        /// unchanged to QueryPanelInput. A missing input is not cached.
        /// </summary>
        public async Task<PanelInputConfiguration> FindInput(Guid tenantId, int panelId, int inputIndex)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::Input::" + panelId + "::" + inputIndex;
                var cachedResult = _cacheClient.Get<PanelInputConfiguration>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var input =
                    await _dbOperations.QueryPanelInput(db.Database.GetDbConnection(), panelId, inputIndex);
                if (input != null) _cacheClient.Set(tenantId, uniqueKey, input, EXPIRE_VALUES_IN);
                return input;
            }
        }
    

        /// <summary>
        /// Reader lookup by reader id alone; unlike FindDoorByReader, the key carries no panel id.
        /// </summary>
        public async Task<Reader> FindReader(Guid tenantId, int readerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::Reader::" + readerId;
                var cachedResult = _cacheClient.Get<Reader>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var reader = await _dbOperations.QueryReader(db.Database.GetDbConnection(), readerId);
                if (reader != null) _cacheClient.Set(tenantId, uniqueKey, reader, EXPIRE_VALUES_IN);
                return reader;
            }
        }

        /// <summary>
        /// The key includes both panel and reader id, so the same reader id on two panels gets two
        /// separate cache entries.
        /// </summary>
        public async Task<DoorBase> FindDoorByReader(Guid tenantId, int panelId, int readerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::DoorByReader::" + panelId + "::" + readerId;
                var cachedResult = _cacheClient.Get<DoorBase>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var door =
                    await _dbOperations.QueryDoorByReader(db.Database.GetDbConnection(), panelId, readerId);
                if (door != null) _cacheClient.Set(tenantId, uniqueKey, door, EXPIRE_VALUES_IN);
                return door;
            }
        }

        /// <summary>
        /// Queries the Entity Framework AllDoors set after FilterSoftDeleted, matching
        /// ParentPanelId and IndexOnPanel and taking the first row. Its key
        /// "Comm::Door::&lt;panel&gt;::&lt;index&gt;" begins with the FindDoorById key of a door
        /// whose id equals the panel id, for example "Comm::Door::5::2" and "Comm::Door::5".
        /// </summary>
        public async Task<DoorBase> FindDoor(Guid tenantId, int panelId, int indexOnPanel)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::Door::" + panelId + "::" + indexOnPanel;
                var cachedResult = _cacheClient.Get<DoorBase>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var door = await db.AllDoors.FilterSoftDeleted()
                    .Where(e => e.ParentPanelId == panelId && e.IndexOnPanel == indexOnPanel).FirstOrDefaultAsync();
                if (door != null) _cacheClient.Set(tenantId, uniqueKey, door, EXPIRE_VALUES_IN);
                return door;
            }
        }

        /// <summary>
        /// Both door lookups cache DoorBase under "Comm::Door::". The extra "::" in the panel form
        /// keeps the exact keys distinct, so ClearCacheEntry must be given the form that was used
        /// for the read.
        /// </summary>
        public async Task<DoorBase> FindDoorById(Guid tenantId, int doorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::Door::" + doorId;
                var cachedResult = _cacheClient.Get<DoorBase>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var door = await db.AllDoors.FilterSoftDeleted().Where(e => e.Id == doorId).FirstOrDefaultAsync();
                if (door != null) _cacheClient.Set(tenantId, uniqueKey, door, EXPIRE_VALUES_IN);
                return door;
            }
        }
        
        /// <summary>
        /// Matches the device id against SerialNumberShort. It eagerly loads the inside reader and
        /// the parent panel with its site, so a lock read from the database comes back with those
        /// navigations filled.
        /// </summary>
        public async Task<SchlageLock> FindSchlageDoor(Guid tenantId, string deviceId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::Schlage_Door::" + deviceId;
                var cachedResult = _cacheClient.Get<SchlageLock>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var door = await db.SchlageLocks.FilterSoftDeleted()
                    .Include(e => e.InsideReader)
                    .Include(e => e.ParentPanel)
                    .ThenInclude(e => e.Site)
                    .Where(e => e.SerialNumberShort == deviceId).FirstOrDefaultAsync();
                if (door != null) _cacheClient.Set(tenantId, uniqueKey, door, EXPIRE_VALUES_IN);
                return door;
            }
        }
    
        /// <summary>
        /// Customer by id, cached under "Comm::Customer::&lt;id&gt;". Both licence methods get
        /// their customer through this method.
        /// </summary>
        public async Task<Customer> FindCustomer(Guid tenantId, int customerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::Customer::" + customerId;
                var cachedResult = _cacheClient.Get<Customer>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var customer = await _dbOperations.QueryCustomer(db.Database.GetDbConnection(), customerId);
                if (customer != null) _cacheClient.Set(tenantId, uniqueKey, customer, EXPIRE_VALUES_IN);
                return customer;
            }
        }

        /// <summary>
        /// skipCache works as in FindSite: the read is skipped, but the result still replaces the
        /// cached entry. The key "Comm::Panel::&lt;id&gt;" shares its prefix with the MAC-keyed
        /// entries of FindPanelByMac.
        /// </summary>
        public async Task<HardwarePanel> FindPanel(Guid tenantId, int panelId, bool skipCache = false)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::Panel::" + panelId;
                var cachedResult = skipCache ? null : _cacheClient.Get<HardwarePanel>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var panel = await _dbOperations.QueryPanel(db.Database.GetDbConnection(), panelId);
                if (panel != null) _cacheClient.Set(tenantId, uniqueKey, panel, EXPIRE_VALUES_IN);
                return panel;
            }
        }

        /// <summary>
        /// A MAC counts as registered when a panel is found for it, from the cache or by query,
        /// without deleted panels and without loading the site. It reads the same cache entry as
        /// FindPanelByMac.
        /// </summary>
        public async Task<bool> IsRegistered(Guid tenantId, string macAddress)
        {
            return await FindPanelByMac(tenantId, macAddress, false, false, false) != null;
        }

        /// <summary>
        /// Looks a panel up by MAC address. The key uses the MAC exactly as passed, while the query
        /// uses it lower-cased, so differently cased forms of one address get separate cache
        /// entries for the same panel.
        /// </summary>
        public async Task<HardwarePanel> FindPanelByMac(Guid tenantId, string macAddress, bool includeSite = true, bool includeDeleted = false,
            bool skipCache = false)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::Panel::" + macAddress;
                var cachedResult = skipCache ? null : _cacheClient.Get<HardwarePanel>(tenantId, uniqueKey);
                if (cachedResult != null)
                {
                    // On a hit with includeSite, the Site is reattached from FindSite on every
                    // call, so the returned site comes from the site's own cache entry.
                    if (includeSite) cachedResult.Site = await FindSite(tenantId, cachedResult.SiteId);
                    return cachedResult;
                }
                // On a miss, a null macAddress throws at ToLower.
                var panel = await _dbOperations.QueryPanelWithMac(db.Database.GetDbConnection(), macAddress.ToLower(), includeDeleted );
                if (panel != null)
                {
                    // The site is attached before the Set, so the object written to the cache
                    // already has the site found for panel.SiteId.
                    if (includeSite) panel.Site = await FindSite(tenantId, panel.SiteId);
                    if (!includeDeleted) _cacheClient.Set(tenantId, uniqueKey, panel, EXPIRE_VALUES_IN);
                }

                return panel;
            }
        }

        /// <summary>
        /// Floors are addressed by a flat relay index on the panel. The key keeps that flat index
        /// and does not start with "Comm::", unlike most keys in this class.
        /// </summary>
        public async Task<Floor> FindFloor(Guid tenantId, int panelId, int relayIndex)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Floor::" + panelId + "::" + relayIndex;
                var cachedResult = _cacheClient.Get<Floor>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                // Splits the flat index onto eight-relay expanders numbered from 1. For example,
                // index 13 gives expander 2, relay 6; index 7 gives expander 1, relay 8; index 8
                // gives expander 2, relay 1.
                var expanderIndex = relayIndex / 8 + 1;
                var relayIndexOnExpander = relayIndex % 8 + 1;
                var floor = await _dbOperations.QueryFloor(db.Database.GetDbConnection(), panelId, expanderIndex,
                    relayIndexOnExpander);
                if (floor != null) _cacheClient.Set(tenantId, uniqueKey, floor, EXPIRE_VALUES_IN);
                return floor;
            }
        }

        /// <summary>
        /// Loads the floor with its Parent and that parent's ParentPanel through Entity Framework
        /// after FilterSoftDeleted. It is cached under "FloorId::&lt;id&gt;", separate from the
        /// "Floor::" keys of FindFloor, so one floor can sit in the cache under both.
        /// </summary>
        public async Task<Floor> FindFloorById(Guid tenantId, int floorId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "FloorId::" +  floorId;
                var cachedResult = _cacheClient.Get<Floor>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var floor = await db.Floors.FilterSoftDeleted().Include(e => e.Parent).ThenInclude(e => e.ParentPanel).Where(e => e.Id == floorId).FirstOrDefaultAsync();
                if (floor != null) _cacheClient.Set(tenantId, uniqueKey, floor, EXPIRE_VALUES_IN);
                return floor;
            }
        }

        /// <summary>
        /// Uses the same flat-index split as FindFloor; for example, relay index 0 becomes expander
        /// 1, relay 1. The key "Elevator::&lt;panel&gt;::&lt;index&gt;" keeps the flat index.
        /// </summary>
        public async Task<Elevator> FindElevator(Guid tenantId, int panelId, int relayIndex)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Elevator::" + panelId + "::" + relayIndex;
                var cachedResult = _cacheClient.Get<Elevator>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var expanderIndex = relayIndex / 8 + 1;
                var relayIndexOnExpander = relayIndex % 8 + 1;
                var elevator = await _dbOperations.QueryElevator(db.Database.GetDbConnection(), panelId, expanderIndex,
                    relayIndexOnExpander);
                if (elevator != null) _cacheClient.Set(tenantId, uniqueKey, elevator, EXPIRE_VALUES_IN);
                return elevator;
            }
        }

        /// <summary>
        /// Elevator reached from a reader on a panel, keyed
        /// "ElevatorForReader::&lt;panel&gt;::&lt;reader&gt;", again without the "Comm::" prefix.
        /// </summary>
        public async Task<Elevator> FindElevatorByReader(Guid tenantId, int panelId, int readerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "ElevatorForReader::" + panelId + "::" + readerId;
                var cachedResult = _cacheClient.Get<Elevator>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var elevator = await _dbOperations.QueryElevatorByReader(db.Database.GetDbConnection(), panelId, readerId);
                if (elevator != null) _cacheClient.Set(tenantId, uniqueKey, elevator, EXPIRE_VALUES_IN);
                return elevator;
            }
        }

        /// <summary>
        /// Removes one entry. name must match the key exactly as a lookup built it, for example
        /// "Comm::Panel::" plus the MAC in the same case used for that lookup.
        /// </summary>
        public void ClearCacheEntry(Guid tenantId, string name)
        {
            _cacheClient.Remove(tenantId, name);
        }

        /// <summary>
        /// Passes the prefix to RemoveStartingWith for the tenant. Keys nest, so for example
        /// "Comm::User::17" begins both the user entry and "Comm::User::17::Cards".
        /// </summary>
        public void ClearCacheStartingWith(Guid tenantId, string prefix) => _cacheClient.RemoveStartingWith(tenantId, prefix);

        /// <summary>
        /// Records the connection in the tenant taken from the session. The stored address combines
        /// the reported ipAddress with the socket's remote address when they differ, and the stored
        /// time is _timeProvider.UtcNow() at the moment of writing.
        /// </summary>
        public async Task UpdatePanelConnectionInfo(IGen1PanelSession session, int panelId, DateTime connectTime,
            FirmwareVersion firmwareVersion, bool firmwareOutOfDate, string ipAddress)
        {
            using (var scope = _serviceScopeFactory.CreateScope()) 
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(session.TenantId);
                // Keeps the endpoint text up to the first colon, so an IPv4 "host:port" endpoint
                // yields just the host. With no accepted socket, the reported address is used, so
                // no suffix is added below.
                var remoteIp = session.ReceiveArgs.AcceptSocket != null
                    ? session.ReceiveArgs.AcceptSocket.RemoteEndPoint.ToString().Split(':').First()
                    : ipAddress;
                var ipMod = ipAddress;
                // For example, reported "A" and remote "B" are stored as "A / B"; equal addresses
                // are stored once.
                if (remoteIp != ipAddress) ipMod = ipAddress + " / " + remoteIp;
                // firmwareVersion is stored in its ToString form. No cached panel entry is touched
                // here.
                await _dbOperations.UpdatePanelConnectionInfo(db.Database.GetDbConnection(), panelId, _timeProvider.UtcNow(), firmwareVersion.ToString(),
                    firmwareOutOfDate, ipMod);
            }
        }

        /// <summary>
        /// Writes the key for the panel straight to the database; no cache entry is touched.
        /// </summary>
        public async Task UpdateAESKey(Guid tenantId, int panelId, string key)
        {
            using (var scope = _serviceScopeFactory.CreateScope()) 
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                await _dbOperations.UpdateAESKey(db.Database.GetDbConnection(), panelId, key);
            }
        }

        /// <summary>
        /// Rebuilds the allowed-panel list unconditionally and overwrites the entry that
        /// FindLicensedPanels reads. The key "Cloud::AllowedPanels" carries no customer id, so
        /// there is one list per tenant whatever customerId is passed.
        /// </summary>
        public async Task RefreshLicensedPanels(Guid tenantId, int customerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope()) 
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Cloud::AllowedPanels";
                var customer = await FindCustomer(tenantId, customerId);
                // The licence's NumberOfPanelsSupported is the only licence value passed to
                // QueryLicensedPanels.
                var licStatus = await _licenseDirector.GetLicense(tenantId, customer, false);
                var panelList =
                    await _dbOperations.QueryLicensedPanels(db.Database.GetDbConnection(), licStatus.NumberOfPanelsSupported);
                _cacheClient.Set(tenantId, uniqueKey, panelList, EXPIRE_VALUES_IN);
            }
        }

        /// <summary>
        /// Uses the same tenant-wide key as RefreshLicensedPanels and rebuilds the list the same
        /// way on a miss.
        /// </summary>
        public async Task<IEnumerable<int>> FindLicensedPanels(Guid tenantId, int customerId)
        {
            using (var scope = _serviceScopeFactory.CreateScope()) 
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Cloud::AllowedPanels";
                var cachedResult = _cacheClient.Get<IEnumerable<int>>(tenantId, uniqueKey);
                // An empty cached list is treated like a miss, so a tenant with no licensed panels
                // re-reads the customer, the licence and the database on every call. Count()
                // enumerates the cached sequence just to test this.
                if (cachedResult != null && cachedResult.Count() > 0) return cachedResult;
                var customer = await FindCustomer(tenantId, customerId);
                var licStatus = await _licenseDirector.GetLicense(tenantId, customer, false);
                var panelList =
                    await _dbOperations.QueryLicensedPanels(db.Database.GetDbConnection(), licStatus.NumberOfPanelsSupported);
                _cacheClient.Set(tenantId, uniqueKey, panelList, EXPIRE_VALUES_IN);
                return panelList;
            }
        }

        /// <summary>
        /// Not cached. The uint panel id is cast to int, which in an unchecked context turns values
        /// above int.MaxValue into negative ids.
        /// </summary>
        public async Task<IEnumerable<MonitoredDoorWithPanelConfig>> FindMonitoredDoorsForPanel(Guid tenantId, uint panelId)
        {
            using (var scope = _serviceScopeFactory.CreateScope()) 
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                return await _dbOperations.QueryMonitoredDoorsForPanel(db.Database.GetDbConnection(), (int)panelId);
            }
        }

        /// <summary>
        /// Writes the access-granted time for id directly, with no new scope and no cache change.
        /// The context comes from the injected locator and is disposed when the method returns.
        /// </summary>
        public async Task LastAccessGranted(Guid tenantId, int id, DateTime eventDate)
        {
            using var db = await _databaseLocator.LocateDatabase(tenantId);
            await _dbOperations.UpdateLastAccessGranted(db.Database.GetDbConnection(), id, eventDate);
        }

        /// <summary>
        /// Same shape as LastAccessGranted, writing the last card-swipe time for id.
        /// </summary>
        public async Task LastCardSwiped(Guid tenantId, int id, DateTime eventDate)
        {
            using var db = await _databaseLocator.LocateDatabase(tenantId);
            await _dbOperations.UpdateLastCardSwiped(db.Database.GetDbConnection(), id, eventDate);
        }

        /// <summary>
        /// Not cached. Returns true only if a DoorPanel with this id exists and at least one of its
        /// doors is a Door with EnableAPB set; a missing panel or another panel type gives false.
        /// The whole test runs as one AnyAsync query.
        /// </summary>
        public async Task<bool> HasDoorsSupportingAPB(Guid tenantId, int panelId)
        {
            using (var scope = _serviceScopeFactory.CreateScope()) 
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                return await db.Panels.Where(t => t is DoorPanel).Where(a => a.Id == panelId && a.Doors.Any(t => t is Door && ((Door) t).EnableAPB))
                    .AnyAsync();
            }
        }

        /// <summary>
        /// Matches deviceId against ExternalDeviceId, loading the inside reader and the parent
        /// panel with its site, and caches under "Comm::Lockset_Door::&lt;deviceId&gt;".
        /// </summary>
        public async Task<LocksetIntegrationDoor> FindLocksetIntegrationDoor(Guid tenantId, IntegrationKey integrationType, string deviceId)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
                using var db = await dbLocator.LocateDatabase(tenantId);
                var uniqueKey = "Comm::Lockset_Door::" + deviceId;
                var cachedResult = _cacheClient.Get<LocksetIntegrationDoor>(tenantId, uniqueKey);
                if (cachedResult != null) return cachedResult;
                var door = await db.LocksetIntegrationDoors.FilterSoftDeleted()
                    .Include(e => e.InsideReader)
                    .Include(e => e.ParentPanel)
                    .ThenInclude(e => e.Site)
                    .Where(e => e.ExternalDeviceId == deviceId).FirstOrDefaultAsync();
                if (door != null) _cacheClient.Set(tenantId, uniqueKey, door, EXPIRE_VALUES_IN);
                return door;
            }
        }

        /// <summary>
        /// Removes the exact key that FindLocksetIntegrationDoor writes, so the two key strings
        /// must stay identical.
        /// </summary>
        public void InvalidateLocksetIntegrationDoor(Guid tenantId, string deviceId)
        {
            _cacheClient.Remove(tenantId, "Comm::Lockset_Door::" + deviceId);
        }
    }
}
