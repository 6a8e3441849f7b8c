/*
 * Template kinds: Visit (0), the visit e-mails; Default names the same kind for the defaults
 * a customer is given.
 */
namespace ProtectorNet.Db
{
    public enum TemplateType
    {
        Visit,
        Default = Visit
    }
}
