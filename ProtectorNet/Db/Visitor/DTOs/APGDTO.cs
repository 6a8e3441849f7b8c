/*
 * Internal APG transfer type with no members beyond a parameterless constructor.
 */
namespace ProtectorNet.Db.Visitor.DTOs;

internal class APGDTO
{

    public APGDTO() { }
}
