/*
 * A panel query wrapped for an is or is-not model filter; the implementing class tells which.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IQueryablePanelIsOrNotQualitification<T> : IQueryablePanelQualitification<T> where T : IAmAPanel
{
}
