/*
 * Declares asynchronous start, stop, restart and status operations for one service, plus its
 * category, id and name.
 */
using System.Threading.Tasks;

namespace ProtectorNet.Native.Abstract.Services;

public interface IServiceController
{
    ServiceCategory Category { get; }
    string Id { get; }
    string Name { get; }

    Task Start();

    Task Stop();

    Task Restart();

    Task<ServiceStatus> GetStatus();
}
