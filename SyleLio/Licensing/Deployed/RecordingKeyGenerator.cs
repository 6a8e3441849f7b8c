/*
 * Produces and reads the request and response keys for camera recording servers, using the same
 * layout as the general license keys. These keys carry only a six-character slice of the server
 * identifier, plus the recording server and camera counts. The 16-bit selection value in the
 * response is split into a camera package in its low four bits and camera features in the rest,
 * and both are returned in a RecordingKeyResponse.
 */
using System;
using System.Globalization;
using ProtectorNet.CommonActors;
using ProtectorNet.DateHelpers;
using ProtectorNet.Licensing.Abstract.Keygen;
using ProtectorNet.Licensing.Cameras;

namespace ProtectorNet.Licensing.Deployed;

public class RecordingKeyGenerator
{
    /// <summary>
    /// Read only by ParseResponseKey when useOldParams is true.
    /// </summary>
    private readonly IKeygenParameters _oldParameters;
    private readonly IKeygenParameters _keygenParameters;
    private readonly IServerIdentifier _serverIdentifier;
    private readonly ITimeProvider _timeProvider;

    public RecordingKeyGenerator(IVendorFeatures vendorFeatures, IServerIdentifier serverIdentifier, ITimeProvider timeProvider)
    {
        _oldParameters = vendorFeatures.OldParameters;
        _keygenParameters = vendorFeatures.KeygenParameters;
        _serverIdentifier = serverIdentifier;
        _timeProvider = timeProvider;
    }

    public string GenerateRequestKey(uint accountNumber, int recordingServerCount, int cameraCount)
    {
        ServerIdentity serverIdentity = _serverIdentifier.GetIdentity();
        byte rndOrderKey = _keygenParameters.GetRandomOrderKey(serverIdentity);
        DateTime dateOnly = DateTime.UtcNow.Date;
        string todayString = Convert.ToInt32(dateOnly.ToString("yyMMdd", CultureInfo.InvariantCulture)).ToString("X5");
        string rndPart = new Random().Next(1, 65500).ToString("X4");
        string accountNumberString = accountNumber.ToString("D8");

        KeyGenerator keygen = new(_keygenParameters);

        // recordingServerCount fills two hex digits only within 0–255 and cameraCount fills four
        // only within 0–65535; outside those ranges the strings grow and shift everything written
        // after them.
        keygen.Line1
            .WriteChecksum(accountNumber.ToString("X"))
            .Write(serverIdentity.Identifier.Substring(6, 6))
            .Write(recordingServerCount.ToString("X2")) // recording servers
            .Write(cameraCount.ToString("X4")) // camera count
            .Skip(1)
            .WriteChecksum(todayString).Skip(3)
            .Write(rndPart).Skip(1);

        keygen.Line2
            .WriteChecksum(serverIdentity.Identifier.Substring(6, 6))
            .Skip(1)
            .Write(todayString).Skip(3)
            .Write(accountNumberString)
            .Skip(5).Write(rndOrderKey.ToString("X1"));

        // Generate receives the same order key whose hex digit ends Line2.
        return keygen.Generate(rndOrderKey);
    }

    /// <summary>
    /// The response is matched against the same six-character identifier slice used in the request,
    /// not the full identifier.
    /// </summary>
    public RecordingKeyResponse ParseResponseKey(string key, long accountNumber, bool useOldParams = false)
    {
        ServerIdentity serverIdentity = _serverIdentifier.GetIdentity();

        KeyParser parser = new(useOldParams ? _oldParameters : _keygenParameters);

        parser.ParseKey(key)

            .ExtractValue(2, accountNumber.ToString("D8"))
            .ExtractValue(10, serverIdentity.Identifier.Substring(6, 6))
            .ExtractChecksum(0, serverIdentity.Identifier.Substring(6, 6))
            .ReadUShort(2, out ushort clueValue)
            .ExtractChecksum(22, clueValue.ToString("X"))

            .ReadByte(22, out byte validFor)
            .ValidateChecksum(6, validFor.ToString("X2"), "Valid For")

            .ReadUShort(8, out ushort featureSelection)
            .ValidateChecksum(12, featureSelection.ToString("X4"), "Feature Set")

            .ReadDateTime(14, out DateTime? startDate)
            .ValidateChecksum(0, Convert.ToInt32(startDate.Value.ToString("yyMMdd", CultureInfo.InvariantCulture)).ToString("X5"), "Start Date");

        // The top twelve bits become the feature flags: a value of 0x0123 gives features 0x012
        // here and package 3 from the low nibble below.
        CameraFeature features = (CameraFeature)(ushort)(featureSelection >> 4);

        if (!Enum.TryParse((featureSelection & 0x000F).ToString(), out CameraPackage cameraPackage) || !startDate.HasValue)
            throw new Exception("Invalid Response Key");


        RecordingKeyResponse result = new()
        {
            Identity = serverIdentity,
            AccountNumber = accountNumber,
            StartDate = startDate.Value,
            ValidFor = validFor,
            Package = cameraPackage,
            Features = features
        };

        return result;
    }
}

/// <summary>
/// Package and Features both come from the one value read by ReadUShort(8, ...), split by bit
/// position rather than by subtracting flags as for LicenseKeyResponse.
/// </summary>
public class RecordingKeyResponse
{
    public ServerIdentity Identity { get; set; }
    public long AccountNumber { get; set; }
    public DateTime StartDate { get; set; }
    public int ValidFor { get; set; }
    public CameraPackage Package { get; set; }
    public CameraFeature Features { get; set; }
}
