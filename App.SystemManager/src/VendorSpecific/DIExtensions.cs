/*
 * Supplies the vendor-specific parts of the application: the feature set registered for dependency
 * injection, the panel models given to the panel model manager, and key generation parameters.
 * AddVendorSpecific must run before ConfigurePanelModels, because it sets the static vendor field
 * whose feature flags decide whether the elevator models are registered. VendorFeatures and
 * EmbeddedVendorFeatures are two feature sets on the same base class. OldVAXKeygenParameters is
 * what VendorFeatures returns as its OldParameters.
 */
using Microsoft.Extensions.DependencyInjection;
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using System;
using System.Collections.Generic;

namespace VendorSpecific
{
    public static class DIExtensions
    {
        /// <summary>
        /// Static, so one instance is shared process-wide; each AddVendorSpecific call replaces it
        /// with a new one, and it is null until the first call.
        /// </summary>
        private static VendorBase vendor;

        /// <summary>
        /// Registers one VendorFeatures instance as the IVendorFeatures singleton and returns that
        /// same instance, so the caller, the container and ConfigurePanelModels all see one object.
        /// </summary>
        public static VendorBase AddVendorSpecific(this Microsoft.Extensions.DependencyInjection.IServiceCollection services)
        {
            vendor = new VendorFeatures();
            services.AddSingleton<IVendorFeatures>(vendor);
            return vendor;
        }

        /// <summary>
        /// Resolves the manager from the built application's services and registers the base models
        /// in one batch. The two elevator models follow in a second batch only when the Elevators
        /// flag is set; VendorFeatures sets that flag, so both batches are registered.
        /// </summary>
        public static void ConfigurePanelModels(Microsoft.AspNetCore.Builder.IApplicationBuilder appBuilder)
        {
            IPanelModelManager manager = appBuilder.ApplicationServices.GetRequiredService<IPanelModelManager>();
            manager.RegisterModels(new IPanelModel[] {
                // POE Panels
                new PanelModel("POE-ODM-X", "VAX-1D", "Over The Door Module with POE Power", PanelClassification.Door, FirmwareDeviceType.ODM, false, false, 1, 2, 4, 3, 0, 0),
                new PanelModel("POE-ODM-M", "VAX-1D-REX", "Over The Door Module with POE Power and Integrated Motion", PanelClassification.Door, FirmwareDeviceType.ODM, true, false, 1, 2, 4, 3, 0, 0),
                new PanelModel("POE-TDM", "VAX-2D", "Two Door Module with POE Power", PanelClassification.Door, FirmwareDeviceType.TDM, false, false, 2, 2, 4, 3, 0, 0),
                new PanelModel("POE-Aperio-2D", "VAX-APERIO-2", "Aperio 2 Door Module", PanelClassification.Door, FirmwareDeviceType.APERIO2, false, false, 2, 2, 4, 3, 0, 0),
                new PanelModel("POE-Aperio-4D", "VAX-APERIO-4", "Aperio 4 Door Module", PanelClassification.Door, FirmwareDeviceType.APERIO4, false, false, 4, 4, 4, 3, 0, 0),
                new PanelModel("POE-Aperio-8D", "VAX-APERIO-8", "Aperio 8 Door Module", PanelClassification.Door, FirmwareDeviceType.APERIO8, false, false, 8, 8, 4, 3, 0, 0),
                new PanelModel("POE-IO-64", "VAX-IO-STR", "I/O Panel", PanelClassification.InputOutput, FirmwareDeviceType.IO64, false, false, 0, 2, 8, 8, 8, 0),
                new PanelModel("PRS-Door-Master", "VAX-MDK-Master", "MDK Door Panel", PanelClassification.Door, FirmwareDeviceType.PRSMaster, false, false, 8, 16, 0, 0, 8, 0),
                new PanelModel("PRS-IO-Master", "VAX-IO-STR-2", "MDK I/O Panel", PanelClassification.InputOutput, FirmwareDeviceType.PRSMaster, false, false, 0, 0, 8, 8, 8, 0),
                new PanelModel("PRS-Door-Master-OSDP", "VAX-MDK-Master-OSDP", "MDK OSDP Door Panel", PanelClassification.Door, FirmwareDeviceType.PRSMasterOSDP, false, false, 8, 16, 0, 0, 8, 0),

                new PanelModel("Engage-Gateway", "Engage-Gateway", "Schlage Engage Gateway", PanelClassification.EngageGateway, FirmwareDeviceType.EngageGateway, false, false, 10, 0, 0, 0, 0, 0)
            });
            if (vendor.FeatureFlags.HasFlag(VendorFeatureFlags.Elevators))
            {
                manager.RegisterModels(new IPanelModel[]
                {
                    new PanelModel("POE-Elevator-64", "VAX-ELV-STR", "Elevator", PanelClassification.Elevator, FirmwareDeviceType.ELEVATOR64, false, false, 0, 2, 8, 8, 8, 4),
                    new PanelModel("PRS-Elevator-Master", "VAX-ELV-STR-2", "MDK Elevator Panel", PanelClassification.Elevator, FirmwareDeviceType.PRSMaster, false, false, 0, 4, 64, 64, 8, 2)
                });
            }
        }
    }

