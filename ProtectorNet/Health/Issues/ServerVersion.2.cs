/*
 * Compares the running entry assembly's version with the release version published in a remote
 * JSON document. A newer release, or one that cannot be determined, gives Warning; otherwise
 * Healthy. The latest release string is stored as the status value, so the string overload of
 * GetLocalizedMessage can compare it again with the current version when rendering.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Database;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Globalization;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace ProtectorNet.Health.Issues
{
    public class ServerVersion : TimerHealthIssue
    {
        /// <summary>
        /// JSON document fetched on every refresh by GetLatestVersionAsync.
        /// </summary>
        private static string _versionURL = "http://updates.example/content/softwareVersions.json";
        public override HealthIssueSource Source => HealthIssueSource.Server;
        public override HealthIssueType Type => HealthIssueType.ServerNewVersion;

        /// <summary>
        /// Null when the fetch, the HTTP status or the version parse failed.
        /// </summary>
        private Version _latestRelease;
        
        public ServerVersion(IServiceProvider serviceProvider, Guid tenantId)
            : base(serviceProvider, tenantId)
        {
        }

        public async override Task RefreshAsync()
        {
            var currVersion = GetCurrentVersion();
            _latestRelease = await GetLatestVersionAsync();

            // An unknown latest version is reported as Warning with an empty value.
            if (_latestRelease == null)
                UpdateStatus(HealthStatus.Warning, string.Empty);
            else
                UpdateStatus(currVersion < _latestRelease ? HealthStatus.Warning : HealthStatus.Healthy, _latestRelease.ToString());
        }

        public override string GetLocalizedMessage(CultureInfo culture = null)
        {
            if (_latestRelease == null)
                return Lang.Health.ResourceManager.GetString("ServerVersion_Unknown", culture);

            return GetLocalizedMessage(_latestRelease.ToString(), culture);
        }

        public override string GetLocalizedMessage(string value, CultureInfo cultureInfo = null)
        {
            // An empty value, stored when the fetch failed, lands here and shows the unknown
            // message.
            if (!Version.TryParse(value, out Version latestRelease))
                return Lang.Health.ResourceManager.GetString("ServerVersion_Unknown", cultureInfo);

            var currVersion = GetCurrentVersion();
            // The comparison is redone at render time, so a stored release that the running
            // version has since reached shows as up to date.
            if (currVersion < latestRelease)
                return string.Format(Lang.Health.ResourceManager.GetString("ServerVersion", cultureInfo), latestRelease);
            else
                return Lang.Health.ResourceManager.GetString("ServerVersion_UpToDate", cultureInfo);
        }

        private Version GetCurrentVersion()
        {
            return new AssemblyName(Assembly.GetEntryAssembly().FullName).Version;
        }

        private async Task<Version> GetLatestVersionAsync()
        {
            // A new client is created for each check and disposed when the method returns.
            using var httpClient = new HttpClient();
            HttpResponseMessage response;
            // Network failures and timeouts map to null; other exceptions propagate to the caller.
            try
            {
                response = await httpClient.GetAsync(_versionURL);
            }
            catch (HttpRequestException)
            {
                return null;
            }
            catch (TaskCanceledException)
            {
                return null;
            }
            if (!response.IsSuccessStatusCode)
                return null;

            // Json.NET honours the DataMember names, so the JSON keys map onto the VersionInfo
            // properties.
            VersionInfo version = JsonConvert.DeserializeObject<VersionInfo>(await response.Content.ReadAsStringAsync());
            // Only the "valnebexAC" entry is read; the "protectorNet" entry and beta versions are
            // deserialized but not used.
            string release = version.ValnebexAC.Release;
            // A release string that does not parse as a Version is treated as unknown.
            if (Version.TryParse(release, out Version releaseVersion))
                return releaseVersion;

            return null;
        }
    }

    /// <summary>
    /// Shape of the published JSON: one entry per product, each with release and beta version
    /// strings.
    /// </summary>
    [DataContract]
    public class VersionInfo
    {
        [DataMember(Name = "protectorNet")]
        public OEMVersionInfo ProtectorNet { get; set; }

        [DataMember(Name = "valnebexAC")]
        public OEMVersionInfo ValnebexAC { get; set; }
    }

    [DataContract]
    public class OEMVersionInfo
    {
        [DataMember(Name = "releaseVersion")]
        public string Release { get; set; }

        [DataMember(Name = "betaVersion")]
        public string Beta { get; set; }
    }
}
