/*
 * The state of an intercom call as CallLog stores it, from its start to its end.
 */
namespace ProtectorNet.Db.Intercoms;

public enum CallState
{
    Initiated,
    Ringing,
    Answered,
    Active,
    Opened,
    Cancelled,
    Completed
}
