/*
 * Parses and checks an add-on licence key that is bound to an account number and to this server's
 * identity, using the vendor's keygen parameters. It returns the add-on's value type, its numeric
 * value and its optional expiry.
 */
namespace ProtectorNet.Licensing.Cloud;

using System;
using ProtectorNet.CommonActors;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Licensing.Abstract.Keygen;

public class LicenseAddonKeyParser
{
    private readonly IKeygenParameters _keygenParameters;

    private readonly IServerIdentifier _serverIdentifier;

    public LicenseAddonKeyParser(IVendorFeatures vendorFeatures, IServerIdentifier serverIdentifier)
    {
        _keygenParameters = vendorFeatures.KeygenParameters;
        _serverIdentifier = serverIdentifier;
    }

    public AddonLicenseKey ParseKey(string key, int accountNumber)
    {
        var serverIdentity = _serverIdentifier.GetIdentity();

        var keyBuilder = new KeyParser(_keygenParameters);

        // Later calls check values that earlier calls read, so the order of the chain matters. The
        // account number is padded to eight digits, so 42 becomes 00000042, and the values read
        // are checked as uppercase hex text; a key with no expiry is checked against FFFFF.
        keyBuilder.ParseKey(key)
            .ExtractValue(2, accountNumber.ToString("D8"))
            .ExtractValue(10, serverIdentity.Identifier)
            .ExtractChecksum(0, serverIdentity.Identifier)
            .ReadUShort(2, out var internalCode)
            .ExtractChecksum(22, internalCode.ToString("X4"))
            .ReadByte(22, out var addonType)
            .ValidateChecksum(6, addonType.ToString("X2"), "Addon Type")
            .ReadUShort(8, out var value)
            .ValidateChecksum(12, value.ToString("X4"), "Value")
            .ReadDateTime(14, out var expiryDate)
            .ValidateChecksum(0, expiryDate.HasValue ? Convert.ToInt32(expiryDate.Value.ToString("yyMMdd")).ToString("X5") : "FFFFF", "Expiry Date");

        // The add-on type byte is parsed through its decimal text, so a byte of 3 becomes the
        // LicenseValueType whose number is 3.
        var isFeature = Enum.TryParse(addonType.ToString(), out LicenseValueType licenseFeatureType);
        if (!isFeature)
        {
            throw new Exception("Failed to parse addon key");
        }

        return new AddonLicenseKey()
        {
            Type = licenseFeatureType,
            Value = value,
            ExpiryDate = expiryDate,
        };
    }
}
