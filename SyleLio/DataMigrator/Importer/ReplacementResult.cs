/*
 * Carries the outcome of a conflict lookup: whether an existing object clashed, what action is
 * recommended, and the clashing object itself. Results are made only through the static factories.
 * Each factory calls the private constructor to set every field and then overwrites the ones that
 * apply.
 */
using ProtectorNet.Lang;

namespace ProtectorNet.DataMigrator.Importer;

public struct ReplacementResult<T> where T : class
{
    /// <summary>
    /// Sets every field; None returns this state as is, with FoundConflict false and Conflict null.
    /// </summary>
    private ReplacementResult(ErrorActionTaken reccomendation) {
        this.FoundConflict = false;
        this.Reccomendation = reccomendation;
        this.Conflict = null;
        this.ErrorMessage = null;
        this.ShouldRerunAssignment = false;
    }

    public bool FoundConflict;
    public ErrorActionTaken Reccomendation;
    public T Conflict;
    public string ErrorMessage;

    /// <summary>
    /// This member specifies of the returned conflict object should have its assignment rerun afterwards.
    /// Needed because the fluent interface does not allow for a lambda assignment after being called
    /// </summary>
    public bool ShouldRerunAssignment;

    public static ReplacementResult<T> None()
    {
        return new ReplacementResult<T>(ErrorActionTaken.None);
    }

    public static ReplacementResult<T> Error(T errorModel, string errorMessage)
    {
        return new ReplacementResult<T>(ErrorActionTaken.Error) {
            Conflict = errorModel,
            FoundConflict = true,
            ErrorMessage = errorMessage,
            ShouldRerunAssignment = false
        };
    }

    /// <summary>
    /// Leaves ErrorMessage null; the overload below also carries a message.
    /// </summary>
    public static ReplacementResult<T> Skip(T skipModel)
    {
        return new ReplacementResult<T>(ErrorActionTaken.Skip) {
            Conflict = skipModel,
            FoundConflict = true,
            ShouldRerunAssignment = false
        };
    }

    public static ReplacementResult<T> Skip(T skipModel, string errorMessage)
    {
        return new ReplacementResult<T>(ErrorActionTaken.Skip) {
            Conflict = skipModel,
            FoundConflict = true,
            ErrorMessage = errorMessage,
            ShouldRerunAssignment = false
        };
    }

    /// <summary>
    /// Only this factory can set ShouldRerunAssignment to true; every other factory fixes it at
    /// false.
    /// </summary>
    public static ReplacementResult<T> Replace(T replaceModel, bool shouldRerunAssignment = false)
    {
        return new ReplacementResult<T>(ErrorActionTaken.Replace) {
            Conflict = replaceModel,
            FoundConflict = true,
            ShouldRerunAssignment = shouldRerunAssignment
        };
    }
}
