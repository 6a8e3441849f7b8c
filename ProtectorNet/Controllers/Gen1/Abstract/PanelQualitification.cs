/*
 * Nine thin wrappers pair a single panel, an in-memory sequence or a LINQ query with one of three
 * meanings: is, is not or has. T is constrained to IAmAPanel. Each wrapper only stores the
 * reference its constructor receives and evaluates nothing. The is and is-not classes implement
 * the same interface, so only the concrete class tells a consumer which test to apply. The
 * single-panel forms expose Panel typed as IAmAPanel, while the other forms expose Query typed by
 * T.
 */
using System.Linq.Expressions;

namespace ProtectorNet.Controllers.Gen1.Abstract;

/// <summary>
/// Panel qualification used to inspect who the panel the controller represents.
/// </summary>
/// <typeparam name="T">The type of Panel to inspect for.</typeparam>
public class PanelIsQualitification<T> : IPanelIsOrNotQualitification<T> where T : IAmAPanel
{
    /// <summary>
    /// Gets the panel the qualification was created for.
    /// </summary>
    public IAmAPanel Panel { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PanelIsQualitification"/> class.
    /// </summary>
    /// <param name="panel">The <see cref="IAmAPanel"/>.</param>
    public PanelIsQualitification(IAmAPanel panel)
    {
        // Panel is typed IAmAPanel rather than T, so any panel can be wrapped whatever T is. The
        // reference is stored as given, null included.
        Panel = panel;
    }
}

/// <summary>
/// Panel qualification used to inspect who the panel the controller does not represents.
/// </summary>
/// <typeparam name="T">The type of Panel to inspect for.</typeparam>
public class PanelIsNotQualitification<T> : IPanelIsOrNotQualitification<T> where T : IAmAPanel
{
    /// <summary>
    /// Gets the panel the qualification was created for.
    /// </summary>
    public IAmAPanel Panel { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PanelIsQualitification"/> class.
    /// </summary>
    /// <param name="panel">The <see cref="IAmAPanel"/>.</param>
    public PanelIsNotQualitification(IAmAPanel panel)
    {
        // Storage is the same as in the is form, and only this class's type marks the check as
        // negated.
        Panel = panel;
    }
}

/// <summary>
/// Panel qualification used to inspect the panel a controller represents.
/// </summary>
/// <typeparam name="T">The type of Panel to inspect for.</typeparam>
public class PanelHasQualitification<T> : IPanelHasQualitification<T>
    where T : IAmAPanel
{
    /// <summary>
    /// Gets the panel the qualification was created for.
    /// </summary>
    public IAmAPanel Panel { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PanelHasQualitification{T}"/> class.
    /// </summary>
    /// <param name="panel">The panel the controller represents.</param>
    public PanelHasQualitification(IAmAPanel panel)
    {
        // Stores the panel for a has check. T only shapes the implemented interface and plays no
        // part in the stored data.
        Panel = panel;
    }
}


/// <summary>
/// Panel qualification used to inspect who the panel the controller represents.
/// </summary>
/// <typeparam name="T">The type of Panel to inspect for.</typeparam>
public class EnumerablePanelIsQualitification<T> : IEnumerablePanelIsOrNotQualitification<T>
    where T : IAmAPanel
{
    /// <summary>
    /// Gets the <see cref="Expression"/> the that is being qualified.
    /// </summary>
    public IEnumerable<T> Query { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="EnumerablePanelIsQualitification{T}"/> class.
    /// </summary>
    /// <param name="query">The <see cref="IEnumerable{T}"/>.</param>
    public EnumerablePanelIsQualitification(IEnumerable<T> query)
    {
        // Keeps the sequence itself without enumerating it. A deferred LINQ chain therefore runs
        // later, once for each time a consumer enumerates it.
        Query = query;
    }
}

/// <summary>
/// Panel qualification used to inspect who the panel the controller does not represents.
/// </summary>
/// <typeparam name="T">The type of Panel to inspect for.</typeparam>
public class EnumerablePanelIsNotQualitification<T> : IEnumerablePanelIsOrNotQualitification<T>
    where T : IAmAPanel
{
    /// <summary>
    /// Gets the <see cref="Expression"/> the that is being qualified.
    /// </summary>
    public IEnumerable<T> Query { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="EnumerablePanelIsQualitification{T}"/> class.
    /// </summary>
    /// <param name="query">The <see cref="IEnumerable{T}"/>.</param>
    public EnumerablePanelIsNotQualitification(IEnumerable<T> query)
    {
        // Holds the same kind of sequence as the is form, and only the class type signals the
        // negated check.
        Query = query;
    }
}

/// <summary>
/// Panel qualification used to inspect the panel a controller represents.
/// </summary>
/// <typeparam name="T">The type of Panel to inspect for.</typeparam>
public class EnumerablePanelHasQualitification<T> : IEnumerablePanelHasQualitification<T>
    where T : IAmAPanel
{
    /// <summary>
    /// Gets the <see cref="Expression"/> that is being qualified.
    /// </summary>
    public IEnumerable<T> Query { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="EnumerablePanelHasQualitification{T}"/> class.
    /// </summary>
    /// <param name="query">The panel the controller represents.</param>
    public EnumerablePanelHasQualitification(IEnumerable<T> query)
    {
        // Holds the sequence for a has check, unenumerated until a consumer uses it.
        Query = query;
    }
}


/// <summary>
/// Panel qualification used to inspect who the panel the controller represents.
/// </summary>
/// <typeparam name="T">The type of Panel to inspect for.</typeparam>
public class QueryablePanelIsQualitification<T> : IQueryablePanelIsOrNotQualitification<T> where T : IAmAPanel
{
    /// <summary>
    /// Gets the <see cref="Expression"/> the that is being qualified.
    /// </summary>
    public IQueryable<T> Query { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="QueryablePanelIsQualitification{T}"/> class.
    /// </summary>
    /// <param name="query">The <see cref="Expression"/>.</param>
    public QueryablePanelIsQualitification(IQueryable<T> query)
    {
        // Keeping IQueryable instead of IEnumerable preserves the expression tree, so a LINQ
        // provider can still translate operators added later. The query executes only when it is
        // enumerated.
        Query = query;
    }
}

/// <summary>
/// Panel qualification used to inspect who the panel the controller does not represents.
/// </summary>
/// <typeparam name="T">The type of Panel to inspect for.</typeparam>
public class QueryablePanelIsNotQualitification<T> : IQueryablePanelIsOrNotQualitification<T> where T : IAmAPanel
{
    /// <summary>
    /// Gets the <see cref="Expression"/> the that is being qualified.
    /// </summary>
    public IQueryable<T> Query { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="QueryablePanelIsQualitification{T}"/> class.
    /// </summary>
    /// <param name="query">The <see cref="Expression"/>.</param>
    public QueryablePanelIsNotQualitification(IQueryable<T> query)
    {
        // Stored like the is form, with the class type alone marking the negation.
        Query = query;
    }
}

/// <summary>
/// Panel qualification used to inspect the panel a controller represents.
/// </summary>
/// <typeparam name="T">The type of Panel to inspect for.</typeparam>
public class QueryablePanelHasQualitification<T> : IQueryablePanelHasQualitification<T>
    where T : IAmAPanel
{
    /// <summary>
    /// Gets the <see cref="Expression"/> that is being qualified.
    /// </summary>
    public IQueryable<T> Query { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="QueryablePanelHasQualitification{T}"/> class.
    /// </summary>
    /// <param name="query">The <see cref="Expression"/>.</param>
    public QueryablePanelHasQualitification(IQueryable<T> query)
    {
        // Holds the query for a has check, unexecuted like the other queryable forms.
        Query = query;
    }
}
