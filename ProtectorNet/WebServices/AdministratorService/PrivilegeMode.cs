/*
 * Declares two administrator enums. PrivilegeMode lists the modes for scoping privileges (All,
 * Include, Exclude, Except, Deny), and AdminCredentialMethod lists how an administrator's
 * credential is supplied.
 */
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Auth.Abstract.Config;
using ProtectorNet.CacheTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using ProtectorNet.Db;
using ProtectorNet.Lang;
using ProtectorNet.Notifications;
using ProtectorNet.WebServices;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.AdministratorService
{
    public enum PrivilegeMode
    {
        All,
        Include,
        Exclude,
        Except,
        Deny,
    }

    public enum AdminCredentialMethod
    {
        Existing,
        Password,
        Temporary,
        Invite
    }
}
