using ProtectorNet.CommonActors;

namespace ProtectorNet.DataMigrator.Importer;

/// <summary>
/// A representation of an error encountered during servicing of an <see cref="IServiceImportRequest"/> 
/// </summary>
public class ImportSaveErrorResult
{
    public ImportSaveErrorResult(object obj, string error, ErrorActionTaken actionTaken) {
        this.Error = error;
        this.Obj = obj;
        // obj must not be null; its runtime type and name are read here.
        this.ObjectType = obj.GetType();
        this.ActionTaken = actionTaken;
        // Objects with no display name fall back to the short type name, e.g. "A.B.Role" gives
        // "Role".
        this.Name = obj is IDisplayable displayableObject ? displayableObject.Name : obj.GetType().ToString().Split('.').Last();
    }

    /// <summary>
    /// The object to specify
    /// </summary>
    public object Obj { get; protected set; }

    /// <summary>
    /// The name of the object this error is meant for.
    /// </summary>
    public string Name { get; protected set; }
        
    public Type ObjectType { get; protected set; }

    /// <summary>
    /// The error that was encountered on this encounter
    /// </summary>
    public string Error { get; protected set; }
        
    /// <summary>
    /// The result action that resulted of encountering this error
    /// </summary>
    public ErrorActionTaken ActionTaken { get; protected set; }
        
}
