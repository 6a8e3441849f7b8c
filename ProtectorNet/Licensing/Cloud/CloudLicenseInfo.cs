/*
 * Turns a hosted deployment and its tenant into the licence limits and feature flags that the rest
 * of the service reads. Create maps the deployment status to a licence status, and an overdue
 * NextPayment overrides it. It takes door, elevator and monitored-door counts from the hosted
 * device rows and leaves most other limits unbounded at int.MaxValue. NotExisting builds the
 * zeroed licence used when no tenant or deployment applies. The constructor is private, so
 * instances come only from these two factories.
 */
using ProtectorNet.Cloud.Abstract;
using ProtectorNet.Cloud.Abstract.ObsidianModels;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Licensing.Abstract;
using System;
using System.Collections.Generic;

namespace ProtectorNet.Licensing.Cloud
{
    public class CloudLicenseInfo : ILicenseInfo
    {
        public LicenseStatus Status { get; private set; }

        public DateTime? ExpiryDate { get; set; }

        public DateTime? WarningDate => null;

        public int WarningDaysMinimum => 29;

        public PanelAllowedCardFormats CardFormatsSupported { get; internal set; }

        public long? AccountNumber { get; internal set; }
        public int NumberOfPanelsSupported { get; internal set; }

        public int NumberOfDoorsSupported { get; internal set; }

        public int NumberOfCamerasSupported { get; internal set; }

        public int NumberOfPartitions { get; internal set; }

        public int NumberOfElevators { get; internal set; }

        public int NumberOfInputs { get; internal set; }

        public int NumberOfOutputs { get; internal set; }

        public int NumberOfMaps { get; internal set; }

        public int NumberOfUsers { get; internal set; }

        public int NumberOfLocksets { get; private set; }
        public int NumberOfIOExpanders { get; private set; }

        public bool SupportsIO { get; internal set; }

        public bool SupportsDoors { get; internal set; }

        public bool SupportsActionPlans { get; internal set; }

        public bool SupportsMaps { get; internal set; }

        public bool SupportsLDAP { get; internal set; }

        public bool SupportsMonitoredDoors { get; internal set; }
        public bool ACECardPaid { get; internal set; }
        public bool UserCardPaid { get; internal set; }
        /// <summary>
        /// Nothing in this class adds to Addons, so it stays an empty list.
        /// </summary>
        public List<AddonLicenseKey> Addons { get; private set; } = new List<AddonLicenseKey>();

        public FeatureSelection Product { get; protected set; }

        public IEnumerable<FeatureSelection> Features { get; private set; }

        private CloudLicenseInfo() { }

        internal static CloudLicenseInfo Create(ObsidianHostedDeployment dbModel, Tenant tenant)
        {
            LicenseStatus status = dbModel.Status switch
            {
                HostedDeploymentStatus.Trial => LicenseStatus.Trial,
                HostedDeploymentStatus.Active => LicenseStatus.Licensed,
                _ => LicenseStatus.Expired
            };

            // A payment date in the past turns even an Active deployment into Expired, while
            // the limits below are still filled in.
            if (dbModel.NextPayment < DateTime.UtcNow)
                status = LicenseStatus.Expired;

            List<FeatureSelection> features = new();

            if (dbModel.Multicard)
                features.Add(FeatureSelection.MultiCardFormat);
            // Each limit starts unbounded and is replaced only when a matching device row exists;
            // with several rows for the same device, the last one wins.
            int elevatorCount = int.MaxValue;
            int ioExpanderCount = int.MaxValue;
            int doorCount = int.MaxValue;
            if (dbModel.HostedDevices != null)
            foreach (var hostedDevice in dbModel.HostedDevices)
            {
                // The IO8Expanders amount becomes the IO expander count: an amount of 0 gives
                // NumberOfIOExpanders 0 and SupportsMonitoredDoors false, and no such row leaves
                // them at int.MaxValue and true.
                if (hostedDevice.Device == Device.Doors)
                    doorCount = hostedDevice.Amount;
                else if (hostedDevice.Device == Device.Elevators)
                    elevatorCount = hostedDevice.Amount;
                else if (hostedDevice.Device == Device.IO8Expanders)
                    ioExpanderCount = hostedDevice.Amount;
            }

            CloudLicenseInfo result = new()
            {
                AccountNumber = 0,
                Product = FeatureSelection.Obsidian, 
                Status = status,
                Features = features,
                NumberOfPanelsSupported = dbModel.NumOfPanels,
                NumberOfDoorsSupported = doorCount,
                NumberOfCamerasSupported = int.MaxValue,
                CardFormatsSupported = dbModel.Multicard ? PanelAllowedCardFormats.AllFormats : PanelAllowedCardFormats.CyvonixOnly,
                NumberOfElevators = elevatorCount,
                NumberOfInputs = int.MaxValue,
                NumberOfOutputs = int.MaxValue,
                NumberOfPartitions = int.MaxValue,
                NumberOfMaps = int.MaxValue,
                NumberOfUsers = tenant.NumOfUsers,
                SupportsLDAP = false,
                SupportsActionPlans = tenant.ExtraOptions.HasFlag((CloudAdditions)Enum.Parse(typeof(CloudAdditions), "ActionControlEngine")),
                SupportsIO = true,
                SupportsDoors = true,
                SupportsMonitoredDoors = ioExpanderCount > 0,
                ExpiryDate = dbModel.NextPayment,
                ACECardPaid = dbModel.ACECardPaid,
                UserCardPaid = dbModel.UserCardPaid,
                NumberOfIOExpanders = ioExpanderCount,
                NumberOfLocksets = dbModel.NumberOfLocksets ?? 0,
                SupportsMaps = true
            };

            return result;
        }
        /// <summary>
        /// Every limit and flag is zero or false except NumberOfUsers, which is int.MaxValue.
        /// NumberOfPanelsSupported, Product, ExpiryDate and Features keep their defaults, so
        /// Features is null.
        /// </summary>
        internal static CloudLicenseInfo NotExisting(LicenseStatus status)
        {
            return new CloudLicenseInfo()
            {
                AccountNumber = 0,
                Status = status,
                NumberOfDoorsSupported = 0,
                NumberOfCamerasSupported = 0,
                CardFormatsSupported = PanelAllowedCardFormats.CyvonixOnly,
                NumberOfElevators = 0,
                NumberOfInputs = 0,
                NumberOfOutputs = 0,
                NumberOfPartitions = 0,
                NumberOfMaps = 0,
                SupportsLDAP = false,
                SupportsIO = false,
                SupportsDoors = false,
                SupportsMonitoredDoors = false,
                NumberOfUsers = int.MaxValue
            };
        }
    }
}
