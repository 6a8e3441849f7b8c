/*
 * Lists the causes that can end a door's forced-open condition, numbered from zero.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum ForcedOpenStoppedBy
{
    DoorClosed = 0,
    ValidCard,
    ChangedToUnlockMode,
    ServerCommand,
    ActionCommand,
    DoorContactDisabled,
    ForcedOpenOrBuzzerDisabled
}
