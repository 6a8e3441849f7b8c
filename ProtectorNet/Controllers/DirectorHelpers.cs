/*
 * Converts a string to bytes by keeping the low byte of each character, so a string of n
 * characters always yields n bytes.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Controllers.LiveFirmwareUpdate;
using ProtectorNet.Database;
using ProtectorNet.Controllers.Gen1.Status;

namespace ProtectorNet.Controllers
{
    public static class DirectorHelpers
    {
        public static byte[] ToByteArray(this string data)
        {
            // Null and empty strings both give an empty array rather than throwing.
            if (string.IsNullOrEmpty(data)) return new byte[0];

            byte[] res = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                res[i] = (byte)data[i];

            return res;
        }
    }
}
