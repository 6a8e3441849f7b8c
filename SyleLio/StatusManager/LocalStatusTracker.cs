/*
 * Keeps an in-memory table of status entities keyed by strings, hooks each stored entity's Changed
 * event, and passes every change on in two ways: to the StatusChanged event and to callbacks
 * registered for the change's StateId. Entities are created on demand through the GetOrAdd
 * overloads, read through key lookups or filtered queries, and subscriptions per status id are
 * kept in lists that are locked on every access.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.StatusManager.Abstract;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.StatusManager
{
    public class LocalStatusTracker : IStatusTracker
    {
        private readonly ConcurrentDictionary<string, IStatusEntity> _entityList;
        private readonly ILogger<LocalStatusTracker> _logger;
        /// <summary>
        /// Maps a StateId to its callbacks; each list is locked whenever it is read or changed,
        /// because List is not thread-safe.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<Action<IStatusEntity, StatusChangedEventArgs>>> _subscribers = new();

        public event EventHandler<StatusChangedEventArgs>? StatusChanged;

        public LocalStatusTracker(ILogger<LocalStatusTracker> logger)
        {
            _entityList = new ConcurrentDictionary<string, IStatusEntity>();
            _logger = logger;
            //nacitani kesu meta informaci o statusech
            StatusMetadataCache.Load();
        }

        public IStatusEntity GetOrAdd(Guid tenantId, StatusEntityCategory category, int id, Func<string, IStatusEntity> create)
        {
            string key = GetEntityKey(tenantId, category, id);
            // Under concurrent calls for the same key the factory can run more than once, but only
            // one result is stored and returned to every caller.
            return _entityList.GetOrAdd(key, e =>
            {
                var res = create(e);
                res.Changed += Entity_Changed;
                return res;
            });
        }

        private void Entity_Changed(object? sender, StatusChangedEventArgs status)
        {
            // The global event fires before the per-status callbacks, on whichever thread raised
            // the entity's Changed event.
            StatusChanged?.Invoke(sender, status);

            if (sender is IStatusEntity entity)
            {
                // Najdi všechny odběry pro daný statusId
                var subscribers = _subscribers
                    .Where(e => e.Key == status.StateId)
                    .SelectMany(e => { lock (e.Value) { return e.Value.ToList(); } })
                    .ToList(); // Snapshot, aby byl thread-safe při iteraci

                // Callbacks run over a copied list, so a callback may subscribe or unsubscribe
                // without changing the list being iterated.
                foreach (var callback in subscribers)
                    callback(entity, status);
            }
        }

        public IStatusEntity GetOrAdd(string key, Func<string, IStatusEntity> create)
        {
            return _entityList.GetOrAdd(key, id =>
            {
                var entity = create(id);
                entity.Changed += Entity_Changed;
                return entity;
            });
        }

        public IStatusEntity? Get(Guid tenantId, StatusEntityCategory category, int id)
        {
            string key = GetEntityKey(tenantId, category, id);
            if (_entityList.TryGetValue(key, out var entity))
                return entity;

            return null;
        }

        public IStatusEntity? GetChild(Guid tenantId, StatusEntityCategory parentCategory, int parentId, StatusEntityCategory childCategory, int childId)
        {
            // Builds a five-part key, so this only finds entries stored through the string-key
            // GetOrAdd with exactly this format.
            var key = $"{tenantId}:{parentCategory}:{parentId}:{childCategory}:{childId}";
            if (_entityList.TryGetValue(key, out var entity))
                return entity;

            return null;
        }

        public IEnumerable<IStatusEntity> GetEntitiesByCategory(Guid tenantId, StatusEntityCategory category)
        {
            // Values is a point-in-time copy, while the filter runs lazily when the caller
            // enumerates the result.
            return _entityList.Values
                .Where(e => e.TenantId == tenantId && e.Category == category);
        }

        public IEnumerable<IStatusEntity> GetUpdatedEntities() 
        {
            return _entityList.Values
                .Where(e => e.FirstUpdate != null);
        }

        public void SubscribeToStatusId(string statusId, Action<IStatusEntity, StatusChangedEventArgs> action)
        {
            // The empty list is created on every call even when the key already exists; Contains
            // compares delegates by method and target, so the same handler is added only once.
            var list = _subscribers.GetOrAdd(statusId, new List<Action<IStatusEntity, StatusChangedEventArgs>>());

            // Prevent duplicate subscription
            lock (list)
            {
                if (!list.Contains(action))
                {
                    list.Add(action);
                }
            }
        }

        public void UnsubscribeToStatusId(string statusId, Action<IStatusEntity, StatusChangedEventArgs> action)
        {
            // An unknown status id gets an empty list stored, and nothing is removed.
            var list = _subscribers.GetOrAdd(statusId, new List<Action<IStatusEntity, StatusChangedEventArgs>>());
            lock (list)
            {
                if (list.Contains(action))
                {
                    list.Remove(action);
                }
            }
        }

        public void Subscribe(IStatusEntity entity)
        {
            // Event handlers may repeat, so calling this for an entity obtained through GetOrAdd
            // makes each change reach Entity_Changed twice.
            entity.Changed += Entity_Changed;
        }

        private string GetEntityKey(Guid tenantId, StatusEntityCategory category, int id)
        {
            // For example tenant T, category C and id 5 give "T:C:5".
            return $"{tenantId}:{category}:{id}";
        }
    }
}
