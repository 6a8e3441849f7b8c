/*
 * Loads settings for each of four services. Only the web server and system manager settings can be
 * saved, and saving is asynchronous.
 */
using System.Threading.Tasks;

namespace ProtectorNet.Config.Abstract
{
    public interface ISettingsManager
    {
        WebServerOptions LoadWebServer();
        SystemManagerOptions LoadSystemManager();
        SchlageServerOptions LoadSchlageServer();
        RENBELIXServerOptions LoadRENBELIXServer();
        Task Save(WebServerOptions settings);
        Task Save(SystemManagerOptions settings);
    }
}
