namespace ProtectorNet.Database.SQL
{
    /// <summary>
    /// Tells the migrator what state the database schema is in.
    /// </summary>
    public enum MigrationMode
    {
        NoneNeeded,
        /// <summary>
        /// Used for a database that has no schema yet.
        /// </summary>
        FreshStart,
        UpgradeOld,
        PendingNewMigrations,
        /// <summary>
        /// Names the callers use for the same states.
        /// </summary>
        UpToDate = NoneNeeded,
        RequiresBaseline = FreshStart,
        Identities = FreshStart
    }
}
