/*
 * What a call logged in CallLog came from.
 */
namespace ProtectorNet.Db.Intercoms;

public enum CallSourceType
{
    Intercom
}
