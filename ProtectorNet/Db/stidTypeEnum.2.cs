/*
 * Names four types, Orange to VisitorExpired, numbered 0 to 3.
 */
namespace ProtectorNet.Db
{
    public enum StidTypeEnum
    {
        Orange = 0,
        Blue = 1,
        Visitor = 2,
        VisitorExpired=3
    }
}
