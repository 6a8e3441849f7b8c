/*
 * A read-only snapshot of a licence result. Create reads the PackageOptionsAttribute on the chosen
 * FeatureSelection member to set base limits, adds partition features, then adds addon values on
 * top. Expired builds a result whose counts stay zero, apart from NumberOfUsers.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Licensing.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.Licensing.Deployed
{
    public class DeployedLicenseInfo : ILicenseInfo
    {
        public List<AddonLicenseKey> Addons { get; private set; } = new List<AddonLicenseKey>();

        private DeployedLicenseInfo()
        {
            // Set only here, so every instance, expired ones included, reports unlimited users.
            NumberOfUsers = int.MaxValue;
        }

        public FeatureSelection Product { get; private set; }
        public IEnumerable<FeatureSelection> Features { get; private set; }
        public bool SupportsDoors { get; private set; }

        public LicenseStatus Status { get; private set; }

        public DateTime? ExpiryDate { get; private set; }
        /// <summary>
        /// Falls 29 days before the expiry: an expiry on the 30th gives a warning on the 1st. It is
        /// null when ExpiryDate is null.
        /// </summary>
        public DateTime? WarningDate => ExpiryDate?.AddDays(WarningDaysMinimum * -1);
        public int WarningDaysMinimum => 29;

        public PanelAllowedCardFormats CardFormatsSupported
        {
            get
            {
                // Features must be non-null here; both factory methods set it from their callers.
                if (Status == LicenseStatus.Trial || Features.Contains(FeatureSelection.MultiCardFormat))
                    return PanelAllowedCardFormats.AllFormats;
                return PanelAllowedCardFormats.CyvonixOnly;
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
        public int NumberOfIOExpanders { get; private set; }

        public static DeployedLicenseInfo Create(long? accountNumber, LicenseStatus status, FeatureSelection product, IEnumerable<FeatureSelection> features, IEnumerable<AddonLicenseKey> addons, DateTime expiryDate)
        {
            DeployedLicenseInfo info = new()
            {
                AccountNumber = accountNumber,
                Status = status,
                Product = product,
                Features = features,
                ExpiryDate = expiryDate,
                Addons = addons.ToList(),
            };

            // The product must be a named FeatureSelection member for a member to be found and its
            // attribute read.
            MemberInfo member = typeof(FeatureSelection).GetMember(product.ToString()).FirstOrDefault();
            PackageOptionsAttribute package = member.GetCustomAttribute<PackageOptionsAttribute>();

            // Without the attribute, every count stays zero and every flag false, apart from addon
            // increments below.
            if (package != null)
            {
                // Panels, expanders, inputs, outputs and maps are unlimited for every package.
                info.NumberOfPanelsSupported = int.MaxValue;
                info.NumberOfIOExpanders = int.MaxValue;

                info.NumberOfDoorsSupported = package.TotalControllers;
                info.SupportsIO = package.SupportsIO;
                info.NumberOfElevators = package.ElevatorsSupported;
                info.NumberOfInputs = int.MaxValue;
                info.NumberOfOutputs = int.MaxValue;
                info.NumberOfMaps = int.MaxValue;
                info.SupportsDoors = package.SupportsDoors;
                info.NumberOfCamerasSupported = package.CamerasSupported;
                info.SupportsLDAP = package.SupportsLDAP;

                info.NumberOfPartitions = CalculatePartitionCount(product, package, features);

                info.SupportsMonitoredDoors = package.SupportsMonitoredDoors;
            }

            // Addon values add to the package totals, so a 16-door package plus an 8-door addon
            // gives 24. A count already at int.MaxValue counts as unlimited and is left alone.
            // Locksets have no package base and always add up, and other addon types are ignored.
            foreach (AddonLicenseKey _addon in addons)
            {
                switch (_addon.Type)
                {
                    case LicenseValueType.Panels:
                        if (info.NumberOfPanelsSupported < int.MaxValue)
                            info.NumberOfPanelsSupported += _addon.Value;
                        break;
                    case LicenseValueType.Cameras:
                        if (info.NumberOfCamerasSupported < int.MaxValue)
                            info.NumberOfCamerasSupported += _addon.Value;
                        break;
                    case LicenseValueType.Doors:
                        if (info.NumberOfDoorsSupported < int.MaxValue)
                            info.NumberOfDoorsSupported += _addon.Value;
                        break;
                    case LicenseValueType.Elevators:
                        if (info.NumberOfElevators < int.MaxValue)
                            info.NumberOfElevators += _addon.Value;
                        break;
                    case LicenseValueType.Partitions:
                        if (info.NumberOfPartitions < int.MaxValue)
                            info.NumberOfPartitions += _addon.Value;
                        break;
                    case LicenseValueType.Locksets:
                        info.NumberOfLocksets += _addon.Value;
                        break;
                }
            }
            return info;
        }

        /// <summary>
        /// A NoFeatures product (the trial's) gets unlimited partitions. Otherwise each partition feature present
        /// adds to the package base: a base of 4 with Additional5Partitions and
        /// Additional20Partitions gives 29. A base of int.MaxValue stays unlimited.
        /// </summary>
        private static int CalculatePartitionCount(FeatureSelection product, PackageOptionsAttribute package, IEnumerable<FeatureSelection> features)
        {
            if (product == FeatureSelection.NoFeatures)
                return int.MaxValue;

            int count = package.NumberOfPartitions;
            if (count < int.MaxValue && count + 5 < int.MaxValue && features.Contains(FeatureSelection.Additional5Partitions))
                count += 5;
            if (count < int.MaxValue && count + 10 < int.MaxValue && features.Contains(FeatureSelection.Additional10Partitions))
                count += 10;
            if (count < int.MaxValue && count + 20 < int.MaxValue && features.Contains(FeatureSelection.Additional20Partitions))
                count += 20;

            return count;
        }
        public static DeployedLicenseInfo Expired(List<FeatureSelection> features, long? accountNumber, DateTime? expiresOn = null)
        {
            // The expiry defaults to now. Product is NoFeatures, and every count and support flag keeps
            // its default.
            return new DeployedLicenseInfo()
            {
                AccountNumber = accountNumber,
                ExpiryDate = expiresOn ?? DateTime.UtcNow,
                Features = features,
                Product = FeatureSelection.NoFeatures,
                Status = LicenseStatus.Expired,
            };
        }
    }
}
