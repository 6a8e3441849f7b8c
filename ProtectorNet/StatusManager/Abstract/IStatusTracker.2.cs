/*
 * Defines a registry of status entities found by tenant, category and numeric id, or by a string
 * key. Its get-or-add methods take a factory that receives a string. It also offers child lookup,
 * listing by category or by updated state, a tracker-wide StatusChanged event and callback
 * subscriptions per status id.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.StatusManager.Abstract
{
    public interface IStatusTracker
    {
        event EventHandler<StatusChangedEventArgs> StatusChanged;

        IStatusEntity GetOrAdd(Guid tenantId, StatusEntityCategory category, int id, Func<string, IStatusEntity> create);

        IStatusEntity GetOrAdd(string key, Func<string, IStatusEntity> create);

        IStatusEntity Get(Guid tenantId, StatusEntityCategory category, int id);

        IStatusEntity GetChild(Guid tenantId, StatusEntityCategory parentCategory, int parentId, StatusEntityCategory childCategory, int childId);

        IEnumerable<IStatusEntity> GetEntitiesByCategory(Guid tenantId, StatusEntityCategory category);

        IEnumerable<IStatusEntity> GetUpdatedEntities();

        void SubscribeToStatusId(string statusId, Action<IStatusEntity, StatusChangedEventArgs> action);

        void UnsubscribeToStatusId(string statusId, Action<IStatusEntity, StatusChangedEventArgs> action);

        void Subscribe(IStatusEntity entity);
    }
}
