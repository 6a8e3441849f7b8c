/*
 * Looks up an existing database entity that clashes with one being imported and turns it into a
 * ReplacementResult according to the recommended action. Every helper follows one path: narrow the
 * query, take the first match, return None when there is no match or the recommendation is None,
 * and otherwise wrap the match as an Error, Replace or Skip result. The helpers differ only in how
 * they narrow: by a caller filter, by partition id, or by partition id and name, optionally with
 * FilterSoftDeleted or eager loading of navigation paths.
 */
using Microsoft.EntityFrameworkCore;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;

namespace ProtectorNet.DataMigrator.Importer;

internal static class InputReplacementHelpers
{
    internal static ReplacementResult<T> ByCustomFilter<T>(this IQueryable<T> models, ErrorActionTaken reccomendation, Func<T, bool> filter, string errorMessage = null)
        where T : class
    {
        // Because filter is a Func rather than an expression, Where binds to the in-memory LINQ
        // overload: the query runs against the database unfiltered and the filter is applied to
        // each row returned, stopping at the first match.
        var firstModel = models.Where(filter).FirstOrDefault();

        // None also covers the no-match case, so callers see an absent conflict and a None
        // recommendation alike.
        if (firstModel == null || reccomendation == ErrorActionTaken.None)
        {
            return ReplacementResult<T>.None();
        }
        
        switch (reccomendation)
        {
            case ErrorActionTaken.Error:
                // Falls back to a resource-formatted message naming the type when no errorMessage
                // is given.
                return ReplacementResult<T>.Error(firstModel, errorMessage ?? string.Format(Validation.ErrorImportingObject, typeof(T), ""));
            case ErrorActionTaken.Replace:
                return ReplacementResult<T>.Replace(firstModel);
            case ErrorActionTaken.Skip:
                return ReplacementResult<T>.Skip(firstModel, errorMessage);
        }

        // Reached for any recommendation other than Error, Replace, Skip or None.
        return ReplacementResult<T>.None();
    }
    
    internal static ReplacementResult<T> ByCustomFilterIgnoreDeleted<T>(this IQueryable<T> models, ErrorActionTaken reccomendation, Func<T, bool> filter, string errorMessage = null)
        where T : class, ISoftDeletable
    {
        // FilterSoftDeleted is applied to the query before the in-memory filter sees any row.
        var firstModel = models.FilterSoftDeleted().Where(filter).FirstOrDefault();

        if (firstModel == null || reccomendation == ErrorActionTaken.None)
        {
            return ReplacementResult<T>.None();
        }
        
        switch (reccomendation)
        {
            case ErrorActionTaken.Error:
                return ReplacementResult<T>.Error(firstModel, errorMessage ?? string.Format(Validation.ErrorImportingObject, typeof(T), ""));
            case ErrorActionTaken.Replace:
                return ReplacementResult<T>.Replace(firstModel);
            case ErrorActionTaken.Skip:
                return ReplacementResult<T>.Skip(firstModel, errorMessage);
        }

        return ReplacementResult<T>.None();
    }
    
    internal static ReplacementResult<T> ByCustomFilterIgnoreDeleted<T>(this IQueryable<T> models, string[] includes, ErrorActionTaken reccomendation, Func<T, bool> filter, string errorMessage = null)
        where T : class, ISoftDeletable
    {
        // Each include path is added to the query before it runs, so the returned conflict comes
        // with those navigations loaded; includes must not be null, since foreach over a null
        // array throws.
        foreach (var include in includes)
            models = models.Include(include);

        var firstModel = models.FilterSoftDeleted().Where(filter).FirstOrDefault();

        if (firstModel == null || reccomendation == ErrorActionTaken.None)
        {
            return ReplacementResult<T>.None();
        }

        switch (reccomendation)
        {
            case ErrorActionTaken.Error:
                return ReplacementResult<T>.Error(firstModel, errorMessage ?? string.Format(Validation.ErrorImportingObject, typeof(T), ""));
            case ErrorActionTaken.Replace:
                return ReplacementResult<T>.Replace(firstModel);
            case ErrorActionTaken.Skip:
                // Unlike the first overload, Skip is built here without errorMessage, so that
                // argument only reaches the Error case.
                return ReplacementResult<T>.Skip(firstModel);
        }

        return ReplacementResult<T>.None();
    }

