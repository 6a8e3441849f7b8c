/*
 * Loads all three server option sets synchronously; only the web server and system manager sets
 * can be saved, asynchronously.
 */
using System.Threading.Tasks;

namespace ProtectorNet.Config.Abstract
{
    public interface ISettingsManager
    {
        WebServerOptions LoadWebServer();

        SystemManagerOptions LoadSystemManager();

        SchlageServerOptions LoadSchlageServer();

        Task Save(WebServerOptions settings);

        Task Save(SystemManagerOptions settings);
    }
}
