/*
 * Exposes one asynchronous start method, StartWebSever, returning a Task.
 */
using System.Threading.Tasks;

namespace ProtectorNet.Lockset.Schlage.Common
{
    public interface IEngageServerConnectionStarter
    {
        Task StartWebSever();
    }
}
