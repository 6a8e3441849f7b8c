namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// Metadata of a Permissions member: its scope, category, the actor it applies to (if any) and its icon.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PermissionAttribute : Attribute
    {
        public PermissionScope Scope { get; }
        public PermissionCategory Category { get; }
        public PermissionActor? ActorType { get; }
        public string Icon { get; }

        public PermissionAttribute(PermissionScope scope, PermissionCategory category, string icon = null)
        {
            Scope = scope;
            Category = category;
            Icon = icon;
        }

        public PermissionAttribute(PermissionScope scope, PermissionCategory category, PermissionActor actorType, string icon = null)
            : this(scope, category, icon)
        {
            ActorType = actorType;
        }
    }
}
