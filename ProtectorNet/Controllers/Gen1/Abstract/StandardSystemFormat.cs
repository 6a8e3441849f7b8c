/*
 * Single standard card format at 0, labeled Cyvonix 40 Bit.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract
{
    using System.ComponentModel;
    public enum StandardSystemFormat
    {
        [Description("Cyvonix 40 Bit")]
        Standard = 0x00,
    }
}