    internal static ReplacementResult<T> ByPartition<T>(this IQueryable<T> models, int partitionId, ErrorActionTaken reccomendation
        , Func<T, bool> additionalFilter = null, string errorMessage = null)
        where T : class, IBelongToAPartition
    {
        // This comparison is an expression over the IQueryable and so becomes part of the database
        // query; additionalFilter, a Func, is applied afterwards in memory to the partition's rows
        // only.
        var partitionModels = models
            .Where(a => a.PartitionId == partitionId);

        IEnumerable<T> filteredModels = partitionModels;
        
        if (additionalFilter is not null)
            filteredModels = partitionModels.Where(additionalFilter);

        var firstModel = filteredModels
            .FirstOrDefault();

        if (firstModel == null || reccomendation == ErrorActionTaken.None)
        {
            return ReplacementResult<T>.None();
        }
        
        switch (reccomendation)
        {
            case ErrorActionTaken.Error:
                // The default message is formatted with the type and the partition id.
                return ReplacementResult<T>.Error(firstModel, errorMessage ?? string.Format(Validation.ErrorImportingObjectInPartition, typeof(T), partitionId));
            case ErrorActionTaken.Replace:
                // Replace is called with its default, so ShouldRerunAssignment stays false.
                return ReplacementResult<T>.Replace(firstModel);
            case ErrorActionTaken.Skip:
                return ReplacementResult<T>.Skip(firstModel);
        }

        return ReplacementResult<T>.None();
    }
    
    internal static ReplacementResult<T> ByPartitionAndName<T>(this IQueryable<T> models, int partitionId, string name, ErrorActionTaken reccomendation, 
        Func<T, bool> additionalFilter = null, string errorMessage = null)
        where T : class, IBelongToAPartition, IActor
    {
        var partitionModels = models
            .Where(a => a.PartitionId == partitionId
                        && a.Name == name);

        IEnumerable<T> filteredModels = partitionModels;
        
        if (additionalFilter is not null)
            filteredModels = partitionModels.Where(additionalFilter);

        var firstModel = filteredModels
            .FirstOrDefault();

        if (firstModel == null || reccomendation == ErrorActionTaken.None)
        {
            return ReplacementResult<T>.None();
        }
        
        switch (reccomendation)
        {
            case ErrorActionTaken.Error:
                return ReplacementResult<T>.Error(firstModel, 
                    errorMessage ?? $"An error was encountered importing object of type {typeof(T)} and name {name}. Conflict was found with id of {((IActor)firstModel).Id} ");
            case ErrorActionTaken.Replace:
                return ReplacementResult<T>.Replace(firstModel);
            case ErrorActionTaken.Skip:
                return ReplacementResult<T>.Skip(firstModel);
        }

        return ReplacementResult<T>.None();
    }

    internal static ReplacementResult<T> ByPartitionAndNameIgnoreDeleted<T>(this IQueryable<T> models, int partitionId, string name, ErrorActionTaken reccomendation,
        Func<T, bool> additionalFilter = null, string errorMessage = null)
        where T : class, IBelongToAPartition, IActor, ISoftDeletable
    {
        // Partition and name narrow the database query first, then FilterSoftDeleted is applied,
        // and additionalFilter runs in memory on whatever is left.
        var partitionModels = models
            .Where(a => a.PartitionId == partitionId
                        && a.Name == name)
            .FilterSoftDeleted();

        IEnumerable<T> filteredModels = partitionModels;
        
        if (additionalFilter is not null)
            filteredModels = partitionModels.Where(additionalFilter);

        var firstModel = filteredModels
            .FirstOrDefault();

        if (firstModel == null || reccomendation == ErrorActionTaken.None)
        {
            return ReplacementResult<T>.None();
        }
        
        switch (reccomendation)
        {
            case ErrorActionTaken.Error:
                return ReplacementResult<T>.Error(firstModel, errorMessage ?? string.Format(Validation.ErrorImportingObjectConflict, typeof(T), name, ((IActor)firstModel).Id));
            case ErrorActionTaken.Replace:
                return ReplacementResult<T>.Replace(firstModel);
            case ErrorActionTaken.Skip:
                return ReplacementResult<T>.Skip(firstModel);
        }

        return ReplacementResult<T>.None();
    }
    
}
