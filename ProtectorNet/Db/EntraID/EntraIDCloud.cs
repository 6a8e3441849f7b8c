/*
 * Cloud environments, with Public (0) first, then the two USGovernment variants.
 */
namespace ProtectorNet.Db.EntraID
{
    public enum EntraIDCloud
    {
        Public,
        USGovernment,
        USGovernmentDoD
    }
}
