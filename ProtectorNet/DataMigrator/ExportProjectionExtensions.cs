using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace ProtectorNet.DataMigrator
{
    /// <summary>
    /// Fills a list of the export tree from entities: for each entity <c>create</c> makes its export
    /// model, <c>populate</c> fills it from the entity, and the model is added to the list. An entity
    /// that fails to export is logged and left out, so one broken object does not stop the export.
    /// </summary>
    public static class ExportProjectionExtensions
    {
        public static void ProjectInto<TModel, TExport, TBase>(this IEnumerable<TModel> models, ICollection<TBase> target, ILogger log,
            Func<TModel, TExport> create, Action<TModel, TExport> populate) where TExport : TBase
        {
            foreach (var model in models)
            {
                try
                {
                    var exported = create(model);
                    populate(model, exported);
                    if (exported != null)
                        target.Add(exported);
                }
                catch (Exception ex)
                {
                    log.LogError(ex, "Could not export {Type} {Model}", typeof(TModel).Name, model);
                }
            }
        }

        // Where both forms fit, the list's own element type is the export model.
        [OverloadResolutionPriority(1)]
        public static void ProjectInto<TModel, TExport>(this IEnumerable<TModel> models, ICollection<TExport> target, ILogger log,
            Func<TModel, TExport> create, Action<TModel, TExport> populate)
            => models.ProjectInto<TModel, TExport, TExport>(target, log, create, populate);
    }
}
