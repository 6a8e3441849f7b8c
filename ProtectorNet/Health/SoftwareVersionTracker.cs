/*
 * Fetches an encrypted list of version notices for the running product, caches it for one day and
 * reports whether the running version is current. RetrieveData fills the cache. GetLatestVersion,
 * UpToDate and GetVersionDetails only read it, so they give null until a fetch has succeeded.
 */
using Newtonsoft.Json;
using ProtectorNet.Security;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using ProtectorNet.Lang;

namespace ProtectorNet.Health
{
    public class SoftwareVersionTracker
    {
        private readonly string ApiPath = $"https://www.vendor-updates.example/api/SoftwareVersions";
        private readonly TimeSpan UpdateInterval = TimeSpan.FromDays(1);

        private DateTime? _lastUpdated = null;
        private Version _latestVersion = null;
        private List<VersionDetails> _newVersions = new List<VersionDetails>();

        public Version CurrentVersion { get; }
        /// <summary>
        /// Null until a latest version has been parsed; true when the running version is equal to
        /// it or newer.
        /// </summary>
        public bool? UpToDate => _latestVersion != null ? CurrentVersion >= _latestVersion: null;

        public SoftwareVersionTracker()
        {
            // Read from the entry assembly, so it reflects the host application's version rather
            // than this library's.
            CurrentVersion = new AssemblyName(Assembly.GetEntryAssembly().FullName).Version;
        }

        public Version GetLatestVersion()
        {
            return _latestVersion;
        }

        /// <summary>
        /// Returns the first cached notice whose language matches, ignoring case, and whose version
        /// bounds include the running version; a null or empty language argument matches any
        /// notice. Bounds are inclusive, an empty bound is open, and a bound that cannot be parsed
        /// excludes the notice. For example, running 2.3 matches MinVersion 2.0 with MaxVersion
        /// 2.5, but not MaxVersion 2.2.
        /// </summary>
        public VersionDetails GetVersionDetails(string language)
        {
            foreach(var v in _newVersions)
            {
                if (!string.IsNullOrEmpty(language) && !v.Language.Equals(language, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(v.MinVersion) && (!Version.TryParse(v.MinVersion, out var minVersion) || CurrentVersion < minVersion))
                {
                    continue;
                } 
                if (!string.IsNullOrEmpty(v.MaxVersion) && (!Version.TryParse(v.MaxVersion, out var maxVersion) || CurrentVersion > maxVersion))
                {
                    continue;
                }

                return v;
            }

            return null;
        }

        public async Task<VersionList> RetrieveData(bool forceRefresh = false)
        {
            // Within one day of the last successful fetch the cached data is returned, unless
            // forceRefresh is set.
            if(!forceRefresh && _lastUpdated is not null && _lastUpdated.Value.Add(UpdateInterval) > DateTime.UtcNow) 
                return new VersionList { LatestVersion = _latestVersion?.ToString() ?? "", Versions = _newVersions };

            try
            {
                var httpClientHandler = new HttpClientHandler();
                using var http = new HttpClient(httpClientHandler);

                var res = await http.SendAsync(new HttpRequestMessage
                {
                    Method = HttpMethod.Get,
                    RequestUri = new Uri($"{ApiPath}?Type={Vendor.ProductName}&Version={CurrentVersion}"),
                });

                var encodedData = await res.Content.ReadAsStringAsync();
                // The response body is decrypted with fixed credentials before JSON
                // deserialization.
                var data = JsonConvert.DeserializeObject<VersionList>(RijndaelEncrypter.Decrypt(encodedData, "<VERSION_FEED_PASSWORD>", "<VERSION_FEED_SALT>"));
                _lastUpdated = DateTime.UtcNow;
                // A LatestVersion that cannot be parsed keeps the previous value, while the notice
                // list is always replaced.
                if (Version.TryParse(data.LatestVersion, out var latestVersion))
                    _latestVersion = latestVersion;

                _newVersions = data.Versions;

                return data;
            }
            catch (Exception e)
            {
                // Any failure in the request, decryption or parsing returns null instead of
                // throwing.
                return null;
            }
        }
    }

    public class VersionList
    {
        public List<VersionDetails> Versions { get; set; }
        public string LatestVersion { get; set; }
    }

    public class VersionDetails
    {
        public string MinVersion { get; set; }
        public string MaxVersion { get; set; }
        public string Language { get; set; }
        public string Message { get; set; }
        public bool Critical { get; set; }
    }
}
