/*
 * Lists input states as bytes; only Off and On carry a Description label.
 */
using System.ComponentModel;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum InputStatus : byte
{
    [Description("Off")]
    Off = 0x00,

    [Description("On")]
    On  = 0x01,

    Short = 0x02,
    NotConnected = 0x03,
    NotDefined = 0xFF
}
