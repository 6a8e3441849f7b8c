/*
 * The kind of credential made on the lock vendor's cloud: a card, a mobile credential or a PIN code.
 */
namespace ProtectorNet.Kaba.Enums;

public enum KabaFunctions
{
    RFID,
    MOBILE,
    CODE
}
