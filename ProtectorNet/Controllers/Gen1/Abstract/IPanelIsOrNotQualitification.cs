/*
 * A panel wrapped for an is or is-not model check; the implementing class tells which.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IPanelIsOrNotQualitification<T> : IPanelQualitification<T> where T : IAmAPanel
{
}
