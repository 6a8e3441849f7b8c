/*
 * Stores directory synchronization cookies as files under the configuration folder, one file per
 * object type (group or user), so a later sync can resume from a saved point. SaveToken writes the
 * raw cookie bytes, RetreiveToken reads them back and rebuilds a DirectorySynchronization with the
 * ObjectSecurity option, and ClearToken deletes one or both files. A missing file, or bytes the
 * DirectorySynchronization constructor rejects, yields null from retrieval, while file-system
 * errors from reading, writing or deleting propagate to the caller.
 */
using ProtectorNet.Config.Abstract;
using System.DirectoryServices;

namespace ProtectorNet.AD
{
    public class ADPersistenceManager : IADPersistenceManager
    {
        /// <summary>
        /// Filled with the enum member name, giving for example "ad-persist-Group.token".
        /// </summary>
        private const string TokenNameFormat = "ad-persist-{0}.token";

        public ADPersistenceManager(IPathLocator pathLocator)
        {
            TokenPath = pathLocator.ConfigPath;
        }

        public string TokenPath { get; }
        /// <summary>
        /// Recomputed on every access from TokenPath and the format.
        /// </summary>
        public string TokenGroupFullPath { get => Path.Combine(TokenPath, string.Format(TokenNameFormat, PersistenceFileType.Group)); }
        public string TokenUserFullPath { get => Path.Combine(TokenPath, string.Format(TokenNameFormat, PersistenceFileType.User)); }

        public void SaveToken(PersistenceFileType objType, ADPersistenceToken token)
        {
            // Any other value, including All, writes nothing.
            if (objType == PersistenceFileType.Group) File.WriteAllBytes(TokenGroupFullPath, SerializeToken(token));
            else if (objType == PersistenceFileType.User) File.WriteAllBytes(TokenUserFullPath, SerializeToken(token));
        }

        /// <summary>
        /// Returns null when the file does not exist, when its bytes cannot be turned into a
        /// cookie, or when objType is All.
        /// </summary>
        public ADPersistenceToken RetreiveToken(PersistenceFileType objType)
        {
            if (objType == PersistenceFileType.Group)
            {
                if (File.Exists(TokenGroupFullPath)) return DeserializeToken(File.ReadAllBytes(TokenGroupFullPath));
            }
            else if (objType == PersistenceFileType.User)
            {
                if (File.Exists(TokenUserFullPath)) return DeserializeToken(File.ReadAllBytes(TokenUserFullPath));
            }
            else
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// With the default All, both the group and user files are removed; each delete is preceded
        /// by an existence check.
        /// </summary>
        public void ClearToken(PersistenceFileType objType = PersistenceFileType.All)
        {
            if (objType == PersistenceFileType.Group || objType == PersistenceFileType.All)
                if (File.Exists(TokenGroupFullPath)) File.Delete(TokenGroupFullPath);

            if (objType == PersistenceFileType.User || objType == PersistenceFileType.All)
                if (File.Exists(TokenUserFullPath)) File.Delete(TokenUserFullPath);
        }

        private byte[] SerializeToken(ADPersistenceToken token)
        {
            using (var stream = new MemoryStream())
            {
                // The cookie's current state bytes are written as-is, with no header, so the file
                // content is exactly the cookie.
                var buffer = token.PersistenceCookie.GetDirectorySynchronizationCookie();
                stream.Write(buffer, 0, buffer.Length);
                return stream.ToArray();
            }
        }

        private ADPersistenceToken DeserializeToken(byte[] data)
        {
            DirectorySynchronization sync;
            ADPersistenceToken token;

            // Any exception from rebuilding the cookie is turned into a null token instead of
            // propagating.
            try
            {
                sync = new DirectorySynchronization(DirectorySynchronizationOptions.ObjectSecurity, data);
                token = new ADPersistenceToken(sync);
            }
            catch
            {
                return null;
            }

            return token;
        }
    }
}
