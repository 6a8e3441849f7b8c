/*
 * Fetches a tenant's license and camera license, and describes the license data that callers read.
 * ILicenseInfo gathers the account, expiry and warning dates, status, supported card formats,
 * per-type counts, the three feature switches, the product package and any add-on keys.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Licensing.Abstract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProtectorNet.Licensing;

public interface ILicenseDirector
{
    /// <summary>
    /// skipCache set to true requests the license without using a cached copy.
    /// </summary>
    ValueTask<ILicenseInfo> GetLicense(Guid tenantId, Customer customer, bool skipCache = false);
    Task<Cameras.ICameraLicenseInfo> GetCameraLicense(Guid tenantId, Customer customer);
}

public interface ILicenseInfo
{
    long? AccountNumber { get; }
    DateTime? ExpiryDate { get; }
    DateTime? WarningDate { get; }
    int WarningDaysMinimum { get; }

    LicenseStatus Status { get; }

    PanelAllowedCardFormats CardFormatsSupported { get; }

    int NumberOfPanelsSupported { get; }
    int NumberOfCamerasSupported { get; }
    int NumberOfDoorsSupported { get; }

    int NumberOfPartitions { get; }
    int NumberOfElevators { get; }
    int NumberOfInputs { get; }
    int NumberOfOutputs { get; }
    int NumberOfMaps { get; }
    int NumberOfUsers { get; }
    int NumberOfLocksets { get; }
    int NumberOfIOExpanders { get; }

    bool SupportsIO { get; }
    bool SupportsLDAP { get; }
    bool SupportsMonitoredDoors { get; }
    FeatureSelection Product { get; }
    /// <summary>
    /// Add-on entries each raise one LicenseValueType by a value and may expire separately.
    /// </summary>
    List<AddonLicenseKey> Addons { get; }
}
