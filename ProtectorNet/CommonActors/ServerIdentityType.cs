/*
 * Three server identity kinds with implicit values: CPU 0, HD 1, MAC 2.
 */
namespace ProtectorNet.CommonActors
{
    public enum ServerIdentityType
    {
        CPU,
        HD,
        MAC
    }
}
