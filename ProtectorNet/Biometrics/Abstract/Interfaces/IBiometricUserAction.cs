/*
 * A user's registration on a biometric server: added, updated, read back, a photo checked for it,
 * and removed with one credential (face 0, fingerprint 1) or whole.
 */
using System;
using System.Threading.Tasks;

namespace ProtectorNet.Biometrics.Abstract.Interfaces
{
    public interface IBiometricUserAction
    {
        Task<T> AddUserRegistration<T>(Guid tenantId, IBiometricIntegrator integrator, IBiometricUser biometricUser, string siteCode, string cardNumber, bool userExist = false, bool useProfilePhoto = false);
        Task<T> UpdateUserRegistration<T>(Guid tenantId, IBiometricIntegrator integrator, IBiometricUser biometricUser, int cardId);
        Task<T> GetUser<T>(Guid tenantId, IBiometricIntegrator integrator, int bioUserId);
        Task<T> CheckUploadPhoto<T>(Guid tenantId, string image, IBiometricIntegrator integrator);
        Task<bool> RemoveUser(Guid tenantId, int userId);
        Task<bool> RemoveUserCredential(Guid tenantId, int userId, IBiometricIntegrator integrator, int biometricType, int cardId);
    }
}
