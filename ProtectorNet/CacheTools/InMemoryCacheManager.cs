/*
 * Keeps cached objects in a string-keyed dictionary, each wrapped in a CacheObject that holds the
 * value and a UTC expiry read from the injected time provider. Every read, write and removal holds
 * one lock object. Expired entries are not swept in the background; Get and GetAll delete an entry
 * the first time they find it past its expiry and report it as absent.
 */
using ProtectorNet.DateHelpers;

namespace ProtectorNet.CacheTools
{
    public class InMemoryCacheManager : ICacheManager
    {
        private readonly ITimeProvider _timeProvider;
        private readonly object _lockObj = new();

        /// <summary>
        /// Not readonly because RemoveAll with null keys swaps in a fresh dictionary instead of
        /// clearing this one.
        /// </summary>
        private Dictionary<string, CacheObject> store = new();

        private readonly Timer cleanupTimer = null;

        public InMemoryCacheManager(ITimeProvider timeProvider)
        {
            _timeProvider = timeProvider;
        }

        public void Dispose()
        {
            try
            {
                if (cleanupTimer != null)
                    cleanupTimer.Dispose();
            }
            catch
            { /*discard*/
            }
        }

        /// <summary>
        /// A missing key, an expired entry and a stored null all come back as null, so callers
        /// cannot tell them apart.
        /// </summary>
        public object Get(string key)
        {
            lock (_lockObj)
            {
                if (store.Keys.Contains(key))
                {
                    var entry = store[key];
                    if (entry.Expired)
                    {
                        store.Remove(key);
                        return null;
                    }
                    else
                        return entry.GetValue();
                }
            }

            return null;
        }

        public IDictionary<string, T> GetAll<T>(IEnumerable<string> keys)
        {
            lock (_lockObj)
            {
                var values = new Dictionary<string, T>();

                foreach (var key in keys)
                {
                    if (store.Keys.Contains(key))
                    {
                        var entry = store[key];
                        if (entry.Expired)
                        {
                            store.Remove(key);
                            continue;
                        }
                        else
                        {
                            var val = entry.GetValue();
                            // Values of another type, and stored nulls, are left out rather than
                            // cast; a key listed twice and present throws on the second Add.
                            if (val is T)
                                values.Add(key, (T)val);
                        }
                    }
                }

                return values;
            }
        }

        public bool Remove(string key)
        {
            lock (_lockObj)
            {
                if (store.Keys.Contains(key))
                    return store.Remove(key);
            }

            return false;
        }

        public void RemoveAll(IEnumerable<string> keys = null)
        {
            lock (_lockObj)
            {
                if (keys != null)
                {
                    foreach (var key in keys)
                        if (store.Keys.Contains(key))
                            store.Remove(key);
                }
                else
                {
                    // Passing null for keys empties the whole cache.
                    store = new Dictionary<string, CacheObject>();
                }
            }
        }

        public bool RemoveStartingWith(string startsWith, bool caseSensitive = false)
        {
            // A null or empty prefix removes nothing rather than matching every key.
            if (string.IsNullOrEmpty(startsWith))
                return false;

            lock (_lockObj)
            {
                // Unless caseSensitive is set, both sides are lowercased before StartsWith; ToList
                // copies the matches because removing from the dictionary while enumerating its
                // Keys would throw.
                var removeItems = store.Keys.Where(a => (caseSensitive ? a : a.ToLower()).StartsWith(caseSensitive ? startsWith : startsWith.ToLower())).ToList();
                if (removeItems.Count == 0)
                    return false;

                foreach (var removeItem in removeItems)
                    store.Remove(removeItem);

                return true;
            }
        }

        public void Set(string key, object value, TimeSpan expiresOn)
        {
            lock (_lockObj)
            {
                // An existing key keeps its CacheObject and has value and expiry replaced, so
                // every Set restarts the lifetime from now.
                if (store.Keys.Contains(key))
                {
                    var co = store[key];
                    co.SetValue(expiresOn, value);
                }
                else
                    store.Add(key, new CacheObject(_timeProvider, expiresOn, value)); // stored in UTC, dont parse here
            }
        }

        /// <summary>
        /// Each item goes through Set and takes the lock on its own, so other threads can see the
        /// batch half written.
        /// </summary>
        public void SetAll<T>(IDictionary<string, T> newValues, TimeSpan expiresOn)
        {
            foreach (var item in newValues)
                Set(item.Key, item.Value, expiresOn);
        }

        /// <summary>
        /// Expired is true only once the clock is strictly past Expiry, so a zero lifetime survives
        /// a read in the same tick and a negative one is expired at once.
        /// </summary>
        internal class CacheObject
        {
            private readonly ITimeProvider _timeProvider;

            internal CacheObject(ITimeProvider timeProvider, TimeSpan toExpiry, object value)
            {
                _timeProvider = timeProvider;
                SetValue(toExpiry, value);
            }

            internal DateTime Expiry { get; private set; }

            internal DateTime UpdatedOn { get; private set; }

            internal bool Expired => _timeProvider.UtcNow() > Expiry;

            private object Value;

            internal void ClearValue()
            {
                Value = null;
                Expiry = _timeProvider.UtcNow();
            }

            internal void Renew(TimeSpan toExpiry)
            {
                SetExpiry(toExpiry);
            }

            internal void SetValue(TimeSpan toExpiry, object value)
            {
                SetExpiry(toExpiry);
                SetValue(value);
            }

            internal object GetValue()
            {
                return Value;
            }

            private void SetValue(object value)
            {
                Value = value;
            }

            private void SetExpiry(TimeSpan ts)
            {
                // Example: at 10:00 UTC with a 20-minute span, Expiry becomes 10:20; UpdatedOn
                // reads the clock again, so it can be a moment later than Expiry minus the span.
                Expiry = _timeProvider.UtcNow().Add(ts);
                UpdatedOn = _timeProvider.UtcNow();
            }
        }

    }
}
