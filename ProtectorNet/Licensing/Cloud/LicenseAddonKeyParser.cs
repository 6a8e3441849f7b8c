/*
 * Checks an add-on license key against this account and server, then reads what it grants. A
 * single fluent KeyParser chain, built from the vendor's keygen parameters, binds the key to the
 * account number and the server identifier. It then reads a version, type, value and expiry in
 * order, and compares each against an embedded checksum. Finally the type byte is mapped to
 * LicenseValueType.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using ProtectorNet.CommonActors;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Licensing.Abstract.Keygen;

namespace ProtectorNet.Licensing.Cloud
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
            // Fetched once, so the value step and the checksum step both use the same identifier.
            var identity = _serverIdentifier.GetIdentity();


            // The account number is zero-padded to eight digits, for example 1234 becomes
            // "00001234". Each value read from the key is rendered as fixed-width uppercase hex
            // before its checksum step, so a value of 10 is checked as "000A".
            new KeyParser(_keygenParameters)
                .ParseKey(key)
                .ExtractValue(2, accountNumber.ToString("D8"))
                .ExtractValue(10, identity.Identifier)
                .ExtractChecksum(0, identity.Identifier)
                .ReadUShort(2, out var version1)
                .ExtractChecksum(22, version1.ToString("X4"))
                .ReadByte(22, out var type)
                .ValidateChecksum(6, type.ToString("X2"), "Addon Type")
                .ReadUShort(8, out var value)
                .ValidateChecksum(12, value.ToString("X4"), "Value")
                .ReadDateTime(14, out var expDate)
                .ValidateChecksum(0,
                    expDate.HasValue
                        ? Convert.ToInt32(expDate.Value.ToString("yyMMdd", CultureInfo.InvariantCulture))
                            .ToString("X5")
                        : "FFFFF",
                    "Expiry Date");

            // The byte's numeric text is parsed into LicenseValueType, and a failed parse throws a
            // plain Exception.
            if (!Enum.TryParse(type.ToString(), out LicenseValueType licenseType))
            {
                throw new Exception("Failed to parse addon key");
            }

            return new AddonLicenseKey
            {
                Type = licenseType,
                Value = value,
                ExpiryDate = expDate
            };
        }
    }
}
