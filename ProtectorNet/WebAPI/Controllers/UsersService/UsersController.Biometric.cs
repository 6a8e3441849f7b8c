/*
 * Returns the stored finger and face images behind one credential of one person, for an
 * administrator. The person is loaded with cards and Suprema credentials eagerly included, so the
 * card is then picked in memory. For face credentials, the integrator record named by the
 * profile-photo credential is passed to a Suprema user action, whose user detail supplies the
 * images.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

using ProtectorNet.Db;
using ProtectorNet.WebServices;
using ProtectorNet.CommonActors;
using ProtectorNet.Lang;
using ProtectorNet.Email;

using ProtectorNet.Biometrics.DTOs.Users;
using ProtectorNet.Biometrics.Abstract.Interfaces;

namespace ProtectorNet.WebAPI.Controllers.UsersService
{
    public partial class UsersController
    {
        [HttpGet("/api/Users/{userId}/BiometricCard/{cardId}")]
        public async Task<ActionResult<object>> BiometricTemplate([FromRoute] int userId, [FromRoute] int cardId)
        {
            using (var db = await GetDb())
            {
                var session = await GetAdminSession();

                // Only the session customer's non-deleted partitions and users the session may
                // view are searched, so a person outside that scope yields null and is reported as
                // not found.
                var user = await db.Partitions
                    .BindCustomer(session.CustomerId)
                    .FilterSoftDeleted()
                    .Include(a => a.Users).ThenInclude(a => a.User).ThenInclude(a => a.Cards).ThenInclude(c => c.SupremaCredentials)
                    .SelectMany(a => a.Users)
                    .FilterActorByPermission(session, e => e.PartitionId, e => e.UserId, Permissions.View_Users)
                    .Select(a => a.User)
                    .FilterSoftDeleted()
                    .FirstOrDefaultAsync(a => a.Id == userId);

                if (user == null)
                {
                    return await ReturnValidationError(
                        null,
                        new ValidationResult(Validation.UserNotFound, new[] { nameof(userId) })
                    );
                }

                // Cards come from the Include above, so this needs no further query.
                var card = user.Cards.Where(a => a.Id == cardId).SingleOrDefault();
                if (card == null)
                {
                    return await ReturnValidationError(
                        null,
                        new ValidationResult(Validation.CredentialNotFound, new[] { "credId" })
                    );
                }

                // Any other credential type skips the biometric lookup and reaches the empty Ok at
                // the end.
                if(card.CredentialType == CredentialType.BiometricCredential)
                {

                    // The first credential flagged as profile photo supplies both the integrator
                    // id and the biometric user id used below.
                    var faceCred =  card.SupremaCredentials.Where(a=> a.IsProfilePhoto).FirstOrDefault();
                    if (faceCred == null)
                    {
                        return await ReturnValidationError(
                            null,
                            new ValidationResult(Validation.CredentialNotFound, new[] { "credId" })
                        );
                    }

                    var integrator =  db.BiometricIntegrators.Where(b=> b.Id == faceCred.BiometricIntegratorId).FirstOrDefault();
                    if(integrator == null)
                    {
                        return await ReturnValidationError(
                            userId,
                            new ValidationResult("Biometric Integrator not found")
                        );
                    }

                    var userAction =  _biometricFactory.CreateUserAction(BiometricIntegratorType.Suprema);
                    // The user is fetched by tenant and by the stored BioStar user id converted to
                    // an integer.
                    var userDetail = await userAction.GetUser<BiometricUserDetailResponse>(session.TenantId, integrator, Convert.ToInt32(faceCred.BioStarUserId));

                    // Each image comes from the first template only, and a null or empty template
                    // list gives null for that field.
                    return Ok(new{
                        isProfilePhoto = faceCred.IsProfilePhoto,
                        fingerImage = userDetail.UserResponse?.FingerTemplates == null || userDetail.UserResponse.FingerTemplates.Count() <= 0 ? null : userDetail.UserResponse.FingerTemplates[0]?.Image,
                        faceImage =  userDetail.UserResponse?.Credentials?.FaceTemplates == null || userDetail.UserResponse.Credentials.FaceTemplates.Count() <= 0 ? null : userDetail.UserResponse.Credentials.FaceTemplates[0]?.NormalizedPhoto
                    });


                }

                // Reached only for non-face credentials, giving a 200 with no body.
                return Ok();
            }
        }
    }
}
