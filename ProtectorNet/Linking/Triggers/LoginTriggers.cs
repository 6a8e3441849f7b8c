/*
 * Administrator login outcomes: success, failure and lockout, each a distinct bit.
 */
namespace ProtectorNet.Linking.Triggers;


/// <summary>
/// used for user status trigger. 
/// </summary>
public enum LoginTriggers : byte
{
    Success     = 0x01,
	Failure     = 0x02,
	Lockout     = 0x04
}
