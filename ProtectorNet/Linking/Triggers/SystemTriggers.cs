/*
 * Sources of system triggers: timer, manual, LDAP sync and system.
 */
namespace ProtectorNet.Linking.Triggers;


public enum SystemTriggers : int
{
    Timer = 0x01,
    Manual = 0x02,
    LDAPSync = 0x04,
    System = 0x08
}
