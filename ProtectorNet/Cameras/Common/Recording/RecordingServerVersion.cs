/*
 * Parses a recording server version string of the form software-number. The number after the dash
 * packs an OEM partner value in its high bits and an API version in its low 16 bits.
 */
using ProtectorNet.CommonActors;

namespace ProtectorNet.Cameras.Common.Recording
{
    public class RecordingServerVersion
    {
        // e.g. "1.9.0-586945"
        public string SoftwareVersion { get; init; } = null!;
        public OEMPartner OEMType { get; init; }
        // Use the low 16 bits
        public uint APIVersion { get; init; }

        public static RecordingServerVersion FromString(string val)
        {
            var split = val.Split('-');
            // Any extra dash inside the software part also splits it, so "1.9.0-rc-5" gives three
            // parts and is rejected.
            if (split.Length != 2)
                throw new ArgumentOutOfRangeException(nameof(val), "Value must contain one dash");

            if (!uint.TryParse(split[1], out var controlled))
                throw new ArgumentOutOfRangeException(nameof(val), "Second value must be uint");

            // Example: 65539 is 0x00010003, which gives APIVersion 3 and an OEM value of 1.
            var apiVersion = controlled & 0xFFFF;
            var oemType = (controlled >> 16);

            if (!Enum.TryParse<OEMPartner>(oemType.ToString(), out var type) || !Enum.IsDefined(typeof(OEMPartner), type))
                throw new ArgumentOutOfRangeException(nameof(val), "OEM Partner value incorrect");

            return new RecordingServerVersion
            {
                SoftwareVersion = split[0],
                OEMType = type,
                APIVersion = apiVersion
            };
        }

    }
}
