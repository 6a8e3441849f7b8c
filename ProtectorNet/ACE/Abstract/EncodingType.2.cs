/*
 * Selects a text encoding by name; Ascii is the default value, zero.
 */
namespace ProtectorNet.ACE.Abstract
{
    public enum EncodingType
    {
        Ascii,
        UTF7,
        UTF8,
        UTF32
    }
}
