/*
 * Holds a replaceable content object that can be queried by a path string.
 */
namespace ProtectorNet.ACE.ContentWrappers
{
    public interface IContentWrapper
    {
        object Content { get; }

        void Set(object content);

        object Get(string pathToResult);
    }
}
