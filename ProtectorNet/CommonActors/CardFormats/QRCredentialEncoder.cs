/*
 * Turns a site code and card number into the text payload of a QR credential for the chosen reader
 * encoder. It returns a result object holding either the payload or a formatted validation
 * message, and does not throw.
 */
namespace ProtectorNet.CommonActors.CardFormats;

using ProtectorNet.Lang;

/// <summary>
/// Encodes QR credentials as barcode payloads for various reader encoders.
/// </summary>
public static class QRCredentialEncoder
{
    public const int MaxSiteCode = 255;
    public const int MaxCardNumber = 65535;
    public const int StidSiteCode = 60000;

    const int CardNumberBits = 16;

    public static QRCredentialResult Encode(QREncoder encoder, int siteCode, long cardNumber)
    {
        // Site codes must be 0–255, except that the STID encoder also accepts exactly StidSiteCode
        // (60000).
        if (!(encoder == QREncoder.STID && siteCode == StidSiteCode) && (siteCode < 0 || siteCode > MaxSiteCode))
            return QRCredentialResult.Invalid(string.Format(Validation.QRSiteCodeOutOfRange, siteCode, MaxSiteCode));

        if (cardNumber < 0 || cardNumber > MaxCardNumber)
            return QRCredentialResult.Invalid(string.Format(Validation.QRCardNumberOutOfRange, cardNumber, MaxCardNumber));

        // The first arm shifts the site code above the 16 card bits and writes the result in
        // decimal, so site 1 and card 2 give 65538. The second arm writes the card number alone,
        // and any other encoder yields an Invalid result.
        return encoder switch
        {
            QREncoder.Suprema => QRCredentialResult.Valid(((long)siteCode << CardNumberBits | cardNumber).ToString()),
            QREncoder.STID => QRCredentialResult.Valid(cardNumber.ToString()),
            _ => QRCredentialResult.Invalid(string.Format(Validation.QREncoderNotSupported, encoder)),
        };
    }
}

public class QRCredentialResult
{
    public string? Payload { get; private init; }
    public string? Error { get; private init; }
    /// <summary>
    /// Valid and Invalid each set exactly one property, and IsValid looks only at Error.
    /// </summary>
    public bool IsValid => Error is null;

    internal static QRCredentialResult Valid(string payload) => new() { Payload = payload };
    internal static QRCredentialResult Invalid(string error) => new() { Error = error };
}
