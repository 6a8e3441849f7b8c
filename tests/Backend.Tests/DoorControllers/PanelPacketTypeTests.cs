using ProtectorNet;
using Xunit;

namespace Backend.Tests.DoorControllers;

// The comm server routes each panel packet by the descriptor on its PanelPacketType code: a reply
// to a pending command, a command or event that wants an answer, or a status change.
public class PanelPacketTypeTests
{
    [Fact]
    public void Packets_are_routed_by_their_descriptors()
    {
        Assert.True(PanelPacketType.IsServerThere.IsCommand());
        Assert.True(PanelPacketType.IsServerThere.RequiresResponse());
        Assert.True(PanelPacketType.Event.IsEvent());
        Assert.True(PanelPacketType.Event.RequiresResponse());
        Assert.True(PanelPacketType.ChangedDoorStatus.IsStatus());
        Assert.False(PanelPacketType.ChangedDoorStatus.RequiresResponse());
        Assert.True(PanelPacketType.UpdateFlashUserTable_Ack.IsResponse());
        Assert.True(PanelPacketType.UserControlCommand_Ack.IsResponse());
        Assert.False(PanelPacketType.UpdateFlashUserTable_Ack.IsCommand());
    }
}
