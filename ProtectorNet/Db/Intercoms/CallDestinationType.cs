/*
 * Whom a call or a ForwardList entry is sent to.
 */
namespace ProtectorNet.Db.Intercoms;

public enum CallDestinationType
{
    User,
    Administrator,
    SecurityGroup,
    MobileCredential,
    Extension,
    Number,
    Admin = Administrator
}
