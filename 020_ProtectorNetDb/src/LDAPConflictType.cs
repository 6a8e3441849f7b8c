/*
 * Kinds of LDAP sync conflict: a duplicate reader, floor or card, or EntraIdConflict.
 */
namespace ProtectorNet.Db
{
    public enum LDAPConflictType
    {
        DuplicateReader,
        DuplicateFloor,
        DuplicateCard,
        EntraIdConflict
    }
}
