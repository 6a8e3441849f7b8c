/*
 * Holds the model strings that tell panel types apart; they are const, so each value is copied
 * into the code that uses it at compile time, and changing one needs that code rebuilt.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    public static class PanelModelNames
    {
        /// <summary>
        /// This is the article number for the ODM-X (LitePlus) model
        /// </summary>
        public const string ODMBase = "POE-ODM-X";

        /// <summary>
        /// This is the article number for the ODM-M (Motion) model
        /// </summary>
        public const string ODMMotion = "POE-ODM-M";

        /// <summary>
        /// This is the article number for the ODM-XW (Wireless) model
        /// </summary>
        public const string ODMWireless = "POE-ODM-XW";

        /// <summary>
        /// This is the article number for the ODM-MW (Wireless Motion) model
        /// </summary>
        public const string ODMWirelessMotion = "POE-ODM-MW";

        /// <summary>
        /// This is the article number for the TDM-X model
        /// </summary>
        public const string TDMBase = "POE-TDM";

        /// <summary>
        /// This is the article number for the 2D Aperio model
        /// </summary>
        public const string MDM2Door = "POE-Aperio-2D";

        /// <summary>
        /// This is the article number for the 4D Aperio model
        /// </summary>
        public const string MDM4Door = "POE-Aperio-4D";

        /// <summary>
        /// This is the article number for the 8D Aperio model
        /// </summary>
        public const string MDM8Door = "POE-Aperio-8D";

        /// <summary>
        /// This is the model for ID-64 Elevator panels
        /// </summary>
        public const string Elevator64 = "POE-Elevator-64";

        /// <summary>
        /// This is the model for ID-64 IO panels
        /// </summary>
        public const string IO64 = "POE-IO-64";

        /// <summary>
        /// Compare these strings exactly: PRS-Door-Master is a prefix of PRS-Door-Master-OSDP, just
        /// as POE-ODM-X and POE-ODM-M are prefixes of their W variants, so a StartsWith or Contains
        /// test would match both models.
        /// </summary>
        public const string PRSMasterDoor = "PRS-Door-Master";

        public const string PRSMasterIO = "PRS-IO-Master";

        public const string PRSMasterElevator = "PRS-Elevator-Master";

        public const string PRSMasterDoorOSDP = "PRS-Door-Master-OSDP";

        /// <summary>
        /// The last four names start with neither POE- nor PRS-, so a test on those family prefixes
        /// does not catch them.
        /// </summary>
        public const string SchlageEngageGateway = "Engage-Gateway";

        public const string AssaDSR = "Assa-Lockset";

        public const string EvoSaffire = "Evo-Saffire";

        public const string LocksetIntegrationGateway = "Integration-Gateway";
    }

}
