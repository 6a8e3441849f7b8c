using ProtectorNet.Db;

namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// The permissions that can stand in for a Permissions member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PermissionSubstitutesAttribute : Attribute
    {
        public List<Permissions> Substitutes { get; }

        public PermissionSubstitutesAttribute(params Permissions[] substitutes)
        {
            Substitutes = substitutes.ToList();
        }
    }
}
