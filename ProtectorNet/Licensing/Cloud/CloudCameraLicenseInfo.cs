/*
 * Holds a camera license record and offers two factories: Create takes the camera count and extra
 * features from an attribute on the chosen package's enum member, while Expired yields a trial
 * record with an unknown package and no cameras.
 */
using System;
using System.Linq;
using System.Reflection;
using ProtectorNet.Licensing.Cameras;

namespace ProtectorNet.Licensing.Cloud;

public class CloudCameraLicenseInfo : ICameraLicenseInfo
{

    public long? AccountNumber { get; set; }
    public DateTime? ExpiryDate { get; set; }
    /// <summary>
    /// Null when there is no expiry, so an expiry 29 days from now gives a warning date of today.
    /// </summary>
    public DateTime? WarningDate => ExpiryDate?.AddDays(-29);
    public LicenseStatus Status { get; set; }

    public int CameraCount { get; set; }
    public CameraPackage Package { get; set; }
    public CameraFeature Features { get; set; }

    public static CloudCameraLicenseInfo Create( long? accountNumber, LicenseStatus status, CameraPackage package, CameraFeature features, DateTime expiryDate)
    {
        var li=new CloudCameraLicenseInfo
        {
            AccountNumber=accountNumber,
            Status=status,
            Package = package,
            Features=features,
            ExpiryDate = expiryDate
        };

        // Finds the enum member whose name matches the package; an undefined package value prints
        // as a number, matches no member and so yields null.
        var cameraFeatureSelectionAttribute =
            typeof(CameraPackage).GetMember(package.ToString())
                .FirstOrDefault()
                ?.GetCustomAttribute<CameraFeatureSelectionAttribute>();

        if (cameraFeatureSelectionAttribute != null)
        {
            li.CameraCount=cameraFeatureSelectionAttribute.CameraCount;
            // The OR keeps the features passed in and adds the package's bundled ones; without the
            // attribute, CameraCount stays 0 and Features stay as given.
            li.Features|=cameraFeatureSelectionAttribute.Features;
        }

        return li;
    }

    public static CloudCameraLicenseInfo Expired( long? accountNumber, DateTime? expiresOn = null)
    {
        return new CloudCameraLicenseInfo
        {
            AccountNumber = accountNumber,
            ExpiryDate = expiresOn ?? DateTime.UtcNow,
            Package = CameraPackage.NoFeatures,
            Status = LicenseStatus.Trial
        };
    }
}
