/*
 * A sequence of panels wrapped for a has-support filter.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IEnumerablePanelHasQualitification<T> : IEnumerablePanelQualitification<T> where T : IAmAPanel
{
}
