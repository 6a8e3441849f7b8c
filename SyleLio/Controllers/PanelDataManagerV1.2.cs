/*
 * Serves lookups of cards, users, sites, areas, doors, locks, readers, inputs, relays, floors,
 * elevators, cameras, customers and panels for one tenant at a time, with most results kept in a
 * tenant-keyed cache. A typical lookup opens a fresh DI scope, resolves the tenant's database
 * through ITenantDatabaseLocator, and checks _cacheClient under a string key. On a miss it queries
 * either _dbOperations with the context's raw connection or the EF context directly, then stores
 * the result for ten minutes. Some methods build on others: FindCard calls FindUser,
 * FindPanelByMac calls FindSite, IsRegistered calls FindPanelByMac, and FindLicensedPanels calls
 * FindCustomer before asking the license director. The two update methods write to the database
 * without removing cache entries, so callers use ClearCacheEntry when a cached value must change
 * sooner.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Licensing;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ProtectorNet.Controllers;

/// <summary>
/// Keeps no per-call state of its own. The cache client and _dbOperations are shared across calls,
/// while the database context comes from a new scope in each method.
/// </summary>
public class PanelDataManagerV1 : IPanelDataManager {
    /// <summary>
    /// Lifetime given to every cache entry this class writes: ten minutes. A row changed in the
    /// database can be served from cache for up to that long unless ClearCacheEntry removes its key
    /// first.
    /// </summary>
    private readonly TimeSpan EXPIRE_VALUES_IN = new( 0, 10, 0 );

    private readonly ProtectorNet.Database.SQL.IDatabaseOperations _dbOperations;
    /// <summary>
    /// Every Get, Set and Remove call passes tenantId together with the key string.
    /// </summary>
    private readonly ITenantCacheClient _cacheClient;
    /// <summary>
    /// Read only by FindLicensedPanels, to learn how many panels the tenant's license allows.
    /// </summary>
    private readonly ILicenseDirector _licenseDirector;
    /// <summary>
    /// Source of the per-call DI scope. The tenant database locator and the context it returns live
    /// only until that scope is disposed at the end of each method.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    /// <summary>
    /// Read only in UpdatePanelConnectionInfo, for the timestamp it writes.
    /// </summary>
    private readonly ITimeProvider _timeProvider;
    private readonly IPanelModelManager _panelModelManager;

    /// <summary>
    /// Stores the dependencies without checking them, so a null one only fails with a null
    /// reference at its first use.
    /// </summary>
    public PanelDataManagerV1(
        ProtectorNet.Database.SQL.IDatabaseOperations dbOperations,
        ITimeProvider timeProvider,
        ITenantCacheClient cacheClient,
        ILicenseDirector licenseDirector,
        IServiceScopeFactory serviceScopeFactory,
        IPanelModelManager panelModelManager ) {
        _dbOperations = dbOperations;
        _cacheClient = cacheClient;
        _timeProvider = timeProvider;
        _licenseDirector = licenseDirector;
        _serviceScopeFactory = serviceScopeFactory;
        _panelModelManager = panelModelManager;
    }

    /// <summary>
    /// Cache-aside lookup of the camera tied to a door. The elevator, floor and reader variants
    /// below differ only in key prefix and query. The database is located before the cache is
    /// checked, so a cache hit still pays for LocateDatabase.
    /// </summary>
    public async Task<ProtectorNet.Database.SQL.ICameraDeviceReturn> HasCameraForDoor( Guid tenantId, int doorId ) {
        // Disposing the scope ends the context's life when the method returns; only the returned
        // objects outlive it.
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );

            // Keys are plain strings joined with "::", and ClearCacheEntry needs the exact string.
            // For example, door 7 gives "Comm::CameraIntegration::Door::7".
            string uniqueKey = "Comm::CameraIntegration::Door::" + doorId.ToString();
            // A non-null cached value is returned at once without touching the context; only a
            // miss reaches the query.
            var cachedResult = _cacheClient.Get<ProtectorNet.Database.SQL.CameraDeviceReturn>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            // _dbOperations receives the context's underlying DbConnection rather than the EF
            // context itself.
            var result = await _dbOperations.QueryCameraForDoor( db.Database.GetDbConnection(), doorId );
            _cacheClient.Set( tenantId, uniqueKey, result, EXPIRE_VALUES_IN );
            return result;
        }
    }

    public async Task<ProtectorNet.Database.SQL.ICameraDeviceReturn> HasCameraForElevator( Guid tenantId, int elevatorId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::CameraIntegration::Elevator::" + elevatorId.ToString();
            var cachedResult = _cacheClient.Get<ProtectorNet.Database.SQL.CameraDeviceReturn>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var result = await _dbOperations.QueryCameraForElevator( db.Database.GetDbConnection(), elevatorId );
            _cacheClient.Set( tenantId, uniqueKey, result, EXPIRE_VALUES_IN );
            return result;
        }
    }

    public async Task<ProtectorNet.Database.SQL.ICameraDeviceReturn> HasCameraForFloor( Guid tenantId, int floorId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::CameraIntegration::Floor::" + floorId.ToString();
            var cachedResult = _cacheClient.Get<ProtectorNet.Database.SQL.CameraDeviceReturn>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var result = await _dbOperations.QueryCameraForFloor( db.Database.GetDbConnection(), floorId );
            _cacheClient.Set( tenantId, uniqueKey, result, EXPIRE_VALUES_IN );
            return result;
        }
    }

    public async Task<ProtectorNet.Database.SQL.ICameraDeviceReturn> HasCameraForReader( Guid tenantId, int readerId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::CameraIntegration::Reader::" + readerId.ToString();
            var cachedResult = _cacheClient.Get<ProtectorNet.Database.SQL.CameraDeviceReturn>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var result = await _dbOperations.QueryCameraForReader( db.Database.GetDbConnection(), readerId );
            _cacheClient.Set( tenantId, uniqueKey, result, EXPIRE_VALUES_IN );
            return result;
        }
    }

    /// <summary>
    /// Card lookup by site code and card number within a partition. Site 12 with card 3456 gives
    /// the key "Comm::Card::12::3456".
    /// </summary>
    public async Task<Card?> FindCard( Guid tenantId, int partitionId, int siteCode, uint cardNum, bool includeUser = false ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::Card::" + siteCode.ToString() + "::" + cardNum.ToString();
            var cachedResult = _cacheClient.Get<Card>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            Card? card = await _dbOperations.QueryCard( db.Database.GetDbConnection(), siteCode, cardNum, partitionId, includeUser );
            if( card != null ) {
                _cacheClient.Set( tenantId, uniqueKey, card, EXPIRE_VALUES_IN );
                // The user is fetched through FindUser, so it comes from the user cache when
                // present. It is attached to the card after the card has been handed to the cache.
                if( includeUser && card.UserId.HasValue ) card.User = await FindUser( tenantId, card.UserId.Value );
            }
            return card;
        }
    }

    /// <summary>
    /// The area number is relative to a site. Site 3, area 2 gives the key "Comm::Site::3Area::2",
    /// which is the string to pass to ClearCacheEntry.
    /// </summary>
    public async Task<Area?> FindArea( Guid tenantId, int siteId, int areaNum ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::Site::" + siteId.ToString() + "Area::" + areaNum.ToString();
            var cachedResult = _cacheClient.Get<Area>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            Area area = await _dbOperations.QueryAreaBySite( db.Database.GetDbConnection(), siteId, areaNum );
            if( area != null ) _cacheClient.Set( tenantId, uniqueKey, area, EXPIRE_VALUES_IN );
            return area;
        }
    }

    /// <summary>
    /// A true skipCache bypasses only the read. A site found in the database still overwrites the
    /// cache entry, so the call doubles as a refresh, while a null site leaves any old entry in
    /// place.
    /// </summary>
    public async Task<Site?> FindSite( Guid tenantId, int siteId, bool skipCache = false ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );

            string uniqueKey = "Comm::Site::" + siteId.ToString();
            // With skipCache set this yields null, which falls through to the query exactly as a
            // miss would.
            var cachedResult = skipCache ? null : _cacheClient.Get<Site>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var site = await _dbOperations.QuerySite( db.Database.GetDbConnection(), siteId );
            if( site != null ) _cacheClient.Set( tenantId, uniqueKey, site, EXPIRE_VALUES_IN );
            return site;
        }
    }

    /// <summary>
    /// Answered by a single EF query and not cached. It is true only when the panel with panelId is
    /// a DoorPanel and at least one of its doors is of type Door with EnableAPB set. A missing
    /// panel, a non-door panel, or doors of other types all give false.
    /// </summary>
    public async Task<bool> HasDoorsSupportingAPB( Guid tenantId, int panelId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            return await db.Panels
                .Where( t => t is DoorPanel )
                .Where( p => p.Id == panelId
                && p.Doors.Where( t => t is Door ).Select( a => (Door)a ).Where( b => b.EnableAPB ).Any() )
                .AnyAsync();
        }
    }

    /// <summary>
    /// Cached under "Comm::User::{userId}::Cards". An empty collection is non-null, so it is cached
    /// just like a filled one.
    /// </summary>
    public async Task<IEnumerable<Card>> FindCardsForUser( Guid tenantId, int userId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::User::" + userId.ToString() + "::Cards";
            var cachedResult = _cacheClient.Get<List<Card>>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            IEnumerable<Card> cards = await _dbOperations.QueryCards( db.Database.GetDbConnection(), userId );
            if( cards != null ) _cacheClient.Set( tenantId, uniqueKey, cards, EXPIRE_VALUES_IN );
            return cards;
        }
    }

    /// <summary>
    /// User 5 gives "Comm::User::5". This differs from the FindCardsForUser key only by the
    /// "::Cards" suffix, so clearing one entry leaves the other.
    /// </summary>
    public async Task<User?> FindUser( Guid tenantId, int userId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::User::" + userId.ToString();
            var cachedResult = _cacheClient.Get<User>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var user = await _dbOperations.QueryUser( db.Database.GetDbConnection(), userId );
            if( user != null ) _cacheClient.Set( tenantId, uniqueKey, user, EXPIRE_VALUES_IN );
            return user;
        }
    }

    /// <summary>
    /// Not cached, so each call reads the crisis level name for that panel from the database.
    /// </summary>
    public async Task<string> FindNameOfCrisisLevel( Guid tenantId, int panelId, int level ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            return await _dbOperations.QueryCrisisLevelName( db.Database.GetDbConnection(), panelId, level );
        }
    }

    /// <summary>
    /// Relay configuration by panel and relay index, keyed "Comm::Relay::{panelId}::{relayIndex}".
    /// </summary>
    public async Task<PanelRelayConfiguration> FindRelay( Guid tenantId, int panelId, int relayIndex ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::Relay::" + panelId.ToString() + "::" + relayIndex.ToString();
            var cachedResult = _cacheClient.Get<PanelRelayConfiguration>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var relay = await _dbOperations.QueryPanelOutput( db.Database.GetDbConnection(), panelId, relayIndex );
            if( relay != null ) _cacheClient.Set( tenantId, uniqueKey, relay, EXPIRE_VALUES_IN );
            return relay;
        }
    }

    /// <summary>
    /// Only inputConfig.Id takes part in the key and the query. The rest of the configuration
    /// passed in is ignored, and inputConfig must not be null because Id is read straight away.
    /// </summary>
    public async Task<DoorBase?> FindMonitoredDoorForInput( Guid tenantId, PanelInputConfiguration inputConfig ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::MonitoredDoor::ForInput::" + inputConfig.Id.ToString();
            var cachedResult = _cacheClient.Get<DoorBase>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var door = await _dbOperations.QueryMonitoredDoorForInput( db.Database.GetDbConnection(), inputConfig.Id );
            if( door != null ) _cacheClient.Set( tenantId, uniqueKey, door, EXPIRE_VALUES_IN );
            return door;
        }
    }

    /// <summary>
    /// Input configuration by its index on the panel, keyed "Comm::Input::{panelId}::{inputIndex}".
    /// </summary>
    public async Task<PanelInputConfiguration> FindInput( Guid tenantId, int panelId, int inputIndex ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::Input::" + panelId.ToString() + "::" + inputIndex.ToString();
            var cachedResult = _cacheClient.Get<PanelInputConfiguration>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var input = await _dbOperations.QueryPanelInput( db.Database.GetDbConnection(), panelId, inputIndex );
            if( input != null ) _cacheClient.Set( tenantId, uniqueKey, input, EXPIRE_VALUES_IN );
            return input;
        }
    }

    public async Task<Reader> FindReader( Guid tenantId, int readerId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::Reader::" + readerId.ToString();
            var cachedResult = _cacheClient.Get<Reader>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var reader = await _dbOperations.QueryReader( db.Database.GetDbConnection(), readerId );
            if( reader != null ) _cacheClient.Set( tenantId, uniqueKey, reader, EXPIRE_VALUES_IN );
            return reader;
        }
    }

    /// <summary>
    /// Door resolved from a panel and reader pair, keyed
    /// "Comm::DoorByReader::{panelId}::{readerId}".
    /// </summary>
    public async Task<DoorBase> FindDoorByReader( Guid tenantId, int panelId, int readerId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::DoorByReader::" + panelId.ToString() + "::" + readerId.ToString();
            var cachedResult = _cacheClient.Get<DoorBase>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var door = await _dbOperations.QueryDoorByReader( db.Database.GetDbConnection(), panelId, readerId );
            if( door != null ) _cacheClient.Set( tenantId, uniqueKey, door, EXPIRE_VALUES_IN );
            return door;
        }
    }

    /// <summary>
    /// EF query that skips soft-deleted doors and takes the first match on ParentPanelId and
    /// IndexOnPanel. Its two-part key "Comm::Door::{panelId}::{index}" stays apart from
    /// FindDoorById's one-part "Comm::Door::{id}".
    /// </summary>
    public async Task<DoorBase> FindDoor( Guid tenantId, int panelId, int indexOnPanel ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::Door::" + panelId.ToString() + "::" + indexOnPanel.ToString();
            var cachedResult = _cacheClient.Get<DoorBase>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var door = await db.AllDoors.FilterSoftDeleted()
                .Where( e => e.ParentPanelId == panelId && e.IndexOnPanel == indexOnPanel )
                .FirstOrDefaultAsync();
            if( door != null ) _cacheClient.Set( tenantId, uniqueKey, door, EXPIRE_VALUES_IN );
            return door;
        }
    }

    public async Task<DoorBase> FindDoorById( Guid tenantId, int doorId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::Door::" + doorId.ToString();
            var cachedResult = _cacheClient.Get<DoorBase>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var door = await db.AllDoors.FilterSoftDeleted()
                .Where( e => e.Id == doorId )
                .FirstOrDefaultAsync();
            if( door != null ) _cacheClient.Set( tenantId, uniqueKey, door, EXPIRE_VALUES_IN );
            return door;
        }
    }

    /// <summary>
    /// Looks up a lock by SerialNumberShort, using deviceId unchanged in the key. The Include calls
    /// load InsideReader, ParentPanel and that panel's Site, so the cached object carries them and
    /// a later cache hit returns the same graph.
    /// </summary>
    public async Task<SchlageLock> FindSchlageDoor( Guid tenantId, string deviceId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::Schlage_Door::" + deviceId;
            var cachedResult = _cacheClient.Get<SchlageLock>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var door = await db.SchlageLocks.FilterSoftDeleted()
                .Include( e => e.InsideReader )
                .Include( e => e.ParentPanel )
                .Include( e => e.ParentPanel.Site )
                .Where( e => e.SerialNumberShort == deviceId )
                .FirstOrDefaultAsync();
            if( door != null ) _cacheClient.Set( tenantId, uniqueKey, door, EXPIRE_VALUES_IN );
            return door;
        }
    }

    /// <summary>
    /// Also called by FindLicensedPanels, so a cached customer feeds the license check there.
    /// </summary>
    public async Task<Customer> FindCustomer( Guid tenantId, int customerId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::Customer::" + customerId.ToString();
            var cachedResult = _cacheClient.Get<Customer>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var customer = await _dbOperations.QueryCustomer( db.Database.GetDbConnection(), customerId );
            if( customer != null ) _cacheClient.Set( tenantId, uniqueKey, customer, EXPIRE_VALUES_IN );
            return customer;
        }
    }

    /// <summary>
    /// Same skipCache behaviour as FindSite: the read is skipped, but a found panel still refreshes
    /// "Comm::Panel::{panelId}".
    /// </summary>
    public async Task<HardwarePanel?> FindPanel( Guid tenantId, int panelId, bool skipCache = false ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::Panel::" + panelId.ToString();
            var cachedResult = skipCache ? null : _cacheClient.Get<HardwarePanel>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            HardwarePanel panel = await _dbOperations.QueryPanel( db.Database.GetDbConnection(), panelId );
            if( panel != null ) _cacheClient.Set( tenantId, uniqueKey, panel, EXPIRE_VALUES_IN );
            return panel;
        }
    }


    /// <summary>
    /// Any panel found counts as registered, including one served from cache. The site is not
    /// loaded and deleted panels are excluded.
    /// </summary>
    public async Task<bool> IsRegistered( Guid tenantId, string macAddress ) {
        return await FindPanelByMac( tenantId, macAddress, false, false, false ) == null ? false : true;
    }

    /// <summary>
    /// On both a hit and a miss, includeSite replaces Site with FindSite's result. The site
    /// therefore follows its own cache entry rather than whatever was stored with the panel.
    /// </summary>
    public async Task<HardwarePanel?> FindPanelByMac( Guid tenantId, string macAddress, bool includeSite = true, bool includeDeleted = false, bool skipCache = false ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Comm::Panel::" + macAddress;
            HardwarePanel? cachedResult = skipCache ? null : _cacheClient.Get<HardwarePanel>( tenantId, uniqueKey ); if( cachedResult != null ) {
                if( includeSite ) cachedResult.Site = await FindSite( tenantId, cachedResult.SiteId );
                return cachedResult;
            }

            HardwarePanel panel = await _dbOperations.QueryPanelWithMac( db.Database.GetDbConnection(), macAddress.ToLower(), includeDeleted );
            if( panel != null ) {
                if( includeSite ) panel.Site = await FindSite( tenantId, panel.SiteId );
                // Lookups with includeDeleted are not written to the cache, so a deleted panel
                // found this way does not land under the key that default lookups read.
                if( !includeDeleted ) _cacheClient.Set( tenantId, uniqueKey, panel, EXPIRE_VALUES_IN );
            }
            return panel;
        }
    }

    /// <summary>
    /// relayIndex is a zero-based flat index spread over expanders of eight relays each.
    /// </summary>
    public async Task<Floor?> FindFloor( Guid tenantId, int panelId, int relayIndex ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            // The key uses the raw flat index and has no "Comm::" prefix.
            string uniqueKey = "Floor::" + panelId.ToString() + "::" + relayIndex.ToString();
            var cachedResult = _cacheClient.Get<Floor>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            // Both parts become one-based. relayIndex 10 gives expander 10/8+1 = 2 and relay
            // 10%8+1 = 3, relayIndex 0 gives expander 1, relay 1, and relayIndex 7 gives expander
            // 1, relay 8.
            int expanderIndex = relayIndex / 8 + 1; // Note: Index starts at 0
            int relayIndexOnExpander = relayIndex % 8 + 1;

            var floor = await _dbOperations.QueryFloor( db.Database.GetDbConnection(), panelId, expanderIndex, relayIndexOnExpander );
            if( floor != null ) _cacheClient.Set( tenantId, uniqueKey, floor, EXPIRE_VALUES_IN );
            return floor;
        }
    }

    /// <summary>
    /// Loads the floor with its Parent and that parent's ParentPanel, skipping soft-deleted floors,
    /// so the cached floor carries both.
    /// </summary>
    public async Task<Floor?> FindFloorById( Guid tenantId, int floorId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "FloorId::" + floorId.ToString();
            var cachedResult = _cacheClient.Get<Floor>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var floor = await db.Floors.FilterSoftDeleted()
                .Include( e => e.Parent )
                .ThenInclude( e => e.ParentPanel )
                .Where( e => e.Id == floorId )
                .FirstOrDefaultAsync();
            if( floor != null ) _cacheClient.Set( tenantId, uniqueKey, floor, EXPIRE_VALUES_IN );
            return floor;
        }
    }

    public async Task<Elevator?> FindElevator( Guid tenantId, int panelId, int relayIndex ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Elevator::" + panelId.ToString() + "::" + relayIndex.ToString();
            var cachedResult = _cacheClient.Get<Elevator>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            // Same mapping as FindFloor: relayIndex 15 gives expander 15/8+1 = 2 and relay 15%8+1
            // = 8.
            int expanderIndex = relayIndex / 8 + 1; // Note: Index starts at 0
            int relayIndexOnExpander = relayIndex % 8 + 1;

            var elevator = await _dbOperations.QueryElevator( db.Database.GetDbConnection(), panelId, expanderIndex, relayIndexOnExpander );
            if( elevator != null ) _cacheClient.Set( tenantId, uniqueKey, elevator, EXPIRE_VALUES_IN );
            return elevator;
        }
    }

    /// <summary>
    /// The prefix "ElevatorForReader::" keeps this entry apart from FindElevator's "Elevator::" key
    /// for the same pair of numbers.
    /// </summary>
    public async Task<Elevator?> FindElevatorByReader( Guid tenantId, int panelId, int readerId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "ElevatorForReader::" + panelId.ToString() + "::" + readerId.ToString();
            var cachedResult = _cacheClient.Get<Elevator>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var elevator = await _dbOperations.QueryElevatorByReader( db.Database.GetDbConnection(), panelId, readerId );
            if( elevator != null ) _cacheClient.Set( tenantId, uniqueKey, elevator, EXPIRE_VALUES_IN );
            return elevator;
        }
    }

    /// <summary>
    /// Removes one entry by its exact key string, for example "Comm::Panel::12". Nothing else is
    /// invalidated, so related keys such as the MAC-keyed panel entry have to be cleared
    /// separately.
    /// </summary>
    public void ClearCacheEntry( Guid tenantId, string name ) {
        _cacheClient.Remove( tenantId, name );
    }

    /// <summary>
    /// Records connection details for a panel, taking the tenant from the session rather than from
    /// a parameter.
    /// </summary>
    public async Task UpdatePanelConnectionInfo( IGen1PanelSession session, int panelId, DateTime connectTime,
        FirmwareVersion firmwareVersion, bool firmwareOutOfDate, string ipAddress ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( session.TenantId );
            // When the session has an accepted socket, the remote endpoint text is cut at its
            // first ':' to drop the port. Without a socket the reported ipAddress is used, so the
            // comparison below then finds no difference.
            string remoteIp = session.ReceiveArgs.AcceptSocket != null ? session.ReceiveArgs.AcceptSocket.RemoteEndPoint.ToString().Split( ':' ).First() : ipAddress;
            string ipMod = ipAddress;
            // When the two differ, both are kept: a reported address X seen from remote address Y
            // is stored as "X / Y".
            if( remoteIp != ipAddress ) ipMod = ipAddress + " / " + remoteIp;

            // The timestamp written is _timeProvider's current UTC time, and firmwareVersion is
            // stored in its string form.
            await _dbOperations.UpdatePanelConnectionInfo( db.Database.GetDbConnection(), panelId,  _timeProvider.UtcNow(), firmwareVersion.ToString(), firmwareOutOfDate, ipMod);
        }
    }

    /// <summary>
    /// Passes the key straight to the database. No cache entry is removed here.
    /// </summary>
    public async Task UpdateAESKey( Guid tenantId, int panelId, string key ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );

            await _dbOperations.UpdateAESKey( db.Database.GetDbConnection(), panelId, key );
        }
    }

    /// <summary>
    /// The key "Cloud::AllowedPanels" has no customer part, so within one tenant the cached list is
    /// returned whatever customerId is passed, until it expires or is cleared.
    /// </summary>
    public async Task<IEnumerable<int>> FindLicensedPanels( Guid tenantId, int customerId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            string uniqueKey = "Cloud::AllowedPanels";
            var cachedResult = _cacheClient.Get<IEnumerable<int>>( tenantId, uniqueKey ); if( cachedResult != null ) return cachedResult;

            var customer = await FindCustomer( tenantId, customerId );
            // The customer comes through FindCustomer's cache. The license's
            // NumberOfPanelsSupported is then handed to QueryLicensedPanels as the number of
            // panels to allow.
            var licStatus = await _licenseDirector.GetLicense( tenantId, customer, false );
            var panelList = await _dbOperations.QueryLicensedPanels( db.Database.GetDbConnection(), licStatus.NumberOfPanelsSupported );
            _cacheClient.Set( tenantId, uniqueKey, panelList, EXPIRE_VALUES_IN );
            return panelList;
        }
    }

    /// <summary>
    /// Not cached. panelId arrives unsigned and is cast to int for the query.
    /// </summary>
    public async Task<IEnumerable<ProtectorNet.CommonActors.MonitoredDoorWithPanelConfig>> FindMonitoredDoorsForPanel( Guid tenantId, uint panelId ) {
        using( var scope = _serviceScopeFactory.CreateScope() ) {
            var dbLocator = scope.ServiceProvider.GetRequiredService<ITenantDatabaseLocator>();
            var db = await dbLocator.LocateDatabase( tenantId );
            var monitoredDoors = await _dbOperations.QueryMonitoredDoorsForPanel( db.Database.GetDbConnection(), (int) panelId );
            return monitoredDoors;
        }
    }

}
