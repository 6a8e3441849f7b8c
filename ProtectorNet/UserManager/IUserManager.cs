/*
 * The user operations of UserCredentialManager that the visit manager and the visits controller
 * call: a user read by id in its tenant, a credential added to a user, and a new user created.
 */
using ProtectorNet.CommonActors;
using ProtectorNet.Db;
using System;
using System.Threading.Tasks;

namespace ProtectorNet.UserManager
{
    public interface IUserManager
    {
        Task<User?> GetUserById(Guid tenantId, int userId);

        Task<Card?> AddUserCredentialAsync(MainDatabaseContext db, int userId, string name, CredentialType credentialType, int siteCode, uint cardNum, int? pinNum, CardType cardType, bool sendEnrollmentEmail);

        Task<AddUserToDBResult> CreateUser(MainDatabaseContext db, AddUser userInfo);
    }
}
