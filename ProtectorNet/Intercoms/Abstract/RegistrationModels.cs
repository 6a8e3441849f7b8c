/*
 * Classifies intercom models by interface layout and by vendor integration; the defaults (value 0)
 * are SingleButton and Generic.
 */
namespace ProtectorNet.Intercoms.Abstract;

public enum IntercomInterfaceType
{
    SingleButton,   // One button for opening door
    MultiButton,    // Multiple buttons for opening doors
    ApartmentPanel, // Apartment panel
    Monitor,        // Monitor interface
    SIP             // Generic SIP device (AddGenericIntercom)
}

public enum IntercomIntegrationType
{
    Generic,
    BasIP,
    Akuvox,
    Aiphone,
    AxisIntercom,
    TDLFPS          // The integration whose dial and talk timeouts UpdateIntercom range-checks
}
