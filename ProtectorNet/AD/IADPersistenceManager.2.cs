/*
 * Declares storage for sync tokens kept per object type; All applies only to clearing, which
 * defaults to it.
 */
using System.DirectoryServices;

namespace ProtectorNet.AD
{
    public enum PersistenceFileType
    {
        Group,
        User,
        All
    }

    public interface IADPersistenceManager
    {
        void SaveToken(PersistenceFileType objType, ADPersistenceToken token);
        ADPersistenceToken RetreiveToken(PersistenceFileType objType);
        void ClearToken(PersistenceFileType objType = PersistenceFileType.All);
    }
}
