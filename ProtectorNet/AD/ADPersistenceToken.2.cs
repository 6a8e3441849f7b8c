/*
 * Wraps a DirectorySynchronization cookie so it can be saved and restored between syncs; the
 * parameterless constructor leaves it null.
 */
using System.DirectoryServices;

namespace ProtectorNet.AD
{
    public class ADPersistenceToken
    {
        public ADPersistenceToken(DirectorySynchronization cookie)
        {
            PersistenceCookie = cookie;
        }

        public ADPersistenceToken()
        {
            PersistenceCookie = null;
        }

        public DirectorySynchronization PersistenceCookie { get; internal set; }
    }
}
