/*
 * Lists byte override codes numbered 0 to 5 in declaration order.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum OverrideCode : byte
{
    Null,
    Relay,
    Lcd,
    RelayLed,
    RelayLcd,
    LedLcd
}
