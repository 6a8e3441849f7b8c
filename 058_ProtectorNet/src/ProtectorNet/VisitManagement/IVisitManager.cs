/*
 * The visit operations (VisitManager) as the controllers and services take them. Members join as
 * their callers build; the WaveLynx BLE service takes it and calls none.
 */
namespace ProtectorNet.VisitManagement
{
    public interface IVisitManager
    {
    }
}
