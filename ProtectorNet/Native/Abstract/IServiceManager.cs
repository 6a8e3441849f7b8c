/*
 * Declares how to obtain service controllers: all of them, one per category, or an OS service by
 * its id.
 */
namespace ProtectorNet.Native.Abstract;

using System.Collections.Generic;
using ProtectorNet.Native.Abstract.Services;

public interface IServiceManager
{
    List<IServiceController> GetServices();
    IServiceController GetService(ServiceCategory type);
    IServiceController GetOSService(string id);
}
