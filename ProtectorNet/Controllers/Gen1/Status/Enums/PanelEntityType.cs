/*
 * Values are implicit, from ODM = 0 up to LocksetIntegration = 14. New members must go at the end
 * so that the values already sent stay the same.
 */
namespace ProtectorNet.Controllers.Gen1.Status.Enums;

/// <summary> Human friendly model alias enum with values to be sent to frontend Panels. </summary>
public enum PanelEntityType
{
    ODM = 0,
    TDM,
    Aperio,
    ELEV64,
    IO64,
    PRSDoor,
    PRSIO,
    PRSElev,
    PRSDoorOSDP,
    RENBELIXPowerNeo,
    EngageGateway,
    AssaDSR,
    EvoSaffire,
    TorneTra,
    LocksetIntegration
}
