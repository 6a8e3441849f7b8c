/*
 * Decodes an addon key that is bound to both an account number and this server's identity. It runs
 * a fluent KeyParser chain that extracts and reads fields, returning the addon type, value and
 * optional expiry.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Licensing.Abstract.Keygen;
using System;
using System.Globalization;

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

        /// <summary>
        /// The steps run in this order on one parser, and later steps use values read earlier: the
        /// checksum read as a ushort becomes the next ExtractChecksum input, and the type, value
        /// and expiry are each validated right after being read.
        /// </summary>
        public AddonLicenseKey ParseKey(string key, int accountNumber)
        {
            // The identity is read on every call, so a key parses only on the machine whose
            // current id it was made for.
            ServerIdentity id = _serverIdentifier.GetIdentity();

            KeyParser parser = new(_keygenParameters);
            parser.ParseKey(key)
                .ExtractValue(2, accountNumber.ToString("D8"))
                .ExtractValue(10, id.Identifier)
                .ExtractChecksum(0, id.Identifier)
                .ReadUShort(2, out ushort checksum)
                .ExtractChecksum(22, checksum.ToString("X4"))
                .ReadByte(22, out byte licenseType)
                .ValidateChecksum(6, licenseType.ToString("X2"), "Addon Type")
                .ReadUShort(8, out ushort val)
                .ValidateChecksum(12, val.ToString("X4"), "Value")
                .ReadDateTime(14, out DateTime? expiry)
                .ValidateChecksum(0, expiry.HasValue ? Convert.ToInt32(expiry.Value.ToString("yyMMdd", CultureInfo.InvariantCulture)).ToString("X5") : "FFFFF", "Expiry Date")
                ;

            // The type byte is turned into its decimal text; Enum.TryParse accepts any numeric
            // text, so a number with no named member still succeeds and matches no case in
            // DeployedLicenseInfo.Create.
            if (!Enum.TryParse(licenseType.ToString(), out LicenseValueType _licenseType))
                throw new Exception("Failed to parse addon key");


            return new AddonLicenseKey()
            {
                Type = _licenseType,
                Value = val,
                ExpiryDate = expiry
            };
        }
    }
}
