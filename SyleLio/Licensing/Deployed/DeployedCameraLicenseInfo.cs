/*
 * Holds a camera license's state and builds it from a package by reading a
 * CameraFeatureSelectionAttribute off the package's enum member, which supplies the camera count
 * and extra features. Expired builds a placeholder with default package and status.
 */
using System;
using System.Linq;
using System.Reflection;
using ProtectorNet.Licensing.Cameras;

namespace ProtectorNet.Licensing.Deployed;

public class DeployedCameraLicenseInfo : ICameraLicenseInfo
{

    public long? AccountNumber { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public DateTime? WarningDate => ExpiryDate?.AddDays(-29);
    public LicenseStatus Status { get; set; }

    public static DeployedCameraLicenseInfo Create(long? accountNumber, LicenseStatus status, CameraPackage package, CameraFeature features, DateTime expiryDate)
    {
        var licenseInfo = new DeployedCameraLicenseInfo
        {
            AccountNumber = accountNumber,
            Status = status,
            Package = package,
            Features = features,
            ExpiryDate = expiryDate
        };

        // A package value with no named member, such as a combination, finds no member, leaving
        // CameraCount at 0 and only the passed features.
        var packageAttr = typeof(CameraPackage).GetMember(package.ToString()).FirstOrDefault()?.GetCustomAttribute<CameraFeatureSelectionAttribute>();

        if (packageAttr != null)
        {
            licenseInfo.CameraCount = packageAttr.CameraCount;
            // OR-merges, so package features add to the caller's rather than replacing them.
            licenseInfo.Features |= packageAttr.Features;
        }

        return licenseInfo;
    }

    public static DeployedCameraLicenseInfo Expired(long? accountNumber, DateTime? expiresOn = null)
        => new()
        {
            AccountNumber = accountNumber,
            ExpiryDate = expiresOn ?? DateTime.UtcNow,
            Package = default,
            Status = default
        };

    public int CameraCount { get; set; }
    public CameraPackage Package { get; set; }
    public CameraFeature Features { get; set; }
}
