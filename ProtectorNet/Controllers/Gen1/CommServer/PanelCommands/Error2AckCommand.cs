/*
 * Parses an error acknowledgement whose first byte is the packet error code.
 */
using System;

namespace ProtectorNet.Controllers.Gen1.CommServer.PanelCommands;

public class Error2AckCommand
{
    public Abstract.PacketErrorCode Error { get; set; }

    private Error2AckCommand()
    {
    }

    public static Error2AckCommand PopulateFieldsFromData(byte[] data)
    {
        Abstract.PacketErrorCode errorCode;
        // Parsing the byte's decimal text gives the enum value equal to that byte, even when no
        // member has that value. data[0] throws on an empty array.
        Enum.TryParse<Abstract.PacketErrorCode>(data[0].ToString(), out errorCode);

        return new Error2AckCommand() { Error = errorCode };
    }
}