    public class VendorFeatures : VendorBase
    {
        public override string VersionType => "valnebexAC";
        /// <summary>
        /// The flags are combined with bitwise OR into one value, and HasFlag tests such as the
        /// Elevators check in ConfigurePanelModels ask whether a flag is in it.
        /// </summary>
        public override VendorFeatureFlags FeatureFlags => VendorFeatureFlags.AreaAccounting |
                                                           VendorFeatureFlags.DSMIntegration |
                                                           VendorFeatureFlags.PurposeAccounting |
                                                           VendorFeatureFlags.WaCashlessVend |
                                                           VendorFeatureFlags.AlarmPriorityCalls |
                                                           VendorFeatureFlags.AlarmContactExpire |
                                                           VendorFeatureFlags.DownloadDbUpgrade |
                                                           VendorFeatureFlags.Elevators |
                                                           VendorFeatureFlags.AlarmPriorityESCMode |
                                                           VendorFeatureFlags.ReportServerAPI |
                                                           VendorFeatureFlags.ActivityPlannerAPI | 
                                                           VendorFeatureFlags.GeneralSecurity |
                                                           VendorFeatureFlags.UnifySASSSync2024;
        public override OEMPartner OEMPartner => OEMPartner.VPI;
        public override CardType DefaultCardType => CardType.HIDStandard;
        public override int TrialPeriod => 30;
        public override int LicenseGracePeriod => 15;
        /// <summary>
        /// Expression-bodied, so each read of KeygenParameters, OldParameters or CameraIntegrators
        /// builds a new object.
        /// </summary>
        public override IKeygenParameters KeygenParameters => new VAXKeygenParameters();
        public override IKeygenParameters OldParameters => new OldVAXKeygenParameters();
        /// <summary>
        /// Seven integrator types, the same list as in EmbeddedVendorFeatures.
        /// </summary>
        public override IEnumerable<ProtectorNet.Cameras.Abstract.CameraIntegratorType> CameraIntegrators => new List<ProtectorNet.Cameras.Abstract.CameraIntegratorType>() {
            ProtectorNet.Cameras.Abstract.CameraIntegratorType.ValnebexAC,
            ProtectorNet.Cameras.Abstract.CameraIntegratorType.FalconStreamer,
            ProtectorNet.Cameras.Abstract.CameraIntegratorType.PilotStandard,
            ProtectorNet.Cameras.Abstract.CameraIntegratorType.Hikvision,
            ProtectorNet.Cameras.Abstract.CameraIntegratorType.Axis,
            ProtectorNet.Cameras.Abstract.CameraIntegratorType.Dahua,
            ProtectorNet.Cameras.Abstract.CameraIntegratorType.LiveView
        };
    }

