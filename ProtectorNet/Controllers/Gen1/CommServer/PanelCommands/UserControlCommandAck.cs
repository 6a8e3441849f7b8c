/*
 * Parses a user-control acknowledgement: the first byte is the command type, and a ReadUsers
 * acknowledgement also carries the user count and the free user space.
 */
using ProtectorNet.Controllers.Gen1.Abstract;

namespace ProtectorNet.Controllers.Gen1.CommServer.PanelCommands;

public class UserControlCommandAck
{
    public UserControlCommandType CommandType { get; set; }
    public byte NumOfUsers { get; set; }
    public byte NumOfEmptyUserSpace { get; set; }

    public static UserControlCommandAck PopulateFieldsFromData(byte[] data)
    {
        var result = new UserControlCommandAck();

        // An empty payload leaves CommandType at the enum's zero value and both counts at 0.
        if (data.Length >= 1)
            result.CommandType = (UserControlCommandType) data[0];

        // The counts are read only when exactly three bytes arrive; any other length leaves them
        // at 0.
        if (result.CommandType == UserControlCommandType.SendTempUserInfo && data.Length == 3)
        {
            result.NumOfUsers = data[1];
            result.NumOfEmptyUserSpace = data[2];
        }

        return result;
    }
}
