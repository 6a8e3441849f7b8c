using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProtectorNet.CommonActors;

namespace ProtectorNet.Db
{
    /// <summary>
    /// Permission sets read from the catalogue's own attributes. GlobalPermissions holds every
    /// permission whose Permission attribute gives it the global scope.
    /// </summary>
    public static class PermissionConstants
    {
        public static readonly IReadOnlyList<Permissions> GlobalPermissions = typeof(Permissions)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.GetCustomAttribute<PermissionAttribute>()?.Scope == PermissionScope.Global)
            .Select(f => (Permissions)f.GetValue(null))
            .ToList();
    }
}