    /// <summary>
    /// Maps a server identity type to a random order key byte and parses an order key string back
    /// to a type. The key ranges line up, so each generated key parses back to the type it came
    /// from.
    /// </summary>
    public class OldVAXKeygenParameters : IKeygenParameters
    {
        /// <summary>
        /// Random.Next's upper bound is exclusive, so Elite gets 6 to 8, Premier 10 or 11 and Core
        /// 0 to 4. Any other type gets 0, which parses back as Core.
        /// </summary>
        public byte GetRandomOrderKey(ServerIdentity identity)
        {
            Random random = new Random();
            switch (identity.Type)
            {
                case ServerIdentityType.Elite: return (byte)random.Next(6, 9);
                case ServerIdentityType.Premier: return (byte)random.Next(10, 12);
                case ServerIdentityType.Core: return (byte)random.Next(0, 5);
                default: return 0;
            }
        }

        public ServerIdentityType GetIdentifierType(string orderKey)
        {
            // The key is read as hexadecimal, so "0A" is 10 and gives Premier; text that is not
            // hex or exceeds FF makes byte.Parse throw. Values 6 to 9 give Elite, 10 and above
            // Premier, and 0 to 5 Core.
            byte key = byte.Parse(orderKey, System.Globalization.NumberStyles.HexNumber);
            if (key > 5 && key < 10)
                return ServerIdentityType.Elite;
            else if (key >= 10)
                return ServerIdentityType.Premier;
            else
                return ServerIdentityType.Core;
        }

        /// <summary>
        /// 36 symbols: the digits, then the letters A to Z in order.
        /// </summary>
        public char[] CharacterMap { get; private set; } = new char[]{
            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
            'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J',
            'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T',
            'U', 'V', 'W', 'X', 'Y', 'Z'};
        /// <summary>
        /// 13 rows, each listing the numbers 1 to 4 in some order; the private setter leaves this
        /// initializer as the only assignment.
        /// </summary>
        public int[][] OrderMap { get; private set; } = new int[][] {
            new int[]{ 1, 2, 3, 4 },
            new int[]{ 2, 3, 4, 1 },
            new int[]{ 1, 2, 4, 3 },
            new int[]{ 1, 4, 3, 2 },
            new int[]{ 4, 3, 1, 2 },
            new int[]{ 1, 3, 2, 4 },
            new int[]{ 4, 2, 3, 1 },
            new int[]{ 2, 3, 4, 1 },
            new int[]{ 1, 2, 4, 3 },
            new int[]{ 1, 4, 3, 2 },
            new int[]{ 2, 3, 4, 1 },
            new int[]{ 3, 1, 4, 2 },
            new int[]{ 3, 2, 1, 4 },
        };
    }

    /// <summary>
    /// Same key parameters and camera list as VendorFeatures, but its feature set is given as a
    /// single numeric value and its trial period is 15 rather than 30. OldParameters is null, so
    /// callers get no second key parameter set from it.
    /// </summary>
    public class EmbeddedVendorFeatures : VendorBase
    {
        public override string VersionType => "valnebexAC";
        public override VendorFeatureFlags FeatureFlags => (VendorFeatureFlags)5239;
        public override OEMPartner OEMPartner => OEMPartner.VPI;
        public override CardType DefaultCardType => CardType.HIDStandard;
        public override int TrialPeriod => 15;
        public override int LicenseGracePeriod => 15;
        public override IKeygenParameters KeygenParameters => new VAXKeygenParameters();
        public override IKeygenParameters OldParameters => null;
        public override IEnumerable<ProtectorNet.Cameras.Abstract.CameraIntegratorType> CameraIntegrators => new List<ProtectorNet.Cameras.Abstract.CameraIntegratorType>() {
            ProtectorNet.Cameras.Abstract.CameraIntegratorType.ValnebexAC,
            ProtectorNet.Cameras.Abstract.CameraIntegratorType.FalconStreamer,
            ProtectorNet.Cameras.Abstract.CameraIntegratorType.PilotStandard,
            ProtectorNet.Cameras.Abstract.CameraIntegratorType.Hikvision,
            ProtectorNet.Cameras.Abstract.CameraIntegratorType.Axis,
            ProtectorNet.Cameras.Abstract.CameraIntegratorType.Dahua,
            ProtectorNet.Cameras.Abstract.CameraIntegratorType.LiveView
        };
    }
}
