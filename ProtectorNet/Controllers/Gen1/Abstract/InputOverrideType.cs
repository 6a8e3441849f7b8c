/*
 * Lists whether an input may be overridden, with Resume as the third byte value.
 */
using System.ComponentModel;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum InputOverrideType : byte
{
    [Description("Not Allowed")]
    NotAllowed = 0x00,

    [Description("Allowed")]
    Allowed = 0x01,

    [Description("Resume")]
    Resume = 0x02
}
