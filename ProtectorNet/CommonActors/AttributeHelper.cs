/*
 * Reads an attribute placed on an enum member (a permission's PermissionAttribute, a camera
 * action's CameraNotificationAttribute); null when the member has none.
 */
using System;
using System.Reflection;

namespace ProtectorNet.CommonActors
{
    public static class AttributeHelper
    {
        public static T GetAttribute<T>(Enum value) where T : Attribute =>
            value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>();
    }
}
