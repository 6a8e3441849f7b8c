/*
 * A panel query wrapped for a has-support filter.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IQueryablePanelHasQualitification<T> : IQueryablePanelQualitification<T> where T : IAmAPanel
{
}
