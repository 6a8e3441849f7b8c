/*
 * Both engines' migrations of MainDatabaseContext build into one assembly: the SQL Server set under
 * ProtectorNet.Database.SQL.MSSQL.Migrations and the PostgreSQL set under
 * ProtectorNet.Database.SQL.Postgres.Migrations, some with the same ids. This keeps EF to the set
 * and model snapshot of the provider the context uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Internal;

namespace ProtectorNet.MultiTenant.Database;

#pragma warning disable EF1001
/// <summary>
/// Narrows EF Core's migrations lookup to one provider's set for one context type. The constructor
/// picks the namespace prefix from the context's provider name. TypesOfThisSet filters the
/// assembly's types by that prefix and by the DbContextAttribute's context type. Migrations and
/// ModelSnapshot then draw on that filter, each caching its result on first access.
/// </summary>
public class ProviderMigrationsAssembly : MigrationsAssembly
{
    private readonly Type _contextType;
    private readonly string _namespace;
    private IReadOnlyDictionary<string, TypeInfo> _migrations;
    private ModelSnapshot _modelSnapshot;

    public ProviderMigrationsAssembly(ICurrentDbContext currentContext, IDbContextOptions options,
        IMigrationsIdGenerator idGenerator, IDiagnosticsLogger<DbLoggerCategory.Migrations> logger)
        : base(currentContext, options, idGenerator, logger)
    {
        _contextType = currentContext.Context.GetType();
        // Any provider name that does not start with "Npgsql", including a null one, selects the
        // SQL Server set.
        _namespace = currentContext.Context.Database.ProviderName?.StartsWith("Npgsql") == true
            ? "ProtectorNet.Database.SQL.Postgres.Migrations"
            : "ProtectorNet.Database.SQL.MSSQL.Migrations";
    }

    /// <summary>
    /// The namespace test is a prefix match, so nested namespaces count. A type must carry a
    /// DbContextAttribute naming exactly this context type.
    /// </summary>
    private IEnumerable<Type> TypesOfThisSet(Type baseType) => Assembly.GetTypes()
        .Where(t => t.IsSubclassOf(baseType) && !t.IsAbstract && t.Namespace?.StartsWith(_namespace) == true
                    && t.GetCustomAttribute<DbContextAttribute>()?.ContextType == _contextType);

    /// <summary>
    /// Types without a MigrationAttribute id are dropped. ToDictionary throws if two migrations in
    /// the set share an id.
    /// </summary>
    public override IReadOnlyDictionary<string, TypeInfo> Migrations => _migrations ??= TypesOfThisSet(typeof(Migration))
        .Select(t => (Id: t.GetCustomAttribute<MigrationAttribute>()?.Id, Type: t.GetTypeInfo()))
        .Where(m => m.Id != null)
        .OrderBy(m => m.Id)
        .ToDictionary(m => m.Id, m => m.Type);

    /// <summary>
    /// When no snapshot type matches, the result is null, and ??= then repeats the search on the
    /// next access.
    /// </summary>
    public override ModelSnapshot ModelSnapshot => _modelSnapshot ??= TypesOfThisSet(typeof(ModelSnapshot))
        .Select(t => (ModelSnapshot)Activator.CreateInstance(t))
        .FirstOrDefault();
}
