/*
 * Builds licence request keys from the server's hardware identity and account number. It also
 * parses the matching response keys back into a start date, validity period and package. Both
 * directions take the identifier from IServerIdentifier, so a response is parsed against the same
 * server identity that went into the request. Key layout and checksums are left to KeyGenerator
 * and KeyParser with the vendor's keygen parameters, or the older set on request. Parsing also
 * splits the decoded package value into single feature flags and the remaining package bits.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Licensing.Abstract.Keygen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.Licensing.Cloud
{
    public class LicenseKeyGenerator
    {
        private readonly IKeygenParameters _oldParameters;
        private readonly IKeygenParameters _keygenParameters;
        private readonly IServerIdentifier _serverIdentifier;
        private readonly ITimeProvider _timeProvider;

        public LicenseKeyGenerator(IVendorFeatures vendorFeatures, IServerIdentifier serverIdentifier, ITimeProvider timeProvider)
        {
            _oldParameters = vendorFeatures.OldParameters;
            _keygenParameters = vendorFeatures.KeygenParameters;
            _serverIdentifier = serverIdentifier;
            _timeProvider = timeProvider;
        }

        public string GenerateRequestKey(uint accountNumber)
        {
            ServerIdentity serverId = _serverIdentifier.GetIdentity();

            byte rand = _keygenParameters.GetRandomOrderKey(serverId);

            // Today's UTC date as yyMMdd is read as a decimal integer and written in hex with at
            // least five digits. Any six-digit value is below 1,048,576, so five hex digits are
            // always enough.
            var startDate = Convert.ToInt32(DateTime.UtcNow.Date.ToString("yyMMdd", System.Globalization.CultureInfo.InvariantCulture)).ToString("X5");
            // The random value lies in 1 to 65499, so four hex digits always hold it.
            var firstPart = System.Security.Cryptography.RandomNumberGenerator.GetInt32(1, 65500).ToString("X4");
            var lastPart = accountNumber.ToString("D8");

            var builder = new KeyGenerator(_keygenParameters);

            builder.Line1.WriteChecksum(accountNumber.ToString("X"))
                        .Write(serverId.Identifier)
                        .Skip(1).WriteChecksum(startDate)
                        .Skip(3).Write(firstPart)
                        .Skip(1);

            builder.Line2.WriteChecksum(serverId.Identifier)
                         .Skip(1)
                         .Write(startDate)
                         .Skip(3)
                         .Write(lastPart)
                         .Skip(5)
                         .Write(rand.ToString("X1"));

            var key = builder.Generate(rand);

            return key;
        }


        /// <summary>
        /// useOldParams selects the older keygen parameters. The account number goes to the parser
        /// as eight decimal digits, next to the current server identifier.
        /// </summary>
        public LicenseKeyResponse ParseResponseKey(string key, long accountNumber, bool useOldParams = false)
        {
            var serverId = _serverIdentifier.GetIdentity();

            var parser = new KeyParser(useOldParams ? _oldParameters : _keygenParameters);

            parser.ParseKey(key)
                .ExtractValue(2, accountNumber.ToString("D8"))
                .ExtractValue(10, serverId.Identifier)
                .ExtractChecksum(0, serverId.Identifier)
                .ReadUShort(2, out ushort privateKey)

                .ExtractChecksum(22, privateKey.ToString("X"))
                .ReadByte(22, out byte validFor).ValidateChecksum(6, validFor.ToString("X2"), "Valid For")
                .ReadUShort(8, out ushort fet).ValidateChecksum(12, fet.ToString("X4"), "Feature Set")
                .ReadDateTime(14, out DateTime? dtStart)

                .ValidateChecksum(0, Convert.ToInt32(dtStart!.Value.ToString("yyMMdd", System.Globalization.CultureInfo.InvariantCulture)).ToString("X5"), "Start Date");

            // fet is passed as a decimal string, which Enum.TryParse accepts as a numeric value
            // even when it matches no single member.
            if(!Enum.TryParse(fet.ToString(), out FeatureSelection package) || !dtStart.HasValue)
                throw new Exception("Invalid Response Key");

            LicenseKeyResponse result = new LicenseKeyResponse()
            {
                Identity = serverId,
                AccountNumber = accountNumber,
                StartDate = dtStart.Value,
                ValidFor = validFor,
                Package = package,
                Features = new List<FeatureSelection>()
            };


            // GetFields also returns the enum's hidden instance field value__, which is skipped;
            // members with PackageOptionsAttribute are left out, so they stay in Package.
            var allValues = typeof(FeatureSelection)
                .GetFields()
                .Where(e => e.Name != "value__" && e.GetCustomAttribute<PackageOptionsAttribute>() == null)
                .Select(e => Enum.Parse<FeatureSelection>(e.Name));

            // Each plain feature set in the decoded value is subtracted from Package and listed
            // once in Features, so Package keeps only package-option bits.
            foreach (var item in allValues.Where(e => package.HasFlag(e)))
            {
                result.Package -= item;
                if (!result.Features.Contains(item))
                    result.Features.Add(item);
            }

            return result;
        }
    }

    public class LicenseKeyResponse
    {
        public ServerIdentity Identity { get; set; }
        public long AccountNumber { get; set; }
        public DateTime StartDate { get; set; }
        public int ValidFor { get; set; }
        public FeatureSelection Package { get; set; }
        public List<FeatureSelection> Features { get; set; }

    }
}
