/*
 * Compares the installed software version with the latest one known to SoftwareVersionTracker and
 * reports whether an update is pending. RefreshAsync asks the tracker for fresh data, then sets
 * Critical when the version details are flagged critical, Ok when UpToDate is true and Warning
 * otherwise, passing the latest version as the value. The message methods read the tracker's state
 * directly rather than any field of this class.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Notifications.Abstract;

namespace ProtectorNet.Health.Issues
{
    public class ServerVersion : TimerHealthIssue
    {
        private readonly SoftwareVersionTracker _softwareVersionTracker;
        private Version _latestVersion;

        public override HealthIssueSource Source => HealthIssueSource.Server;
        public override HealthIssueType Type => HealthIssueType.ServerNewVersion;

        public ServerVersion(IServiceProvider serviceProvider, Guid tenantId, SoftwareVersionTracker softwareVersionTracker) : base(serviceProvider, tenantId)
        {
            _softwareVersionTracker = softwareVersionTracker;
        }

        public override async Task RefreshAsync()
        {
            try
            {
                var data = await _softwareVersionTracker.RetrieveData(true);
                var details = _softwareVersionTracker.GetVersionDetails("");

                // When the tracker returns no data, the previous status stays in place.
                if (data != null)
                {
                    // A critical flag wins over the up-to-date check. Reading UpToDate.Value when
                    // it has no value throws, and the catch below turns that into Warning.
                    if (details?.Critical ?? false)
                        UpdateStatus(HealthStatus.Critical, data.LatestVersion);
                    else if (_softwareVersionTracker.UpToDate.Value)
                        UpdateStatus(HealthStatus.Healthy, data.LatestVersion);
                    else
                        UpdateStatus(HealthStatus.Warning, data.LatestVersion);
                }
            }
            catch (Exception)
            {
                // Any failure reports Warning with an empty value, which the string overload maps
                // to the unknown message.
                UpdateStatus(HealthStatus.Warning, string.Empty);
            }
        }

        public override string GetLocalizedMessage(CultureInfo culture = null, IAdminSession session = null)
        {
            if (!_softwareVersionTracker.UpToDate.HasValue)
                return Lang.Health.ResourceManager.GetString("ServerVersion_Unknown", culture);

            // Culture-specific version details, when present, replace the generated message
            // completely.
            var details = _softwareVersionTracker.GetVersionDetails(culture?.Name);
            if (details != null)
                return details.Message;

            return GetLocalizedMessage(_softwareVersionTracker.GetLatestVersion()?.ToString() ?? "", culture, session);
        }

        public override string GetLocalizedMessage(string value, CultureInfo cultureInfo = null, IAdminSession session = null)
        {
            // A value that does not parse as a version, including the empty value from a failed
            // refresh, gives the unknown message.
            if (!Version.TryParse(value, out var latest))
                return Lang.Health.ResourceManager.GetString("ServerVersion_Unknown", cultureInfo);

            // Only a strictly newer latest version produces the update message; an equal or older
            // one counts as up to date.
            if (_softwareVersionTracker.CurrentVersion < latest)
                return string.Format(Lang.Health.ResourceManager.GetString("ServerVersion", cultureInfo), latest);

            return Lang.Health.ResourceManager.GetString("ServerVersion_UpToDate", cultureInfo);
        }
    }
}
