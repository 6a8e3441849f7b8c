/*
 * Holds the model name strings for Gen1 panel hardware as compile-time constants.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    /// <summary>
    /// Being const, each string is copied into any referencing assembly at compile time, so
    /// changing one needs those assemblies rebuilt.
    /// </summary>
    public static class PanelModelNames
    {
        public const string ODMBase = "POE-ODM-X";
        public const string ODMMotion = "POE-ODM-M";
        public const string ODMWireless = "POE-ODM-XW";
        public const string ODMWirelessMotion = "POE-ODM-MW";
        public const string TDMBase = "POE-TDM";
        public const string MDM2Door = "POE-Aperio-2D";
        public const string MDM4Door = "POE-Aperio-4D";
        public const string MDM8Door = "POE-Aperio-8D";
        public const string Elevator64 = "POE-Elevator-64";
        public const string IO64 = "POE-IO-64";
        public const string PRSMasterDoor = "PRS-Door-Master";
        public const string PRSMasterIO = "PRS-IO-Master";
        public const string PRSMasterElevator = "PRS-Elevator-Master";
        public const string PRSMasterDoorOSDP = "PRS-Door-Master-OSDP";
        public const string SchlageEngageGateway = "Engage-Gateway";
    }
}
