/*
 * User record changes: added, updated, deleted and area changed, each using one bit.
 */
namespace ProtectorNet.Linking.Triggers;

/// <summary>
/// used for user and user area trigger. 
/// </summary>
public enum UserDbTriggers : int
{
	Added           = 0x01,
	Updated         = 0x02,
	Deleted         = 0x04,
	AreaChanged     = 0x08
}
