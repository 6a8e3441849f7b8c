/*
 * Holds status entities in one flat concurrent dictionary keyed by composite strings: top-level
 * entries use tenant:category:id, and child entries add the child category and id to the parent's
 * key. Entities created through GetOrAdd have their Changed event routed into Entity_Changed. That
 * handler first raises StatusChanged, then calls the handlers registered under the change's
 * StateId. Removing a parent also drops its child entries, and removing a child also detaches it
 * from its parent entity.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using ProtectorNet.StatusManager.Abstract;

namespace ProtectorNet.StatusManager;

public class LocalStatusTracker : IStatusTracker
{
    private readonly ConcurrentDictionary<string, IStatusEntity> _entityList;
    private readonly ILogger<LocalStatusTracker> _logger;

    public LocalStatusTracker(ILogger<LocalStatusTracker> logger)
    {
       _entityList = new ConcurrentDictionary<string, IStatusEntity>();
        _logger = logger;
        StatusMetadataCache.Load();
    }

    public event EventHandler<StatusChangedEventArgs> StatusChanged;
    /// <summary>
    /// Maps a status id to the handlers that Entity_Changed calls when a change carries that
    /// StateId.
    /// </summary>
    private readonly ConcurrentDictionary<string, List<Action<IStatusEntity, StatusChangedEventArgs>>> _subscribers = new();


    /// <summary>
    /// Changed is wired only inside the factory, so it is attached when this call creates the
    /// entity, not when an existing one is returned.
    /// </summary>
    public IStatusEntity GetOrAdd(Guid tenantId, StatusEntityCategory category, int id, Func<string, IStatusEntity> create)
    {
        var key = GetEntityKey(tenantId, category, id);
        return _entityList.GetOrAdd(key, (e) =>
        {
            var entity = create(e);

            entity.Changed += Entity_Changed;

            return entity;
        });
    }

    private void Entity_Changed(object sender, StatusChangedEventArgs status)
    {
        StatusChanged?.Invoke(sender, status);


        if (sender is IStatusEntity entity)
        {
            // Gathers the handlers registered for this StateId into a list before calling any of
            // them.
            var subs = _subscribers
            .Where(e => e.Key == status.StateId)
            .SelectMany(e => { lock (e.Value) return e.Value.ToList(); })
    .ToList();
            foreach (var action in subs)
                action(entity, status);


        }
    }

    public IStatusEntity GetOrAdd(string key, Func<string, IStatusEntity> create)
    {
        return _entityList.GetOrAdd(key, (id)=> {

            var e = create(id);

            e.Changed += Entity_Changed;

            return e;


        });
    }

    public IStatusEntity Get(Guid tenantId, StatusEntityCategory category, int id)
    {
        var key = GetEntityKey(tenantId, category, id);

        if (_entityList.TryGetValue(key, out var entity))
            return entity;

        return null;
    }

    /// <summary>
    /// Stores the entity without attaching Entity_Changed; call Subscribe to have its changes
    /// forwarded.
    /// </summary>
    public bool TryAdd(string key,IStatusEntity statusEntity)
    {
        return _entityList.TryAdd(key, statusEntity);   
    }

    /// <summary>
    /// Child keys extend the parent key, e.g. tenant G, parent X 7, child Y 3 gives "G:X:7:Y:3";
    /// returns null when no such entry exists.
    /// </summary>
    public IStatusEntity GetChild(Guid tenantId, StatusEntityCategory parentCategory, int parentId, StatusEntityCategory childCategory, int childId)
    {
        var key = $"{tenantId}:{parentCategory}:{parentId}:{childCategory}:{childId}";

        if (_entityList.TryGetValue(key, out var entity))
            return entity;

        return null;
    }

    public IEnumerable<IStatusEntity> GetEntitiesByCategory(Guid tenantId, StatusEntityCategory category)
    {
        return _entityList.Values
            .Where(e => e.TenantId == tenantId && e.Category == category);
    }

    public IEnumerable<IStatusEntity> GetUpdatedEntities()
    {
        return _entityList.Values.Where(e => e.FirstUpdate.HasValue);
    }

    /// <summary>
    /// Returns true only if the top-level entry existed; child entries are removed only in that
    /// case.
    /// </summary>
    public bool RemoveStatusEntity(Guid tenantId, StatusEntityCategory category, int id)
    {
       var key = GetEntityKey(tenantId, category, id);

        if (_entityList.TryRemove(key, out var entity))
        {
           // Finds entries whose Parent is the removed entity and rebuilds each child's key from
           // the parent's tenant, category and id.
           var childs = _entityList.Values.Where(e => e.Parent == entity).ToList();
            foreach (var item in childs)
            {
                _entityList.TryRemove($"{tenantId}:{category}:{id}:{item.Category}:{item.EntityId}",out IStatusEntity _);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Detaches the child from its parent entity when the parent exists, but the return value
    /// reflects only the removal of the child's own dictionary entry.
    /// </summary>
    public bool RemoveChildStatusEntity(Guid tenantId, StatusEntityCategory parentCategory, int parentId, StatusEntityCategory childCategory, int childId)
    {
        var entity = Get(tenantId, parentCategory, parentId);
        if (entity is not null)
            entity.TryRemoveChild(childCategory, childId);

        var key = $"{tenantId}:{parentCategory}:{parentId}:{childCategory}:{childId}";
        return _entityList.TryRemove(key, out IStatusEntity _);

    }
    /// <summary>
    /// The Contains check keeps the same delegate from being registered twice for one status id.
    /// </summary>
    public void SubscribeToStatusId(string statusId, Action<IStatusEntity, StatusChangedEventArgs> action)
    {
        var list = _subscribers.GetOrAdd(statusId, new List<Action<IStatusEntity, StatusChangedEventArgs>>());

        lock (list)
        {
            if (!list.Contains(action))
                list.Add(action);
        }
    }

    /// <summary>
    /// GetOrAdd leaves an empty list registered for a status id that had no handlers.
    /// </summary>
    public void UnsubscribeToStatusId(string statusId, Action<IStatusEntity, StatusChangedEventArgs> action)
    {
        var list = _subscribers.GetOrAdd(statusId, new List<Action<IStatusEntity, StatusChangedEventArgs>>());

        lock (list)
        {
            if (list.Contains(action))
                list.Remove(action);
        }
    }

    public void Subscribe(IStatusEntity entity)
    {
        entity.Changed += Entity_Changed;

    }

    /// <summary>
    /// The category is formatted by its enum name, e.g. "G:X:7".
    /// </summary>
    private string GetEntityKey(Guid tenantId, StatusEntityCategory category, int id)
        => $"{tenantId}:{category}:{id}";
}
