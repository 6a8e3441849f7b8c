/*
 * String icon names for the view, add, edit and delete permission actions.
 */
namespace ProtectorNet.Db;

public static class PermissionIcons
{
    public const string View = "eye";
    public const string Add = "plus";
    public const string Edit = "pencil-alt";
    public const string Delete = "trash";
}
