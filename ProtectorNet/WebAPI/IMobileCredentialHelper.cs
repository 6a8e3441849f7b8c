/*
 * Declares the operations for mobile credentials: enrolling one for a user, generating a
 * credential for a user, card and device, updating a credential or a visitor access link from a
 * generic update request, and building an enrollment email as a MimeMessage. Every method except
 * the email builder takes the database context as an argument, so the caller supplies it.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.Db;
using ProtectorNet.WebAPI.Common.DTOs;
using ProtectorNet.WebAPI.Controllers.MobileCredentialService;
using ProtectorNet.WebServices;
using MimeKit;
using ProtectorNet.WebAPI.UserControllers.BLEService;
using System.Threading.Tasks;

namespace ProtectorNet.WebAPI
{
    public interface IMobileCredentialHelper
    {
        Task<Card> EnrollMobileCredential(MainDatabaseContext db, HCCustomSession session, HttpRequest Request, User user, string name, bool hasVisitorAccessLink, int? pinNumber, float? visitorPassMaxDuration);

        Task<WaveCredentialResponse> GenerateWLMobileCredential(MainDatabaseContext db, User user, Card card, string deviceId, string cardType = "w-56");

        Task<EditMobileCredentialResponse> UpdateMobileCredential(MainDatabaseContext db, HCCustomSession session, HttpRequest Request, User user, Card card, MobileCredential mobileCred, [FromBody] GenericUpdateRequest request);

        Task<VisitorAccessLinkInfo> UpdateVisitorAccess(MainDatabaseContext db, HCCustomSession session, HttpRequest Request, User user, VisitorAccessLink visitorAccessLink, [FromBody] GenericUpdateRequest request);

        MimeMessage CreateEnrollMailMessage(User user, Card card, string from, int hasVisitorAccessPermission, string uri);
    }
}
