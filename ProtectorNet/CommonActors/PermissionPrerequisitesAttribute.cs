using ProtectorNet.Db;

namespace ProtectorNet.CommonActors
{
    /// <summary>
    /// The permissions a Permissions member requires besides itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PermissionPrerequisitesAttribute : Attribute
    {
        public List<Permissions> Prerequisites { get; }

        public PermissionPrerequisitesAttribute(params Permissions[] prerequisites)
        {
            Prerequisites = prerequisites.ToList();
        }
    }
}
