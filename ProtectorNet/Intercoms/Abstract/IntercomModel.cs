/*
 * Describes one intercom model, identified by Model, with an optional ButtonCount that stays null
 * when unset.
 */
namespace ProtectorNet.Intercoms.Abstract;

public class IntercomModel
{
    public string                   Model           { get; set; }
    public string                   Name            { get; set; }
    public string                   Description     { get; set; }
    public IntercomInterfaceType    Type            { get; set; }
    public IntercomIntegrationType  IntegrationType { get; set; }
    public int?                     ButtonCount     { get; set; }
}
