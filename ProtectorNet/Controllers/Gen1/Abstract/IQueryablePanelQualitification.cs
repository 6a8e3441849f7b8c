/*
 * Exposes panels of type T as an IQueryable that callers can compose further.
 */
using System.Collections.Concurrent;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Controllers.Gen1.Abstract;

public interface IQueryablePanelQualitification<T> where T : IAmAPanel
{
    IQueryable<T> Query { get; }
}
