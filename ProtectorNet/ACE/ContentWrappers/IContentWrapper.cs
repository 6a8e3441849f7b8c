/*
 * Holds an object set through Set, and reads values from it by a path string.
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
