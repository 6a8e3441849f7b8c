/*
 * Builds audit records of administrator actions on tracked entities and adds them to the EF Core
 * context. Each Create overload calls GenerateActivity, which takes the admin and customer from
 * the request's claims, works out a partition and serializes a property diff read from the change
 * tracker. The record is added to the context and also kept in an instance list. SaveLinked then
 * builds a parent record, saves first when the target is new so that its Id exists, and attaches
 * every record kept so far to that parent. The public GenerateChanges compares two plain instances
 * by reflection instead of using the tracker.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Principal;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using ProtectorNet.Db.DBHelpers;
using ProtectorNet.Lang;
using ProtectorNet.WebServices;
using HCCustomSession = ProtectorNet.WebServices.HCCustomSession;

namespace ProtectorNet.AdminActivity;

public class AdminActivityFactory: IAdminActivityFactory
{
    private readonly IHttpContextAccessor _httpContextAccessor = null!;
    private readonly ILogger<AdminActivityFactory> _logger = null!;
    private readonly IPrivilegeCache _privilegeCache;
    /// <summary>
    /// Property names left out of both diff methods, whatever the entity type.
    /// </summary>
    private static readonly string[] IgnoredProperties = { "Id", "DeletedOn", "CustomerId", "Contents", "Salt", "IsSecurity", "HasServiceAccount", "FKey", "LKey", 
        "DKey", "SKey", "ServiceAccount", "ServiceAccountKey", 
        "MaxHolidayGroups", "MaxTimeZones", "PendingChanges", "PreferedVideoMatrix", 
        "ExpanderIndex", "RelayIndex", 
        "Expander1", "Expander2", "Expander3", "Expander4", "Expander5", "Expander6", "Expander7", "Expander8", 
        "UninstalledNotify",
        "WifiNetworkTypeVal", "WifiSecurityTypeVal",
        "Discriminator" };
    
    public AdminActivityFactory(ILogger<AdminActivityFactory> logger, IHttpContextAccessor httpContextAccessor, IPrivilegeCache privilegeCache)
    {
        _logger = logger;
        _httpContextAccessor = httpContextAccessor;
        _privilegeCache = privilegeCache;
    }
    
    /// <summary>
    /// Every record added through a Create overload on this instance, in order; SaveLinked makes
    /// each of them a child of its parent record. The list is never emptied here, so it spans the
    /// factory's whole lifetime.
    /// </summary>
    private readonly List<ProtectorNet.Db.AdministrativeActivity> _addedLogs = new();
    /// <summary>
    /// Returns null and adds nothing when no administrator can be resolved. Otherwise the record is
    /// only added to the context; it is stored when the caller saves.
    /// </summary>
    public AdministrativeActivity? Create<T>(MainDatabaseContext db, T target, ActivityType type, params string[] activityParams) where T : class, IActor
    {
        AdministrativeActivity? s = GenerateActivity(db, target, type, null, activityParams);
        if (s == null)
            return null;
        db.AdministrativeActivity.Add(s);
        _addedLogs.Add(s);
        return s;
    }
    
    /// <summary>
    /// Same as the plain overload, except that customChanges can edit the diff list before it is
    /// serialized.
    /// </summary>
    public AdministrativeActivity? Create<T>(MainDatabaseContext db, T target, ActivityType type, Action<List<AdminActivityChange>>? customChanges, params string[] activityParams) where T : class, IActor
    {
        AdministrativeActivity? s = GenerateActivity(db, target, type, customChanges, activityParams);
        if (s == null)
            return null;
        db.AdministrativeActivity.Add(s);
        _addedLogs.Add(s);
        return s;
    }

    /// <summary>
    /// Records the action against targetEntity and also names a related child entity. The child's
    /// runtime type name, Id and Name are stored.
    /// </summary>
    public AdministrativeActivity? Create<T, R>(MainDatabaseContext db, T targetEntity, ActivityType type, R childEntity, params string[] activityParams) 
        where T : class, IActor
        where R : class, IActor
    {
        AdministrativeActivity? s = GenerateActivity(db, targetEntity, type, null, activityParams);
        if (s == null)
            return null;
        s.ChildType = childEntity.GetType().Name;
        s.ChildId = childEntity.Id;
        s.ChildName = childEntity.Name;
        // For a Card, the credential type and FullDisplay replace the type name and Name.
        if (childEntity is Card credential)
        {
            s.ChildType = credential.CredentialType.ToString();
            s.ChildName = credential.FullDisplay;
        }

        db.AdministrativeActivity.Add(s);
        _addedLogs.Add(s);
        return s;
    }

    /// <summary>
    /// Builds a parent record for targetEntity and stores it together with the records from earlier
    /// Create calls. The return value is the count from the last SaveChangesAsync.
    /// </summary>
    public async Task<int> SaveLinked<T>(MainDatabaseContext db, T targetEntity, ActivityType type, params string[] activityParams) where T : class, IActor
    {
        AdministrativeActivity? s = GenerateActivity(db, targetEntity, type, null, activityParams);
        // A new entity has no database Id yet, so it is saved first and the parent record then
        // takes the generated Id.
        if (db.Entry(targetEntity).State == EntityState.Added)
        {
            int saved = await db.SaveChangesAsync();
            if (s == null)
                return saved;
            s.TargetId = targetEntity.Id;
        }
        if (s == null)
            return await db.SaveChangesAsync();
        // Records created before the save still hold TargetId 0; those of the same type get the
        // saved Id. A child about the same entity loses its changes, so the parent, whose diff was
        // taken before the save, is the only one that shows them.
        foreach (var l in _addedLogs)
        {
            l.Parent = s;
            if (l.TargetId == 0 && l.TargetType == s.TargetType)
                l.TargetId = targetEntity.Id;
            if (l.TargetType == s.TargetType && l.TargetId == s.TargetId)
                l.Changes = string.Empty;
        }
        db.AdministrativeActivity.Add(s);
        return await db.SaveChangesAsync();
    }

    private AdministrativeActivity? GenerateActivity<T>(MainDatabaseContext db, T target, ActivityType type, Action<List<AdminActivityChange>>? customChanges, params string[] activityParams) where T : class, IActor
    {
        // The session supplies the acting admin. When there is none, an Administrator target
        // counts as its own actor.
        int? adminId = GetSession()?.AdministratorId;
        if (adminId == null && target is Administrator admin)
            adminId = admin.Id;
        // With no admin, no record is built, and every caller then skips adding one.
        if (adminId == null)
            return null;

        // These activity types carry no property diff. customChanges can still add entries to the
        // empty list.
        List<AdminActivityChange> changes = type is ActivityType.Login or ActivityType.ExternalDataRequest
                or ActivityType.WifiDevicesDiscovered
            ? new List<AdminActivityChange>()
            : GenerateChanges(db, target);

        customChanges?.Invoke(changes);

        int? partitionId = null;

        // The partition comes from the first matching shape, in this order: direct, indirect,
        // first of many, or the target itself being a Partition.
        if (target is IBelongToAPartition belongsToPartition)
            partitionId = belongsToPartition.Partition?.Id ?? belongsToPartition.PartitionId;
        else if (target is IBelongToAPartitionIndirectly belongsIndirectly)
            partitionId = belongsIndirectly.GetPartitionId(db).Result;
        else if (target is IBelongToManyPartitions belongsToPartitions)
            partitionId = belongsToPartitions.GetPartitionIds(db).FirstOrDefault();
        else if(target?.GetType().Name == nameof(Partition))
            partitionId = target.Id;

        // A partition Id of 0 is stored as no partition.
        if (partitionId == 0)
            partitionId = null;

        // GetSession is called again here. With no session the customer defaults to 1.
        AdministrativeActivity s = new()
        {
            AdministratorId = adminId.Value,
            CustomerId = GetSession()?.CustomerId ?? 1,
            PartitionId = partitionId,
            IpAddress = _httpContextAccessor.HttpContext?.Connection?.RemoteIpAddress is { } ip ? (ip.IsIPv4MappedToIPv6 ? ip.MapToIPv4() : ip).ToString() : null,
            ChangedOn = DateTime.UtcNow,
            TargetId = target?.Id ?? 0,
            TargetName = target is Card card? card.DisplayName: target?.Name,
            TargetType = target?.GetType().Name,
            Changes = changes.Count > 0? JsonConvert.SerializeObject(changes, new JsonSerializerSettings {
                NullValueHandling = NullValueHandling.Ignore
            }): string.Empty,
            ActivityType = type,
            ActivityParams = string.Join(',', activityParams)
        };

        return s;
    }
    /// <summary>
    /// Throws when called outside a request. Returns null only when the user is explicitly
    /// unauthenticated; otherwise the session is rebuilt from the claims.
    /// </summary>
    private HCCustomSession? GetSession()
    {
        var httpContext = _httpContextAccessor.HttpContext;
        if (httpContext == null)
            throw new InvalidOperationException("AdminLogFactory.Generate cannot access HttpContext");
        
        if (httpContext?.User?.Identity?.IsAuthenticated == false)
            return null;
        
        return HCCustomSession.FromClaims(httpContext.User, httpContext.Request, _privilegeCache);
    }

    /// <summary>
    /// Reflection-based comparison of two instances. On a DataContract type only DataMember
    /// properties count.
    /// </summary>
    public List<AdminActivityChange> GenerateChanges<T>(T oldTarget, T newTarget)
    {
        // Properties come from the runtime type of oldTarget, but the DataContract check uses the
        // static type T.
        return (from prop in oldTarget!.GetType().GetProperties()
                where typeof(T).GetCustomAttribute<DataContractAttribute>() == null || prop.GetCustomAttribute<DataMemberAttribute>() != null
                where !IgnoredProperties.Contains(prop.Name)
                let originalValue = prop.GetValue(oldTarget)?.ToString()
                let newValue = prop.GetValue(newTarget)?.ToString()
                where originalValue != newValue
                where !(string.IsNullOrEmpty(originalValue) && prop.PropertyType.IsDefaultValue(newValue) || newValue == "NaN")
                select new AdminActivityChange
                {
                    Property = prop.Name,
                    OriginalValue = originalValue!,
                    NewValue = newValue!
                }).ToList();
    }
    /// <summary>
    /// Diffs the tracked entry of type T that has the target's Id. An untracked target yields an
    /// empty list.
    /// </summary>
    private List<AdminActivityChange> GenerateChanges<T>(MainDatabaseContext db, T target) where T : class, IActor
    {
        List<AdminActivityChange> changes = new();
        if (target == null)
            return changes;

        var dbTarget = db.ChangeTracker.Entries<T>().AsQueryable().FirstOrDefault(e => e.Entity.Id == target.Id);

        if (dbTarget == null)
            return changes;

        foreach (var prop in dbTarget.Properties)
        {
            // A modified entity reports only its modified properties. An added one reports all
            // properties that have a non-empty value.
            if (!prop.IsModified && dbTarget.State != EntityState.Added)
                continue;

            if (dbTarget.State == EntityState.Added && string.IsNullOrEmpty(prop.CurrentValue?.ToString()))
                continue;

            PropertyInfo? clrProp = prop.Metadata.PropertyInfo;

            if (clrProp == null)
                _logger.LogWarning("Missing prop on {T} {Name}", typeof(T).Name, prop.Metadata.Name);

            PropertyInfo? attributeProp = typeof(T).GetProperty(prop.Metadata.Name);
            // Only properties marked DataMember on T are recorded, so a type without DataMember
            // attributes yields no changes.
            if (attributeProp?.GetCustomAttribute<DataMemberAttribute>() == null)
                continue;

            if (IgnoredProperties.Contains(prop.Metadata.Name))
                continue;

            // Skips a property whose original value is null and whose current value is the default
            // for its type (nullable types unwrapped), and also any current value of "NaN".
            if (prop.OriginalValue == null && (Nullable.GetUnderlyingType(prop.Metadata.ClrType) ?? prop.Metadata.ClrType).IsDefaultValue(prop.CurrentValue) || prop.CurrentValue?.ToString() == "NaN")
                continue;

            AdminActivityChange change = new AdminActivityChange
            {
                Property = prop.Metadata.Name,
                NewValue = prop.CurrentValue?.ToString() ?? string.Empty
            };

            // An original value is kept only for an existing entity, and only when it is
            // non-empty.
            if (dbTarget.State != EntityState.Added && !string.IsNullOrEmpty(prop.OriginalValue?.ToString()))
                change.OriginalValue = prop.OriginalValue.ToString()!;

            #region Enum to string conversion
            // For a foreign key, the principal table is queried so that the ids are replaced by
            // the referenced entity's Name. An id that does not parse, is 0 or below, or is not
            // found stays as the raw number. Any exception also leaves the raw values.
            if (prop.Metadata.IsForeignKey())
            {
                var entityType = prop.Metadata.GetContainingForeignKeys().FirstOrDefault();
                try
                {
                    var referedTable = db.Query(entityType.PrincipalEntityType.Name)?.OfType<IActor>();
                    if (referedTable != null)
                    {
                        if (!string.IsNullOrEmpty(change.OriginalValue) && int.TryParse(change.OriginalValue, out int originalId) && originalId > 0)
                            change.OriginalValue = referedTable.FirstOrDefault(e => e.Id == originalId)?.Name ?? change.OriginalValue;

                        if (!string.IsNullOrEmpty(change.NewValue) && int.TryParse(change.NewValue, out int newId) && newId > 0)
                            change.NewValue = referedTable.FirstOrDefault(e => e.Id == newId)?.Name ?? change.NewValue;
                    }
                }
                catch (Exception)
                {
                }
            }
            
            var type = prop.Metadata.ClrType;
            if (Nullable.GetUnderlyingType(prop.Metadata.ClrType) != null)
                type = Nullable.GetUnderlyingType(prop.Metadata.ClrType)!;
            // EnumType lets a reader turn the stored value into an enum name.
            if (type.IsEnum)
                change.EnumType = type.Name;
            // Without IsForeignKey. For attributes having the same name but without "Val" suffix
            else if (prop.Metadata.Name.EndsWith("Val"))
            {
                // Strips the three-letter suffix and looks for a property with the remaining name,
                // for example "ModeVal" becomes "Mode". The EnumType is set only when that
                // property is an enum.
                var remoteProp = typeof(T).GetProperties()
                    .FirstOrDefault(i => i.Name == prop.Metadata.Name.Substring(0, prop.Metadata.Name.Length - 3));
                if (remoteProp != null && remoteProp.PropertyType.IsEnum)
                    change.EnumType = remoteProp.PropertyType.Name;
            }
            #endregion

            changes.Add(change);
        }
        return changes;
    }

}
