/*
 * Keeps this server's link credentials, a linked server id and a refresh token, as JSON encrypted
 * with RijndaelEncrypter in a link.key file under the web server path, plus an in-memory copy.
 * Load reads and decrypts the file once and then returns the cached copy for as long as the file
 * exists. Save writes the file, or deletes it when given null, replaces the cache and then raises
 * CredentialUpdate with the new value.
 */
using Newtonsoft.Json;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Security;
using System;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace ProtectorNet.Obsidian
{
    public class LinkCredentialStore
    {
        private readonly IPathLocator _pathLocator;
        private LinkCredentials _cachedCredentials;
        public string KeyPath => System.IO.Path.Combine(_pathLocator.WebServerPath, "link.key");
        public event EventHandler<OnCredentialUpdate> CredentialUpdate;

        private readonly string _keyPass = "LINK_KEY_PASSPHRASE_PLACEHOLDER";
        private readonly string _keySalt = "LINK_KEY_SALT_PLACEHOLDER";

        public LinkCredentialStore(IPathLocator pathLocator)
        {
            _pathLocator = pathLocator;
        }

        public async Task<LinkCredentials> Load()
        {
            // The file check comes before the cache check, so removing link.key on disk makes the
            // next Load return null and drop the cached credentials.
            if(!System.IO.File.Exists(KeyPath))
            {
                _cachedCredentials = null;
                return null;
            }
            if (_cachedCredentials != null)
                return _cachedCredentials;

            var contents = await System.IO.File.ReadAllTextAsync(KeyPath);
            // An empty file yields null but leaves the cache unset, so the next call reads the
            // file again.
            if (string.IsNullOrEmpty(contents))
                return null;
            var json = RijndaelEncrypter.Decrypt(contents, _keyPass, _keySalt);
            var creds =  JsonConvert.DeserializeObject<LinkCredentials>(json);
            _cachedCredentials = creds;
            return _cachedCredentials;
        }

        public async Task Save(LinkCredentials creds)
        {
            if(creds == null)
            {
                System.IO.File.Delete(KeyPath);
                _cachedCredentials = null;
            }
            else
            {
                var contents = JsonConvert.SerializeObject(creds);
                await System.IO.File.WriteAllTextAsync(KeyPath, RijndaelEncrypter.Encrypt(Encoding.UTF8.GetBytes(contents), _keyPass, _keySalt));
                _cachedCredentials = creds;
            }


            // Raised after both branches, so listeners also receive null when the link is removed.
            CredentialUpdate?.Invoke(this, new OnCredentialUpdate { Credentials = creds });
        }
    }

    public class LinkCredentials
    {
        public int LinkedServerId { get; set; }
        public string RefreshToken { get; set; }
    }

    public class OnCredentialUpdate: EventArgs
    {
        public LinkCredentials Credentials { get; set; }
    }
}
