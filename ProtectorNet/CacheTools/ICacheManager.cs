namespace ProtectorNet.CacheTools
{
    /// <summary>
    /// Expiry is given as a span from the time of the call, not as a fixed time.
    /// </summary>
    public interface ICacheManager : IDisposable
    {
        /// <summary>
        /// Set
        /// </summary>
        void Set(string key, object obj, TimeSpan expiresOn);

        /// <summary>
        /// Get
        /// </summary>
        object Get(string key);

        /// <summary>
        /// Remove
        /// </summary>
        bool Remove(string key);

        /// <summary>
        /// RemoveStartingWith
        /// </summary>
        bool RemoveStartingWith(string startsWith, bool caseSensitive = false);

        /// <summary>
        /// GetAll
        /// </summary>
        IDictionary<string, T> GetAll<T>(IEnumerable<string> keys);

        /// <summary>
        /// SetAll
        /// </summary>
        void SetAll<T>(IDictionary<string, T> newValues, TimeSpan expiresOn);

        /// <summary>
        /// RemoveAll
        /// </summary>
        void RemoveAll(IEnumerable<string> keys = null);
    }
}
