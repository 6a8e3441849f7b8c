/*
 * Exception whose message names a panel packet type and a panel id that have no command handler;
 * the parameterless form keeps the default message.
 */
namespace ProtectorNet.Controllers
{
    using System;
    
    public class NoHandlerForCommandException : Exception
    {
        public NoHandlerForCommandException()
        { }

        public NoHandlerForCommandException(PanelPacketType packetType, string panelId) : base($"No Handler for Command of Type {packetType} for panel {panelId}")
        { }
    }
}
