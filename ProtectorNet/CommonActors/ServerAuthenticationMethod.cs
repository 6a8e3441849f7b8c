/*
 * Authentication choices stored in a byte, where ActiveDirectory takes the implicit value 1.
 */
namespace ProtectorNet.CommonActors
{
    public enum ServerAuthenticationMethod : byte
    {
        InternalAuthentication = 0,
        ActiveDirectory
    }
}
