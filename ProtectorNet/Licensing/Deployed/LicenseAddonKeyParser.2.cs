/*
 * Decodes an add-on key into a type, a value and an optional expiry. The parse takes the account
 * number, padded to eight digits, and this server's identity as inputs, using the same field chain
 * as LicenseKeyGenerator.ParseResponseKey.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Licensing.Abstract.Keygen;
using ProtectorNet.Licensing.Abstract;
using System;

namespace ProtectorNet.Licensing.Deployed
{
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
            // The identity is read again on each call.
            var identity = _serverIdentifier.GetIdentity();
            // Reads the add-on type, value and expiry at the offsets where response keys hold
            // validity, features and start date; a missing expiry is checked against FFFFF in
            // place of the date value.
            var details = new KeyParser(_keygenParameters)
                .ParseKey(key)
                    .ExtractValue(2, accountNumber.ToString("D8"))
                    .ExtractValue(10, identity.Identifier)
                    .ExtractChecksum(00, identity.Identifier)
                .ReadUShort(02, out var orderKey)
                    .ExtractChecksum(22, orderKey.ToString("X4"))
                .ReadByte(22, out var addonType)
                    .ValidateChecksum(06, addonType.ToString("X2"), "Addon Type")
                .ReadUShort(08, out var value)
                    .ValidateChecksum(12, value.ToString("X4"), "Value")
                .ReadDateTime(14, out var expiryDate)
                    .ValidateChecksum(00, expiryDate != null ? Convert.ToInt32(expiryDate.Value.ToString("yyMMdd")).ToString("X5") : "FFFFF", "Expiry Date");

            // The type byte is matched to LicenseValueType by its numeric value.
            if (!Enum.TryParse(addonType.ToString(), out LicenseValueType type))
                throw new Exception("Failed to parse addon key");

            return new AddonLicenseKey
            {
                Type = type,
                Value = value,
                ExpiryDate = expiryDate
            };
        }
    }
}
