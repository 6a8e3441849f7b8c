/*
 * Provides a read-only view of the camera license: account, expiry and warning dates, status,
 * camera count and enabled features.
 */
using ProtectorNet.Licensing.Abstract;
using System;

namespace ProtectorNet.Licensing.Cameras
{
    public interface ICameraLicenseInfo
    {
        long? AccountNumber { get; }
        DateTime? ExpiryDate { get; }
        DateTime? WarningDate { get; }
        LicenseStatus Status { get; }
        int CameraCount { get; }
        CameraFeature Features { get; }
    }
}
