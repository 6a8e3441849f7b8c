/*
 * What a tag applies to, with None (0) as the default.
 */
namespace ProtectorNet.Db
{
    public enum TagCategory
    {
        None,
        Door,
        User,
        APG,
        NotSet = None, Doors = Door, Users = User, AccessPrivilege = APG
    }
}
