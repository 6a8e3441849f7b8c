/*
 * Text encoding choices named after System.Text encodings; Ascii is 0, the default.
 */
using System.Text;

namespace ProtectorNet.ACE.Abstract
{
    public enum EncodingType
    {
        Ascii,
        UTF7,
        UTF8,
        UTF32,
        Unicode = UTF32
    }
}
