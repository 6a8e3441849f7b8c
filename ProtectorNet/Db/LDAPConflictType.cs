/*
 * Kinds of LDAP sync conflict: a duplicate reader, floor or card, EntraIdConflict, or a directory group that no access privilege group is linked to (UnknownGroup).
 */
namespace ProtectorNet.Db
{
    public enum LDAPConflictType
    {
        DuplicateReader,
        DuplicateFloor,
        DuplicateCard,
        EntraIdConflict,
        UnknownGroup
    }
}
