/*
 * Four type values numbered 0 to 3 in declared order, with Orange first.
 */
namespace ProtectorNet.Db
{
    public enum StidTypeEnum
    {
        Orange,
        Blue,
        Visitor,
        VisitorExpired
    }
}
