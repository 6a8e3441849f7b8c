/*
 * Lists the switchable license features: IO, LDAP and monitored doors.
 */
namespace ProtectorNet.Licensing;

public enum LicenseFeatureType
{
    IO,
    LDAP,
    MonitoredDoors
}
