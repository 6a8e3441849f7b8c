/*
 * Names three duplicate conflict kinds, implicitly numbered 0, 1 and 2.
 */
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.Db
{
    public enum LDAPConflictType
    {
        DuplicateReader,
        DuplicateFloor,
        DuplicateCard
    }
}
