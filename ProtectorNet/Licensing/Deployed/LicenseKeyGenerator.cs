/*
 * Creates request keys for this server and decodes the response keys issued for them.
 * GenerateRequestKey writes the account number, server identity and today's date into the two
 * lines of a KeyGenerator and passes a random order key to Generate. ParseResponseKey reads back
 * the order key, the validity in months, a packed feature value and a start date, checking each
 * against a checksum. The packed value is split into the main package and the features, according
 * to whether each FeatureSelection field has a PackageOptionsAttribute. Parsing can use the
 * current or the older keygen parameters.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Licensing.Abstract;
using ProtectorNet.Licensing.Abstract.Keygen;
using ProtectorNet.MultiTenant.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ProtectorNet.Licensing.Deployed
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
            var identity = _serverIdentifier.GetIdentity();
            // The order key is drawn for each request, so two requests made on the same day
            // differ.
            byte orderKey = _keygenParameters.GetRandomOrderKey(identity);
            // Any yyMMdd number is below 1048576 (0x100000), so it always fits in five hex digits.
            var dateBlock = Convert.ToInt32(DateTime.UtcNow.Date.ToString("yyMMdd")).ToString("X5");
            // Random filler of four hex digits; Next(1, 65500) returns at most 65499, which is
            // FFDB.
            var datePart = new Random().Next(1, 65500).ToString("X4");
            var accountPart = accountNumber.ToString("D8");
            var generator = new KeyGenerator(_keygenParameters);
            // The order of the Write, WriteChecksum and Skip calls sets the layout of each line,
            // so reordering them changes the key.
            generator.Line1
                .WriteChecksum(accountNumber.ToString("X"))
                .Write(identity.Identifier)
                .Skip(1)
                .WriteChecksum(dateBlock)
                .Skip(3)
                .Write(datePart)
                .Skip(1);
            // The order key is written with X1, which means at least one hex digit, so values
            // above 15 take two.
            generator.Line2
                .WriteChecksum(identity.Identifier)
                .Skip(1)
                .Write(dateBlock)
                .Skip(3)
                .Write(accountPart)
                .Skip(5)
                .Write(orderKey.ToString("X1"));
            // The same order key is written into Line2 and passed to Generate.
            return generator.Generate(orderKey);
        }

        /// <summary>
        /// Returns the main package with its feature flags removed, plus the list of those flags.
        /// </summary>
        public LicenseKeyResponse ParseResponseKey(string key, long accountNumber, bool useOldParams = false)
        {
            var identity = _serverIdentifier.GetIdentity();
            // LicenseAddonKeyParser uses the same offsets, so changing an offset here changes how
            // both kinds of key are read.
            var details = new KeyParser(useOldParams ? _oldParameters : _keygenParameters)
                .ParseKey(key)
                    .ExtractValue(2, accountNumber.ToString("D8"))
                    .ExtractValue(10, identity.Identifier)
                    .ExtractChecksum(00, identity.Identifier)
                .ReadUShort(02, out var orderKey)
                    .ExtractChecksum(22, orderKey.ToString("X"))
                .ReadByte(22, out var validityMonths)
                    .ValidateChecksum(06, validityMonths.ToString("X2"), "Valid For")
                .ReadUShort(08, out var featureSelection)
                    .ValidateChecksum(12, featureSelection.ToString("X4"), "Feature Set")
                .ReadDateTime(14, out var startDate)
                    .ValidateChecksum(00, Convert.ToInt32(startDate.Value.ToString("yyMMdd")).ToString("X5"), "Start Date");

            // Rejects a missing start date or a packed value that does not parse as
            // FeatureSelection.
            if (!Enum.TryParse(featureSelection.ToString(), out FeatureSelection package) || startDate == null)
                throw new Exception("Invalid Response Key");

            //Extract main package and chosen features
            var response = new LicenseKeyResponse
            {
                Identity = identity,
                AccountNumber = accountNumber,
                StartDate = startDate.Value,
                ValidFor = validityMonths,
                Package = package,
                Features = new List<FeatureSelection>()
            };
            // Features are the FeatureSelection fields without PackageOptionsAttribute; value__ is
            // the enum's backing field, which GetFields also returns.
            var features = typeof(FeatureSelection).GetFields()
                .Where(e => e.Name != "value__" && e.GetCustomAttribute<PackageOptionsAttribute>() == null)
                .Select(e => Enum.Parse<FeatureSelection>(e.Name));

            // Each feature flag set in the packed value is subtracted, leaving the package bits;
            // 0x0105 with features 0x01 and 0x04 leaves 0x0100 in Package and lists both features.
            foreach (var item in features.Where(e => package.HasFlag(e)))
            {
                //Subtract from selection to enable correct detection of main license
                response.Package -= item;
                if (!response.Features.Contains(item))
                    response.Features.Add(item);
            }

            return response;
        }
    }

    /// <summary>
    /// Package holds only the main package once ParseResponseKey has removed the feature flags;
    /// ValidFor is a count of months, and the director treats 255 as no end date.
    /// </summary>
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
