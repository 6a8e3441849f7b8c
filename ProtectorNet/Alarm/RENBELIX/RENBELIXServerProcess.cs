/*
 * Runs the RENBELIX integration as a managed child process, linked through IWebToAlarmLink and
 * IAlarmToWebLink, and finds its executable through the path locator.
 */
using Microsoft.Extensions.Logging;
using ProtectorNet.Alarm.Abstract;
using ProtectorNet.CommonActors;
using ProtectorNet.Config.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Feature;

namespace ProtectorNet.Alarm.RENBELIX;

public class RENBELIXServerProcess : ChildProcessManager<IWebToAlarmLink, IAlarmToWebLink> {

    private readonly IPathLocator _pathLocator;
    private readonly IVendorFeatures _vendorFeatures;

    public RENBELIXServerProcess(
        ILogger<RENBELIXServerProcess> logger,
        IPathLocator pathLocator,
        IAlarmToWebLink alarmToWebLink,
        IVendorFeatures vendorFeatures) :
        base(logger, alarmToWebLink) {
        _pathLocator = pathLocator;
        _vendorFeatures = vendorFeatures;
    }

    /// <summary>
    /// Returns false without starting anything unless the vendor feature flags include RENBELIX.
    /// </summary>
    public override bool Start() => _vendorFeatures.FeatureFlags.HasFlag(VendorFeatureFlags.RENBELIX) ? base.Start() : false;

    public override string GetExecutablePath() => _pathLocator.RENBELIXServicePath;
}
