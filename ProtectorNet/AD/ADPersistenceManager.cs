/*
 * Saves, loads and deletes directory synchronization cookies as files in the config folder, one
 * file per domain key and object type, so each domain can resume group and user sync where it
 * stopped. Saving writes the raw cookie bytes. Loading rebuilds a DirectorySynchronization with
 * the ObjectSecurity option from those bytes, and returns null when the file is missing or cannot
 * be read back. Only Group and User are stored; All has meaning only when clearing.
 */
using ProtectorNet.Config.Abstract;
using System;
using System.DirectoryServices;
using System.IO;
using System.Linq;

namespace ProtectorNet.AD
{
    public class ADPersistenceManager : IADPersistenceManager
    {
        // One token file per domain and type.
        private const string TokenNameFormat = "ad-persist-{0}-{1}.token";
        /// <summary>
        /// Matches every token file of every domain; it is used only when clearing without a domain
        /// key.
        /// </summary>
        private const string TokenSearchPattern = "ad-persist-*.token";

        public ADPersistenceManager(IPathLocator pathLocator)
        {
            TokenPath = pathLocator.ConfigPath;
        }

        public string TokenPath { get; }

        /// <summary>
        /// Ignores other types without error and overwrites any existing file for the same domain
        /// and type. The token and its PersistenceCookie must not be null.
        /// </summary>
        public void SaveToken(string domainKey, PersistenceFileType objType, ADPersistenceToken token)
        {
            if (objType == PersistenceFileType.Group || objType == PersistenceFileType.User)
                File.WriteAllBytes(TokenFullPath(domainKey, objType), SerializeToken(token));
        }

        public ADPersistenceToken RetreiveToken(string domainKey, PersistenceFileType objType)
        {
            if (objType != PersistenceFileType.Group && objType != PersistenceFileType.User) return null;
            var fileName = TokenFullPath(domainKey, objType);
            return File.Exists(fileName) ? DeserializeToken(File.ReadAllBytes(fileName)) : null;
        }

        // Removes token(s) for one domain, or all tokens across all domains,
        // filtered by objType.
        public void ClearToken(string domainKey = null, PersistenceFileType objType = PersistenceFileType.All)
        {
            if (domainKey == null)
            {
                if (!Directory.Exists(TokenPath)) return;
                // Filters by file name ending, ignoring case: for example, type User keeps only
                // names ending in "-User.token".
                foreach (var f in Directory.GetFiles(TokenPath, TokenSearchPattern))
                    if (objType == PersistenceFileType.All || f.EndsWith($"-{objType}.token", StringComparison.OrdinalIgnoreCase))
                        File.Delete(f);
                return;
            }
            // With a domain key, All deletes both the Group and the User file.
            if (objType == PersistenceFileType.Group || objType == PersistenceFileType.All)
                DeleteIfExists(TokenFullPath(domainKey, PersistenceFileType.Group));
            if (objType == PersistenceFileType.User || objType == PersistenceFileType.All)
                DeleteIfExists(TokenFullPath(domainKey, PersistenceFileType.User));
        }

        private string TokenFullPath(string domainKey, PersistenceFileType objType)
        {
            // A null or empty key maps to "default", the same word ADDomainInfo.Key uses for an
            // empty DomainFQDN. For example, key "ad.corp" with type User gives
            // ad-persist-ad.corp-User.token.
            var key = string.IsNullOrEmpty(domainKey) ? "default" : domainKey;
            return Path.Combine(TokenPath, string.Format(TokenNameFormat, key, objType));
        }

        private static void DeleteIfExists(string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }

        private byte[] SerializeToken(ADPersistenceToken token)
        {
            using (var ms = new MemoryStream())
            {
                var data = token.PersistenceCookie.GetDirectorySynchronizationCookie();
                ms.Write(data, 0, data.Length);
                return ms.ToArray();
            }
        }

        private ADPersistenceToken DeserializeToken(byte[] data)
        {
            try
            {
                // Any failure while rebuilding the cookie returns null, so the caller starts with
                // no saved progress.
                var cookie = new DirectorySynchronization(DirectorySynchronizationOptions.ObjectSecurity, data);
                return new ADPersistenceToken(cookie);
            }
            catch
            {
                // Most likely the directory synchronization cookie has expired.
            }
            return null;
        }
    }
}
