/*
 * Keeps imported objects in a two-level concurrent map. The outer key is a type name lowered to
 * lowercase, and the inner key is the integer id the object had in the import file. Each generic
 * overload builds that key from typeof(T).ToString() and calls the string overload, so
 * AddReference<string>(5, x) and FindReference("System.String", 5) reach the same slot under
 * "system.string". Adding overwrites, lookups return null or false on a miss, and Dispose empties
 * the map.
 */
using System.Collections.Concurrent;

namespace ProtectorNet.DataMigrator.Importer;

/// <summary>
/// A helper class used to store objects as they are loaded from an import file
/// </summary>
public class ImportReferenceManager : IDisposable
{
    /// <summary>
    /// The dictionary that defines all storage internal
    /// </summary>
    private readonly ConcurrentDictionary<string, ConcurrentDictionary<int, object>> store = new();

    /// <summary>
    /// Set before clearing, so a second Dispose call returns at once even if the first clear threw.
    /// </summary>
    private bool isDisposed;

    /// <summary>
    /// Dispose the contained data
    /// </summary>
    public void Dispose()
    {
        if (this.isDisposed) {
            return;
        }

        this.isDisposed = true;
            
        
        try
        {
            this.ClearReferences();
        }
        catch
        {
            // suppress errors here so their is no unobserved exception.
        }

    }

    public void AddReference(string refType, int id, object obj)
    {
        // The inner map for a type is created on first use for that type; an id already present
        // gets its object replaced by the update lambda rather than kept.
        var typeCollection = this.store.GetOrAdd(refType.ToLower(), new ConcurrentDictionary<int, object>());
        typeCollection.AddOrUpdate(
            id,
            _ => obj,
            (_, oldObj) => obj);
    }

    public void AddReference<T>(int id, object obj)
    {
        var refType = typeof(T).ToString();
        this.AddReference(refType.ToLower(), id, obj);
    }

    public bool RemoveReference(string refType, int id)
    {
        // Returns false when the type or id is missing, or when another thread removed the id
        // between the check and TryRemove.
        if (this.store.Keys.Contains(refType.ToLower()))
        {
            if (this.store[refType.ToLower()].Keys.Contains(id))
            {
                if (this.store[refType.ToLower()].TryRemove(id, out _))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool RemoveReference<T>(int id)
    {
        var refType = typeof(T).ToString();
        return this.RemoveReference(refType.ToLower(), id);
    }

    public void ClearReferences(string refType = null)
    {
        if (string.IsNullOrEmpty(refType))
        {
            // Works from a snapshot of the keys, so types added while the loop runs are left in
            // place.
            List<string> keys = this.store.Keys.ToList();
            foreach (string key in keys)
            {
                this.store.TryRemove(key, out _);
            }
        }
        else
        {
            if (this.store.Keys.Contains(refType.ToLower()))
            {
                this.store.TryRemove(refType.ToLower(), out _);
            }
        }
    }

    public void ClearReferences<T>()
    {
        string refType = typeof(T).ToString();
        this.ClearReferences(refType);
    }

    public bool HasReference(string refType, int id)
    {
        if (this.store.Keys.Contains(refType.ToLower()))
        {
            return this.store[refType.ToLower()].Keys.Contains(id);
        }

        return false;
    }

    public bool HasReference<T>(int id)
    {
        var refType = typeof(T).ToString();
        return this.HasReference(refType.ToLower(), id);
    }

    public object FindReference(string refType, int id)
    {
        if (this.store.Keys.Contains(refType.ToLower()))
            if (this.store[refType.ToLower()].Keys.Contains(id))
            {
                return this.store[refType.ToLower()][id];
            }

        return null;
    }

    public T FindReferenceByOriginalId<T>(int id) where T: class
    {
        var refType = typeof(T).ToString();

        // The as cast yields null both when nothing is stored under the id and when the stored
        // object is not a T.
        return this.FindReference(refType.ToLower(), id) as T;
    }
        
    public T FindReferenceByOriginalFilter<T>(Func<T, bool> filter) where T: class
    {
        var refType = typeof(T).ToString();

        if (this.store.Keys.Contains(refType.ToLower()))
        {
            var objs = this.store[refType.ToLower()];

            // Only stored values that are T pass; the filter then runs in memory, and the first
            // match in the dictionary's enumeration order is returned, or null if none match.
            var models = objs.Select(a => a.Value).OfType<T>();

            return models.Where(filter).FirstOrDefault();
        }

        return null;
    }
}
