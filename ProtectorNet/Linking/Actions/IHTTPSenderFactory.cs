/*
 * Creates IHTTPSender instances, and each call to Create returns a sender.
 */
namespace ProtectorNet.Linking.Actions
{
    public interface IHTTPSenderFactory
    {
        IHTTPSender Create();
    }
}
