/*
 * Exposes a single panel, typed as IAmAPanel rather than T.
 */
using System.Collections.Concurrent;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IPanelQualitification<T> where T : IAmAPanel
{
    IAmAPanel Panel { get; }
}
