namespace ProtectorNet.DataMigrator
{
    /// <summary>
    /// What an import did with an object that met a conflict or an error.
    /// </summary>
    public enum ErrorActionTaken
    {
        None,
        Error,
        Skip,
        Replace
    }
}
