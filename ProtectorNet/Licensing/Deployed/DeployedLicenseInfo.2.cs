/*
 * Holds the license snapshot that the director returns, with setters private to this class. Create
 * reads limits from the PackageOptionsAttribute on the product's enum member, then raises counts
 * with each add-on. Expired builds a bare result with the NoSelection product. A count of
 * int.MaxValue means unlimited, and the number of users is unlimited in every result.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Licensing.Deployed;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.Licensing.Deployed
{
    public class DeployedLicenseInfo : ILicenseInfo
    {
        /// <summary>
        /// Private so instances come only from Create or Expired.
        /// </summary>
        private DeployedLicenseInfo()
        {
            NumberOfUsers = int.MaxValue;
        }
        public List<Abstract.AddonLicenseKey> Addons { get; private set; } = new List<Abstract.AddonLicenseKey>();
        public FeatureSelection Product { get; private set; }
        public IEnumerable<FeatureSelection> Features { get; private set; }
        public bool SupportsDoors { get; private set; }
        public LicenseStatus Status { get; private set; }
        public DateTime? ExpiryDate { get; private set; }
        /// <summary>
        /// Warning starts 29 days before expiry and is null when there is no expiry.
        /// </summary>
        public DateTime? WarningDate => ExpiryDate?.AddDays(WarningDaysMinimum * -1);
        public int WarningDaysMinimum => 29;
        /// <summary>
        /// Trial status or the Status_Indicator feature enables the 26-bit standard and 37-bit HID
        /// formats; anything else allows none.
        /// </summary>
        public PanelAllowedCardFormats CardFormatsSupported
        {
            get
            {
                if (this.Status == LicenseStatus.Trial || Features.Contains(FeatureSelection.Status_Indicator))
                    return PanelAllowedCardFormats.Format26BitStandard | PanelAllowedCardFormats.Format37BitHID;
                return PanelAllowedCardFormats.None;
            }
        }

        public long? AccountNumber { get; private set; }
        public int NumberOfPanelsSupported { get; private set; }
        public int NumberOfDoorsSupported { get; private set; }
        public int NumberOfCamerasSupported { get; private set; }
        public int NumberOfPartitions { get; private set; }
        public int NumberOfElevators { get; private set; }
        public int NumberOfInputs { get; private set; }
        public int NumberOfOutputs { get; private set; }
        public int NumberOfMaps { get; private set; }
        public int NumberOfUsers { get; }
        public int NumberOfLocksets { get; private set; }
        public bool SupportsIO { get; private set; }
        public bool SupportsLDAP { get; private set; }
        public bool SupportsMonitoredDoors { get; private set; }

        public static DeployedLicenseInfo Create(long? accountNumber, LicenseStatus status, FeatureSelection product, IEnumerable<FeatureSelection> features, IEnumerable<AddonLicenseKey> addons, DateTime expiryDate)
        {
            var info = new DeployedLicenseInfo()
            {
                AccountNumber = accountNumber,
                Status = status,
                Product = product,
                Features = features,
                ExpiryDate = expiryDate,
                Addons = addons.ToList()
            };

            // Finds the enum field named after product and reads its PackageOptionsAttribute; a
            // product without the attribute leaves every package count at zero.
            var package = typeof(FeatureSelection).GetMember(product.ToString()).FirstOrDefault().GetCustomAttribute<PackageOptionsAttribute>();
            if (package != null)
            {
                // Panels, inputs, outputs and maps are unlimited for any package that has the
                // attribute; doors come from TotalControllers.
                info.NumberOfPanelsSupported = int.MaxValue;
                info.NumberOfDoorsSupported = package.TotalControllers;
                info.SupportsIO = package.SupportsIO;
                info.NumberOfElevators = package.ElevatorsSupported;
                info.NumberOfInputs = int.MaxValue;
                info.NumberOfOutputs = int.MaxValue;
                info.NumberOfMaps = int.MaxValue;
                info.SupportsDoors= package.SupportsDoors;
                info.NumberOfCamerasSupported = package.CamerasSupported;
                info.SupportsLDAP = package.SupportsLDAP;
                info.NumberOfPartitions = CalculatePartitionCount(product, package, features);
                info.SupportsMonitoredDoors = package.SupportsMonitoredDoors;
            }

            // Each add-on adds its Value to the matching count, so a package with 4 cameras plus a
            // camera add-on of 2 gives 6; types with no case here are ignored.
            foreach (var item in addons)
            {
                switch (item.Type)
                {
                    case LicenseValueType.Panel:
                        // Adding to int.MaxValue would wrap to a negative number, so an unlimited
                        // count is left as it is.
                        if(info.NumberOfPanelsSupported < int.MaxValue)
                            info.NumberOfPanelsSupported += item.Value;
                        break;
                    case LicenseValueType.Camera:
                        if (info.NumberOfCamerasSupported < int.MaxValue)
                            info.NumberOfCamerasSupported += item.Value;
                        break;
                    case LicenseValueType.Door:
                        if (info.NumberOfDoorsSupported < int.MaxValue)
                            info.NumberOfDoorsSupported += item.Value;
                        break;
                    case LicenseValueType.Elevators:
                        if (info.NumberOfElevators < int.MaxValue)
                            info.NumberOfElevators += item.Value;
                        break;
                    case LicenseValueType.Partitions:
                        if(info.NumberOfPartitions < int.MaxValue)
                            info.NumberOfPartitions += item.Value;
                        break;
                    case LicenseValueType.Locksets:
                        // Locksets start at zero for every package and come only from add-ons.
                        info.NumberOfLocksets += item.Value;
                        break;
                }
            }
            return info;
        }

        /// <summary>
        /// Master is unlimited; other products start from the package's partition count and add 5,
        /// 10 and 20 for each capacity feature present, so 10 with Capacity_5 and Capacity_20 gives
        /// 35.
        /// </summary>
        private static int CalculatePartitionCount(FeatureSelection product, PackageOptionsAttribute package, IEnumerable<FeatureSelection> features)
        {
            if (product == FeatureSelection.Master)
                return int.MaxValue;

            int capacity = package.NumberOfPartitions;
            // An unlimited base stays unlimited because the first test fails.
            if (capacity < int.MaxValue && (capacity + 5) < int.MaxValue && features.Contains(FeatureSelection.Capacity_5))
                capacity += 5;
            if (capacity < int.MaxValue && (capacity + 10) < int.MaxValue && features.Contains(FeatureSelection.Capacity_10))
                capacity += 10;
            if (capacity < int.MaxValue && (capacity + 20) < int.MaxValue && features.Contains(FeatureSelection.Capacity_20))
                capacity += 20;
            return capacity;
        }

        /// <summary>
        /// No package limits are applied, so every count except users stays zero; expiry defaults
        /// to the current UTC time when none is given.
        /// </summary>
        public static DeployedLicenseInfo Expired(List<FeatureSelection> features, long? accountNumber, DateTime? expiresOn = null)
        {
            return new DeployedLicenseInfo()
            {
                AccountNumber= accountNumber,
                ExpiryDate = expiresOn ?? DateTime.UtcNow,
                Features = features,
                Product = FeatureSelection.NoSelection,
                Status= LicenseStatus.Expired
            };
        }
    }
}
