/*
 * Builds a two-line request key from the server identity, an account number, today's UTC date and
 * a random value, and reads a vendor response key into a LicenseKeyResponse. Requests always use
 * the current IKeygenParameters, while parsing may switch to the old set. Parsing checks the
 * response against this server and the given account, then reads the validity, package bits and
 * start date. Finally it splits the package bits into features by reflecting over
 * FeatureSelection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Licensing.Abstract.Keygen;

namespace ProtectorNet.Licensing.Deployed;

public class LicenseKeyGenerator
{
    /// <summary>
    /// Read only by ParseResponseKey when useOldParams is true.
    /// </summary>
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
        ServerIdentity serverIdentity = _serverIdentifier.GetIdentity();
        byte rndOrderKey = _keygenParameters.GetRandomOrderKey(serverIdentity);
        DateTime dateOnly = DateTime.UtcNow.Date;
        // The yyMMdd digits are read as a decimal number and written in hex; any six-digit value
        // is at most 999999, which is 0xF423F, so five hex digits always hold it.
        string todayString = Convert.ToInt32(dateOnly.ToString("yyMMdd", CultureInfo.InvariantCulture)).ToString("X5");
        // Next excludes its upper bound, so the value runs from 1 to 65499 and always fits in four
        // hex digits.
        string rndPart = new Random().Next(1, 65500).ToString("X4");
        string accountNumberString = accountNumber.ToString("D8");

        KeyGenerator keygen = new(_keygenParameters);

        // The account number enters Line1 as a checksum over its hex form and Line2 as at least
        // eight decimal digits.
        keygen.Line1
            .WriteChecksum(accountNumber.ToString("X")).Write(serverIdentity.Identifier).Skip(1)
            .WriteChecksum(todayString).Skip(3)
            .Write(rndPart).Skip(1);

        keygen.Line2
            .WriteChecksum(serverIdentity.Identifier).Skip(1)
            .Write(todayString).Skip(3)
            .Write(accountNumberString)
            .Skip(5).Write(rndOrderKey.ToString("X1"));

        return keygen.Generate(rndOrderKey);
    }

    public LicenseKeyResponse ParseResponseKey(string key, long accountNumber, bool useOldParams = false)
    {
        ServerIdentity serverIdentity = _serverIdentifier.GetIdentity();

        KeyParser parser = new(useOldParams ? _oldParameters : _keygenParameters);

        // clueValue is read after the account and identity extractions and then feeds the checksum
        // at 22, so these calls cannot be reordered.
        parser.ParseKey(key)

            .ExtractValue(2, accountNumber.ToString("D8"))
            .ExtractValue(10, serverIdentity.Identifier)
            .ExtractChecksum(0, serverIdentity.Identifier)
            .ReadUShort(2, out ushort clueValue)
            .ExtractChecksum(22, clueValue.ToString("X"))

            .ReadByte(22, out byte validFor)
            .ValidateChecksum(6, validFor.ToString("X2"), "Valid For")

            .ReadUShort(8, out ushort packageSelection)
            .ValidateChecksum(12, packageSelection.ToString("X4"), "Feature Set")

            .ReadDateTime(14, out DateTime? startDate)
            .ValidateChecksum(0, Convert.ToInt32(startDate.Value.ToString("yyMMdd", CultureInfo.InvariantCulture)).ToString("X5"), "Start Date");

        // proper parsing of program package data
        if (!Enum.TryParse(packageSelection.ToString(), out FeatureSelection packageData) || !startDate.HasValue)
            throw new Exception("Invalid Response Key");

        LicenseKeyResponse result = new()
        {
            Identity = serverIdentity,
            AccountNumber = accountNumber,
            StartDate = startDate.Value,
            ValidFor = validFor,
            Package = packageData,
            Features = new List<FeatureSelection>()
        };

        // dynamic parsing of features        
        IEnumerable<FeatureSelection> features = typeof(FeatureSelection).GetFields()
            .Where(e => e.Name != "value__" && e.GetCustomAttribute<PackageOptionsAttribute>() == null)
            .Select(e => Enum.Parse<FeatureSelection>(e.Name)); // reflection now! Not more performant but will work with different definitions

        // evaluate while-removing each flag, leaving remainder of unknown features
        foreach (FeatureSelection featureSelection in features.Where(e => packageData.HasFlag(e)))
        {
            // Subtracting each matched flag leaves in Package only the bits that no named feature
            // covers: a value of 19 with 1 and 2 as the only matching features leaves 16.
            result.Package -= (int)featureSelection;

            // Two enum names with the same value parse to the same member, so this check keeps
            // each value only once in Features.
            if (!result.Features.Contains(featureSelection))
                result.Features.Add(featureSelection);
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
