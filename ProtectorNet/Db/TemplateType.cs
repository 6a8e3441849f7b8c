/*
 * Template kinds, with Visit (0) as the only member.
 */
namespace ProtectorNet.Db
{
    public enum TemplateType
    {
        Visit
    }
}
