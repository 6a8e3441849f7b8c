/*
 * Eleven panel kinds with implicit values 0 to 10; ODM is 0 and the default.
 */
namespace ProtectorNet.Controllers.Gen1.Status.Enums
{
    public enum PanelEntityType
    {
        ODM,
        TDM,
        Aperio,
        ELEV64,
        IO64,
        PRSDoor,
        PRSIO,
        PRSElev,
        PRSDoorOSDP,
        RENBELIXPowerNeo,
        EngageGateway
    }
}
