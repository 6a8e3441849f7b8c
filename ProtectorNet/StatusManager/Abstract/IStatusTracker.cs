/*
 * Registry of status entities for each tenant, found either by tenant, category and id or by a
 * string key, that raises StatusChanged. Both GetOrAdd overloads take a factory that receives a
 * string and builds the entity. Child lookups and removals name both the parent and the child.
 */
namespace ProtectorNet.StatusManager.Abstract;

public interface IStatusTracker
{
    public event EventHandler<StatusChangedEventArgs> StatusChanged;
    IStatusEntity GetOrAdd(Guid tenantId, StatusEntityCategory category, int id, Func<String, IStatusEntity> create);
    IStatusEntity GetOrAdd(string key, Func<string, IStatusEntity> create);
    IStatusEntity? Get(Guid tenantId, StatusEntityCategory category, int id);
    IStatusEntity? GetChild(Guid tenantId, StatusEntityCategory parentCategory, int parentId, StatusEntityCategory childCategory, int childId);
    IEnumerable<IStatusEntity> GetEntitiesByCategory(Guid tenantId, StatusEntityCategory category);
    IEnumerable<IStatusEntity> GetUpdatedEntities();
    bool RemoveStatusEntity(Guid tenantId, StatusEntityCategory category, int id);
    public bool RemoveChildStatusEntity(Guid tenantId, StatusEntityCategory parentCategory, int parentId, StatusEntityCategory childCategory, int childId);
    public bool TryAdd(string key, IStatusEntity statusEntity);
    /// <summary>
    /// Handlers here get the entity as well as the change arguments, keyed by a StatusId string.
    /// </summary>
    public void SubscribeToStatusId(string statusId, Action<IStatusEntity, StatusChangedEventArgs> action);
    public void UnsubscribeToStatusId(string statusId, Action<IStatusEntity, StatusChangedEventArgs> action);
    public void Subscribe(IStatusEntity entity);
}
