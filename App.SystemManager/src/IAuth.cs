using System;
using System.Collections.Generic;
using App.SystemManager.Controllers;

namespace App.SystemManager
{
    /// <summary>
    /// The store of the System Manager's own administrators and the check of their passwords.
    /// GetAdmin returns null for an unknown id or name; its string form takes either the id as text
    /// (the administrators routes) or the username (sign-in, the session).
    /// </summary>
    public interface IAuth
    {
        IEnumerable<Administrator> List();
        Administrator GetAdmin(Guid id);
        Administrator GetAdmin(string idOrUsername);
        bool Authenticate(string username, string password);
        void ChangePassword(Administrator admin, string currentPassword, string newPassword);
        bool Add(Administrator admin, string password);
        bool Update(Guid id, UpdateAdministrator update);
        void Remove(Administrator admin);
    }
}
