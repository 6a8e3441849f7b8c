/*
 * Holds one domain's settings and derives from them the LDAP paths used to bind and search, plus a
 * key for naming saved sync progress. GroupSearchConnectionString extends ConnectionString, and
 * both are null when DomainFQDN is empty.
 */
using System.Linq;

namespace ProtectorNet.AD
{
    // Flat snapshot of one domain configuration.
    public class ADDomainInfo
    {
        public int Id { get; set; }
        public string DomainFQDN { get; set; }
        public string ServerFQDN { get; set; }
        public string ForestFQDN { get; set; }
        public string GroupRootOU { get; set; }
        public string NetBiosName { get; set; }
        public string UpnSuffixes { get; set; }
        public bool IsPrimary { get; set; }

        // Prefer ServerFQDN, else DomainFQDN; split DomainFQDN into DC= parts.
        public string ConnectionString
        {
            get
            {
                if (string.IsNullOrEmpty(DomainFQDN)) return null;
                var server = string.IsNullOrEmpty(ServerFQDN) ? DomainFQDN : ServerFQDN;
                var root = string.Join(",", DomainFQDN.Split('.').Select(a => "DC=" + a));
                return "LDAP://" + server + "/" + root;
            }
        }

        // Group enumeration root; rooted at GroupRootOU when it is set.
        public string GroupSearchConnectionString
        {
            get
            {
                var cs = ConnectionString;
                if (string.IsNullOrEmpty(cs) || string.IsNullOrEmpty(GroupRootOU)) return cs;
                var idx = cs.IndexOf('/', "LDAP://".Length);
                if (idx < 0) return cs;
                return cs.Substring(0, idx + 1) + GroupRootOU.Trim() + "," + cs.Substring(idx + 1);
            }
        }

        // Filesystem-safe per-domain key for token persistence.
        public string Key
        {
            get
            {
                var raw = string.IsNullOrEmpty(DomainFQDN) ? "default" : DomainFQDN;
                var sb = new System.Text.StringBuilder(raw.Length);
                // Every character other than a letter, digit, dot, hyphen or underscore becomes an
                // underscore, and the result is lowercased. For example, "AD Corp" gives
                // "ad_corp". Domains that differ only in case or in replaced characters therefore
                // share a key.
                foreach (var c in raw)
                    sb.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_' ? c : '_');
                return sb.ToString().ToLowerInvariant();
            }
        }
    }
}
