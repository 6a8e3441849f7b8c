/*
 * Numbers the attributes an access point can report, from serial number and firmware through
 * battery, lock and door state, certificates and network details, with explicit values 0 to 26 and
 * no gaps.
 */
namespace ProtectorNet.Db
{
    public enum AccessPointAttribute
    {
        SERIAL_NUMBER                    = 0,
        FIRMWARE_VERSION                 = 1,
        FIRMWARE_VERSION_INPROGRESS      = 2,
        FIRMWARE_TAMPERED                = 3,
        TAMPERED                         = 4,
        BATTERY_LEVEL                    = 5,
        BATTERY_STATUS                   = 6,
        DC_VOLTAGE                       = 7,
        DESCRIPTION                      = 8,
        LOCK_STATE                       = 9,
        DOOR_STATE                       = 10,
        EXPECTED_ONLINE_TIME             = 11,
        SCHEDULER_TYPE                   = 12,
        SERIAL_NUMBER_INTERNAL           = 13,
        RADIO_FIRMWARE_VERSION           = 14,
        /// <summary>
        /// The four certificate members form two from/till pairs at 15 to 18, one pair for the CA
        /// certificate and one for the client certificate.
        /// </summary>
        TLS_CA_CERTIFICATE_VALID_FROM    = 15,
        TLS_CA_CERTIFICATE_VALID_TILL    = 16,
        TLS_CLIENT_CERTIFICATE_VALID_FROM = 17,
        TLS_CLIENT_CERTIFICATE_VALID_TILL = 18,
        FIRMWARE_UPLOAD_PERCENTAGE       = 19,
        NETWORK_RSSI                     = 20,
        NETWORK_SSID                     = 21,
        NETWORK_SECURITY_TYPE            = 22,
        EXPECTED_BATTERY_DRAIN_DATE      = 23,
        RELOAD_REASON                    = 24,
        RELOAD_TIME                      = 25,
        COIN_CELL_VOLTAGE                = 26
    }
}
