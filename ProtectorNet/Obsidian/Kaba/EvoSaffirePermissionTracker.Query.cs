/*
 * The sync state of every card permission on the visible locksets, for the visible users, as a query the
 * caller filters, orders and pages in the database: the same rows GetCredentialStatusesAsync builds (a
 * row needs a visible lockset and a card with a user; its request type shows once a push was tracked).
 */
using System.Linq;
using ProtectorNet.Db;

namespace ProtectorNet.Obsidian.Kaba
{
    public partial class EvoSaffirePermissionTracker
    {
        public IQueryable<EvoSaffireCredentialStatus> QueryCredentialStatuses(MainDatabaseContext db, IQueryable<EvoSaffireLockset> visibleLocksets, IQueryable<int> visibleUserIds) =>
            from assignment in db.EvoSaffireReaderAssignments
            join door in visibleLocksets.FilterSoftDeleted() on assignment.KabaDeviceId equals door.KabaEvoDeviceId
            join card in db.Cards.FilterSoftDeleted() on assignment.CardId equals (int?)card.Id
            where card.UserId != null && visibleUserIds.Contains(card.UserId.Value)
            select new EvoSaffireCredentialStatus
            {
                CardId = card.Id,
                UserId = card.UserId.Value,
                DoorId = door.Id,
                DoorName = door.Name,
                State = assignment.SyncStatus,
                RequestType = assignment.SyncStatus == EvoSaffireCredentialSyncState.Unknown ? null : assignment.RequestType,
                StartedOn = assignment.StartedOn,
                ExpiresOn = assignment.ExpiresOn,
                UserTimeZoneId = assignment.UserTimeZoneId,
                RequestedOn = assignment.RequestedOn,
                ConfirmedOn = assignment.ConfirmedOn
            };
    }
}
