using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ProtectorNet.Db;

namespace ProtectorNet.DataMigrator.Importer;

/// <summary>
/// An implementation of the <see cref="IImportContainer"/> that is specifc for the SyleLio application,
/// and it's database context
/// </summary>
public class TalsaTecImportContainer : IImportContainer, IDisposable
{
    private readonly MainDatabaseContext _db;

    private readonly ILogger<TalsaTecImportContainer> _log;
    

    private readonly List<ImportSaveErrorResult> errors = new();

    public List<int> NewPartitions { get; } = new();

    /// <summary>
    /// Tracking is turned off on the shared context, and any pending entries are cleared so the
    /// import starts from a clean state.
    /// </summary>
    public TalsaTecImportContainer(ILogger<TalsaTecImportContainer> log, MainDatabaseContext db, Guid tenantId, DataMigratorOptions toImport, Dictionary<int, string> partitionMapping, Dictionary<string, string> settings)
    {
        _log = log;
        this._db = db;
        this._db.UseChangeTracker = false;
        this.TenantId = tenantId;
        this.References = new ImportReferenceManager();
        this.ToImport = toImport;
        this.PartitionMapping = partitionMapping;
        this.Settings = settings;

        this.ResetDbContext();
    }

    /// <summary>
    /// A collection of reference entries that will be used to resolve conflicts
    /// </summary>
    public ImportReferenceManager References { get; }

    /// <summary>
    /// Specifies if this import session is currently active
    /// </summary>
    public bool Running { get; private set; }

    /// <summary>
    /// Specifies if this import session has completed without errors
    /// </summary>
    public bool Success => !this.Running && this.errors.Count == 0;

    /// <summary>
    /// Specifies if this import session has completed or is currently running
    /// </summary>
    public bool HasRun { get; private set; }

    /// <summary>
    /// A reference to the tenant this migration was initiated for
    /// </summary>
    public Guid TenantId { get; }

    /// <summary>
    /// The object that dfines all options for this import operation.
    /// This is directly deserialized from user input by the controller that initiates the operation
    /// </summary>
    public DataMigratorOptions ToImport { get; }

    /// <summary>
    /// The partition mapping dictionary, which describes how manually inputted mappings of old partition ids to new ids
    /// have been input by the user
    /// </summary>
    public Dictionary<int, string> PartitionMapping { get; }

    public Dictionary<string, string> Settings { get; }

    public MainDatabaseContext Db => this._db;

    /// <summary>
    /// Gets all encountered errros during the import process
    /// </summary>
    public IEnumerable<ImportSaveErrorResult> GetErrors() => this.errors;

    /// <summary>
    /// Adds an error to the error collection to be returned when <see cref="GetErrors"/> is ran
    /// </summary>
    public void AddError<T>(T obj, string err, ErrorActionTaken actionTaken)
    {
        // Empty or null messages are dropped, so a result with no text never makes Success false.
        if (string.IsNullOrEmpty(err))
            return;
        
        this.errors.Add(new ImportSaveErrorResult(obj, err, actionTaken));
    }

    /// <summary>
    /// Operation that attempts to save all inserts and updates in this import operation.
    /// </summary>
    public async Task<bool> Save()
    {
        _log.LogDebug("Import Container requested save.");
        
        // Save only works between MarkAsStarted and MarkAsDone; otherwise it returns false without
        // touching the database.
        if (!this.Running)
        {
            _log.LogWarning("Saving called on a stopped import container, ignoring");
            return false;
        }

        
        
        try
        {
            await _db.SaveChangesAsync();
            return true;
        }
        catch (DbUpdateException ex)
        {
            _log.LogWarning("Errors encountered during save operating");
            // Every entry the failed save names is logged as skipped with the same exception
            // message.
            foreach (var entry in ex.Entries)
            {
                var item = entry.Entity;

                this.AddError(item, ex.Message, ErrorActionTaken.Skip);
            }

            // Pending changes are rolled back so the next Save does not retry the rows that
            // failed.
            this.ResetDbContext();
            
            return false;
        }
    }

    /// <summary>
    /// Disposes all object used in this migration operation
    /// </summary>
    public void Dispose()
    {
        this.References.Dispose();
    }

    private void ResetDbContext()
    {
        // Copied to an array because changing entry states changes the tracker while it is being
        // read.
        var entries = this.Db.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToArray();
        foreach (var entry in entries)
        {
            switch (entry.State)
            {
                case EntityState.Modified:
                    // Setting Unchanged keeps the entity tracked but stops the update from being
                    // sent.
                    entry.State = EntityState.Unchanged;
                    break;
                case EntityState.Added:
                    // Added entities are detached so they are never inserted.
                    entry.State = EntityState.Detached;
                    break;
                case EntityState.Deleted:
                    // Deleted entries are reloaded from the database, which restores them and
                    // their values.
                    entry.Reload();
                    break;
            }
        }
    }

    internal void MarkAsStarted()
    {
        _log.LogDebug("Import Container entered active state");
        
        // HasRun is set before the check, so a refused start still counts as run.
        this.HasRun = true;
        // A container runs only once: leftover errors or an active run block a restart.
        if (this.errors.Count > 0 || this.Running)
            throw new Exception("Already Running");

        this.Running = true;
    }

    internal void MarkAsDone()
    {
        _log.LogDebug("Import Container entered done state");
        
        if (this.Running)
            this.Running = false;
    }

    internal void AddReferenceErrors<OT, IT>(IImportableAssignmentResult<OT, IT> result)
    where OT : class
    where IT : class, IImportableObject<OT, IT>
    {
        foreach (var err in result.Errors)
        {
            // Every assignment error is recorded against the same imported object as a skip.
            this.AddError(result.Obj, err, ErrorActionTaken.Skip);
        }
    }
}
