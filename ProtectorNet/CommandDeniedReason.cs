/*
 * Outcome codes for a command; Success is 4, while 0 means queue full.
 */
namespace ProtectorNet
{
  public enum CommandDeniedReason
  {
    TooManyCommandsInQue = 0,
    PanelDisconnected = 1,
    ExistingCommandOfSameType = 2,
    UnknownError = 3,
    Success = 4,
    NoDataInPacket = 5,
    CommandValidationFailed = 6,
  }
}
