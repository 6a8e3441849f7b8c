/*
 * Exposes a sequence of panels of type T as an enumerable query.
 */
using System.Collections.Concurrent;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IEnumerablePanelQualitification<T> where T : IAmAPanel
{
    IEnumerable<T> Query { get; }
}
