/*
 * A panel wrapped for a has-support check.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IPanelHasQualitification<T> : IPanelQualitification<T> where T : IAmAPanel
{
}
