/*
 * Describes the outcome of one ServerCommand for CommandCompleted: the panel, the command's packet
 * type, when it completed, whether it succeeded and any failure text. Instances come only from the
 * Success and Failure factories, since the constructor is private, and Success leaves
 * FailureMessage null.
 */
using System;

namespace ProtectorNet.Controllers
{
    public class CommandCompletedEventArgs : EventArgs
    {
        private CommandCompletedEventArgs(PanelSession panel, ServerCommand panelCommand, DateTime completedOn, bool wasSuccess, string failureMessage = null)
        {
            this.Panel = panel;
            // Only the command's packet type is stored, not the command itself.
            this.CommandType = panelCommand.PacketType;
            this.CompletedOn = completedOn;
            this.WasSuccessful = wasSuccess;
            this.FailureMessage = failureMessage;
        }

        public PanelSession Panel { get; }

        public ServerPacketType CommandType { get; }

        public DateTime CompletedOn { get; }

        public bool WasSuccessful { get; }

        public string FailureMessage { get; }

        public static CommandCompletedEventArgs Success(PanelSession panel, ServerCommand panelCommand, DateTime completedOn) => new CommandCompletedEventArgs(panel, panelCommand, completedOn, true);

        public static CommandCompletedEventArgs Failure(PanelSession panel, ServerCommand panelCommand, DateTime completedOn, string failureReason) => new CommandCompletedEventArgs(panel, panelCommand, completedOn, false, failureReason);
    }
}
