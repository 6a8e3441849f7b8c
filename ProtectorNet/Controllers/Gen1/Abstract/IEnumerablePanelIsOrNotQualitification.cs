/*
 * A sequence of panels wrapped for an is or is-not model filter; the implementing class tells which.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IEnumerablePanelIsOrNotQualitification<T> : IEnumerablePanelQualitification<T> where T : IAmAPanel
{
}
