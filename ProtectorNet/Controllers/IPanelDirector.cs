/*
 * Handles one received header for a session and returns a bool that reports whether it was
 * handled.
 */
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Threading.Tasks;

namespace ProtectorNet.Controllers
{
    public interface IPanelDirector
    {
        Task<bool> HandleCommand(IGen1PanelSession session, IPanelHeader header);
    }
}
