/*
 * Contract for saving, loading and clearing sync progress tokens by domain key and object kind.
 */
namespace ProtectorNet.AD
{
    public interface IADPersistenceManager
    {
        void SaveToken(string domainKey, PersistenceFileType objType, ADPersistenceToken token);
        ADPersistenceToken RetreiveToken(string domainKey, PersistenceFileType objType);
        void ClearToken(string domainKey = null, PersistenceFileType objType = PersistenceFileType.All);
    }

    /// <summary>
    /// All is meant for clearing; the persistence manager stores only Group and User.
    /// </summary>
    public enum PersistenceFileType
    {
        Group = 0,
        User = 1,
        All = 2
    }
}
