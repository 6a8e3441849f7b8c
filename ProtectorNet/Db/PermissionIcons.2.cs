/*
 * Compile-time string constants that name an icon for each of four permission actions.
 */
namespace ProtectorNet.Db
{
    public static class PermissionIcons
    {
        public const string View = "eye";

        public const string Add = "plus";

        public const string Edit = "pencil-alt";

        public const string Delete = "trash";
    }
}
