/*
 * Declares the single asynchronous call that starts the web server.
 */
using System.Threading.Tasks;

namespace ProtectorNet.Lockset.Schlage.Common
{
    public interface IEngageServerConnectionStarter
    {
        Task StartWebSever();
    }
}
