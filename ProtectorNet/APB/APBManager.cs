/*
 * The anti-passback manager of the web server. A user's last known area in a site is one row of
 * the tenant's APBUserPositions (key: user and site). UserIn queues the position (the row's
 * unmapped TenantId, Cards and OriginatingPanelId carry it) and the loop that Start runs writes it:
 * an update when the user already has a row in that site, else an insert. With the site's APB
 * time-out on, the position expires that many seconds after the entry. The clears delete rows at
 * once and answer how many they removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Database.SQL;
using ProtectorNet.Db;
using ProtectorNet.MultiTenant.Database;

namespace ProtectorNet.APB
{
    public class APBManager : IAPBManager
    {
        private readonly ITenantDatabaseLocator _dbLocator;
        private readonly IDatabaseOperations _databaseOperations;
        private readonly ILogger<APBManager> _log;
        private readonly Channel<APBUserPosition> _positions = Channel.CreateUnbounded<APBUserPosition>();
        private CancellationTokenSource _stop;
        private Task _writer;

        public APBManager(ITenantDatabaseLocator dbLocator, IDatabaseOperations databaseOperations, ILogger<APBManager> log)
        {
            _dbLocator = dbLocator;
            _databaseOperations = databaseOperations;
            _log = log;
        }

        public Task Start()
        {
            _stop = new CancellationTokenSource();
            _writer = Task.Run(() => WritePositions(_stop.Token));
            return Task.CompletedTask;
        }

        public async Task Stop()
        {
            if (_stop == null)
                return;
            _stop.Cancel();
            try
            {
                await _writer;
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void UserIn(Guid tenantId, DateTime updateTime, User user, IEnumerable<Card> cards, Site site, Area area, int originatingPanelId)
        {
            _positions.Writer.TryWrite(new APBUserPosition
            {
                TenantId = tenantId,
                UserId = user.Id,
                SiteId = site.Id,
                AreaId = area?.Id,
                AreaNumber = area?.AreaNumber,
                CustomerId = site.CustomerId,
                UpdatedOn = updateTime,
                ExpiresOn = site.EnableAPBTimeOut && site.APBTimeOut > 0 ? updateTime.AddSeconds(site.APBTimeOut.Value) : null,
                Cards = (cards ?? Enumerable.Empty<Card>()).Select(c => Tuple.Create(c.SiteCode, c.UnsignedCardNumber)).ToList(),
                OriginatingPanelId = originatingPanelId,
            });
        }

        private async Task WritePositions(CancellationToken ct)
        {
            await foreach (var position in _positions.Reader.ReadAllAsync(ct))
            {
                try
                {
                    using var db = await _dbLocator.LocateDatabase(position.TenantId);
                    var connection = db.Database.GetDbConnection();
                    var known = await _databaseOperations.QueryAPBUserPositionInSite(connection, position.SiteId, new[] { position.UserId });
                    if (known.Any(p => p.UserId == position.UserId))
                        await _databaseOperations.UpdateAPBUserPosition(connection, position);
                    else
                        await _databaseOperations.InsertAPBUserPosition(connection, position, position.ExpiresOn);
                }
                catch (Exception e)
                {
                    _log.LogError(e, "The anti-passback position of user {UserId} in site {SiteId} was not stored", position.UserId, position.SiteId);
                }
            }
        }

        public async Task<int> ClearUserStatesBySite(Guid tenantId, int siteId)
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);
            int count = await db.APBUserPosition.CountAsync(p => p.SiteId == siteId);
            await _databaseOperations.DeleteAPBUserPositionBySite(db.Database.GetDbConnection(), siteId);
            return count;
        }

        public async Task ClearUserStatesByCustomer(Guid tenantId, int customerId)
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);
            await _databaseOperations.DeleteAPBUserPositionByCustomer(db.Database.GetDbConnection(), customerId);
        }

        public async Task<int> ClearUserStatesByUser(Guid tenantId, int userId, int? siteId)
        {
            using var db = await _dbLocator.LocateDatabase(tenantId);
            var connection = db.Database.GetDbConnection();
            int count = await db.APBUserPosition.CountAsync(p => p.UserId == userId && (siteId == null || p.SiteId == siteId));
            if (siteId.HasValue)
                await _databaseOperations.DeleteAPBUserPosition(connection, userId, siteId.Value);
            else
                await _databaseOperations.DeleteAPBUserPositionByUser(connection, userId);
            return count;
        }

        /// <summary>
        /// The panel's copy of the positions goes with the panel's APB command, which the door
        /// controllers' commands do not hold yet; until then a panel keeps what it counted itself.
        /// </summary>
        public Task SendPositionsToPanel(IPanelSession session) => Task.CompletedTask;
    }
}
