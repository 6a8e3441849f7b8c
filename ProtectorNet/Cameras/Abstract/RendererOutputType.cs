/*
 * Names the two output kinds an ICameraDisplayRenderer reports as RendererType.
 */
namespace ProtectorNet.Cameras.Abstract
{
    public enum RendererOutputType
    {
        ExternalPage,
        InlinePage
    }
}
