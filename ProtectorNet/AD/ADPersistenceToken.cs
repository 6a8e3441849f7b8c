/*
 * Wraps the directory synchronization cookie kept between sync runs; the parameterless form holds
 * none.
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

        /// <summary>
        /// Can be replaced only from within this assembly.
        /// </summary>
        public DirectorySynchronization PersistenceCookie { get; internal set; }
    }
}
