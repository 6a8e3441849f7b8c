namespace ProtectorNet.Controllers.Gen1.Abstract
{
    /// <summary>
    /// Byte bit mask of enabled reader ports, one bit per port, with AllEnabled setting all eight
    /// bits.
    /// </summary>
    public enum ReaderPortEnableModes : byte
    {
        AllDisabled     = 0x00,
        Reader1Enabled  = 0x01,
        Reader2Enabled  = 0x02,
        Reader3Enabled  = 0x04,
        Reader4Enabled  = 0x08,
        Reader5Enabled  = 0x10,
        Reader6Enabled  = 0x20,
        Reader7Enabled  = 0x40,
        Reader8Enabled  = 0x80,
        AllEnabled      = 0xff
    }
}
