/*
 * Gives each caller a new DefaultHTTPSender.
 */
namespace ProtectorNet.Linking.Actions;

public class DefaultHTTPSenderFactory : IHTTPSenderFactory
{
    public IHTTPSender Create()
    {
        return new DefaultHTTPSender();
    }
}
